using Alnolix.Unity.Core;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
	/// <summary>
	/// Garage entry for one crate the player owns: the crate's icon on the button, with a lock
	/// over a crate that still has to be unlocked.
	/// </summary>
	public class BonusKitOpenSlot : BaseObject
	{
		public BaseGarageButton button;
		public Image lockImage;

		internal void InitSlot(BaseBonusKit kit)
		{
			button.iconImage.sprite = GetKitIcon(kit.KitType);
			lockImage.enabled = !kit.IsOpened;
		}

		static Sprite GetKitIcon(BonusKitType kitType)
		{
			switch (kitType)
			{
				case BonusKitType.Metal:
					return GameManager.Current.metalKitCloseIcon;
				case BonusKitType.Gold:
					return GameManager.Current.goldKitCloseIcon;
				case BonusKitType.Diamond:
					return GameManager.Current.diamondKitCloseIcon;
				default:
					return GameManager.Current.simpleKitCloseIcon;
			}
		}
	}
}
