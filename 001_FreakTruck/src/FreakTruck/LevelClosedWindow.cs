/*
 * Shows a notice window with an info text, a button label and an optional icon, then opens it; the
 * go button runs the supplied action and the close button closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using FreakTruck.UI;
using FreakTruck.Garage;

namespace FreakTruck
{
	public class LevelClosedWindow : UIWindow
	{
		public FakeShadowedText infoField;
		public FakeShadowedText buttonField;
		public BaseGarageButton closeButton;
		public BaseGarageButton goButton;
		public Image icon;

		internal void InitWindow(string info, string buttonText, Sprite itemIcon, UnityAction onButtonClick)
		{
			infoField.SetText(info);
			buttonField.SetText(buttonText);
			if (icon != null)
			{
				icon.sprite = itemIcon;
			}
			// Listeners are cleared first so repeated calls don't stack actions from earlier
			// openings.
			goButton.button.onClick.RemoveAllListeners();
			goButton.button.onClick.AddListener(onButtonClick);
			closeButton.button.onClick.RemoveAllListeners();
			closeButton.button.onClick.AddListener(CloseWindow);
			OpenWindow();
		}
	}
}
