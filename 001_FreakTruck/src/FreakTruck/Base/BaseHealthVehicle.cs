/*
 * Adds health, named addon mount points and health parts on top of BaseVehicle. Awake copies the
 * inspector-set vehicleHealth into baseHealth, which OnHealthChange then changes. It also indexes
 * the addon and health-part arrays by position and element type.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using System.Collections.Generic;

namespace FreakTruck.Base
{
    //базовый класс для объекта с зоной попадания, здоровьем и дополнениями
    public class BaseHealthVehicle : BaseVehicle
    {
        #region public fields
        public float vehicleHealth;
        public BaseAddon.AddonContainer[] addonLocations;
        public BaseAttachment[] healthParts;
        #endregion

        #region internal fields
        internal Dictionary<BaseAddon.AddonPositions, BaseAddon.AddonContainer> addonLocationsDict = new Dictionary<BaseAddon.AddonPositions, BaseAddon.AddonContainer>();
        internal Dictionary<TypeElement, BaseAttachment> healthPartsDict = new Dictionary<TypeElement, BaseAttachment>();
        internal float baseHealth;
        #endregion

        #region Unity methods
        /// <summary>
        /// Both arrays must be assigned and must hold no repeated positionType or Type.
        /// Dictionary.Add throws on a duplicate key, and a null array throws in foreach.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            baseHealth = vehicleHealth;

            foreach(var elem in healthParts)
                healthPartsDict.Add(elem.Type, elem);

            foreach(var elem in addonLocations)
                addonLocationsDict.Add(elem.positionType, elem);
        }
        #endregion

        #region Game methods
        /// <summary>
        /// Adds the signed amount to the running baseHealth while vehicleHealth keeps its starting
        /// value; the source, bonus and skill arguments are ignored here.
        /// </summary>
        public virtual void OnHealthChange(float health, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            baseHealth += health;
        }
        #endregion
    }
}
