/*
 * A ScriptableObject that lists the campaign missions in fields named mission1 to mission60. Each
 * field is typed with the mission class for that level, and several classes appear more than once
 * as separate instances. Some fields have inspector headers about checks made in the menu.
 * GetMission finds a level's mission by building the field name and reading it through reflection.
 */
using FreakTruck.Base;
using UnityEngine;

namespace FreakTruck
{
    public class CampaignMissions : ScriptableObject
    {
        /// <summary>
        /// Field names must stay in the form mission plus the level number, because GetMission
        /// looks them up by that string. A renamed field makes its level return null.
        /// </summary>
        public DistanceMission mission1;
        public DestroyCarsMission mission2;
        public RegenerateHealthMission mission3;
        public UseAnyBonusMission mission4;
        public BonusCarsMission mission5;
        public CancelBonusMission mission6;
        [Header("проверка ещё в меню на наличие прокачанного бонуса")]
        public UseUpgradedBonusMission mission7;
        public HeavyCarsKickMission mission8;
        public GetMoneyMission mission9;
        [Header("проверка ещё в меню на наличие обвеса(кенгурятник открытый в 9-м задании)")]
        public SkillFullChargeMission mission10; 
        [Header("проверка ещё в меню на наличие обвеса(кенгурятник открытый в 9-м задании)")]
        public SkillCarsMission mission11;
        [Header("проверка ещё в меню на отсутствие обвесов")]
        public NakedDistanceMission mission12;
        [Header("проверка ещё в меню на выбранный игроком автомобиль(открытый в 12-м задании)")]
        public NearMissMission mission13;
        public ComboMission mission14;
        public GetSameTimeMoneyMission mission15;
        public DestroyHumansMission mission16;
        public UseAnyBonusMission mission17;
        public CancelBonusMission mission18;
        public DistanceMission mission19;
        public DestroyHumansMission mission20;
        public DestroyCarsMission mission21;
        public GetMoneyMission mission22;
        [Header("проверка ещё в меню на наличие обвеса, который даёт выстрел")]
        public SkillCarsMission mission23;
        public DestroyHumansMission mission24;
        [Header("проверка ещё в меню на отсутствие необвешанных точек на машине")]
        public DistanceMission mission25;
        public SpeedUpMission mission26;
        public UseAnyBonusMission mission27;
        public SidewalkMission mission28;
        public DestroyCarsMission mission29;
        public UseAnyBonusMission mission30;
        public FindTreasuresMission mission31;
        public DestroyHumansMission mission32;
        public ResurrectionDistanceMission mission33;
        [Header("проверка ещё в меню на наличие обвеса, который даёт какое-либо умение")]
        public DestroyWithSkillMission mission34;
        [Header("проверка ещё в меню на наличие обвеса, который даёт Бомбу")]
        public DestroyWithSkillMission mission35;
        public UseUpgradedBonusMission mission36;
        [Header("проверка ещё в меню на наличие обвеса, который даёт Расширитель")]
        public CollisionWithSkillMission mission37;
        public UseAnySkillMission mission38;
        public RegenerateHealthMission mission39;
        public AllBonusesMission mission40;
        public DestroyCarsMission mission41;
        public GameoverAfterBonusMission mission42;
        public SkillChargeCountMission mission43;
        public NoHumanDistanceMission mission44;
        public NoCollisionDistanceMission mission45;
        [Header("проверка ещё в меню на то, что стоимость установленных обвесов превышает $100000")]
        public GetMoneyMission mission46;
        public DestroyOneOfEachObjectMission mission47;
        public DestroyFromCarMission mission48;
        public DestroyCarsMission mission49;
        [Header("проверка ещё в меню на наличие обвеса, который даёт Убийцу")]
        public SkillCarsMission mission50;
        public ExploderMission mission51;
        public GetSameTimeMoneyMission mission52;
        public BonusCarsMission mission53;
        public DestroyStreetLightMission mission54;
        public RegenerateHealthMission mission55;
        public FindTreasuresMission mission56;
        [Header("проверка ещё в меню на отсутствие обвесов")]
        public NakedWithoutBonusMission mission57;
        public DestroyHumansMission mission58;
        public ComboMission mission59;
        public DestroyCarsMission mission60;

        /// <summary>
        /// For example, levelNum 7 builds the name mission7 and returns the
        /// UseUpgradedBonusMission. A number with no matching field, such as 0 or 61, makes
        /// GetField return null; the GetValue call then throws, and the catch returns null. An
        /// unassigned field also yields null, so callers cannot tell these two cases apart.
        /// </summary>
        public BaseMission GetMission(int levelNum)
        {
            try
            {
                // GetType gives the runtime type, so the lookup also finds public fields declared
                // on a subclass.
                return (BaseMission)GetType().GetField("mission" + levelNum).GetValue(this);
            }
            catch
            {
                return null;
            }
        }
    }
}
