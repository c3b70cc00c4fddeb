using System.Linq;
using Alnolix.Unity.PhysicsUtils3D;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class SkillTests : LevelTest
    {
        [Theory]
        [InlineData(SkillType.Dash, "ex14")]
        [InlineData(SkillType.Shot, "ex15")]
        [InlineData(SkillType.Bomb, "ex16")]
        [InlineData(SkillType.Expander, "ex17")]
        [InlineData(SkillType.Laser, "ex19")]
        [InlineData(SkillType.Slowdown, "ex20")]
        [InlineData(SkillType.Killer, "ex18")]
        public void TheSkillTheAddonOpensChargesFromScoresAndFiresOnASwipeUp(SkillType type, string frontAddon)
        {
            // The shipped front addon that opens the skill.
            FitAddon(frontAddon, BaseAddon.AddonPositions.FrontBumper);
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            Player.Run(300);
            LevelManager level = Level;
            PlayerVehicle truck = level.player;
            BaseSkill skill = level.currentSkill;
            Assert.Equal(type, skill.type);

            // Charged with one charge and a half (the truck's 50% of skill charge), short of one use.
            Swipe(0, 20);
            Assert.Null(BaseSkill.usedSkill);
            Assert.Equal(11f, skill.charge, 3);
            // A tenth of an object's scores, at that 50%, charges it: 180 scores give 9.
            level.AddScoreObject(new GameObject("sign"), 180, false);
            Assert.Equal(20f, skill.charge, 3);

            // The nearest car in the truck's lane 3 to 8 m ahead, within the bomb's blast and its colliders
            // on; for the rockets, a heavy one far enough ahead that the truck doesn't pass it before they
            // land (a second). Waits for one (the traffic comes and goes).
            float near = type == SkillType.Killer ? 15 : 3, far = type == SkillType.Killer ? 40 : 8;
            System.Func<AIVehicle> ahead = () => level.spawnedCars.Where(c => c.lane == 0 && c.IsActive && c.CollidersEnabled && (type != SkillType.Killer || c.isHeavy)
                && c.SelfTransform.position.z - truck.SelfTransform.position.z > near && c.SelfTransform.position.z - truck.SelfTransform.position.z < far)
                .OrderBy(c => c.SelfTransform.position.z).FirstOrDefault();
            Player.RunUntil(() => ahead() != null, 1000);
            AIVehicle car = ahead();
            Assert.NotNull(car);
            Swipe(0, 20, 2);
            Assert.InRange(skill.charge, 0f, 2f);
            switch (type)
            {
                case SkillType.Shot:
                case SkillType.Bomb:
                    // The bullet flies on until it reaches the car; the engine then reports its trigger touching the car.
                    GameBullet bullet = Object.FindObjectsOfType<GameBullet>().Single(b => b.IsActive);
                    Assert.True(Player.RunUntil(() => bullet.SelfTransform.position.z >= car.SelfTransform.position.z, 200));
                    Vector3 reached = bullet.SelfTransform.position;
                    bullet.trigger.gameObject.SendMessage("OnTriggerEnter", car.corpusCollider);
                    Assert.True(car.exploded);
                    // The bomb's blast is where the bullet reached, not where it was launched.
                    if (type == SkillType.Bomb)
                        Assert.All(level.spawnedCars.Where(c => c.IsActive && Vector3.Distance(c.SelfTransform.position, reached) < ((BombSkill)skill).explodeRadius),
                            c => Assert.True(c.exploded));
                    break;
                case SkillType.Expander:
                    Assert.True(truck.expanderCollider.gameObject.activeSelf);
                    break;
                case SkillType.Laser:
                    Assert.True(car.exploded || !car.IsActive);
                    break;
                case SkillType.Slowdown:
                    Assert.Equal(0.5f, Time.timeScale);
                    Assert.Equal(1.5f, level.playerSlowdown);
                    break;
                case SkillType.Killer:
                    // The pool may reuse the exploded car soon after, so the explosion is awaited.
                    Assert.True(Player.RunUntil(() => car.exploded, 100));
                    break;
            }

            Assert.True(Player.RunUntil(() => BaseSkill.usedSkill == null, 400));
            Assert.Equal(1UL, GameStatistic.UsedSkills[type]);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(truck.expanderCollider.gameObject.activeSelf);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
