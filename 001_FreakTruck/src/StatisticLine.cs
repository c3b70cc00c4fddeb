/*
 * Holds the transform and text field of one statistic row.
 */
using UnityEngine;
using Alnolix.Unity.Core;
using FreakTruck.UI;

public class StatisticLine : BaseObject
{
	public RectTransform selfRectTransform;
	public FakeShadowedText titleField;
}
