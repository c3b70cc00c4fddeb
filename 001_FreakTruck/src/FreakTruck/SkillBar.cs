/*
 * Holds a UI skill bar's images, transform and its colors for the full, in-progress and background
 * states, plus internal size and charge limits.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck
{
	public class SkillBar : MonoBehaviour
	{
		public Image fillImage;
		public Image bgImage;
		public RectTransform barTransform;
		public Color fullColor = Color.cyan;
		public Color progressColor = new Color (0.68f, 0.68f, 0.68f);
		public Color bgColor;
		internal float minBarSize;
		internal float maxFillCharge;
		internal float maxFillWidth;
	}
}
