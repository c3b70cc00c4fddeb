/*
 * Holds references to one leaderboard row's background, rank, name and score fields, and its rect.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;
using FreakTruck.UI;

public class LeaderboardSlot : BaseObject
{
    public Image bg;
    public FakeShadowedText numberField;
    public FakeShadowedText nameField;
    public FakeShadowedText scoreField;

    public RectTransform selfRectTransform;
}
