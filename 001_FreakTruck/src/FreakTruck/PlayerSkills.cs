/*
 * Holds one serialized skill of each of seven kinds and builds a lookup from skill type to a clone
 * of each. LoadPlayerSkills builds the lookup on the asset read from Resources. GetInstance builds
 * it on an instantiated copy of a given object. Only these two factories fill skillsDict.
 */
using FreakTruck.Base;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
	public class PlayerSkills : ScriptableObject
	{
		[SerializeField]
		private LaserSkill laserSkill;
		[SerializeField]
		private KillerSkill killerSkill;
		[SerializeField]
		private ShotSkill shotSkill;
		[SerializeField]
		private BombSkill bombSkill;
		[SerializeField]
		private SlowdownSkill slowdownSkill;
		[SerializeField]
		private ExpanderSkill expanderSkill;
		[SerializeField]
		private DashSkill dashSkill;

		internal Dictionary<SkillType, BaseSkill> skillsDict;

		internal static PlayerSkills LoadPlayerSkills()
		{
			// Each call rebuilds the dictionary on the loaded asset, replacing its previous
			// clones.
			PlayerSkills skills =  Resources.Load<PlayerSkills>("FreakTruck/PlayerSkills");
			skills.InitPlayerSkills();
			return skills;
		}

		internal static PlayerSkills GetInstance(PlayerSkills from)
		{
			// The copy gets its own dictionary, built from its own serialized skill fields.
			var instance = Instantiate(from);
			instance.InitPlayerSkills();
			return instance;
		}

		private void InitPlayerSkills()
		{
			// Each value comes from BaseSkill.Clone of the serialized field, not from the field
			// object itself.
			skillsDict = new Dictionary<SkillType, BaseSkill>
			{
				{ SkillType.Laser, BaseSkill.Clone<LaserSkill>(laserSkill) },
				{ SkillType.Killer, BaseSkill.Clone<KillerSkill>(killerSkill) },
				{ SkillType.Shot, BaseSkill.Clone<ShotSkill>(shotSkill) },
				{ SkillType.Bomb, BaseSkill.Clone<BombSkill>(bombSkill) },
				{ SkillType.Slowdown, BaseSkill.Clone<SlowdownSkill>(slowdownSkill) },
				{ SkillType.Expander, BaseSkill.Clone<ExpanderSkill>(expanderSkill) },
				{ SkillType.Dash, BaseSkill.Clone<DashSkill>(dashSkill) }
			};
		}
	}
}
