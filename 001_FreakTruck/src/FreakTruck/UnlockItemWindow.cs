/*
 * Holds the UI references of a window showing an unlocked item's icon and names, plus close and
 * garage buttons.
 */
using Alnolix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck
{
    public class UnlockItemWindow : UIWindow
    {
        public Image itemIcon;
        public FreakTruck.UI.FakeShadowedText itemNameField;
        public FreakTruck.UI.FakeShadowedText carNameField;
        public Garage.BaseGarageButton closeButton, toGarageButton;
    }
}
