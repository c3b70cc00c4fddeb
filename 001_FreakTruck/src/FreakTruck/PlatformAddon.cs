/*
 * Manages the bonus-box slots on a platform, where a null bonus marks a free slot. AddBonusBox
 * fills the first free slot and has the player show the box. TryCancelBonus picks the occupied
 * slot nearest a swipe position. It then either uses that bonus or reports its cancellation to the
 * missions, starts the player's cancel action and frees the slot. The warp methods swap slot
 * materials to a warp shader and later restore per-bonus materials from the level's shared cache.
 */
using FreakTruck.Base;
using Alnolix.Unity.Core;
using System;
using UnityEngine;

namespace FreakTruck
{
	public class PlatformAddon : BaseObject
	{
		public BonusPoint[] boxPoints;

		/// <summary>
		/// Fills slots in array order. Returns false without showing anything when every slot is
		/// occupied.
		/// </summary>
		internal bool AddBonusBox(BaseBonus bonus)
		{
			foreach (BonusPoint point in boxPoints)
			{
				if (point.bonus == null)
				{
					LevelManager.Current.player.AppleBonusBox(bonus, point.bonusBoxRenderer, point.bonusBoxGlow, point.bonusBoxTransform.gameObject);
					point.bonus = bonus;
					return true;
				}
			}
			return false;
		}

		internal void TryCancelBonus(bool cancel, Vector3 swipePos)
		{
			BonusPoint foundPoint = FindBoxPoint(swipePos);
			// Null means no slot holds a bonus, so the swipe does nothing.
			if (foundPoint != null)
			{
				if (!cancel)
				{
					// If the bonus cannot be used, the method returns early, so the slot keeps its
					// bonus and no action starts.
					if (!foundPoint.bonus.TryUseBonus())
					{
						return;
					}
				}
				else if (LevelManager.Current.freeMode)
				{
					// In free mode every daily mission is told of the cancel. Otherwise only the
					// campaign mission is told.
					foreach (var item in LevelManager.dailyMissions)
					{
						item.OnBonusCancel(foundPoint.bonus);
					}
				}
				else
				{
					LevelManager.campaignMission.OnBonusCancel(foundPoint.bonus);
				}
				LevelManager.Current.player.BeginAction(LevelManager.Current.player.CancelBonus(cancel, foundPoint.bonusBoxRenderer, foundPoint.bonusBoxTransform, foundPoint.bonusBoxTransform.gameObject));
				// Clearing the bonus lets AddBonusBox reuse this slot.
				foundPoint.bonus = null;
			}
		}

		private BonusPoint FindBoxPoint(Vector3 checkPos)
		{
			BonusPoint checkPoint = null;
			// Starting at float.MaxValue means the first occupied slot always wins. The strict
			// comparison keeps the earlier slot on ties.
			float distanse = float.MaxValue;
			foreach (var point in boxPoints)
			{
				if (point.bonus != null)
				{
					var dist = Vector3.Distance(checkPos, point.bonusBoxTransform.position);
					if (dist < distanse)
					{
						distanse = dist;
						checkPoint = point;
					}
				}
			}
			return checkPoint;
		}

		internal void SetWarpEnable(Shader warpShader)
		{
			foreach (var point in boxPoints)
			{
				// Every slot gets the warp shader, occupied or not.
				Material mat = new Material(point.bonusBoxRenderer.material);
				mat.shader = warpShader;
				point.bonusBoxRenderer.material = mat;
			}
		}

		internal void SetWarpDisable()
		{
			foreach (var point in boxPoints)
			{
				if (point.bonus != null)
				{
					Texture2D bonusTexture = point.bonus.bonusBoxTexture;

					Material mat;
					// The cache is keyed by texture, so slots with the same bonus texture share
					// one material. Free slots are skipped and keep the warp material.
					if (!LevelManager.Current.cachedMaterials.TryGetValue(bonusTexture, out mat))
					{
						mat = new Material(point.bonusBoxRenderer.material);
						mat.mainTexture = bonusTexture;
						LevelManager.Current.cachedMaterials.Add(bonusTexture, mat);
					}
					point.bonusBoxRenderer.material = mat;
				}
			}
		}

		[Serializable]
		public class BonusPoint
		{
			public Transform bonusBoxTransform;
			public Transform bonusEffectPoint;
			public Renderer bonusBoxRenderer;
			public ParticleSystem bonusBoxGlow;

			internal BaseBonus bonus;
		}
	}
}
