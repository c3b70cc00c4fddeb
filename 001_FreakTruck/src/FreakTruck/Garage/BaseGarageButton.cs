/*
 * Base for garage buttons: it plays the shared click sound on every click of the wired Button and
 * refreshes the button when enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Alnolix.Unity.Core;
using Alnolix.Unity.GameGUI;

namespace FreakTruck.Garage
{
	public class BaseGarageButton : BaseObject
	{
		public Button button;
		public Image blockImage;
		public Image iconImage;
		
		protected override void Awake()
		{		
			base.Awake();
			if (button != null)
			{
				button.onClick.AddListener(delegate()
				{
					GameManager.Current.PlayUISoundEffect(GameManager.Current.buttonClick);
				});
			}
		}
		
		protected void OnEnable()
		{
			if (button != null)
			{
				// Flipping interactable and setting it back leaves the value unchanged but makes
				// the Button re-evaluate its visual state.
				bool previous = button.interactable;
				button.interactable = !previous;
				button.interactable = previous;
			}
		}
	}
}
