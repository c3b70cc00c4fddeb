/*
 * Checks each bonus type through one full cycle: picked up from a road box, used by a tap on the
 * carried icon, its effect while active, and its reset when it ends. The same type is then picked
 * up again and discarded by a downward swipe. The theory data pairs each type with how long it
 * should stay active. The LevelTest helpers place the boxes, tap and swipe, while the truck and
 * level managers are read for each effect.
 */
using System;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class BonusTests : LevelTest
    {
        /// <summary>
        /// The effect each bonus has while it runs (checked once it started) and whether it is undone
        /// when it ends; its time is the minimum time grown by 3.4% (level 0), 5.17 s, or none.
        /// </summary>
        public static TheoryData<BonusType, float> Bonuses = new TheoryData<BonusType, float>
        {
            { BonusType.Nitro, 5.17f }, { BonusType.Shell, 5.17f }, { BonusType.Snail, 0 }, { BonusType.Warp, 5.17f },
            { BonusType.Shrink, 5.57f }, { BonusType.Grow, 5.57f }, { BonusType.Nuke, 0 }, { BonusType.X2Money, 5.17f },
        };

        [Theory, MemberData(nameof(Bonuses))]
        public void ABonusPickedUpIsUsedByATapOnItForItsTimeAndDiscardedByASwipeDown(BonusType type, float time)
        {
            // Limits the road's boxes to this one bonus type, so every box hit carries it.
            OnlyBonuses(type);
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            PlayerVehicle truck = level.player;
            // Baseline speed and speed multiplier, read before any bonus, against which both the
            // effect and its undoing are measured.
            float speed = truck.TowardSpeed, multiplier = level.speedMultiplier;

            BonusBox box = NextBonusBox();
            // The box lies along the road piece just laid, not behind it (0.5 off a lamp post at most).
            RoadFragment road = level.spawnedRoads.OrderBy(r => r.SelfTransform.position.z).Last();
            Assert.InRange(box.SelfTransform.position.z, road.SelfTransform.position.z + road.StartBound - 0.5f, road.SelfTransform.position.z + road.EndBound + 0.5f);
            Hit(box.boxCollider);
            Assert.Equal(type, truck.currentBonus.type);
            // A box that has been hit is removed from the level's spawned boxes.
            Assert.Empty(level.spawnedBonusBoxes);

            // A tap beside the carried box leaves it; a tap on it uses the bonus.
            Tap(CarriedBonus() + new Vector2(200, 0));
            Assert.Equal(type, truck.currentBonus.type);
            float started = Time.unscaledTime;
            Tap(CarriedBonus());
            Assert.Null(truck.currentBonus);
            // Each use is counted once per type in the statistics.
            Assert.Equal(1UL, GameStatistic.UsedBonuses[type]);
            // Only timed bonuses stay registered as usedBonus and show the indicator. The
            // zero-time ones (Snail and Nuke) are expected to clear at once.
            if (time > 0)
            {
                Player.Run(20);
                Assert.Equal(type, BaseBonus.usedBonus.type);
                Assert.True(level.bonusIndicator.activeSelf);
            }
            switch (type)
            {
                // Nitro scales forward speed by 1.4, so a baseline speed of 10 would read 14 while
                // the bonus is active.
                case BonusType.Nitro: Assert.Equal(speed * 1.4f, truck.TowardSpeed, 3); break;
                case BonusType.Shell: Assert.NotNull(ShellBonus.current); break;
                case BonusType.Snail: Assert.True(level.speedMultiplier < multiplier); break;
                case BonusType.Warp: Assert.Equal(LayerMask.NameToLayer("PlayerWarp"), truck.corpusCollider.gameObject.layer); break;
                case BonusType.Shrink: Assert.Equal(0.2f, truck.bodyContainer.localScale.x, 3); break;
                case BonusType.Grow: Assert.Equal(2f, truck.bodyContainer.localScale.x, 3); break;
                case BonusType.Nuke: Assert.All(level.spawnedCars, c => Assert.True(c.exploded || Vector3.Distance(c.SelfTransform.position, level.playerPos) > 12)); break;
                case BonusType.X2Money: Assert.Equal(2f, level.scoreBonus); break;
            }

            Assert.True(Player.RunUntil(() => BaseBonus.usedBonus == null, 400));
            // The measured duration must fall between 0.05 s under and 0.1 s over the listed time.
            // For Nitro that is 5.12 to 5.27 s of unscaled time; for zero-time bonuses it is at
            // most 0.1 s.
            Assert.InRange(Time.unscaledTime - started, time - 0.05f, time + 0.1f);
            Assert.False(level.bonusIndicator.activeSelf);
            // After any bonus ends, speed, body scale, score bonus and collider layer must all be
            // back at their baselines.
            Assert.Equal(speed, truck.TowardSpeed, 3);
            Assert.Equal(1f, truck.bodyContainer.localScale.x, 3);
            Assert.Equal(1f, level.scoreBonus);
            Assert.Equal(LayerMask.NameToLayer("Player"), truck.corpusCollider.gameObject.layer);

            Hit(NextBonusBox().boxCollider);
            // A downward swipe discards the carried bonus without using it and counts it under
            // CancelBonuses instead.
            Swipe(0, -20);
            Assert.Null(truck.currentBonus);
            Assert.Null(BaseBonus.usedBonus);
            Assert.Equal(1UL, GameStatistic.CancelBonuses[type]);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
