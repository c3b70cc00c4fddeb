/*
 * Runs a kit bonus that plays an optional effect on the player, fills the bonus bar and ends one
 * frame later. The static current field blocks a second kit while one runs, and using a kit first
 * stops any running warp bonus.
 */
using System.Collections;
using UnityEngine;

namespace FreakTruck.Base
{
   [System.Serializable]
   public class KitBonus : BaseBonus
   {
      internal static KitBonus current;
      public DelayEffect skillEffect;
      public BonusKitType kitType;
      private float defSpeed;

      public KitBonus() { type = BonusType.SimpleKitBox; }

      public override void SetBonusLevel(float bonusLevel)
      {
         base.SetBonusLevel(bonusLevel);
      }

      public override bool TryUseBonus()
      {
         if (!base.TryUseBonus()) return false;

         // Only one kit runs at a time; StopBonus clears current so the next kit can start.
         if (current != null) return false;

         if (WarpBonus.current != null) WarpBonus.current.StopBonus();
         usedBonus = this;
         current = this;
         useBonusAction = LevelManager.Current.BeginAction(UseBonus());
         return true;
      }

      public override IEnumerator UseBonus()
      {
         StartBonusEffect();
         if (skillEffect != null)
         {
            DelayEffect effect = LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.player.bonusEffectPoint.position);
            // Parenting to the player makes the effect follow the truck.
            effect.SelfTransform.SetParent(LevelManager.Current.player.SelfTransform);
         }

         FillBonusBar(1, 1);
         // Waits one frame before StopBonus ends the kit.
         yield return null;
         StopBonus();
      }

      public override void StopBonus()
      {
         base.StopBonus();
         current = null;
      }
   }
}
