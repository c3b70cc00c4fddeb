/*
 * Carries the animation controller that MenuHumanStream drives to move one spawned human.
 */
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck.MainScene
{
	public class MenuHumanPoint : BaseObject
	{
		public AnimationController animController;
	}
}
