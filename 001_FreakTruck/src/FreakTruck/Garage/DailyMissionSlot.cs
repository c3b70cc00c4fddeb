using Alnolix.Unity.Core;
using FreakTruck.Base;
using FreakTruck.UI;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
	/// <summary>
	/// Row of the daily missions window: the mission's text, its progress and the crate it gives,
	/// and the complete mark once it is done.
	/// </summary>
	public class DailyMissionSlot : BaseObject
	{
		public FakeShadowedText textField;
		public FakeShadowedText progressField;
		public Image progressFill;
		public Image kitIcon;
		public Image kitLock;
		public GameObject completeSign;

		internal void InitSlot(BaseMission mission)
		{
			textField.SetText(mission.MissionText);
			progressFill.fillAmount = mission.Progress;
			progressField.SetText(Mathf.FloorToInt(mission.Progress * 100f).ToString() + "%");

			bool isKitOpened;
			kitIcon.sprite = mission.GetBonusKitIcon(out isKitOpened);
			kitLock.enabled = !isKitOpened;

			completeSign.SetActive(mission.IsComplete);
		}
	}
}
