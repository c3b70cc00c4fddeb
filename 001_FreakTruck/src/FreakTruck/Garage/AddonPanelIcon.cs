/*
 * Holds the image and object references an addon icon needs, including a radial parts group and
 * its element prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using Alnolix.Unity.GameGUI;
using Alnolix.Unity.Core;

namespace FreakTruck.Garage
{
	public class AddonPanelIcon : BlockedGarageButton
	{
		public Image starsIcon;
		public Image partsIcon;
		public Image skillIcon;
		public Image spannerIcon;
		public GameObject partsSign;
		public UIRadialLayout partsGroup;
		public Image partsElementPrefab;
		public GameObject alertSign;
	}
}
