/*
 * Builds and recycles one pooled road segment. ReuseAmbient restores the segment's length from its
 * prefab and calls SpawnBuildings. SpawnBuildings lines the right side with weighted-random
 * buildings and stretches or shrinks the road to fit them. It then refills the left side from the
 * same length groups in shuffled order and adds street lights, small objects and possibly a bonus
 * box. ResetAmbient undoes this: it resets every spawned child, leaves
 * LevelManager.Current.spawnedRoads and joins the cachedRoads queue for its prefab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FreakTruck.Base;

namespace FreakTruck
{
	public class RoadFragment : SkinnedAmbient, IPhysical
	{
		/// <summary>
		/// Children spawned by SpawnBuildings; ResetAmbient drains these queues and resets each
		/// one, so anything spawned for this segment must be enqueued here.
		/// </summary>
		internal Queue<Building> spawnedBuildings = new Queue<Building>();
		internal Queue<StreetLight> spawnedLights = new Queue<StreetLight>();
		internal Queue<SmallObject> spawnedSmallObjects = new Queue<SmallObject>();
		/// <summary>
		/// Local x for left-side buildings, which are also turned 180 degrees; rightBuildingXpos is
		/// the local x for right-side ones.
		/// </summary>
		public float leftBuildingXpos;
		public float rightBuildingXpos;
		/// <summary>
		/// Used directly as local positions; an x below zero marks the left side, and light entries
		/// whose z rounds to the same integer share one prefab.
		/// </summary>
		public Vector3[] lightPsitions;
		public Vector3[] smallPsitions;
		[SerializeField]
		internal Collider selfCollider;
		[SerializeField]
		internal Transform roadTransform;
		/// <summary>
		/// Pool key in cachedRoads and the source of the unscaled endBound restored on each reuse.
		/// </summary>
		internal RoadFragment prefab;
		[SerializeField,HideInInspector]
		protected GameTag gameTags;
		protected bool collidersEnabled;
		protected List<string> gameTagStrings = new List<string>();
		protected List<string> internalCombo = new List<string>();
		protected List<string> externalCombo = new List<string>();
		/// <summary>
		/// Light prefab chosen per rounded local z during one SpawnBuildings call; cleared at the
		/// start of the light pass.
		/// </summary>
		protected Dictionary<float, StreetLight> spawnLightPrefabs = new Dictionary<float, StreetLight>();
		internal override void ResetAmbient ()
		{
			// Stops a second reset from enqueuing the same instance into the pool twice.
			if (!IsActive)
				return;
			base.ResetAmbient ();
			this.DisableColliders ();
			while (spawnedBuildings.Count > 0) {
				Building building = spawnedBuildings.Dequeue ();
				building.ResetAmbient ();
			}
			while (spawnedLights.Count > 0) {
				StreetLight light = spawnedLights.Dequeue ();
				light.ResetAmbient ();
			}
			while (spawnedSmallObjects.Count > 0) {
				SmallObject smallObject = spawnedSmallObjects.Dequeue ();
				smallObject.ResetAmbient ();
			}
			LevelManager.Current.spawnedRoads.Remove (this);
			// Parks the segment at z -1000 while it waits in the pool.
			SelfTransform.position = new Vector3 (0, 0, -1000);
			Queue<RoadFragment> queue;
			// The pool queue for a prefab is created the first time one of its instances is
			// returned.
			if (!LevelManager.Current.cachedRoads.TryGetValue (prefab, out queue)) {
				queue = new Queue<RoadFragment> ();
				LevelManager.Current.cachedRoads.Add (prefab, queue);
			}
			queue.Enqueue (this);
		}

		internal override void ReuseAmbient ()
		{
			// Ignores reuse of a segment already in play, so its buildings are not spawned twice.
			if (IsActive)
				return;
			base.ReuseAmbient ();
			// SpawnBuildings rescales endBound to fit the buildings it places, so the prefab's
			// value is restored before each new layout.
			endBound = prefab.endBound;
			this.SpawnBuildings (LevelManager.Current.locationLoader.bigBuildings);
			LevelManager.Current.spawnedRoads.Add (this);
		}
		#region IPhysical implementation

		/// <summary>
		/// The explicit IPhysical members forward to the internal virtual members below, which
		/// subclasses can override.
		/// </summary>
		PhysicalObjectType IPhysical.ObjectType {
			get {
				return (this.ObjectType);
			}
		}

		/// <summary>
		/// A road segment never adds score.
		/// </summary>
		float IPhysical.ScoreBonus {
			get {
				return 0;
			}
		}

		bool IPhysical.ComboEnabled {
			get {
				return (this.ComboEnabled);
			}
		}

		GameTag IPhysical.GameTags {
			get {
				return (this.GameTags);
			}
		}

		List<string> IPhysical.GameTagStrings {
			get {
				return (this.GameTagStrings);
			}
		}

		List<string> IPhysical.InternalCombo {
			get {
				return (this.InternalCombo);
			}
			set {
				this.InternalCombo = value;
			}
		}

		List<string> IPhysical.ExternalCombo {
			get {
				return (this.ExternalCombo);
			}
			set {
				this.ExternalCombo = value;
			}
		}

		bool IPhysical.CheckCombo (IPhysical otherObject)
		{
			return (this.CheckCombo (otherObject));
		}

		bool IPhysical.CollidersEnabled {
			get {
				return (this.CollidersEnabled);
			}
		}

		void IPhysical.DisableColliders ()
		{
			this.DisableColliders ();
		}

		void IPhysical.EnableColliders ()
		{
			this.EnableColliders ();
		}

		/// <summary>
		/// Any hit on the road counts as its body, whatever the collider or point.
		/// </summary>
		TypeElement IPhysical.GetCollisionElement (Collider thisCollider, Vector3 point, Vector3 normal)
		{
			return (TypeElement.Body);
		}

		void IPhysical.OnStartCollision (Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{
		}
		#endregion

		internal virtual PhysicalObjectType ObjectType {
			get {
				return PhysicalObjectType.Road;
			}
		}

		internal virtual bool ComboEnabled {
			get {
				return false;
			}
		}

		internal virtual GameTag GameTags {
			get {
				return (gameTags);
			}
		}

		internal virtual List<string> GameTagStrings {
			get {
				return (gameTagStrings);
			}
		}

		internal virtual List<string> InternalCombo {
			get {
				return (internalCombo);
			}
			set {
				internalCombo = value;
			}
		}

		internal virtual List<string> ExternalCombo {
			get {
				return (externalCombo);
			}
			set {
				externalCombo = value;
			}
		}

		internal virtual bool CheckCombo (IPhysical otherObject)
		{
			return (false);
		}

		internal virtual bool CollidersEnabled {
			get {
				return (collidersEnabled);
			}
		}

		/// <summary>
		/// Keeps collidersEnabled in step with selfCollider, which is what CollidersEnabled
		/// reports.
		/// </summary>
		public virtual void DisableColliders ()
		{
			selfCollider.enabled = false;
			collidersEnabled = false;
		}

		public virtual void EnableColliders ()
		{
			selfCollider.enabled = true;
			collidersEnabled = true;
		}

		/// <summary>
		/// Lays out in the segment's local space, with z running from 0 to endBound. Relies on
		/// level.sortedBuilding holding a group for the length of every building that can be
		/// chosen.
		/// </summary>
		internal virtual void SpawnBuildings (List<Building> buildings)
		{
			LevelManager level = LevelManager.Current;
			float coord = 0;
			float bound = 0;
			float remaining = endBound;
			Building exceptBuilding = null;
			// Holds one same-length group per right-side building, so the left side can be filled
			// to the same total length.
			List<List<Building>> sortedBuildings = new List<List<Building>> (buildings.Count);
			while (remaining > 0) {
				Building chosenBuilding = ChanceOfBuilding (buildings);
				// bound is how far the chosen building would run past the end; if it overshoots,
				// the shortest building is tried instead.
				bound = coord + chosenBuilding.EndBound - endBound;
				if (bound > 0) {
					float shortestLength = float.MaxValue;
					foreach (var building in buildings) {
						if (building.EndBound < shortestLength) {
							shortestLength = building.EndBound;
							chosenBuilding = building;
						}
					}
					bound = coord + shortestLength - EndBound;
					// Gives up only when the shortest building overshoots by more than the gap
					// left. With endBound 20, coord 18 and remaining 2, a shortest length of 5
					// overshoots by 3 and the loop stops. A length of 3 overshoots by 1 and is
					// placed, taking coord to 21.
					if (bound > remaining)
						break;
				}
				// Avoids two identical prefabs in a row by taking the first other member of the
				// same length group; the group is recorded either way.
				if (chosenBuilding == exceptBuilding) {
					bool next = false;
					List<Building> except = new List<Building> (buildings.Count);
					List<Building> buildingsList = level.sortedBuilding [chosenBuilding.EndBound];
					foreach (Building item in buildingsList) {
						if (!next && item != exceptBuilding) {
							next = true;
							chosenBuilding = item;
						}
						except.Add (item);
					}
					sortedBuildings.Add (except);
				} else {
					List<Building> any = new List<Building> (buildings.Count);
					List<Building> buildingsList = level.sortedBuilding [chosenBuilding.EndBound];
					foreach (Building item in buildingsList) {
						any.Add (item);
					}
					sortedBuildings.Add (any);
				}
				Building newBuilding = level.SpawnBuilding (chosenBuilding);
				// Remembered as the prefab to avoid on the next pick.
				exceptBuilding = newBuilding.prefab as Building;
				newBuilding.SelfTransform.SetParent (SelfTransform);
				newBuilding.SelfTransform.localPosition = new Vector3 (rightBuildingXpos, 0, coord);
				newBuilding.SelfTransform.localEulerAngles = new Vector3 (0, 0, 0);
				newBuilding.ReuseAmbient ();
				spawnedBuildings.Enqueue (newBuilding);
				// Subtracting a negative advances coord by the building's length.
				coord -= -newBuilding.EndBound;
				remaining = endBound - coord;
			}
			// koef equals coord divided by the original length, so the road is scaled to cover the
			// placed buildings exactly. A coord of 21 over 20 gives 1.05 and endBound becomes 21,
			// while stopping at 18 gives 0.9.
			float koef = (endBound - remaining) / endBound;
			endBound *= koef;
			roadTransform.localScale = new Vector3 (1, 1, koef);
			exceptBuilding = null;
			// The left side starts at the new end and walks back toward 0; each group was keyed by
			// a right-side building's length, so the left side covers the same span.
			coord = endBound;
			while (sortedBuildings.Count > 0) {
				// Takes the groups in random order, so the left side does not repeat the right
				// side's sequence.
				int rndIndex = UnityEngine.Random.Range (0, sortedBuildings.Count);
				List<Building> sortedBuilding = sortedBuildings [rndIndex];
				sortedBuildings.RemoveAt (rndIndex);
				Building chosenBuilding = ChanceOfBuilding (sortedBuilding);
				// Same no-repeat rule as on the right side, without recording a group.
				if (chosenBuilding == exceptBuilding) {
					bool next = false;
					List<Building> sortedBuildingList = level.sortedBuilding [chosenBuilding.EndBound];
					foreach (Building item in sortedBuildingList) {
						if (!next && item != exceptBuilding) {
							next = true;
							chosenBuilding = item;
						}
					}
				}
				Building newBuilding = level.SpawnBuilding (chosenBuilding);
				exceptBuilding = newBuilding.prefab as Building;
				newBuilding.SelfTransform.SetParent (SelfTransform);
				newBuilding.SelfTransform.localPosition = new Vector3 (leftBuildingXpos, 0, coord);
				// Left-side buildings are turned 180 degrees about y, mirroring the right side.
				newBuilding.SelfTransform.localEulerAngles = new Vector3 (0, 180, 0);
				newBuilding.ReuseAmbient ();
				spawnedBuildings.Enqueue (newBuilding);
				coord -= newBuilding.EndBound;
			}
			spawnLightPrefabs.Clear ();
			foreach (var item in lightPsitions) {
				StreetLight lightPrefab;
				// Positions whose z rounds to the same integer share the prefab drawn for the
				// first of them.
				int intZ = Mathf.RoundToInt (item.z);
				if (!spawnLightPrefabs.TryGetValue (intZ, out lightPrefab)) {
					lightPrefab = ChanceOfLight (level.locationLoader.lights);
					spawnLightPrefabs.Add (intZ, lightPrefab);
				} else if (lightPrefab.isFullRoad)
					continue;
				StreetLight light = level.SpawnLight (lightPrefab);
				light.SelfTransform.SetParent (SelfTransform);
				// A full-road light is centred at x 0 and counts as left side; only the first
				// position at its z spawns it, and the later ones are skipped.
				if (light.isFullRoad)
					light.SelfTransform.localPosition = new Vector3 (0, item.y, item.z);
				else
					light.SelfTransform.localPosition = item;
				light.SelfTransform.localEulerAngles = Vector3.zero;
				light.leftSide = light.isFullRoad || item.x < 0;
				light.ReuseAmbient ();
				spawnedLights.Enqueue (light);
			}
			foreach (var item in smallPsitions) {
				// Each small-object position draws its own weighted prefab.
				SmallObject smallObject = ChanceOfSmallObject (level.locationLoader.smallObjects);
				SmallObject obj = level.SpawnSmallObject (smallObject);
				obj.SelfTransform.SetParent (SelfTransform);
				obj.SelfTransform.localPosition = item;
				obj.SelfTransform.localEulerAngles = Vector3.zero;
				obj.leftSide = item.x < 0;
				obj.ReuseAmbient ();
				spawnedSmallObjects.Enqueue (obj);
			}
			// A bonus box spawns only once level.nextBonusTimer is 0 or below, at a random z
			// between the segment's start and end bounds offset by its world z, in a random lane.
			float positionZ = SelfTransform.position.z;
			// bonus
			if (level.nextBonusTimer <= 0) {
				BonusBox bonusBox = level.SpawnBonusBox (level.bonusBoxPrefab);
				// Integer Range excludes its upper limit, so lane is one of -2 to 2 and the box
				// sits at lane times laneWidth.
				int lane = UnityEngine.Random.Range (-2, 3);
				float bonusZ = UnityEngine.Random.Range (positionZ + startBound, positionZ + endBound);
				// On the outer lanes, the first light position whose z lies within 0.5 of bonusZ
				// pushes bonusZ out to exactly 0.5 from it, on the side it was already on.
				if (lane == -2 || lane == 2) {
					foreach (var item in lightPsitions) {
						if (item.z > bonusZ) {
							if (item.z - bonusZ < 0.5f) {
								bonusZ = item.z - 0.5f;
								break;
							}
						} else {
							if (bonusZ - item.z < 0.5f) {
								bonusZ = item.z + 0.5f;
								break;
							}
						}
					}
				}
				bonusBox.SelfTransform.position = new Vector3 (lane * level.laneWidth,
					level.bonusBoxPrefab.SelfTransform.position.y, bonusZ);
				bonusBox.ReuseAmbient ();
				// Rearms the timer, shortened by the difficulty curve: a curve value of 0.25 with
				// bonusSpawnTime 20 gives 15.
				level.nextBonusTimer = (1f - level.bonusSpawnTimeCurve.Evaluate (level.difficultyFactor)) * level.bonusSpawnTime;
			}
		}

		/// <summary>
		/// Weighted pick: sums the integer chance values, scales a random value by the sum, then
		/// drops entries from the end while the running sum stays above that target. With chances 1
		/// and 3 and a random value of 0.5, the target is 2. The sum falls from 4 to 1, so the
		/// entry weighted 3 is returned; a value of 0.1 gives 0.4 and returns the first entry.
		/// </summary>
		internal static Building ChanceOfBuilding (IList<Building> args)
		{
			int count = args.Count;
			int chancesSum = 0;
			for (int i = 0; i < count; i++) {
				chancesSum += args [i].chance;
			}
			float result = UnityEngine.Random.value * chancesSum;
			while (chancesSum > result || chancesSum == result && result > 0) {
				chancesSum -= args [count - 1].chance;
				count--;
			}
			return args [count];
		}

		/// <summary>
		/// Same weighted pick as ChanceOfBuilding, over light prefabs.
		/// </summary>
		internal static StreetLight ChanceOfLight (IList<StreetLight> args)
		{
			int count = args.Count;
			int chancesSum = 0;
			for (int i = 0; i < count; i++) {
				chancesSum += args [i].chance;
			}
			float result = UnityEngine.Random.value * chancesSum;
			while (chancesSum > result || chancesSum == result && result > 0) {
				chancesSum -= args [count - 1].chance;
				count--;
			}
			return args [count];
		}

		/// <summary>
		/// Same weighted pick, but a full-road result is swapped for the first list entry.
		/// </summary>
		internal static StreetLight ChanceOfLightWithoutBanner (IList<StreetLight> args)
		{
			int count = args.Count;
			int chancesSum = 0;
			for (int i = 0; i < count; i++) {
				chancesSum += args [i].chance;
			}
			float result = UnityEngine.Random.value * chancesSum;
			while (chancesSum > result || chancesSum == result && result > 0) {
				chancesSum -= args [count - 1].chance;
				count--;
			}
			if (args [count].isFullRoad) {
				return args [0];
			}
			return args [count];
		}

		/// <summary>
		/// Same weighted pick, over small-object prefabs.
		/// </summary>
		internal static SmallObject ChanceOfSmallObject (IList<SmallObject> args)
		{
			int count = args.Count;
			int chancesSum = 0;
			for (int i = 0; i < count; i++) {
				chancesSum += args [i].chance;
			}
			float result = UnityEngine.Random.value * chancesSum;
			while (chancesSum > result || chancesSum == result && result > 0) {
				chancesSum -= args [count - 1].chance;
				count--;
			}
			return args [count];
		}
	}
}
