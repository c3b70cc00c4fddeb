using System;
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class ScoreTests : LevelTest
    {
        [Fact]
        public void HitsScoreMoneyAndACarThrownThroughFiveHumansMakesABowlingComboThatAddsItsXp()
        {
            FitAddon().humanMoneyMultiply = 3;
            // Humans come every second on each side, so six are on the road at once.
            Assert.True(StartRun(level => level.humanMaxGenInterval = 1));
            Assert.True(RunUntilStarted());
            Player.Run(300);
            LevelManager level = Level;
            AIHuman[] humans = level.spawnedHumans.Where(h => h.IsActive && !h.damaged).Take(6).ToArray();
            Assert.Equal(6, humans.Length);

            // The truck runs a human down: its scores times the addon's human multiplier, held until the human goes.
            float expected = level.CalculateScores(humans[5].scoreBonus * 3, false);
            Hit(humans[5].corpusCollider);
            Assert.Equal(expected, level.mainScoresObjects[humans[5].gameObject]);

            // The truck throws a light car, which then hits five more humans.
            AIVehicle car = CarAhead(false);
            Hit(car.corpusCollider);
            Assert.True(car.hasRigBody);
            Assert.True(level.mainScoresObjects.ContainsKey(car.gameObject));
            foreach (AIHuman human in humans.Take(5)) HitHuman(human, car.corpusCollider);

            Assert.Equal(1UL, GameStatistic.Combos["BOWLING!"]);
            Assert.Equal(150f, level.playerXP);
            Assert.True(level.comboScoresObjects.Values.Sum() >= 3000);

            // Once the objects are gone (3 s after a hit), their scores are the run's money.
            Player.Run(200);
            Assert.DoesNotContain(car.gameObject, level.mainScoresObjects.Keys);
            Assert.DoesNotContain(humans[5].gameObject, level.mainScoresObjects.Keys);
            Assert.Empty(level.comboScoresObjects);
            Assert.True(level.playerScores >= 3000 + expected);
            Assert.True(GameStatistic.DestroyedObjects[GameTag.Human] >= 6);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }

        [Fact]
        public void AStrikeIsPendingUntilItsCarsLeaveThenBankedOnce()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            Func<AIVehicle[]> light = () => level.spawnedCars.Where(c => c.IsActive && !c.isHeavy && !c.hasRigBody && c.CollidersEnabled).Take(4).ToArray();
            Assert.True(Player.RunUntil(() => light().Length == 4, 1000));
            AIVehicle[] cars = light();
            double before = level.playerScores;

            // The truck throws a light car, which runs into three more: STRIKE!
            Hit(cars[0].corpusCollider);
            foreach (AIVehicle car in cars.Skip(1)) Collide(cars[0], cars[0].corpusCollider, car.corpusCollider, car.SelfTransform.position);
            Assert.Equal(1UL, GameStatistic.Combos["STRIKE!"]);
            float pending = cars.Sum(c => level.mainScoresObjects.GetValueOrDefault(c.gameObject) + level.comboScoresObjects.GetValueOrDefault(c.gameObject));
            Assert.True(pending >= 1000);
            Assert.Equal(before, level.playerScores);

            // Banked once when the cars have gone (3 s after their hits).
            Player.Run(200);
            Assert.DoesNotContain(cars[0].gameObject, level.mainScoresObjects.Keys);
            Assert.InRange(level.playerScores - before, pending, 2 * pending - 1);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }

        [Fact]
        public void AHumanStruckByTheTruckThenFlyingIntoALightCarIsATaxi()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            Assert.True(Player.RunUntil(() => level.spawnedHumans.Any(h => h.IsActive && !h.damaged), 1000));
            AIHuman human = level.spawnedHumans.First(h => h.IsActive && !h.damaged);
            AIVehicle car = CarAhead(false);

            Hit(human.corpusCollider);
            Player.Run(10);
            HitHuman(human, car.corpusCollider);

            Assert.Equal(1UL, GameStatistic.Combos["TAXI!"]);
            Assert.Equal(150f, level.playerXP);

            // Struck again once the truck's 0.5 s have passed, the human dies at once, and only once: its place in the pool is not killed again.
            Player.Run(30);
            Hit(human.corpusCollider);
            Player.Run(300);
            Assert.Equal(1UL, GameStatistic.DestroyedObjects[GameTag.Human]);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }

        [Fact]
        public void AKitBoxOnTheRoadIsACrateFoundKeptForTheEndOfTheRun()
        {
            OnlyBonuses(BonusType.MetalKitBox);
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;

            BonusBox box = NextBonusBox();
            Assert.Equal(BonusKitType.Metal, box.bonusKit.KitType);
            Assert.False(box.selfRenderer.enabled);
            Hit(box.boxCollider);

            Assert.Null(level.player.currentBonus);
            BaseBonusKit crate = Assert.Single(level.foundBonusKits);
            Assert.Equal(BonusKitType.Metal, crate.KitType);
            Assert.False(crate.IsOpened);
            Assert.Same(GameManager.Current.metalKitCloseIcon, level.crateIcon.sprite);
            Assert.Empty(level.spawnedBonusBoxes);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
