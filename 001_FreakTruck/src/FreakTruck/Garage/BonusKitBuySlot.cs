using System.Collections.Generic;
using Alnolix.Unity.Core;
using FreakTruck.Base;
using FreakTruck.UI;

namespace FreakTruck.Garage
{
	/// <summary>
	/// Garage slot selling one crate type for spanners; a bought crate comes already unlocked.
	/// </summary>
	public class BonusKitBuySlot : BaseObject
	{
		public BaseGarageButton button;
		public FakeShadowedText priceField;
		public BonusKitType kitType = BonusKitType.Simple;
		public int price = 1;

		internal void InitSlot()
		{
			priceField.SetText(price.ToString());
		}

		/// <summary>
		/// Without enough spanners the spanner shop opens instead. Otherwise the price is paid and
		/// the crate is added to crates, saved, and shown in the redrawn crates window.
		/// </summary>
		internal void OnClickSlot(Dictionary<BonusKitType, List<BaseBonusKit>> crates)
		{
			if (GameManager.PlayerSpanners < (ulong)price)
			{
				GameManager.Current.ShowSpannersShop();
				return;
			}

			GameManager.Current.PlayUISoundEffect(GameManager.Current.buyComplete);

			GameManager.ChangeSpannersAmount(-price);
			crates[kitType].Add(BaseBonusKit.GenerateKit(kitType, true));
			GameManager.SetPlayerCrates(crates);

			if (GarageManager.Current != null)
			{
				GarageManager.Current.RedrawCratesWindow(crates);
			}
		}
	}
}
