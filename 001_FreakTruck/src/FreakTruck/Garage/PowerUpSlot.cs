/*
 * Garage row for one power-up, with icons, text fields, buttons and a fill bar whose width
 * animates toward a requested fraction. The running animation is kept in updateProgressBarAction
 * so that a new request can stop it.
 */
using System.Collections;
using FreakTruck.UI;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
	public class PowerUpSlot : BaseObject
	{
		public Image firstIcon;
		public Image secondIcon;
		public FakeShadowedText titleField;
		public FakeShadowedText infoField;
		public FakeShadowedText priceField;
		public FakeShadowedText levelField;
		public RectTransform progressBarFill;
		public BaseGarageButton iconButton;
		public BaseGarageButton hintButton;
		public BaseGarageButton buyButton;

		Vector2 fillBarSize;
		IEnumerator updateProgressBarAction;

		/// <summary>
		/// Any fill animation still running is stopped first, so two coroutines never write the bar
		/// at once; the new one starts from the bar's current width.
		/// </summary>
		internal void UpdateProgressBar(float fillFraction)
		{
			if (updateProgressBarAction != null)
			{
				EndAction(updateProgressBarAction);
				updateProgressBarAction = null;
			}
			updateProgressBarAction = BeginAction(SmoothUpdateProgressBar(fillFraction));
		}

		private IEnumerator SmoothUpdateProgressBar(float fillFraction)
		{
			var nowSize = progressBarFill.sizeDelta;
			// On the first call the designed full size is captured and the animation grows from
			// empty. fillFraction is a 0 to 1 fraction of that width.
			if (fillBarSize.x == 0)
			{
				fillBarSize = progressBarFill.sizeDelta;
				nowSize.x = 0;
			}
			// Example: a captured width of 200 with fillFraction 0.5 targets 100.
			var needSize = new Vector2(fillBarSize.x * fillFraction, fillBarSize.y);
			var timer = 0f;
			while (timer < 1)
			{
				// Mathf.SmoothStep clamps timer to 1, so the final frame lands exactly on the
				// target after about one second of frames.
				timer += Time.deltaTime;
				progressBarFill.sizeDelta = new Vector2(Mathf.SmoothStep(nowSize.x, needSize.x, timer), fillBarSize.y);
				yield return null;
			}
			updateProgressBarAction = null;
		}
	}
}
