/*
 * A road fragment for crossroads. Init reads the Building objects placed under
 * BuildingPresetTransform, stores each one's size and local pose as a preset, and destroys them.
 * SpawnBuildings fills those slots with pooled buildings chosen by chance for each size, then
 * places street lights at the preset light transforms. ReuseAmbient sets this fragment as the
 * level's current crossroad, and ResetAmbient clears that.
 */
using FreakTruck.Base;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
    public class CrossroadFragment : RoadFragment
    {
        public float startTurnPosition = 2.47f;
        public Transform BuildingPresetTransform;
        public Transform[] presetLights;

        public List<Building.BuildingPreset> buildingSizes;

        internal void Init()
        {
            // Passing true also collects buildings on inactive objects.
            var buildings = BuildingPresetTransform.GetComponentsInChildren<Building>(true);
            var buildingsCount = buildings.Length;
            buildingSizes = new List<Building.BuildingPreset>();
            for (int i = 0; i < buildingsCount; i++)
            {
                var building = buildings[i];
                var preset = new Building.BuildingPreset
                {
                    size = building.EndBound,
                    position = building.SelfTransform.localPosition,
                    rotation = building.SelfTransform.localEulerAngles
                };
                buildingSizes.Add(preset);

                // These placed buildings only serve as templates for slots. Unity's Destroy
                // removes them at the end of the frame.
                Destroy(building.gameObject);
            }
        }

        internal override void ResetAmbient()
        {
            if (!IsActive)
            {
                return;
            }

            base.ResetAmbient();
            // The flags are cleared only after the base reset, and only when the fragment was
            // active.
            LevelManager.Current.isCrossroadSpawned = false;
            LevelManager.Current.currentCrossroad = null;
        }

        internal override void ReuseAmbient()
        {
            if (IsActive)
            {
                return;
            }

            base.ReuseAmbient();
            LevelManager.Current.currentCrossroad = this;
            LevelManager.Current.isCrossroadSpawned = true;
        }

        internal override void SpawnBuildings(List<Building> buildings)
        {
            var existingBuildings = BuildingPresetTransform.GetComponentsInChildren<Building>(true);
            var buildingPresetCount = this.buildingSizes.Count;
            for (int i = 0; i < buildingPresetCount; i++)
            {
                var buildingPreset = this.buildingSizes[i];
                // Crossroad slots draw from sortedBuilding, while stacked floors in Building draw
                // from sortedSmallBuilding.
                var sizeBuilding = LevelManager.Current.sortedBuilding[buildingPreset.size];
                var prefab = ChanceOfBuilding(sizeBuilding);
                var building = LevelManager.Current.SpawnBuilding(prefab);
                building.SelfTransform.SetParent(BuildingPresetTransform);
                building.SelfTransform.localPosition = buildingPreset.position;
                building.SelfTransform.localEulerAngles = buildingPreset.rotation;
                building.ReuseAmbient();
                spawnedBuildings.Enqueue(building);
            }

            // The chosen light prefabs are cleared so that choices from an earlier use of this
            // fragment do not carry over.
            spawnLightPrefabs.Clear();
            for (int i = 0; i < presetLights.Length; i++)
            {
                Vector3 prePos = presetLights[i].position;
                StreetLight prefab;
                // Lights whose z rounds to the same whole number share one prefab. For example,
                // lights at z 10.2 and 9.8 both map to 10 and get the same model.
                int z = Mathf.RoundToInt(prePos.z);
                if (!spawnLightPrefabs.TryGetValue(z, out prefab))
                {
                    prefab = ChanceOfLightWithoutBanner(LevelManager.Current.locationLoader.lights);
                    spawnLightPrefabs.Add(z, prefab);
                }

                var item = LevelManager.Current.SpawnLight(prefab);
                item.SelfTransform.position = prePos;
                // The side is taken from the sign of the world x position.
                item.leftSide = prePos.x < 0;
                item.SelfTransform.localEulerAngles = Vector3.zero;
                // The world position is set before parenting. SetParent with one argument keeps
                // that world pose.
                item.SelfTransform.SetParent(SelfTransform);
                item.ReuseAmbient();
                spawnedLights.Enqueue(item);
            }
        }
    }
}
