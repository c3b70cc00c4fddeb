/*
 * Runs one pooled pedestrian on the road. ReuseHuman takes it from LevelManager's per-prefab
 * queue, gives it a shared material, starts it walking and registers it. ResetHuman undoes all of
 * that and queues it again. UpdateAI walks the human until it is hit, then scores high flights,
 * places its blob shadow on the curved world and slows animation with distance. OnCollisionEnter
 * and OnStartCollision add a Rigidbody, award score and combos, start timed coroutines and pass
 * damage to OnHealthChange. The flags damaged, destroyed and hasRigBody and the stored coroutines
 * are the state that ResetHuman must clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VacuumShaders.CurvedWorld;
using Alnolix.Unity.Core;
using FreakTruck.Base;

namespace FreakTruck
{
	public class AIHuman : BaseHuman, IPhysical
	{
		#region Variables

		// prefab var
		public Renderer[] selfRenderer;
		public SkinnedAmbient.ColorScheme[] coloredTextures;
		public AnimationController animController;
		public Transform corpusTransform;
		public DelayEffect splatPrefab;
		public DelayEffect bloodPrefab;
		public AudioSource screamSrc;
		public AudioClip[] screams;
		public AudioClip[] panics;
		public Transform blobShadowTransform;
		public Projector blobShadowProjector;
		public int chance = 100;
		public Vector3 blobShadowPosition = new Vector3(0f, 0.645f, 0f);
		public float blobShadowFarFactor = 4.65f;

		// cached vars
		internal AIHuman prefab;
		internal Rigidbody rigBody;
		/// <summary>
		/// Other objects this human has already scored a combo with, so each pair is counted once
		/// per life.
		/// </summary>
		internal HashSet<IPhysical> comboCheckedObjects = new HashSet<IPhysical>();
		internal bool hasRigBody;
		internal bool damaged;
		internal bool destroyed;
		internal bool moveTowards;
		internal bool isPanic;
		internal bool hightFlyChecked;

		// protected vars
		protected LevelManager levelManager;
		protected float moveSpeed;
		protected float updateShadowTimer;
		protected float updateShadowIntreval;
		protected float updateShadowDistance = 40f;
		protected float updateShadowOffset = 40f;

		protected Vector3 shadowPos;
		protected Vector3 startRunPosition;
		protected Vector3 endRunPosition;
		protected float runDistance;
		/// <summary>
		/// Starts at or above 1 so that the first rigid-body move picks a new run target at once.
		/// </summary>
		protected float runTimer = 100000f;
		protected float runTime;

		/// <summary>
		/// Running coroutines are kept so that ResetHuman can end them before the human goes back
		/// to the pool.
		/// </summary>
		protected IEnumerator destroyDelay;
		protected IEnumerator ignoreCollision;
		protected bool ignorePlayer;
		protected IEnumerator ignorePlayerCollision;

		#endregion

		protected override void Awake()
		{
			base.Awake();

			levelManager = LevelManager.Current;
		}

		internal override void ResetHuman()
		{
			// The guard stops a human that is already pooled from being queued twice.
			if (!IsActive)
				return;

			base.ResetHuman();

			if (destroyDelay != null)
			{
				EndAction(destroyDelay);
				destroyDelay = null;
			}

			if (ignoreCollision != null)
			{
				EndAction(ignoreCollision);
				ignoreCollision = null;
			}

			if (ignorePlayer)
			{
				EndAction(ignorePlayerCollision);
				ignorePlayerCollision = null;
				ignorePlayer = false;

				IgnorePlayerColliders(false);
			}

			// The Rigidbody is added at runtime, so it is destroyed here and the human walks
			// kinematically again after reuse.
			if (hasRigBody)
				Destroy(rigBody);

			DisableColliders();
			comboCheckedObjects.Clear();
			internalCombo.Clear();
			externalCombo.Clear();
			animController.IsPlaying = false;

			// The human is parked far off the road while it waits in the pool.
			SelfTransform.position = new Vector3(0f, 0f, -1000f);

			levelManager.spawnedHumans.Remove(this);
			levelManager.spawnedHumansDict.Remove(this);
			levelManager.RemoveScoreObject(gameObject);

			baseHealth = prefab.baseHealth;
			hasRigBody = false;
			damaged = false;
			destroyed = false;
			moveTowards = false;
			isPanic = false;
			hightFlyChecked = false;
			// At 1, the next rigid-body movement picks a fresh run target instead of lerping along
			// an old path.
			runTimer = 1f;

			Queue<AIHuman> queue;

			if (!levelManager.cachedHumans.TryGetValue(prefab, out queue))
			{
				queue = new Queue<AIHuman>();
				levelManager.cachedHumans.Add(prefab, queue);
			}

			queue.Enqueue(this);
		}

		internal override void ReuseHuman()
		{
			if (IsActive)
				return;

			base.ReuseHuman();

			SetTowards();

			if (coloredTextures != null && coloredTextures.Length > 0)
			{
				var curTexture = coloredTextures[Random.Range(0, coloredTextures.Length)].texture;
				Material material;

				// Materials are cached per texture in LevelManager, so every human with the same
				// texture shares one material instead of creating one on each reuse.
				if (!levelManager.cachedMaterials.TryGetValue(curTexture, out material))
				{
					material = new Material(levelManager.defMaterial);
					material.mainTexture = curTexture;
					levelManager.cachedMaterials.Add(curTexture, material);
				}

				foreach (var rnd in selfRenderer)
					rnd.material = material;
			}

			StartWalkAnimation();
			EnableColliders();
			UpdateBlobShadow(SelfTransform.position, levelManager.curvedWorldController);
			levelManager.spawnedHumans.Add(this);
			levelManager.spawnedHumansDict.Add(this, this);
		}

		protected virtual void SetTowards()
		{
			if (moveTowards)
			{
				SelfTransform.eulerAngles = new Vector3(0f, 0f, 0f);
				moveTowards = true;
			}
			else
			{
				SelfTransform.eulerAngles = new Vector3(0f, 180f, 0f);
			}

			SelfTransform.SetParent(levelManager.humansContainer);
		}

		internal void StartWalkAnimation()
		{
			animController.SetNormalizedTime(walkAnimName, 0f);
			animController.Speed = walkAnimSpeed;
			animController.IsLoop = true;
			animController.IsPlaying = true;

			moveSpeed = walkSpeed;
		}

		internal virtual void StartPanicAnimation()
		{
			isPanic = true;
			runTimer = 100000f;

			animController.SetNormalizedTime(panicAnimName, 0f);
			animController.Speed = panicAnimSpeed;
			animController.IsLoop = true;
			animController.IsPlaying = true;

			moveSpeed = panicSpeed;

			if (!levelManager.isGameOver && panics.Length > 0)
				GameManager.Current.PlaySoundEffect(screamSrc, panics[Random.Range(0, panics.Length)], 1f, Random.Range(0.9f, 1.05f));

			// Panic adds a Rigidbody frozen on all axes; OnStartCollision releases the constraints
			// on the first impact.
			if (!hasRigBody)
			{
				AddRigidBody();
				rigBody.constraints = RigidbodyConstraints.FreezeAll;
			}
		}

		public void UpdateBlobShadow(Vector3 selfPos, CurvedWorld_Controller curvedWorldController)
		{
			var point = selfPos + blobShadowPosition;
			// The point is bent with the curved world so the shadow lines up with the bent mesh,
			// but the unbent height is kept.
			var newPosition = curvedWorldController.TransformPoint(point, BEND_TYPE.ClassicRunner_X_Positive);
			newPosition.y = point.y;
			shadowPos = newPosition;
		}

		public override void OnUpdate()
		{
		}

		protected void UpdateRunPosition()
		{
			runTimer = 0f;
			startRunPosition = endRunPosition = SelfTransform.position;
			endRunPosition.z += Random.Range(-5f, 5f);
			endRunPosition.x = Random.Range(-1.3f, 1.3f);

			runDistance = Vector3.Distance(startRunPosition, endRunPosition);
			// runTimer goes from 0 to 1, so the leg takes runDistance / panicSpeed seconds. For
			// example, a distance of 4 at a panic speed of 8 gives runTime 2 and lasts 0.5 s.
			runTime = panicSpeed / runDistance;
			SelfTransform.LookAt(endRunPosition);
		}

		protected virtual void UpdateMove()
		{
			// Without a Rigidbody the human walks straight along world z. With one (panic or after
			// a hit) it lerps between random points across the road.
			if (!hasRigBody)
			{
				if (moveTowards)
					SelfTransform.Translate(Vector3.forward * (moveSpeed * Time.deltaTime), Space.World);
				else
					SelfTransform.Translate(Vector3.back * (moveSpeed * Time.deltaTime), Space.World);
			}
			else
			{
				if (runTimer >= 1f)
					UpdateRunPosition();
				else
				{
					runTimer += runTime * Time.deltaTime;
					SelfTransform.position = Vector3.Lerp(startRunPosition, endRunPosition, runTimer);
				}
			}
		}

		public virtual void UpdateAI()
		{
			if (!damaged)
			{
				UpdateMove();
			}
			else
			{
				// After a hit, the human is scored once for rising above the height stored in
				// highFlyCar.Key.
				if (!hightFlyChecked)
				{
					float pos = SelfTransform.position.y;
					var pairHightFlyCar = BaseCombo.highFlyCar;

					if (pos > pairHightFlyCar.Key)
					{
						float value = pairHightFlyCar.Value.ApplyCombo();
						levelManager.AddScoreObject(gameObject, value, true);
						levelManager.AddPlayerScores(value, Color.white, corpusTransform.position, true);

						hightFlyChecked = true;
					}
				}
			}

			UpdateBlobShadow(SelfTransform.position, levelManager.curvedWorldController);
			blobShadowTransform.rotation = Quaternion.identity;
			blobShadowTransform.position = shadowPos;

			var distance = SelfTransform.position.z - levelManager.playerPos.z;

			// Lerp clamps its factor to 0..1, so frames are shortest within 5 units of the player
			// and longest beyond 25. For example, a distance of 15 at timeSlowdown 1 gives factor
			// 0.5 and a length of 0.515.
			animController.FrameLength = Mathf.Lerp(0.03f, 1f, (distance * levelManager.timeSlowdown - 5f) / 20f);
			// Same scheme for the shadow update interval: 1/25 within 40 units and 1 beyond 80. A
			// distance of 60 gives 0.52.
			updateShadowIntreval = Mathf.Lerp(1f / 25f, 1f, (distance * levelManager.timeSlowdown - updateShadowOffset) / updateShadowDistance);

			if (destroyed)
				levelManager.humansToDestroy.Add(this);
			else
			{
				// A live human is removed once it is far enough behind the player, but not while
				// its post-hit death timer is pending.
				if (-distance > levelManager.backCarRemovePoint
				    && destroyDelay == null)
					levelManager.humansToDestroy.Add(this);
			}
		}

		public override void OnHealthChange(float health, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			base.OnHealthChange(health, from, usedBonus, usedSkill);

			// The destroyed flag makes statistics, effects and mission callbacks fire only once,
			// however many more hits arrive.
			if (baseHealth <= 0f && !destroyed)
			{
				foreach(var tag in gameTagSet)
					GameStatistic.AddDestroyedObject(tag, 1UL);

				destroyed = true;
				levelManager.ShowDelayEffect(splatPrefab, SelfTransform.position);
				levelManager.ShowDelayEffect(bloodPrefab, SelfTransform.position);

				if (LevelManager.Current.freeMode)
				{
					foreach (var mission in LevelManager.dailyMissions)
						mission.OnDestroyHuman(this, from, usedBonus, usedSkill);
				}
				else
					LevelManager.campaignMission.OnDestroyHuman(this, from, usedBonus, usedSkill);
			}
		}

		internal void AddRigidBody()
		{
			if (!hasRigBody)
			{
				hasRigBody = true;
				rigBody = gameObject.AddComponent<Rigidbody>();
				rigBody.mass = 10f;
				rigBody.interpolation = RigidbodyInterpolation.Interpolate;
				// A sleep threshold of zero keeps the body simulated even when it is almost at
				// rest.
				rigBody.sleepThreshold = 0f;
			}
		}

		internal override bool CheckCombo(IPhysical otherObject)
		{
			return !comboCheckedObjects.Contains(otherObject);
		}

		internal override void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
		{
			// Only the first impact releases constraints, gives the base score and applies the
			// knock-back. Later hits only add damage.
			bool firstImpact = !damaged;

			AddRigidBody();
			damaged = true;

			if (firstImpact)
				rigBody.constraints = RigidbodyConstraints.None;

			if (!levelManager.isGameOver && screams.Length > 0)
				GameManager.Current.PlaySoundEffect(screamSrc, screams[Random.Range(0, screams.Length)], 1f, Random.Range(0.9f, 1.05f));

			var force = impule.magnitude;

			// While destroyDelay is set, the remove-behind-player check in UpdateAI is skipped. A
			// later hit keeps the pending one, so the human dies 3 s after its first hit.
			if (destroyDelay == null)
				destroyDelay = BeginAction(DestroyDelay(3f));

			if ((otherObject.ObjectType & PhysicalObjectType.Player) > 0)
			{
				// While ignorePlayer is set, more player contacts are skipped entirely. The player
				// colliders are ignored for 0.5 s and all collisions are off for 0.2 s.
				if (!ignorePlayer)
				{
					if (LevelManager.Current.freeMode)
					{
						foreach (var mission in LevelManager.dailyMissions)
							mission.OnPlayerCollisionHuman(this, firstImpact);
					}
					else
						LevelManager.campaignMission.OnPlayerCollisionHuman(this, firstImpact);

					ignorePlayerCollision = BeginAction(IgnorePlayerCollision(0.5f));
					ignoreCollision = BeginAction(IgnoreCollision(0.2f));

					ApplyStrikeForce(SelfTransform.InverseTransformPoint(point));
					
					if (!firstImpact)
					{
						// When a skill or bonus is active, the used bonus and skill are passed on
						// so that missions can credit them.
						if (ExpanderSkill.current != null
							|| DashSkill.current != null
							|| ShellBonus.current != null
							|| GrowBonus.current != null
							|| ShrinkBonus.current != null)
							OnHealthChange(-LevelManager.defaultDamage, LevelManager.Current.player, BaseBonus.usedBonus, BaseSkill.usedSkill);
						else
							OnHealthChange(-LevelManager.defaultDamage, LevelManager.Current.player, null, null);
					}
					else
					{
						float addValue = scoreBonus * ScoresMultyply;
						levelManager.AddScoreObject(gameObject, addValue, false);
						levelManager.AddPlayerScores(addValue, Color.yellow, point, true);

						internalCombo.AddRange(gameTagStrings);
						externalCombo.AddRange(gameTagStrings);

						if (ExpanderSkill.current != null
							|| DashSkill.current != null
							|| ShellBonus.current != null
							|| GrowBonus.current != null
							|| ShrinkBonus.current != null)
							OnHealthChange(-37.5f, LevelManager.Current.player, BaseBonus.usedBonus, BaseSkill.usedSkill);
						else
							OnHealthChange(-37.5f, LevelManager.Current.player, null, null);

						// A first player hit also costs the player one point of health.
						levelManager.player.OnHealthChange(-1f, this, null, null);
					}

					ShowSplatEffect();
				}
			}
			else
			{
				// Damage grows with the impulse. An impulse of 400 deals twice defaultDamage.
				float damage = -LevelManager.defaultDamage * force / 200f;

				if (firstImpact)
				{
					// With the shrink bonus active, the base score is five times higher.
					float addValue = (ShrinkBonus.current == null ? scoreBonus : scoreBonus * 5f) * ScoresMultyply;

					levelManager.AddScoreObject(gameObject, addValue, false);

					// Both sides must accept the combo, and the pair is recorded so that it is not
					// counted again.
					if (otherObject.ComboEnabled && otherObject.CheckCombo(this) && CheckCombo(otherObject))
					{
						comboCheckedObjects.Add(otherObject);
						internalCombo.AddRange(gameTagStrings);

						otherObject.InternalCombo = BaseCombo.AddTagsToCombos(otherObject.InternalCombo, gameTagStrings);
						float comboValue = BaseCombo.CheckInternalCombo(otherObject.InternalCombo);
						levelManager.AddScoreObject(gameObject, comboValue, true);
						addValue += comboValue;

						externalCombo = BaseCombo.AddTagsToCombos(otherObject.ExternalCombo, gameTagStrings);
						comboValue = BaseCombo.CheckExternalCombo(externalCombo);
						levelManager.AddScoreObject(gameObject, comboValue, true);
						addValue += comboValue;
					}

					levelManager.AddPlayerScores(addValue, Color.white, point, true);

					ShowSplatEffect();
					ApplyCollisionForce(point, normal, force);
				}

				OnHealthChange(damage, otherObject, null, null);
			}
		}

		protected virtual float ScoresMultyply
		{
			get
			{
				return levelManager.player.humanMoneyMultiply;
			}
		}

		protected void OnCollisionEnter(Collision coll)
		{
			// Only the last contact point is used.
			var cont = coll.contacts[coll.contacts.Length - 1];
			var otherCollider = cont.otherCollider;

			if (levelManager.colliderObjects.ContainsKey(otherCollider.gameObject))
			{
				var phys = levelManager.colliderObjects[otherCollider.gameObject];

				if (damaged)
				{
					// A flying, damaged human passes the hit on to non-ambient objects, swapping
					// the collider arguments so that the receiver sees itself as this. Other
					// objects only damage the human, at half the rate of OnStartCollision (impulse
					// / 400).
					if ((phys.ObjectType & PhysicalObjectType.NotAmbient) > 0)
						phys.OnStartCollision(otherCollider, cont.thisCollider, cont.point, cont.normal, coll.impulse, this);
					else
					{
						var force = coll.impulse.magnitude;
						OnHealthChange(-LevelManager.defaultDamage * force / 400f, phys, null, null);
					}
				}
				else if ((phys.ObjectType & PhysicalObjectType.Vehicle) > 0)
				{
					OnStartCollision(cont.thisCollider, otherCollider, cont.point, cont.normal, coll.impulse, phys);
				}
			}
		}

		protected void ShowSplatEffect()
		{
			var delayEffect = levelManager.ShowDelayEffect(splatPrefab, SelfTransform.position);
			delayEffect.SetFollowObject(this, SelfTransform);

			delayEffect = levelManager.ShowDelayEffect(bloodPrefab, SelfTransform.position);
			delayEffect.SetFollowObject(this, SelfTransform);
		}

		protected virtual void ApplyCollisionForce(Vector3 point, Vector3 normal, float impactForce)
		{
			// The fixed upward component lifts the human off the road whatever the contact normal
			// is.
			normal.y = 0.3f;

			rigBody.AddForceAtPosition(normal * 100f, point, ForceMode.Impulse);
		}

		internal virtual void ApplyExplodeForce(Vector3 dir, Vector3 pos)
		{
			AddRigidBody();
			// The vertical push is twenty times the horizontal one, so explosions mainly launch
			// the human upward.
			rigBody.AddForceAtPosition(new Vector3(dir.x * 10f, dir.y * 200f, dir.z * 10f), pos);
			var angularVelocity = rigBody.angularVelocity;
			angularVelocity.y += Random.Range(-1f, 1f) * 100f;
			rigBody.angularVelocity = angularVelocity;
		}

		protected virtual void ApplyStrikeForce(Vector3 point)
		{
			// Earlier motion is cleared so that the strike force is not added to leftover
			// velocity.
			rigBody.Sleep();
			rigBody.velocity = Vector3.zero;

			point.x = SelfTransform.position.x - levelManager.playerPos.x;
			var speed = levelManager.speedMultiplier * 100f * levelManager.timeSlowdown;

			// The shrink bonus halves the vertical and forward base forces.
			if (ShrinkBonus.current != null)
				rigBody.AddForce(new Vector3(Random.Range(-1f, 1f) * 1000f, 1000f * Random.Range(0.75f, 1.25f), 4000f + speed));
			else
			{
				rigBody.AddForce(new Vector3(Random.Range(-1f, 1f) * 1000f, 2000f * Random.Range(0.75f, 1.25f), 8000f + speed));
			}

			var angularVelocity = rigBody.angularVelocity;
			angularVelocity.y += Random.Range(-1f, 1f) * 5000f;
			// A strong negative x spin makes the struck human tumble backward.
			angularVelocity.x -= 10000f;

			rigBody.angularVelocity = angularVelocity;
		}



		protected IEnumerator DestroyDelay(float ignorTime)
		{
			yield return ignorTime;

			destroyDelay = null;
			// The remaining health is dealt as damage, which drives OnHealthChange into its
			// destroyed branch. The field is cleared first so that a later reset does not end a
			// finished coroutine.
			OnHealthChange(-baseHealth, null, null, null);
		}

		protected IEnumerator IgnoreCollision(float ignoreTime)
		{
			rigBody.detectCollisions = false;
			yield return ignoreTime;

			// Collisions are turned back on only while a Rigidbody is recorded.
			if (hasRigBody)
				rigBody.detectCollisions = true;

			ignoreCollision = null;
		}

		protected IEnumerator IgnorePlayerCollision(float ignoreTime)
		{
			IgnorePlayerColliders(true);
			ignorePlayer = true;
			yield return ignoreTime;
			IgnorePlayerColliders(false);
			ignorePlayer = false;

			ignorePlayerCollision = null;
		}

		protected void IgnorePlayerColliders(bool ignore)
		{
			var player = levelManager.player;

			Physics.IgnoreCollision(corpusCollider, player.corpusCollider, ignore);
		}
	}
}
