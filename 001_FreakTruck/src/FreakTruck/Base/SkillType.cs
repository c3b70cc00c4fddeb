/*
 * Lists the player skill kinds, numbered from zero starting with Dash.
 */
using UnityEngine;

namespace FreakTruck.Base
{
	public enum SkillType
	{
		Dash,
		Shot,
		Bomb,
		Expander,
		Laser,
		Slowdown,
		Killer
    }
}
