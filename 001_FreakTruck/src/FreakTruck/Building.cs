/*
 * A pooled building that can stack smaller buildings on top of itself. ReuseAmbient rolls a floor
 * count up to maxFloor. It then spawns buildings from the highest floor list that has presets and
 * from every list below it, placing each at its preset's local pose and remembering it in
 * spawnedBuildings. ResetAmbient returns those stacked buildings to the pool first, then disables
 * its own colliders, detaches itself and queues itself under its prefab in the level's building
 * cache. As an IPhysical it reports the Building type and a body element, and it ignores
 * collisions.
 */
using FreakTruck.Base;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
    public class Building : SkinnedAmbient, IPhysical
    {
        [SerializeField]
        internal Collider[] colliders;
        [SerializeField]
        internal bool subBuilding;
        [SerializeField, HideInInspector]
        protected GameTag gameTags;

        [SerializeField]
        internal int chance = 100;
        /// <summary>
        /// The highest floor the roll can reach. A value of 1 means nothing is stacked.
        /// </summary>
        [SerializeField]
        internal int maxFloor = 1;

        public List<BuildingPreset> secondFloor;
        public List<BuildingPreset> thirdFloor;
        public List<BuildingPreset> fourthFloor;
        internal Building prefab;
        /// <summary>
        /// The buildings stacked on this one. They are owned by it and returned to the pool in
        /// ResetAmbient.
        /// </summary>
        internal Queue<Building> spawnedBuildings = new Queue<Building>();

        protected bool collidersEnabled;
        protected List<string> gameTagStrings = new List<string>();
        protected List<string> internalCombo = new List<string>();
        protected List<string> externalCombo = new List<string>();

        internal override void ResetAmbient()
        {
            if (!IsActive)
            {
                return;
            }

            base.ResetAmbient();

            // Stacked buildings are reset before this one. Each child's own ResetAmbient empties
            // its own queue as well, so the whole stack goes back to the pool.
            while (spawnedBuildings.Count > 0)
            {
                var building = spawnedBuildings.Dequeue();
                building.ResetAmbient();
            }
            DisableColliders();
            SelfTransform.position = new Vector3(0f, 0f, -1000f);
            // Detaching matters because this building may itself be stacked under another building
            // or placed under a fragment.
            SelfTransform.SetParent(null);

            if (!LevelManager.Current.cachedBuilds.TryGetValue(prefab, out Queue<Building> queue))
            {
                queue = new Queue<Building>();
                LevelManager.Current.cachedBuilds.Add(prefab, queue);
            }
            queue.Enqueue(this);
        }

        internal override void ReuseAmbient()
        {
            base.ReuseAmbient();
            if (maxFloor > 1)
            {
                // The integer Random.Range excludes its upper bound, so the roll is from 2 to
                // maxFloor. With maxFloor 3 it is 2 or 3. If the roll is 4 but fourthFloor is
                // empty, it falls through to the third-floor case.
                var floor = Random.Range(2, maxFloor + 1);
                if (floor >= 4 && fourthFloor.Count > 0)
                {
                    // Only the top list is passed as the last floor, so only its presets can be
                    // skipped at random.
                    SpawnFloorBuildings(fourthFloor, true);
                    SpawnFloorBuildings(thirdFloor, false);
                    SpawnFloorBuildings(secondFloor, false);
                }
                else if (floor >= 3 && thirdFloor.Count > 0)
                {
                    SpawnFloorBuildings(thirdFloor, true);
                    SpawnFloorBuildings(secondFloor, false);
                }
                else if (floor >= 2 && secondFloor.Count > 0)
                {
                    // When only the second floor is used, it is not marked as the last floor, so
                    // all of its presets spawn.
                    SpawnFloorBuildings(secondFloor, false);
                }
            }
        }

        protected void SpawnFloorBuildings(List<BuildingPreset> presets, bool lastFloor)
        {
            foreach(var preset in presets)
            {
                // On the top floor, when the list holds more than one preset, each preset is
                // skipped with a 50% chance, which can leave the top empty. A single preset always
                // spawns.
                if (presets.Count > 1 && lastFloor && Random.value < .5f) continue;

                // Stacked buildings are drawn from sortedSmallBuilding, looked up by the preset's
                // size.
                var sizeBuilding = LevelManager.Current.sortedSmallBuilding[preset.size];
                var prefab = RoadFragment.ChanceOfBuilding(sizeBuilding);
                var building = LevelManager.Current.SpawnBuilding(prefab);
                building.SelfTransform.SetParent(SelfTransform);
                building.SelfTransform.localPosition = preset.position;
                building.SelfTransform.localEulerAngles = preset.rotation;
                // The child is also a Building, so its ReuseAmbient can stack further floors on
                // top of it.
                building.ReuseAmbient();
                spawnedBuildings.Enqueue(building);
            }
        }

        #region IPhysical

        PhysicalObjectType IPhysical.ObjectType { get => ObjectType; }
        float IPhysical.ScoreBonus { get => 0; }
        bool IPhysical.ComboEnabled { get => ComboEnabled; }
        GameTag IPhysical.GameTags { get => GameTags; }
        List<string> IPhysical.GameTagStrings { get => GameTagStrings; }
        List<string> IPhysical.InternalCombo { get => InternalCombo; set => InternalCombo = value; }
        List<string> IPhysical.ExternalCombo { get => ExternalCombo; set => ExternalCombo = value; }
        bool IPhysical.CheckCombo(IPhysical otherObject) => CheckCombo(otherObject);
        bool IPhysical.CollidersEnabled { get => CollidersEnabled; }
        void IPhysical.DisableColliders() => DisableColliders();
        void IPhysical.EnableColliders() => EnableColliders();

        TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal) => TypeElement.Body;
        void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {

        }
        internal virtual PhysicalObjectType ObjectType { get => PhysicalObjectType.Building; }
        internal virtual bool ComboEnabled { get => false; }
        internal virtual GameTag GameTags { get => gameTags; }
        internal virtual List<string> GameTagStrings { get => gameTagStrings; }
        internal virtual List<string> InternalCombo { get => internalCombo; set => internalCombo = value; }
        internal virtual List<string> ExternalCombo { get => externalCombo; set => externalCombo = value; }
        internal virtual bool CheckCombo(IPhysical otherObject) => false;


        internal virtual bool CollidersEnabled { get => collidersEnabled; }
        public virtual void DisableColliders()
        {
            foreach (var item in colliders)
            {
                item.enabled = false;
            }
            collidersEnabled = false;
            // The registry key is this building's own game object, whichever objects the colliders
            // sit on.
            LevelManager.Current.colliderObjects.Remove(gameObject);
        }
        public virtual void EnableColliders()
        {
            foreach (var item in colliders)
            {
                item.enabled = true;
            }
            collidersEnabled = true;
            LevelManager.Current.colliderObjects.Add(gameObject, this);
        }

        #endregion

        /// <summary>
        /// The size is a key into the level's size-sorted building tables. The position and
        /// rotation are local to the parent the building is placed under.
        /// </summary>
        [System.Serializable]
        public class BuildingPreset
        {
            public float size;
            public Vector3 position;
            public Vector3 rotation;
        }
    }
}
