/*
 * Loads and releases the prefabs and audio of one location from Resources folders under
 * "FreakTruck/<locationId>/". LoadLocation starts one coroutine per asset kind on the
 * LevelManager. Each coroutine first loads its "ForStart" count synchronously and throws if fewer
 * exist, then keeps loading the following numbered assets asynchronously until one is missing. The
 * lists here hold the loaded prefabs, and fullLoadedCount tracks how many loaders are still
 * running. UnloadLocation resets spawned objects, destroys the LevelManager's pooled instances,
 * clears these lists and asks Resources to free unused assets.
 */
using FreakTruck.Base;
using FreakTruck.MainScene;
using Alnolix.Unity.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
	public class LocationLoader
	{
		/// <summary>
		/// With the default of 0, the synchronous crossroad phase is skipped and every crossroad is
		/// loaded asynchronously.
		/// </summary>
		internal int crossRoadsForStart;
		/// <summary>
		/// Each "ForStart" count is how many numbered assets of that kind must load synchronously
		/// before the loader first yields; fewer available assets throws.
		/// </summary>
		internal int roadsForStart = 1;
		internal int lightsForStart = 1;
		internal int smallsForStart = 3;
		internal int buildingsForStart = 4;
		internal int carsForStart = 1;
		internal int humansForStart = 1;
		
		internal string locationId = "TownLevel1";
		public List<MainSceneManager.MusicGroup> musics = new List<MainSceneManager.MusicGroup>();
		
		/// <summary>
		/// These lists hold loaded prefabs, not scene instances. Pooled instances live in the
		/// LevelManager's cached dictionaries.
		/// </summary>
		internal List<RoadFragment> roads = new List<RoadFragment>();
		internal List<RoadFragment> crossroads = new List<RoadFragment>();
		internal List<Building> buildings = new List<Building>();
		internal List<Building> bigBuildings = new List<Building>();
		internal List<StreetLight> lights = new List<StreetLight>();
		internal List<SmallObject> smallObjects = new List<SmallObject>();
		internal List<AIVehicle> bikes = new List<AIVehicle>();
		internal List<AIVehicle> lightVehicles = new List<AIVehicle>();
		internal List<AIVehicle> heavyVehicles = new List<AIVehicle>();
		internal List<AIHuman> humans = new List<AIHuman>();
		/// <summary>
		/// Incremented when each loader starts and decremented when it finishes. It is also 0
		/// before any load has begun, so LocationLoaded is true then as well.
		/// </summary>
		private int fullLoadedCount;
		internal bool LocationLoaded
		{
			get
			{
				return fullLoadedCount == 0;
			}
		}
		
		/// <summary>
		/// Each step is a yielded coroutine, so the steps run one after another in this order.
		/// </summary>
		internal IEnumerator UnloadLocation()
		{
			LevelManager levelManager = LevelManager.Current;
			long memBefore = GC.GetTotalMemory(true);
			levelManager.cachedMaterials.Clear();
			yield return UnloadEffects(levelManager);
			yield return UnloadMusics(levelManager);
			yield return UnloadRoads(levelManager);
			yield return UnloadStreetLights(levelManager);
			yield return UnloadSmallObjects(levelManager);
			yield return UnloadBuildings(levelManager);
			yield return UnloadCars(levelManager);
			yield return UnloadHumans(levelManager);
			yield return UnloadBonuses(levelManager);
			// Merges main and combo score objects into one dictionary, so an object present in
			// both is removed only once. Iterating this copy keeps the loop independent of changes
			// RemoveScoreObject makes to the level manager's dictionaries.
			Dictionary<GameObject, float> toDestroy = new Dictionary<GameObject, float>(levelManager.mainScoresObjects);
			foreach (KeyValuePair<GameObject, float> keyValuePair in levelManager.comboScoresObjects)
			{
				if (!toDestroy.ContainsKey(keyValuePair.Key))
				{
					toDestroy.Add(keyValuePair.Key, 0f);
				}
			}
			foreach (KeyValuePair<GameObject, float> keyValuePair in toDestroy)
			{
				levelManager.RemoveScoreObject(keyValuePair.Key);
			}
			RenderSettings.skybox = null;
			// Unity defers Object.Destroy until after the current frame, so waiting a few frames
			// lets the destroys above complete before unused assets are collected.
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			// The prefab lists were cleared above, so assets now referenced only by them can be
			// released.
			AsyncOperation aop = Resources.UnloadUnusedAssets();
			while (!aop.isDone)
			{
				yield return null;
			}
			long memAfter = GC.GetTotalMemory(true);
		}
		
		private IEnumerator UnloadEffects(LevelManager lm)
		{
			// The resets iterate a copy of the set rather than lm.spawnedEffects itself. The same
			// copy-then-reset pattern is used for roads, car parts, cars, humans and bonus boxes.
			HashSet<DelayEffect> toDestroy = new HashSet<DelayEffect>(lm.spawnedEffects);
			foreach (DelayEffect delayEffect in toDestroy)
			{
				delayEffect.ResetEffect();
			}
			yield break;
		}
		
		private IEnumerator UnloadMusics(LevelManager lm)
		{
			lm.currentMusic.onSoundComplete = null;
			musics.Clear();
			yield break;
		}
		
		private IEnumerator UnloadRoads(LevelManager lm)
		{
			HashSet<RoadFragment> toDestroy = new HashSet<RoadFragment>(lm.spawnedRoads);
			foreach (RoadFragment roadFragment in toDestroy)
			{
				roadFragment.ResetAmbient();
			}
			// Only the pooled instances queued per prefab are destroyed here. Spawned roads were
			// just reset instead.
			foreach (KeyValuePair<RoadFragment, Queue<RoadFragment>> keyValuePair in lm.cachedRoads)
			{
				foreach (RoadFragment data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedRoads.Clear();
			// Dropping these references keeps the next location from continuing from a destroyed
			// road.
			lm.lastSpawnerRoad = null;
			lm.currentCrossroad = null;
			roads.Clear();
			crossroads.Clear();
			yield break;
		}
		
		private IEnumerator UnloadStreetLights(LevelManager lm)
		{
			foreach (KeyValuePair<StreetLight, Queue<StreetLight>> keyValuePair in lm.cachedStreetLights)
			{
				foreach (StreetLight data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedStreetLights.Clear();
			lights.Clear();
			yield break;
		}
		
		private IEnumerator UnloadSmallObjects(LevelManager lm)
		{
			foreach (KeyValuePair<SmallObject, Queue<SmallObject>> keyValuePair in lm.cachedSmallObjects)
			{
				foreach (SmallObject data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedSmallObjects.Clear();
			smallObjects.Clear();
			yield break;
		}
		
		private IEnumerator UnloadBuildings(LevelManager lm)
		{
			foreach (KeyValuePair<Building, Queue<Building>> keyValuePair in lm.cachedBuilds)
			{
				foreach (Building data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedBuilds.Clear();
			// The EndBound-sorted building tables were filled by LoadBuildings, so they are
			// cleared along with the prefab lists.
			lm.sortedBuilding.Clear();
			lm.sortedSmallBuilding.Clear();
			buildings.Clear();
			bigBuildings.Clear();
			yield break;
		}
		
		private IEnumerator UnloadCars(LevelManager lm)
		{
			lm.carsToDestroy.Clear();
			HashSet<AIVehiclePart> toDestroyParts = new HashSet<AIVehiclePart>(lm.spawnedCarsParts);
			foreach (AIVehiclePart aivehiclePart in toDestroyParts)
			{
				aivehiclePart.ResetPart();
			}
			// Car parts are pooled under two keys, the physical owner and an int, so destroying
			// them takes three nested loops.
			foreach (KeyValuePair<IPhysical, Dictionary<int, Queue<AIVehiclePart>>> keyValuePair in lm.cachedCarsParts)
			{
				foreach (KeyValuePair<int, Queue<AIVehiclePart>> partQueuePair in keyValuePair.Value)
				{
					foreach (AIVehiclePart data in partQueuePair.Value)
					{
						UnityEngine.Object.Destroy(data.gameObject);
					}
				}
			}
			lm.cachedCarsParts.Clear();
			HashSet<AIVehicle> toDestroyCars = new HashSet<AIVehicle>(lm.spawnedCars);
			foreach (AIVehicle aivehicle in toDestroyCars)
			{
				aivehicle.ResetVehicle();
			}
			foreach (KeyValuePair<AIVehicle, Queue<AIVehicle>> keyValuePair in lm.cachedCars)
			{
				foreach (AIVehicle data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedCars.Clear();
			bikes.Clear();
			lightVehicles.Clear();
			heavyVehicles.Clear();
			yield break;
		}
		
		private IEnumerator UnloadHumans(LevelManager lm)
		{
			lm.humansToDestroy.Clear();
			HashSet<AIHuman> toDestroy = new HashSet<AIHuman>(lm.spawnedHumans);
			foreach (AIHuman aihuman in toDestroy)
			{
				aihuman.ResetHuman();
			}
			foreach (KeyValuePair<AIHuman, Queue<AIHuman>> keyValuePair in lm.cachedHumans)
			{
				foreach (AIHuman data in keyValuePair.Value)
				{
					UnityEngine.Object.Destroy(data.gameObject);
				}
			}
			lm.cachedHumans.Clear();
			humans.Clear();
			yield break;
		}
		
		private IEnumerator UnloadBonuses(LevelManager lm)
		{
			HashSet<BonusBox> toDestroy = new HashSet<BonusBox>(lm.spawnedBonusBoxes);
			foreach (BonusBox bonusBox in toDestroy)
			{
				bonusBox.ResetAmbient();
			}
			yield break;
		}
		
		/// <summary>
		/// Starts every loader without waiting and finishes at once. Callers must poll
		/// LocationLoaded to learn when loading is done.
		/// </summary>
		internal IEnumerator LoadLocation()
		{
			LevelManager lm = LevelManager.Current;
			lm.BeginAction(LoadMusics(lm));
			lm.BeginAction(LoadRoads(lm));
			lm.BeginAction(LoadBuildings(lm));
			lm.BeginAction(LoadStreetLights(lm));
			lm.BeginAction(LoadSmallObjects(lm));
			lm.BeginAction(LoadCars(lm));
			lm.BeginAction(LoadCrossroads(lm));
			lm.BeginAction(LoadHumans(lm));
			// The skybox cubemap is loaded synchronously, unlike the other assets.
			lm.skyboxRenderer.material.SetTexture("_Tex", Resources.Load<Cubemap>("FreakTruck/" + locationId + "/Skybox/mat"));
			yield break;
		}
		
		/// <summary>
		/// Runs entirely without yielding. It walks folders Musics/1, Musics/2 and so on, loading
		/// sample1, sample2 and so on in each. A missing sample closes the current group and moves
		/// to the next folder. A folder whose sample1 is also missing ends the walk. Example:
		/// folder 1 has two samples, folder 2 has one and folder 3 has none, giving two groups of 2
		/// and 1 clips. With no music at all, one empty group is still added.
		/// </summary>
		private IEnumerator LoadMusics(LevelManager lm)
		{
			fullLoadedCount++;
			bool isLoaded = false;
			int groupNum = 1;
			int musicCount = 1;
			string currentPath = "FreakTruck/" + locationId + "/Musics/" + groupNum + "/";
			string assetPath = null;
			AudioClip clip = null;
			MainSceneManager.MusicGroup musicEntity = new MainSceneManager.MusicGroup
			{
				volumeOffset = 1f,
				musics = new List<AudioClip>()
			};
			while (true)
			{
				assetPath = currentPath + "sample" + musicCount;
				clip = Resources.Load<AudioClip>(assetPath);
				if (clip == null)
				{
					// isLoaded is true only when nothing has loaded since the last group change,
					// which means the new folder is empty.
					if (!isLoaded)
					{
						musics.Add(musicEntity);
						musicEntity = new MainSceneManager.MusicGroup
						{
							volumeOffset = 1f,
							musics = new List<AudioClip>()
						};
						groupNum++;
						currentPath = "FreakTruck/" + locationId + "/Musics/" + groupNum + "/";
						musicCount = 1;
						isLoaded = true;
						continue;
					}
					break;
				}
				else
				{
					isLoaded = false;
					musicEntity.musics.Add(clip);
					musicCount++;
				}
			}
			fullLoadedCount--;
			yield break;
		}
		
		private IEnumerator LoadRoads(LevelManager lm)
		{
			fullLoadedCount++;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/Roads/";
			string assetPath = null;
			RoadFragment road = null;
			while (true)
			{
				assetPath = path + "road" + loadCount;
				road = Resources.Load<RoadFragment>(assetPath);
				if (road == null)
				{
					// loadCount - 1 is the number of roads loaded so far. With roadsForStart 1,
					// road1 must exist, and road2 onward load asynchronously.
					if (loadCount - 1 < roadsForStart)
					{
						// A throw ends the coroutine before fullLoadedCount is decremented, so
						// LocationLoaded stays false afterward. The same holds for every throw in
						// these loaders.
						throw new Exception("Assets no found: " + assetPath);
					}
					break;
				}
				else
				{
					roads.Add(road);
					loadCount++;
					if (loadCount - 1 >= roadsForStart)
					{
						break;
					}
				}
			}
			// Continues at the number after the last synchronous road. The first missing asset
			// ends the list, so a gap in the numbering hides any later assets.
			for (;;)
			{
				assetPath = path + "road" + loadCount;
				ResourceRequest req = Resources.LoadAsync<RoadFragment>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				if (req.asset == null)
				{
					break;
				}
				road = (req.asset as RoadFragment);
				if (road == null)
				{
					// Thrown when an asset exists at the path but cannot be cast to RoadFragment.
					throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
				}
				roads.Add(road);
				loadCount++;
			}
			fullLoadedCount--;
			yield break;
		}
		
		private IEnumerator LoadCrossroads(LevelManager lm)
		{
			fullLoadedCount++;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/Crossroads/";
			string assetPath = null;
			CrossroadFragment road = null;
			// Unlike the other loaders, this one also instantiates one pooled copy of each
			// crossroad. The copy is placed off-screen at z = -1000, queued in cachedRoads under
			// its prefab, linked back to the prefab, has its colliders disabled and is
			// initialized.
			CrossroadFragment cached;
			Queue<RoadFragment> roadsQueue;
			if (crossRoadsForStart > 0)
			{
				while (true)
				{
					assetPath = path + "crossroad" + loadCount;
					road = Resources.Load<CrossroadFragment>(assetPath);
					if (road == null)
					{
						// Here the missing-asset check breaks first and throws only if too few
						// crossroads loaded, which matches the other loaders' rule.
						if (loadCount - 1 >= crossRoadsForStart)
						{
							break;
						}
						throw new Exception("Assets no found: " + assetPath);
					}
					else
					{
						cached = UnityEngine.Object.Instantiate<CrossroadFragment>(road, new Vector3(0f, 0f, -1000f), Quaternion.identity);
						if (!LevelManager.Current.cachedRoads.TryGetValue(road, out roadsQueue))
						{
							roadsQueue = new Queue<RoadFragment>();
							LevelManager.Current.cachedRoads.Add(road, roadsQueue);
						}
						roadsQueue.Enqueue(cached);
						cached.prefab = road;
						cached.DisableColliders();
						cached.Init();
						// The list stores the prefab, while the instance goes to the pool.
						crossroads.Add(road);
						loadCount++;
						if (loadCount - 1 >= crossRoadsForStart)
						{
							break;
						}
					}
				}
			}
			for (;;)
			{
				assetPath = path + "crossroad" + loadCount;
				ResourceRequest req = Resources.LoadAsync<CrossroadFragment>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				if (req.asset == null)
				{
					break;
				}
				road = (req.asset as CrossroadFragment);
				if (road == null)
				{
					throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
				}
				cached = UnityEngine.Object.Instantiate<CrossroadFragment>(road, new Vector3(0f, 0f, -1000f), Quaternion.identity);
				if (!LevelManager.Current.cachedRoads.TryGetValue(road, out roadsQueue))
				{
					roadsQueue = new Queue<RoadFragment>();
					LevelManager.Current.cachedRoads.Add(road, roadsQueue);
				}
				roadsQueue.Enqueue(cached);
				cached.prefab = road;
				cached.DisableColliders();
				cached.Init();
				crossroads.Add(road);
				loadCount++;
			}
			fullLoadedCount--;
			yield break;
		}
		
		private IEnumerator LoadBuildings(LevelManager lm)
		{
			fullLoadedCount++;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/Buildings/";
			string assetPath = null;
			Building building = null;
			while (true)
			{
				assetPath = path + "House" + loadCount;
				building = Resources.Load<Building>(assetPath);
				if (building == null)
				{
					if (loadCount - 1 < buildingsForStart)
					{
						throw new Exception("Assets no found: " + assetPath);
					}
					break;
				}
				else
				{
					// A building is filed by its EndBound into sortedSmallBuilding when
					// subBuilding is set, and into sortedBuilding otherwise. Only the latter also
					// go into bigBuildings, while buildings receives every building.
					// buildingsForStart counts both kinds.
					if (building.subBuilding)
					{
						if (!lm.sortedSmallBuilding.ContainsKey(building.EndBound))
						{
							lm.sortedSmallBuilding.Add(building.EndBound, new List<Building>
							{
								building
							});
						}
						else
						{
							lm.sortedSmallBuilding[building.EndBound].Add(building);
						}
					}
					else
					{
						if (!lm.sortedBuilding.ContainsKey(building.EndBound))
						{
							lm.sortedBuilding.Add(building.EndBound, new List<Building>
							{
								building
							});
						}
						else
						{
							lm.sortedBuilding[building.EndBound].Add(building);
						}
						bigBuildings.Add(building);
					}
					buildings.Add(building);
					loadCount++;
					if (loadCount - 1 >= buildingsForStart)
					{
						break;
					}
				}
			}
			// The asynchronous phase repeats the same EndBound filing for each further House
			// asset.
			for (;;)
			{
				assetPath = path + "House" + loadCount;
				ResourceRequest req = Resources.LoadAsync<Building>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				if (req.asset == null)
				{
					break;
				}
				building = (req.asset as Building);
				if (building == null)
				{
					throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
				}
				if (building.subBuilding)
				{
					if (!lm.sortedSmallBuilding.ContainsKey(building.EndBound))
					{
						lm.sortedSmallBuilding.Add(building.EndBound, new List<Building>
						{
							building
						});
					}
					else
					{
						lm.sortedSmallBuilding[building.EndBound].Add(building);
					}
				}
				else
				{
					if (!lm.sortedBuilding.ContainsKey(building.EndBound))
					{
						lm.sortedBuilding.Add(building.EndBound, new List<Building>
						{
							building
						});
					}
					else
					{
						lm.sortedBuilding[building.EndBound].Add(building);
					}
					bigBuildings.Add(building);
				}
				buildings.Add(building);
				loadCount++;
			}
			fullLoadedCount--;
			yield break;
		}
		
		private IEnumerator LoadStreetLights(LevelManager lm)
		{
			fullLoadedCount++;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/StreetLights/";
			string assetPath = null;
			StreetLight light = null;
			while (true)
			{
				assetPath = path + "Light" + loadCount;
				light = Resources.Load<StreetLight>(assetPath);
				if (light == null)
				{
					if (loadCount - 1 < lightsForStart)
					{
						throw new Exception("Assets no found: " + assetPath);
					}
					break;
				}
				else
				{
					lights.Add(light);
					loadCount++;
					if (loadCount - 1 >= lightsForStart)
					{
						break;
					}
				}
			}
			for (;;)
			{
				assetPath = path + "Light" + loadCount;
				ResourceRequest req = Resources.LoadAsync<StreetLight>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				if (req.asset == null)
				{
					break;
				}
				light = (req.asset as StreetLight);
				if (light == null)
				{
					throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
				}
				lights.Add(light);
				loadCount++;
			}
			fullLoadedCount--;
			yield break;
		}
		
		private IEnumerator LoadSmallObjects(LevelManager lm)
		{
			fullLoadedCount++;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/SmallObjects/";
			string assetPath = null;
			SmallObject obj = null;
			while (true)
			{
				assetPath = path + "Object" + loadCount;
				obj = Resources.Load<SmallObject>(assetPath);
				if (obj == null)
				{
					if (loadCount - 1 < smallsForStart)
					{
						throw new Exception("Assets no found: " + assetPath);
					}
					break;
				}
				else
				{
					smallObjects.Add(obj);
					loadCount++;
					if (loadCount - 1 >= smallsForStart)
					{
						break;
					}
				}
			}
			for (;;)
			{
				assetPath = path + "Object" + loadCount;
				ResourceRequest req = Resources.LoadAsync<SmallObject>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				if (req.asset == null)
				{
					break;
				}
				obj = (req.asset as SmallObject);
				if (obj == null)
				{
					throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
				}
				smallObjects.Add(obj);
				loadCount++;
			}
			fullLoadedCount--;
			yield break;
		}
		
		/// <summary>
		/// Loads three numbered sequences in turn, "car" then "heavy" then "moto", restarting the
		/// count at 1 for each. Each goes into the light, heavy or bike list.
		/// </summary>
		private IEnumerator LoadCars(LevelManager lm)
		{
			fullLoadedCount++;
			int loadState = 0;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/Cars/";
			string assetPath = null;
			string assetName = "car";
			AIVehicle car = null;
			while (true)
			{
				assetPath = path + assetName + loadCount;
				car = Resources.Load<AIVehicle>(assetPath);
				if (car == null)
				{
					// light end load, heavy
					if (loadState == 0)
					{
						assetName = "heavy";
						loadCount = 1;
						loadState = 1;
						continue;
					}
					// heavy end load, moto
					if (loadState == 1)
					{
						assetName = "moto";
						loadCount = 1;
						loadState = 2;
						continue;
					}
					// moto
					if (loadCount - 1 >= carsForStart)
					{
						break;
					}
					throw new Exception("Assets no found: " + assetPath);
				}
				else
				{
					if (loadState == 0)
					{
						lightVehicles.Add(car);
					}
					else if (loadState == 1)
					{
						heavyVehicles.Add(car);
					}
					else
					{
						bikes.Add(car);
					}
					loadCount++;
					// Stops at the first carsForStart assets of whichever kind is being loaded,
					// and the asynchronous phase resumes that same kind and number.
					if (loadCount - 1 >= carsForStart)
					{
						break;
					}
				}
			}
			for (;;)
			{
				assetPath = path + assetName + loadCount;
				ResourceRequest req = Resources.LoadAsync<AIVehicle>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				// A missing asset moves on to the next kind, and only a gap in the "moto" sequence
				// ends the loader.
				if (req.asset == null)
				{
					if (loadState == 0)
					{
						assetName = "heavy";
						loadCount = 1;
						loadState = 1;
						continue;
					}
					if (loadState == 1)
					{
						assetName = "moto";
						loadCount = 1;
						loadState = 2;
						continue;
					}
					break;
				}
				else
				{
					car = (req.asset as AIVehicle);
					if (car == null)
					{
						throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
					}
					if (loadState == 0)
					{
						lightVehicles.Add(car);
					}
					else if (loadState == 1)
					{
						heavyVehicles.Add(car);
					}
					else
					{
						bikes.Add(car);
					}
					loadCount++;
				}
			}
			fullLoadedCount--;
			yield break;
		}
		
		/// <summary>
		/// Mirrors LoadCars with the sequences "human", "cyclist" and "carriage". All three go into
		/// the single humans list, and humansForStart applies only to the count of the current
		/// sequence.
		/// </summary>
		private IEnumerator LoadHumans(LevelManager lm)
		{
			fullLoadedCount++;
			int loadState = 0;
			int loadCount = 1;
			string path = "FreakTruck/" + locationId + "/Humans/";
			string assetPath = null;
			string assetName = "human";
			AIHuman human = null;
			while (true)
			{
				assetPath = path + assetName + loadCount;
				human = Resources.Load<AIHuman>(assetPath);
				if (human == null)
				{
					// human charecter end load, cyclist
					if (loadState == 0)
					{
						assetName = "cyclist";
						loadCount = 1;
						loadState = 1;
						continue;
					}
					// cyclist end load, carriage
					if (loadState == 1)
					{
						assetName = "carriage";
						loadCount = 1;
						loadState = 2;
						continue;
					}
					// carriage
					if (loadCount - 1 >= humansForStart)
					{
						break;
					}
					throw new Exception("Assets no found: " + assetPath);
				}
				else
				{
					humans.Add(human);
					loadCount++;
					if (loadCount - 1 >= humansForStart)
					{
						break;
					}
				}
			}
			for (;;)
			{
				assetPath = path + assetName + loadCount;
				ResourceRequest req = Resources.LoadAsync<AIHuman>(assetPath);
				while (!req.isDone)
				{
					yield return null;
				}
				// As with cars, a gap switches to the next sequence, and only a gap in "carriage"
				// ends loading.
				if (req.asset == null)
				{
					if (loadState == 0)
					{
						assetName = "cyclist";
						loadCount = 1;
						loadState = 1;
						continue;
					}
					if (loadState == 1)
					{
						assetName = "carriage";
						loadCount = 1;
						loadState = 2;
						continue;
					}
					break;
				}
				else
				{
					human = (req.asset as AIHuman);
					if (human == null)
					{
						throw new Exception("Wrong asset: " + assetPath + ", " + req.asset);
					}
					humans.Add(human);
					loadCount++;
				}
			}
			fullLoadedCount--;
			yield break;
		}
	}
}
