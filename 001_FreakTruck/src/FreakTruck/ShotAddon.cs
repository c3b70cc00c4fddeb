/*
 * Inspector data for a shooting addon: shot point, bullet prefab, effects, animation controller
 * and shot moment.
 */
using UnityEngine;

namespace FreakTruck
{
	public class ShotAddon : CustomAddon
	{
		public Transform shotPoint;
		public GameBullet shotBulletPref;
		public ParticleSystem[] shotEffect;
		public Alnolix.Unity.Core.AnimationController anim;
		public float animShotMoment;
	}
}
