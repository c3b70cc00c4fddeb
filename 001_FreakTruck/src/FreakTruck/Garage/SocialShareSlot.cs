/*
 * Holds the display fields and share settings for one social-platform share button.
 */
using FreakTruck.Social;
using FreakTruck.UI;
using UnityEngine;

namespace FreakTruck.Garage
{
	public class SocialShareSlot : BaseGarageButton
	{
		public FakeShadowedText nameField;
		public FakeShadowedText amountField;
		public SocialManager.SocialPlatform platform;
		public Texture2D shareImage;
		public int spanners = 3;
	}
}
