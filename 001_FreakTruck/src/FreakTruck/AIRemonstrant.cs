/*
 * A human variant that turns sideways instead of along the road, never moves by itself, and when
 * panicking only sets the panic flag.
 */
using UnityEngine;
using FreakTruck.Base;

namespace FreakTruck
{
	public class AIRemonstrant : AIHuman
	{
		protected override void SetTowards()
		{
			if (moveTowards)
			{
				SelfTransform.eulerAngles = new Vector3(0f, -90f, 0f);
				moveTowards = true;
			}
			else
			{
				SelfTransform.eulerAngles = new Vector3(0f, 90f, 0f);
			}

			SelfTransform.SetParent(levelManager.humansContainer);
		}

		internal override void StartPanicAnimation()
		{
			isPanic = true;
		}

		protected override void UpdateMove()
		{

		}
	}
}
