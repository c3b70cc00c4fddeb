/*
 * Base component for road vehicles that the level recycles and collides with. Awake hides the
 * doors collider, applies the level's default physic material to the corpus collider when a level
 * exists, and expands the gameTags flag value into a set of tags and a list of their strings.
 * IReusable and IPhysical are implemented explicitly, and each member forwards to an internal or
 * public virtual counterpart so subclasses change behaviour in one place. ResetVehicle and
 * ReuseVehicle flip the active flag for pooling, and EnableColliders and DisableColliders add the
 * corpus collider's object to, or remove it from, LevelManager.Current.colliderObjects, which
 * other code uses to map a hit GameObject back to its IPhysical.
 */
using System.Collections.Generic;
using UnityEngine;
using Alnolix.Unity.Core;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	public class BaseVehicle : BaseObject, IReusable, IPhysical
	{
		[SerializeField]protected float towardSpeed;
		[SerializeField]protected float backwardSpeed;

		[SerializeField]internal BaseSkin skin;
		[SerializeField]protected BaseAttachment[] Attachments;

		[SerializeField]internal BoxCollider corpusCollider;
		[SerializeField]internal BoxCollider doorsCollider;


		/// <summary>
		/// Raised by one on every ResetVehicle; holders such as DelayEffect save this value and
		/// compare it later to tell whether the vehicle was recycled meanwhile.
		/// </summary>
		protected int spawnCount;
		bool isActive;

		protected bool collidersEnabled;

		/// <summary>
		/// Flag combination, serialized but hidden in the inspector; Awake reads it once, so later
		/// changes to this field do not update the tag set or strings.
		/// </summary>
		[SerializeField][HideInInspector]protected GameTag gameTags = GameTag.Vehicle;

		[SerializeField]internal float scoreBonus = 5f;

		public float TowardSpeed
		{
			get
			{
				return towardSpeed;
			}
			set{
				towardSpeed = value;
			}
		}
		public float BackwardSpeed
		{
			get
			{
				return backwardSpeed;
			}
			set{
				backwardSpeed = value;
			}
		}

		protected HashSet<GameTag> gameTagSet = new HashSet<GameTag>();
		protected List<string> gameTagStrings = new List<string>();

		protected List<string> internalCombo = new List<string>();
		protected List<string> externalCombo = new List<string>();

		protected override void Awake()
		{
			base.Awake();
			// The doors collider starts inactive; only the corpus collider is live after Awake.
			doorsCollider.gameObject.SetActive(false);

			// Skipped when no level is loaded, leaving the collider's own material.
			if (LevelManager.Current != null)
				corpusCollider.material = LevelManager.Current.defPhysicMaterial;

			// Rebuilt here so each instance gets fresh collections instead of any serialized or
			// shared contents.
			gameTagStrings = new List<string>();
			gameTagSet = new HashSet<GameTag>();

			// A value is kept when all of its bits are set in gameTags; a member with value 0, if
			// the enum has one, passes this test for any gameTags.
			foreach(GameTag tag in System.Enum.GetValues(typeof(GameTag)))
			{
				if ((gameTags & tag) == tag)
				{
					gameTagStrings.Add(BaseCombo.tagToString[tag]);
					gameTagSet.Add(tag);
				}
			}
		}

		#region IReusable implementation

		bool IReusable.IsActive
		{
			get
			{
				return IsActive;
			}
		}
		int IReusable.SpawnCount
		{
			get
			{
				return SpawnCount;
			}
		}
		void IReusable.Reset()
		{
			ResetVehicle ();
		}
		void IReusable.Reuse()
		{
			ReuseVehicle ();
		}

		#endregion

		#region IPhysical implementation
		
		PhysicalObjectType IPhysical.ObjectType {
			get {
				return ObjectType;
			}
		}

		float IPhysical.ScoreBonus{
			get{
				return scoreBonus;
			}
		}

		bool IPhysical.ComboEnabled
		{
			get
			{
				return ComboEnabled;
			}
		}
		GameTag IPhysical.GameTags {
			get {
				return GameTags;
			}
		}

		List<string> IPhysical.GameTagStrings
		{
			get
			{
				return GameTagStrings;
			}
		}

		List<string> IPhysical.InternalCombo
		{
			get
			{
				return InternalCombo;
			}
			set
			{
				InternalCombo = value;
			}
		}
		List<string> IPhysical.ExternalCombo
		{
			get
			{
				return ExternalCombo;
			}
			set
			{
				ExternalCombo = value;
			}
		}
		bool IPhysical.CheckCombo(IPhysical otherObject)
		{
			return CheckCombo(otherObject);
		}
		void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{
			OnStartCollision(thisCollider, otherCollider, point, normal, impule, otherObject);
		}

		TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
		{
			return GetCollisionElement(thisCollider, point, normal);
		}

		bool IPhysical.CollidersEnabled
		{
			get
			{
				return CollidersEnabled;
			}
		}
		void IPhysical.DisableColliders()
		{
			DisableColliders();
		}
		void IPhysical.EnableColliders()
		{
			EnableColliders();
		}

		#endregion
		
		internal virtual bool IsActive
		{
			get
			{
				return isActive;
			}
		}

		internal virtual int SpawnCount
		{
			get
			{
				return spawnCount;
			}
		}

		internal virtual PhysicalObjectType ObjectType
		{
			get
			{
				return PhysicalObjectType.Vehicle;
			}
		}

		internal virtual bool ComboEnabled
		{
			get
			{
				return true;
			}
		}
		internal virtual GameTag GameTags
		{
			get
			{
				return gameTags;
			}
		}
		internal virtual HashSet<GameTag> GameTagList
		{
			get
			{
				return gameTagSet;
			}
		}
		internal virtual List<string> GameTagStrings
		{
			get
			{
				return gameTagStrings;
			}
		}
		internal virtual List<string> InternalCombo
		{
			get
			{
				return internalCombo;
			}
			set
			{
				internalCombo = value;
			}
		}
		internal virtual List<string> ExternalCombo
		{
			get
			{
				return externalCombo;
			}
			set
			{
				externalCombo = value;
			}
		}
		internal virtual bool CheckCombo(IPhysical otherObject)
		{
			return false;
		}

		internal virtual void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{

		}
		/// <summary>
		/// Maps a hit to a part of the vehicle: corpus hits use the contact normal in local space,
		/// any other collider is treated as the doors and uses the contact point.
		/// </summary>
		internal virtual TypeElement GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
		{
			if (thisCollider == corpusCollider)
			{
				// In local space, z runs along the vehicle and x across it. Example: local normal
				// (0.2, 0, -0.9) has |z| > |x| and z < 0, so BumperRear; (0.7, 0, 0.7) has equal
				// magnitudes, not greater, so Body.
				normal = SelfTransform.InverseTransformDirection(normal);

				if (Mathf.Abs(normal.z) > Mathf.Abs(normal.x))
				{
					if (normal.z < 0)
						return TypeElement.BumperRear;

					return TypeElement.BumperFront;
				}

				return TypeElement.Body;
			}
			else
			{
				// A point exactly on the centre line (x = 0) counts as the right door.
				point = SelfTransform.InverseTransformPoint(point);

				if (point.x < 0)
					return TypeElement.DoorLeft;

				return TypeElement.DoorRight;
			}
		}

		internal virtual bool CollidersEnabled
		{
			get
			{
				return collidersEnabled;
			}
		}


		/// <summary>
		/// Incrementing spawnCount invalidates every saved copy of the old value, so followers stop
		/// tracking this instance.
		/// </summary>
		internal virtual void ResetVehicle()
		{
			isActive = false;
			spawnCount++;
		}

		internal virtual void ReuseVehicle()
		{
			isActive = true;
		}

		/// <summary>
		/// Removes the registry entry and clears the flag; corpusCollider.enabled is left as it is.
		/// Requires LevelManager.Current to be set.
		/// </summary>
		public virtual void DisableColliders()
		{
			LevelManager.Current.colliderObjects.Remove(corpusCollider.gameObject);
			collidersEnabled = false;
		}

		/// <summary>
		/// Needs LevelManager.Current; after this call the corpus collider's GameObject resolves to
		/// this vehicle in colliderObjects.
		/// </summary>
		public virtual void EnableColliders()
		{
			corpusCollider.enabled = true;

			gameObject.SetActive(gameObject.activeSelf);

			LevelManager.Current.colliderObjects.Add(corpusCollider.gameObject, this);

			collidersEnabled = true;
		}
	}
}
