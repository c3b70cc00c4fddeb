/*
 * Shop slot for one spanner pack; SpannersShop fills its text fields, and a click asks GameManager
 * to buy the pack named by packId.
 */
using FreakTruck.UI;
using UnityEngine;
using UnityEngine.Events;

namespace FreakTruck.Garage
{
	public class SpannerPackSlot : BaseGarageButton
	{
		public FakeShadowedText nameField;
		public FakeShadowedText amountField;
		public FakeShadowedText priceField;
		public string packId;

		protected override void Awake()
		{
			base.Awake();
			// button comes from the base class, which base.Awake sets up first.
			button.onClick.AddListener(OnClickSlot);
		}

		void OnClickSlot ()
		{
			GameManager.Current.BuySpannersPack(packId);
		}
	}
}
