using System.Collections.Generic;
using Alnolix.Unity.Core;
using FreakTruck.Base;
using FreakTruck.UI;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
	/// <summary>
	/// Last row of the daily missions window: the reward for completing all of today's missions,
	/// with how many of them are done.
	/// </summary>
	public class DailyMissionAllSlot : BaseObject
	{
		public FakeShadowedText progressField;
		public Image progressFill;
		public GameObject completeSign;

		internal void InitSlot(List<BaseMission> missions)
		{
			int completeCount = 0;
			foreach (BaseMission mission in missions)
			{
				if (mission.IsComplete)
					completeCount++;
			}

			progressFill.fillAmount = missions.Count > 0 ? (float)completeCount / missions.Count : 0f;
			progressField.SetText(completeCount + "/" + missions.Count);
			completeSign.SetActive(missions.Count > 0 && completeCount == missions.Count);
		}
	}
}
