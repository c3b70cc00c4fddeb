/*
 * Holds references for an achievement slot: a complete and an incomplete view, each with its own
 * name and info fields.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using FreakTruck.UI;

namespace FreakTruck.Garage
{
	#region Properties
	public class AchievementSlot : BaseObject
	{		
		public GameObject complete;
		public GameObject incomplete;
		public FakeShadowedText completeNameField;
		public FakeShadowedText completeInfoField;
		public FakeShadowedText incompleteNameField;
		public FakeShadowedText incompleteInfoField;
	}
	#endregion Properties
}
