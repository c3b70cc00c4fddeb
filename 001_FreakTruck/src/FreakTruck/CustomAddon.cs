/*
 * Holds addon parts that must follow the player's body. PlaceStaticObject reparents them onto the
 * player's bodyCorpus while keeping their world pose, and RemoveStaticObject moves them back under
 * the addon.
 */
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck
{
    public class CustomAddon : BaseObject
    {
        public Transform[] staticObjects;

        public ParticleSystem[] addonParticles;

        public void PlaceStaticObject(PlayerVehicle player)
        {
            if (staticObjects != null)
            {
                foreach (var item in staticObjects)
                {
                    item.SetParent(player.bodyCorpus, true);
                }
            }
        }

        public void RemoveStaticObject()
        {
            if (staticObjects != null)
            {
                foreach (var item in staticObjects)
                {
                    // SetParent with one argument also keeps the world pose, so the parts stay in
                    // place when they are handed back.
                    item.SetParent(SelfTransform);
                }
            }
        }
    }
}
