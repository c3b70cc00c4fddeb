namespace Alnolix.Unity.GameGUI
{
	using UnityEngine;
	using Alnolix.Unity.Core;

	/// <summary>
	/// Lays its active children out evenly on a circle around its pivot, the first at the top and
	/// the rest clockwise. Children may be added or switched at any time: the layout is applied
	/// again after every update.
	/// </summary>
	public class UIRadialLayout : BaseObject
	{
		public float radius = 50f;

		protected override void Awake()
		{
			base.Awake();
			UpdateManager.Current.RegisterLateUpdate(this);
			lateUpdateEnable = true;
		}

		public override void OnLateUpdate()
		{
			int count = 0;
			foreach (Transform child in SelfTransform)
			{
				if (child.gameObject.activeSelf)
					count++;
			}

			int index = 0;
			foreach (Transform child in SelfTransform)
			{
				if (!child.gameObject.activeSelf)
					continue;

				float angle = Mathf.PI * 0.5f - 2f * Mathf.PI * index / count;
				child.localPosition = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
				index++;
			}
		}
	}
}
