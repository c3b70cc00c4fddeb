/*
 * Rate-us button that hides itself for good once the player has gone to the store, remembering
 * this in PlayerPrefs under a key passed through GameManager.Encrypt.
 */
using UnityEngine;

namespace FreakTruck.Garage
{
	public class RateGameSlot : BaseGarageButton
	{
		public string googleMarketId = "YOUR_GOOGLE_PLAY_APP_ID";
		public string appleMarketId = "YOUR_APP_STORE_APP_ID";

		protected override void Awake()
		{
			base.Awake();
			var cond = PlayerPrefs.GetString(GameManager.Encrypt("rateUs"), string.Empty);
			// Any non-empty saved value counts as already rated.
			if (!string.IsNullOrEmpty(cond))
				gameObject.SetActive(false);
		}

		public void GoToStore()
		{
			PlayerPrefs.SetString(GameManager.Encrypt("rateUs"), "klnfweyh");
			gameObject.SetActive(false);
			Application.OpenURL("market://details?id=" + googleMarketId);
		}
	}
}
