/*
 * Pooled roadside light that the player's truck either knocks over or crashes into. ResetAmbient
 * removes physics and colliders, parks the object far from the road and enqueues it in
 * LevelManager's per-prefab cache. ReuseAmbient lays it out again for the left or right side by
 * copying its prefab's transforms, mirrored for the right side. EnableColliders registers each
 * collider in LevelManager.colliderObjects, the map that OnCollisionEnter and other objects use to
 * find a collider's IPhysical owner. A player hit either knocks the light down, adding score and a
 * Rigidbody, or ends the game, depending on isHeavy and the active skills or bonuses.
 */
using Alnolix.Unity.Core;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using FreakTruck.Base;

using Random = UnityEngine.Random;

namespace FreakTruck
{
	public class StreetLight : SkinnedAmbient, IPhysical
	{
		[SerializeField]
		internal int chance = 100;

		[SerializeField]
		internal BoxCollider[] colliders;

		[SerializeField]
		internal Transform[] collidersTransforms;

		[SerializeField]
		internal Transform corpusTransform;

		[SerializeField]
		internal Transform warningSign;

		[SerializeField]
		internal DelayEffect damageEffectPref;

		[SerializeField]
		internal Vector3 damageEffectOffset;

		[SerializeField]
		internal bool isFullRoad;

		[SerializeField]
		internal float scoreBonus = 2;

		[SerializeField]
		internal bool isHeavy = true;

		/// <summary>
		/// Serialized but hidden in the inspector, and read through the virtual GameTags property,
		/// which subclasses may override.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected GameTag gameTags;
		protected List<string> gameTagStrings = new List<string>();
		protected List<string> internalCombo = new List<string>();
		protected List<string> externalCombo = new List<string>();

		/// <summary>
		/// Holds the untouched layout that ReuseAmbient copies from, and is also the key of the
		/// pool queue this instance returns to.
		/// </summary>
		internal StreetLight prefab;

		/// <summary>
		/// Chooses between the plain and mirrored layout in ReuseAmbient, and the direction in
		/// which AddRigidBody shifts the damage effect.
		/// </summary>
		internal bool leftSide;

		internal Rigidbody rigBody;
		/// <summary>
		/// Set by AddRigidBody; while it is true the light counts as knocked down, and further
		/// player hits give no score and cannot end the game.
		/// </summary>
		internal bool hasRigBody;
		protected bool collidersEnabled;

		internal override void ResetAmbient()
		{
			// An inactive light is taken to be pooled already, so it is not enqueued a second
			// time.
			if (!IsActive)
				return;

			base.ResetAmbient();

			if (hasRigBody)
			{
				// The Rigidbody is destroyed rather than reset, so a reused light stands still
				// until a hit adds a new one.
				Destroy(rigBody);
			}
			
			hasRigBody = false;

			DisableColliders();

			// Parks the pooled object far from the play area, detached from its road parent.
			SelfTransform.position = new Vector3(0, 0, -1000);
			SelfTransform.SetParent(null);
			LevelManager.Current.RemoveScoreObject(gameObject);

			Queue<StreetLight> trafficLightQueue;
			// One queue per prefab, created the first time an instance of that prefab is returned.
			if (!LevelManager.Current.cachedStreetLights.TryGetValue(prefab, out trafficLightQueue))
			{
				trafficLightQueue = new Queue<StreetLight>();
				LevelManager.Current.cachedStreetLights.Add(prefab, trafficLightQueue);
			}
			trafficLightQueue.Enqueue(this);
		}

		internal override void ReuseAmbient()
		{
			base.ReuseAmbient();

			// Right-side lights are the prefab mirrored on x. Values are read from the prefab and
			// not from this instance, so repeated reuse never flips twice: a prefab collider
			// center x of 0.5 becomes -0.5 on the right and 0.5 on the left.
			if (!leftSide)
			{
				Vector3 newScale = prefab.corpusTransform.localScale;
				newScale.x *= -1;
				corpusTransform.localScale = newScale;
				Vector3 pos = prefab.corpusTransform.localPosition;
				pos.x *= -1;
				corpusTransform.localPosition = pos;

				// colliders, collidersTransforms and the prefab's two arrays are indexed together,
				// so they must line up entry for entry.
				for (int i = 0; i < colliders.Length; i++)
				{
					Vector3 colliderCenter = prefab.colliders[i].center;
					colliderCenter.x *= -1;
					colliders[i].center = colliderCenter;

					pos = prefab.collidersTransforms[i].localPosition;
					pos.x *= -1;
					collidersTransforms[i].localPosition = pos;
				}

				warningSign.eulerAngles = new Vector3(0, 180, 0);
			}
			else
			{
				corpusTransform.localScale = prefab.corpusTransform.localScale;
				corpusTransform.localPosition = prefab.corpusTransform.localPosition;

				for (int i = 0; i < colliders.Length; i++)
				{
					colliders[i].center = prefab.colliders[i].center;

					collidersTransforms[i].localPosition = prefab.collidersTransforms[i].localPosition;
				}

				warningSign.eulerAngles = new Vector3(0, 0, 0);
			}
			
			// The warning sign starts hidden on every reuse.
			warningSign.gameObject.SetActive(false);
		}

		#region IPhysical implementation

		/// <summary>
		/// The explicit interface members forward to the internal virtual members below, so
		/// subclasses change behaviour by overriding those.
		/// </summary>
		PhysicalObjectType IPhysical.ObjectType { get { return ObjectType; } }

		float IPhysical.ScoreBonus { get { return scoreBonus; } }
		bool IPhysical.ComboEnabled { get { return ComboEnabled; } }
		GameTag IPhysical.GameTags { get { return GameTags; } }
		List<string> IPhysical.GameTagStrings { get { return GameTagStrings; } }
		List<string> IPhysical.InternalCombo { get { return InternalCombo; } set { InternalCombo = value; } }
		List<string> IPhysical.ExternalCombo { get { return ExternalCombo; } set { ExternalCombo = value; } }
		bool IPhysical.CheckCombo(IPhysical otherObject) { return CheckCombo(otherObject); }

		bool IPhysical.CollidersEnabled { get{ return CollidersEnabled; } }

		void IPhysical.DisableColliders()
		{
			DisableColliders();
		}
		void IPhysical.EnableColliders()
		{
			EnableColliders();
		}
		TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
		{
			// Every hit on a light counts as a body hit, whatever the collider or contact.
			return TypeElement.Body;
		}
		void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{
			OnStartCollision(thisCollider, otherCollider, point, normal, impule, otherObject);
		}

		#endregion

		internal virtual PhysicalObjectType ObjectType { get { return PhysicalObjectType.StreetLight; } }

		internal virtual bool ComboEnabled { get { return false; } }

		internal virtual GameTag GameTags { get { return gameTags; } }

		internal virtual List<string> GameTagStrings { get { return gameTagStrings; } }

		internal virtual List<string> InternalCombo { get { return internalCombo; } set { internalCombo = value; } }

		internal virtual List<string> ExternalCombo { get { return externalCombo; } set { externalCombo = value; } }

		internal virtual bool CheckCombo(IPhysical otherObject)
		{
			return false;
		}

		internal virtual bool CollidersEnabled { get{ return collidersEnabled; } }

		/// <summary>
		/// Each collider is disabled and removed from colliderObjects, so collision lookups no
		/// longer resolve it to this light.
		/// </summary>
		public virtual void DisableColliders()
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				colliders[i].enabled = false;
				LevelManager.Current.colliderObjects.Remove(colliders[i].gameObject);
			}

			collidersEnabled = false;
		}

		/// <summary>
		/// Counterpart of DisableColliders: each collider is enabled and registered in
		/// colliderObjects with this light as its owner.
		/// </summary>
		public virtual void EnableColliders()
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				colliders[i].enabled = true;
				LevelManager.Current.colliderObjects.Add(colliders[i].gameObject, this);
			}

			collidersEnabled = true;
		}

		/// <summary>
		/// Turns the standing light into a falling body only once; later calls do nothing while
		/// hasRigBody is set.
		/// </summary>
		internal void AddRigidBody()
		{
			if (!hasRigBody)
			{
				warningSign.gameObject.SetActive(false);

				hasRigBody = true;

				rigBody = gameObject.AddComponent<Rigidbody>();

				rigBody.mass = 100;
				rigBody.interpolation = RigidbodyInterpolation.Interpolate;

				// A sleep threshold of zero keeps the body from being put to sleep while it
				// tumbles.
				rigBody.sleepThreshold = 0;

				// The damage effect is raised by the offset's y and moved by its x toward +x for a
				// left-side light and toward -x for a right-side one.
				Vector3 effectPos = SelfTransform.position;
				effectPos.y += damageEffectOffset.y;
				if (leftSide)
				{
					effectPos.x += damageEffectOffset.x;
					LevelManager.Current.ShowDelayEffect(damageEffectPref, effectPos);
				}
				else
				{
					effectPos.x -= damageEffectOffset.x;
					LevelManager.Current.ShowDelayEffect(damageEffectPref, effectPos);
				}
			}
		}

		internal void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{
			// Only contacts with objects whose type has the Player flag are handled.
			if ((otherObject.ObjectType & PhysicalObjectType.Player) != 0)
			{
				#region for statistic
				if (LevelManager.Current.freeMode)
				{
					foreach (var dm in LevelManager.dailyMissions)
					{
						// The second argument tells missions whether the light was still standing
						// when it was hit.
						dm.OnPlayerCollisionStreetLight(this, !hasRigBody);
					}
				}
				else
				{
					LevelManager.campaignMission.OnPlayerCollisionStreetLight(this, !hasRigBody);
				}
				#endregion

				PlayerVehicle playerVeh = LevelManager.Current.player;

				// An active expander collider absorbs the hit: the expander is switched off and
				// the light is left as it is.
				if (playerVeh.expanderCollider.gameObject.activeSelf)
				{
					playerVeh.expanderCollider.gameObject.SetActive(false);
				}
				else if (!isHeavy || DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null || LevelManager.Current.IsScriptScene)
				{
					// This branch is reached when the light is not heavy, a dash, shell or grow
					// effect is running, or a scripted scene is playing; a light already knocked
					// down gives nothing more.
					if (!hasRigBody)
					{
						// The score scales with the player's multiplier: a scoreBonus of 2 with a
						// roadSignMoneyMultiply of 1.5 gives 3.
						float score = scoreBonus * LevelManager.Current.player.roadSignMoneyMultiply;

						LevelManager.Current.AddScoreObject(gameObject, score, false);

						LevelManager.Current.AddPlayerScores(score, Color.white, point, false);

						AddRigidBody();
						// The hit point is converted to the light's local space, so its x sets the
						// sideways push in ApplyStrikeForce.
						ApplyStrikeForce(SelfTransform.InverseTransformPoint(point));

						LevelManager.Current.ShakeCamera();

						// A contact normal with an absolute x under 0.2 counts as a head-on hit
						// and shows the general clash effect; a more sideways normal shows the
						// effect at the contact point.
						if (Mathf.Abs(normal.x) < 0.2f)
						{
							LevelManager.Current.ShowPlayerClashEffect();
						}
						else
						{
							LevelManager.Current.ShowPlayerClashEffect(point);
						}

						// Missions receive the used bonus and skill only while one of the three
						// effects is active; a scripted scene on its own reports nulls.
						if (DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null)
						{
                            #region for statistic
                            if (LevelManager.Current.freeMode)
                            {
	                            foreach (var dm in LevelManager.dailyMissions)
	                            {
		                            dm.OnDestroyStreetLight(this, playerVeh, BaseBonus.usedBonus, BaseSkill.usedSkill);
	                            }
                            }
                            else
                            {
	                            LevelManager.campaignMission.OnDestroyStreetLight(this, playerVeh, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                            #endregion
                        }
                        else
						{
                            #region for statistic
                            if (LevelManager.Current.freeMode)
                            {
	                            foreach (var dm in LevelManager.dailyMissions)
	                            {
		                            dm.OnDestroyStreetLight(this, playerVeh, null, null);
	                            }
                            }
                            else
                            {
	                            LevelManager.campaignMission.OnDestroyStreetLight(this, playerVeh, null, null);
                            }
                            #endregion
                        }
					}
				}
				else
				{
					// A heavy light that is still standing, hit with no protecting effect, ends
					// the run.
					if (!hasRigBody)
					{
						LevelManager.Current.BeginAction(LevelManager.Current.GameOver(false));
					}
				}
			}
		}

		void OnCollisionEnter(Collision coll)
		{
			// Only the last contact point of the collision is used.
			ContactPoint point = coll.contacts[coll.contacts.Length - 1];

			Collider otherCollider = point.otherCollider;
			if (LevelManager.Current.colliderObjects.ContainsKey(otherCollider.gameObject))
			{
				IPhysical otherObject = LevelManager.Current.colliderObjects[otherCollider.gameObject];
				// Collisions are forwarded only to registered objects flagged NotAmbient, with the
				// roles swapped: the other object receives its own collider first and this light
				// as the other party.
				if ((otherObject.ObjectType & PhysicalObjectType.NotAmbient) != 0)
				{
					otherObject.OnStartCollision(otherCollider, point.thisCollider, point.point, point.normal, coll.impulse, this);
				}
			}
		}
		
		private void ApplyStrikeForce(Vector3 point)
		{
			// Sleeping the body and zeroing its velocity makes every strike start from rest.
			rigBody.Sleep();
			rigBody.velocity = Vector3.zero;
			// Sideways force is 400 per local unit of hit offset, so a hit at local x 0.5 gives
			// 200. Upward force is 500 times a random 0.75 to 1.25, giving 375 to 625. Forward
			// force is 100 times the level's speed multiplier.
			rigBody.AddForce(new Vector3(point.x * 400, 500 * Random.Range(0.75f, 1.25f), LevelManager.Current.speedMultiplier *  100), ForceMode.Impulse);
			
			Vector3 angularVelocity = rigBody.angularVelocity;
			// Adds a random spin of up to plus or minus 50000 about y and a fixed -50000 about x.
			angularVelocity.y += Random.Range(-1f, 1f) * 50000;
			angularVelocity.x -= 50000;
			rigBody.angularVelocity = angularVelocity;
		}
	}
}
