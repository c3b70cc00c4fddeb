/*
 * Adds buy and complete overlay images to the base garage button.
 */
using UnityEngine.UI;

namespace FreakTruck.Garage
{
	public class BlockedGarageButton : BaseGarageButton
	{
		public Image buyImage;
		public Image completeImage;
	}
}
