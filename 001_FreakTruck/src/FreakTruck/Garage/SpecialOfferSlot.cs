/*
 * Shows a timed special offer in the garage and sells it when clicked. DrawOffer fills in the
 * countdown, the current price and the price before the discount from a GameManager.SpecialOffer.
 * The click handler works from SpannersShop.currentOffer instead. The callback it hands to
 * BuyServiceItem adds spanners, money and generated crates to the player, refreshes the counters
 * of whichever scene manager exists, and plays a purchase sound.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Alnolix.Unity.Core;
using Alnolix.Sockets;
using FreakTruck.UI;
using FreakTruck.Base;
using FreakTruck.MainScene;

namespace FreakTruck.Garage
{
	public class SpecialOfferSlot : BaseGarageButton
	{
		/// <summary>
		/// Serialized date fields for the inspector; month, hours and minutes are range-limited,
		/// while year and days are not.
		/// </summary>
		[Serializable]
		public class SpecialOfferDate
        {
			public int year;
			[Range(1, 12)]
			public int month;
			public int days;
			[Range(0, 23)]
			public int hours;
			[Range(0, 59)]
			public int minutes;
        }

		[Serializable]
		public class SpecialCrates
        {
			public int amount;
			public BonusKitType type = BonusKitType.Diamond;
        }

		[Space]
		public FakeShadowedText timeField;
		public FakeShadowedText lastPriceField, newPriceField;

		protected override void Awake()
        {
			base.Awake();
			button.onClick.AddListener(OnClickSlot);
        }

		internal void DrawOffer(GameManager.SpecialOffer currentOffer)
        {
			// The remaining time is endDate minus the offer's own now field, not the device clock.
			timeField.SetText(FormatTime(currentOffer.endDate - currentOffer.now));
			newPriceField.SetText(currentOffer.price.ToString("N", CultureInfo.CurrentCulture) + " " + currentOffer.isoCurrencyCode);
			// The old price is recovered by dividing by the discount factor, e.g. price 4.99 with
			// discount 0.5 shows 9.98.
			lastPriceField.SetText((currentOffer.price / (decimal)currentOffer.discount).ToString("N", CultureInfo.CurrentCulture) + " " + currentOffer.isoCurrencyCode);
		}

		/// <summary>
		/// Picks the coarsest units that fit: 45 min 10 s gives "45m 10s", 5 h 3 min gives "5h 3m",
		/// and 2 d 4 h 1 min gives "2d 4h 1m".
		/// </summary>
		public static string FormatTime(TimeSpan span)
		{
			if (span.TotalHours < 1)
			{
				return span.Minutes + "m " + span.Seconds + "s";
			}

			if (span.Days < 1)
			{
				return span.Hours + "h " + span.Minutes + "m";
			}

			else
			{
				return span.Days + "d " + span.Hours + "h " + span.Minutes + "m";
			}
		}

		private void OnClickSlot()
		{
			if (SpannersShop.currentOffer == null)
				return;

			// The offer is held in a local so the callback grants the offer that was current at
			// click time, even if currentOffer is reassigned later.
			var specOffer = SpannersShop.currentOffer;
			GameManager.Current.BuyServiceItem(specOffer.serviceID, delegate {
				GameManager.ChangeSpannersAmount((ulong)specOffer.spanners);
				GameManager.ChangeMoneyAmount((ulong)specOffer.money);
				// Crates are read, extended with one generated kit per unit of each entry's
				// amount, then written back with SetPlayerCrates.
				var crates = GameManager.GetPlayerCrates();
				foreach (var crate in specOffer.crates)
				{
					for (int i = 0; i < crate.amount; i++)
					{
						crates[crate.type].Add(BaseBonusKit.GenerateKit(crate.type, true));
					}
				}
				GameManager.SetPlayerCrates(crates);

				// Only the first existing manager, in the order level, garage, main scene, is told
				// about the new money; spanners below follow the same order.
				if (LevelManager.Current != null)
				{
					LevelManager.Current.OnPlayerMoneyAdded(specOffer.money);
				}
				else if (GarageManager.Current != null)
				{
					GarageManager.Current.OnPlayerMoneyAdded(specOffer.money);
				}
				else if (MainSceneManager.Current != null)
				{
					MainSceneManager.Current.UpdateMoneyField();
				}

				if (LevelManager.Current != null)
				{
					LevelManager.Current.OnPlayerSpannersAdded(specOffer.spanners);
				}
				else if (GarageManager.Current != null)
				{
					GarageManager.Current.OnPlayerSpannersAdded(specOffer.spanners);
				}
				else if (MainSceneManager.Current != null)
				{
					MainSceneManager.Current.UpdateSpannersField();
				}

				GameManager.Current.PlayUISoundEffect(GameManager.Current.buySpannersSound, 0, false);
			});
		}
	}
}
