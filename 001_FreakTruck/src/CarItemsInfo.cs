/*
 * A ScriptableObject asset that holds two lists of addon entries, one for addons and one for
 * skins. Each entry carries its unlock costs in parts and stars, its type, its availability and
 * its mount positions.
 */
using System.Collections.Generic;
using UnityEngine;

using BaseAddon = FreakTruck.Base.BaseAddon;


public class CarItemsInfo : ScriptableObject
{
    public List<SearchAddonData> addons = new List<SearchAddonData> ();
    public List<SearchAddonData> skins = new List<SearchAddonData> ();

    [System.Serializable]
    public class SearchAddonData
    {
        public string name;
        public int partsToOpen;
        public int starsToOpen;
        public BaseAddon.AddonType addonType;
        public BaseAddon.Availability availability;
        public BaseAddon.AddonPositions addonPositions;
        /// <summary>
        /// These three fields are internal, so Unity does not serialize them and they are not
        /// stored in the asset.
        /// </summary>
        internal int chanceBuffer;
        internal string carId;
        internal bool isSkin;
    }
}
