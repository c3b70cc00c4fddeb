/*
 * Defines the diamond bonus kit. It is always created already opened and gives a fixed 500000
 * money, no spanners, and addons chosen by a weighted random pick. GetFullAddons is a coroutine:
 * it waits through GameManager for a rare-addon search and takes one pick from it, then does the
 * same with a premium search. In total it appends up to two items to the caller's list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using FreakTruck.Base;

namespace FreakTruck.Base
{
    [Serializable()]
    public class DiamondBonusKit : BaseBonusKit
    {
        /// <summary>
        /// Unlike GoldBonusKit.GenerateKit, which takes an open flag, this always creates an opened
        /// kit.
        /// </summary>
        public static DiamondBonusKit GenerateKit()
        {
            return new DiamondBonusKit()
                {
                    isOpened = true
                };
        }

        public override BonusKitType KitType
        {
            get
            {
                return BonusKitType.Diamond;
            }
        }

        public override int GetMoney()
        {
            return 500000;
        }

        public override int GetSpanners()
        {
            return 0;
        }

        public override IEnumerator GetFullAddons(List<CarItemsInfo.SearchAddonData> items)
        {      
            var addonsList = new List<CarItemsInfo.SearchAddonData>();
            yield return GameManager.Current.BeginAction(BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare));
            // Makes one rare pick. The loop also stops early if the search found nothing, and each
            // pick is removed so a larger count would not repeat an item.
            var rareCount = 1;
            for(int i = 0; i < rareCount; i++)
            {                       
                if(addonsList.Count == 0)
                    break;

                var randomIndex = BaseAddon.ChanceOfKitAddon(addonsList);
                var reward = addonsList[randomIndex];
                items.Add(reward);
                addonsList.RemoveAt(randomIndex);      
            }

            addonsList = new List<CarItemsInfo.SearchAddonData>();
            yield return GameManager.Current.BeginAction(BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Premium));
            // If there are no premium candidates the coroutine ends, leaving only the rare pick,
            // if any, in items.
            if(addonsList.Count == 0)
                yield break;

            var premiumIndex = BaseAddon.ChanceOfKitAddon(addonsList);
            var premiumReward = addonsList[premiumIndex];
            items.Add(premiumReward);
            addonsList.RemoveAt(premiumIndex);
        }
    }
}
