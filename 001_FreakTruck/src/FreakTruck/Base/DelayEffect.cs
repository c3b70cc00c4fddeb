/*
 * Pooled visual and sound effect that runs for lifeTime seconds, optionally tracking another
 * reusable object, then returns itself to the level's cache. ReuseEffect starts the particles,
 * plays the audio when effects volume is above zero, registers in spawnedEffects and starts the
 * DelayDisable countdown. ResetEffect stops everything, parks the object far away, unregisters it
 * and enqueues it under its prefab in cachedEffects, so prefab must be set before the first reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alnolix.Unity.Core;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	public class DelayEffect : Alnolix.Unity.Core.BaseObject, IReusable {

		[SerializeField]internal ParticleSystem[] particles;
		[SerializeField]protected AudioSource audio;
		[SerializeField]protected float lifeTime;

		internal DelayEffect prefab;

		protected IReusable followObject;
		protected Transform followTransform;
		/// <summary>
		/// SpawnCount of the followed object when following started; once that object is recycled,
		/// the counts differ and following stops.
		/// </summary>
		protected int followSpawnCount;

		protected int spawnCount;
		bool isActive;

		protected IEnumerator delayDisableAction;

		protected override void Awake ()
		{
			base.Awake ();

			if (audio != null) {
				audio.playOnAwake = false;
				audio.Stop ();
			}
		}

		internal void SetFollowObject(IReusable objReusable, Transform objTransform)
		{
			followObject = objReusable;
			followTransform = objTransform;
			// objReusable must be non-null, because its SpawnCount is read here.
			followSpawnCount = followObject.SpawnCount;
		}

		#region IReusable implementation

		bool IReusable.IsActive {
			get {
				return IsActive;
			}
		}

		int IReusable.SpawnCount {
			get {
				return SpawnCount;
			}
		}

		void IReusable.Reset ()
		{
			ResetEffect ();
		}
		void IReusable.Reuse ()
		{
			ReuseEffect ();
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

		internal virtual void ResetEffect()
		{
			isActive = false;
			spawnCount++;

			// Stops the countdown when the reset comes from outside, so it cannot reset the effect
			// a second time later.
			if (delayDisableAction != null) {
				EndAction (delayDisableAction);
				delayDisableAction = null;
			}

			foreach (var p in particles)
				p.Stop();

			followObject = null;
			followTransform = null;

			// Parks the pooled object far along negative z until it is reused.
			SelfTransform.position = new Vector3(0, 0, -1000f);
			LevelManager.Current.spawnedEffects.Remove(this);

			CacheEffect();
		}
		internal virtual void ReuseEffect()
		{
			isActive = true;

			foreach (var p in particles)
				p.Play();

			// With effects volume at zero, the audio source is disabled instead of played.
			if (audio != null) {
				if (GameManager.EffectsVolume > 0f) {
					audio.enabled = true;
					GameManager.Current.PlaySoundEffect (audio, audio.clip, 1f, Random.Range(0.95f, 1.05f));
				} else {
					audio.enabled = false;
				}
			}

			LevelManager.Current.spawnedEffects.Add(this);

			delayDisableAction = BeginAction(DelayDisable());
		}
		protected virtual void CacheEffect()
		{
			Queue<DelayEffect> queue;

			// A queue is created the first time each prefab is cached.
			if (!LevelManager.Current.cachedEffects.TryGetValue(prefab, out queue))
			{
				queue = new Queue<DelayEffect>();
				LevelManager.Current.cachedEffects.Add(prefab, queue);
			}

			queue.Enqueue(this);
		}
		protected virtual IEnumerator DelayDisable()
		{
			float lifeTimer = 0;
			while (lifeTimer < lifeTime) {
				// lifeTimer counts scaled time, so slow motion lengthens the real lifetime:
				// lifeTime 2 at timeScale 0.5 lasts about 4 real seconds.
				if (followObject != null && followSpawnCount == followObject.SpawnCount) {
					SelfTransform.position = followTransform.position;
				}
				lifeTimer += Time.deltaTime;

				yield return null;
			}

			// Cleared first, so ResetEffect does not try to end the coroutine that is calling it.
			delayDisableAction = null;

			ResetEffect ();
		}
	}
}
