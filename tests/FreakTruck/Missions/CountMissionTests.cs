/*
 * Checks the counting missions through the MissionTest helpers. Each test passes a fresh mission
 * to Play, which resets it and puts it in LevelManager.campaignMission. The test then sends event
 * reports either through that static slot, as game code does, or straight to the mission.
 * AssertCompletesOnceAfter and AssertCompletesOnNext pin the goal exactly: one report short, the
 * mission stays open; the next report completes it; a further report fires nothing.
 */
using System.Reflection;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using Xunit;

namespace Tests.FreakTruck.Missions
{
    /// <summary>Missions that count reports of one event: near misses, combos, crates, explosions, charges, destroyed objects, bonuses.</summary>
    public class CountMissionTests : MissionTest
    {
        [Fact]
        public void NearMissCountsEveryNearMiss()
        {
            var mission = Play(new NearMissMission());
            // Ten reports complete it; the index is unused, since every near miss is the same
            // report.
            AssertCompletesOnceAfter(mission, 10, i => LevelManager.campaignMission.OnNearMiss());
        }

        [Fact]
        public void ComboCountsCombosOfAnyKind()
        {
            var mission = Play(new ComboMission());
            // These two combos differ in name, colour and both numbers, and alternating them by i
            // % 2 shows that any kind counts as one.
            BaseCombo[] combos = { new BaseCombo("DOUBLE KILL", BaseCombo.blueColor, 50, 5), new BaseCombo("STRIKE", BaseCombo.greenColor, 100, 10) };
            AssertCompletesOnceAfter(mission, 5, i => LevelManager.campaignMission.OnComboComplete(combos[i % 2]));
        }

        [Fact]
        public void FindTreasuresCountsCratesOfAnyType()
        {
            var mission = Play(new FindTreasuresMission());
            BonusKitType[] kits = { BonusKitType.Simple, BonusKitType.Metal, BonusKitType.Gold };
            // The three completing reports are (Simple, true), (Metal, false) and (Gold, true);
            // the extra report that must fire nothing is (Simple, false).
            AssertCompletesOnceAfter(mission, 3, i => LevelManager.campaignMission.OnCrateFound(kits[i % 3], i % 2 == 0));
        }

        [Fact]
        public void ExploderCountsEveryExplosionReport()
        {
            var mission = Play(new ExploderMission());
            AIVehicle car = Inactive<AIVehicle>();
            NukeBonus nuke = new NukeBonus();
            BombSkill bomb = new BombSkill();
            KillerSkill killer = new KillerSkill();
            // As AIVehicle (a destroyed car), NukeBonus, BombSkill and KillerAddon report them.
            AssertCompletesOnceAfter(mission, 20, i =>
            {
                // i % 4 cycles four sources, each in its own argument slot with the other two
                // null, so twenty reports make five from each.
                switch (i % 4)
                {
                    case 0: LevelManager.campaignMission.OnExplode(car, null, null); break;
                    case 1: LevelManager.campaignMission.OnExplode(null, nuke, null); break;
                    case 2: LevelManager.campaignMission.OnExplode(null, null, bomb); break;
                    default: LevelManager.campaignMission.OnExplode(null, null, killer); break;
                }
            });
        }

        [Fact]
        public void SkillChargeCountAddsTheChargeReallyGainedSoAFullSkillGathersNothing()
        {
            var mission = Play(new SkillChargeCountMission());
            BombSkill skill = new BombSkill();
            // These two lines give an empty skill with chargeBonus at three charges. The asserts
            // below show that it then holds at most three charges and that the goal is five
            // gathered charges.
            skill.chargeBonus = 3 * skill.oneCharge;
            skill.charge = 0f;

            for (int i = 0; i < 5; i++) skill.AddCharge(skill.oneCharge / 2, true);
            Assert.Equal(0.5f, mission.Progress, 3);
            for (int i = 0; i < 6; i++) skill.AddCharge(skill.oneCharge, true);
            // Starting from 2.5, only 0.5 more fits before the skill is full, so six full charges
            // move progress only from 0.5 to 0.6.
            Assert.Equal(0.6f, mission.Progress, 3);
            AssertOpen(mission);

            // Emptying two charges leaves one, so the next add gathers a full charge: 4 of 5,
            // still open.
            skill.charge -= 2 * skill.oneCharge;
            skill.AddCharge(skill.oneCharge, true);
            AssertOpen(mission);
            // This add brings the gathered total to five; after the skill is emptied, the
            // following add lands past completion and must not fire onComplete again.
            skill.AddCharge(skill.oneCharge, true);
            skill.charge = 0f;
            skill.AddCharge(skill.oneCharge, true);
            AssertCompleteOnce(mission);
        }

        [Fact]
        public void DestroyWithSkillCountsObjectsDestroyedWithTheWantedSkill()
        {
            AIVehicle car = Inactive<AIVehicle>();
            AIHuman human = Inactive<AIHuman>();
            StreetLight light = Inactive<StreetLight>();
            SmallObject obj = Inactive<SmallObject>();
            BombSkill bomb = new BombSkill();
            DashSkill dash = new DashSkill();

            // Level 35: bomb only. A ram without a skill or with another skill does not count.
            var mission = Play(new DestroyWithSkillMission { withSkill = SkillType.Bomb });
            // A plain ram and a dash kill leave the mission untouched, since the run below still
            // needs all 50 bomb reports.
            mission.OnDestroyCar(car, level.player, null, null);
            mission.OnDestroyHuman(human, level.player, null, dash);
            AssertCompletesOnceAfter(mission, 50, i =>
            {
                switch (i % 4)
                {
                    case 0: LevelManager.campaignMission.OnDestroyCar(car, null, null, bomb); break;
                    case 1: LevelManager.campaignMission.OnDestroyHuman(human, null, null, bomb); break;
                    case 2: LevelManager.campaignMission.OnDestroyStreetLight(light, level.player, null, bomb); break;
                    default: LevelManager.campaignMission.OnDestroySmallObject(obj, level.player, null, bomb); break;
                }
            });

            // Any skill when fromSkillType is off.
            mission = Play(new DestroyWithSkillMission { needObjects = 2, withSkill = SkillType.Bomb, fromSkillType = false });
            mission.OnDestroyCar(car, level.player, null, dash);
            mission.OnDestroyCar(car, level.player, null, null);
            // It is still open after two reports with needObjects 2, so only one of them counted;
            // the bomb kill below makes the second.
            AssertOpen(mission);
            mission.OnDestroyCar(car, null, null, bomb);
            AssertCompleteOnce(mission);
        }

        [Fact]
        public void DestroyFromCarCountsCarsAndPeopleHitByAnotherCar()
        {
            var mission = Play(new DestroyFromCarMission());
            AIVehicle car = Inactive<AIVehicle>();
            AIVehicle other = Inactive<AIVehicle>();
            AIHuman human = Inactive<AIHuman>();

            // The player's ram, a bomb (no source) and the player's lamp post hit don't count.
            mission.OnDestroyCar(car, level.player, null, null);
            mission.OnDestroyHuman(human, null, null, new BombSkill());
            mission.OnDestroyStreetLight(Inactive<StreetLight>(), level.player, null, null);
            // A blown-up car's blast and a knocked car flying into them do.
            AssertCompletesOnceAfter(mission, 10, i =>
            {
                if (i % 2 == 0) LevelManager.campaignMission.OnDestroyCar(car, other, null, null);
                else LevelManager.campaignMission.OnDestroyHuman(human, other, null, null);
            });
        }

        [Fact]
        public void DestroyOneOfEachObjectNeedsEveryWantedTag()
        {
            var mission = Play(new DestroyOneOfEachObjectMission());
            StreetLight light = Inactive<StreetLight>();
            SmallObject tree = Inactive<SmallObject>();
            SmallObject barrier = Inactive<SmallObject>();
            SetTags(light, GameTag.StreetLight);
            SetTags(tree, GameTag.Tree);
            SetTags(barrier, GameTag.Obstacle | GameTag.Hard);

            mission.OnDestroyCar(Inactive<AIVehicle>(), level.player, null, null);
            mission.OnDestroyCar(Inactive<AIVehicle>(), level.player, null, null);
            mission.OnDestroyHuman(Inactive<AIHuman>(), level.player, null, null);
            mission.OnDestroyStreetLight(light, level.player, null, null);
            mission.OnDestroySmallObject(tree, level.player, null, null);
            // The five reports above reach three quarters of the goal, and the barrier alone then
            // completes it.
            Assert.Equal(0.75f, mission.Progress);
            AssertCompletesOnNext(mission, () => mission.OnDestroySmallObject(barrier, level.player, null, null));
        }

        [Fact]
        public void AllBonusesNeedsEachOfTheEightBonusTypes()
        {
            var mission = Play(new AllBonusesMission());
            BaseBonus[] bonuses = { new NitroBonus(), new ShellBonus(), new SnailBonus(), new WarpBonus(), new ShrinkBonus(), new GrowBonus(), new NukeBonus(), new X2MoneyBonus() };

            // Each pass adds one of the first seven bonuses and repeats the nitro. Neither the
            // repeats nor the KitBonus, which is not among the eight, completes it before
            // X2MoneyBonus.
            for (int i = 0; i < 7; i++)
            {
                mission.OnBonusUsed(bonuses[i]);
                mission.OnBonusUsed(bonuses[0]);
            }
            mission.OnBonusUsed(new KitBonus());
            AssertCompletesOnNext(mission, () => mission.OnBonusUsed(bonuses[7]));
        }

        static void SetTags(Component obj, GameTag tags)
        {
            // GetField returns null if the runtime type itself declares no non-public instance
            // field of that name, and the SetValue call then throws.
            obj.GetType().GetField("gameTags", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, tags);
        }
    }
}
