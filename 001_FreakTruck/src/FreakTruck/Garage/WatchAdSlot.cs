/*
 * Holds the UI references of a garage button that shows a name, a reward and a circular timer with
 * glow.
 */
using Alnolix.Utils;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
    public class WatchAdSlot : Garage.BaseGarageButton
    {
        public FreakTruck.UI.FakeShadowedText nameField, rewardField;
        public Image timerCircle, timerCircleBg;
        public FreakTruck.UI.FakeShadowedText timerField;
        public Image timerGlow;
    }
}
