/*
 * Holds a slot's text field and icon image references, with no logic.
 */
using FreakTruck.UI;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpKitSlot : BaseObject
{
	public FakeShadowedText textField;
	public Image icon;
}
