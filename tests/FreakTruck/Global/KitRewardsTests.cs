/*
 * Boots the main scene with a two-addon item list for Car1 and reseeds Random, then opens crates.
 * The first test draws 40 crates of each plain kind to gather every money and spanner amount, and
 * runs their addon routines. It then marks the addons available or bought and expects nothing more
 * to be given. The second test checks a Gold crate's nine cell kinds, how using cells changes the
 * opened count, and what each cell kind pays over 30 draws. Routines run through Game.BeginAction,
 * and Then flags their end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Cell = FreakTruck.Base.GoldBonusKit.GoldBonusKitCell;

namespace Tests.FreakTruck.Global
{
    /// <summary>What each crate gives: money, spanners, addon parts and whole addons, and the Gold crate's cells.</summary>
    public class KitRewardsTests : GlobalTest
    {
        /// <summary>A rare addon opened by 10 parts and a premium one, on the only car.</summary>
        static void BootWithAddons()
        {
            // Registered before Boot so that the game finds this JSON when it loads Car1's
            // itemsInfo.
            Player.AddAsset<CarItemsInfo>("FreakTruck/PlayerCars/Car1/itemsInfo",
                "{\"addons\":[{\"name\":\"ex1\",\"partsToOpen\":10,\"addonType\":1,\"availability\":8},{\"name\":\"ex2\",\"addonType\":2}]}");
            Assert.True(Boot("Main"));
            // Reseeding after Boot fixes the draws below, so the same amounts come up on every
            // run.
            UnityEngine.Random.Reseed(7);
        }

        /// <summary>Runs the crate's routine as the game does (its own action, over frames) to its end.</summary>
        static void Run(IEnumerator routine)
        {
            bool done = false;
            Game.BeginAction(Then(routine, () => done = true));
            Assert.True(Player.RunUntil(() => done, 100));
        }

        static IEnumerator Then(IEnumerator routine, Action end)
        {
            // end runs only after routine has been yielded and this enumerator is resumed, so done
            // marks the whole routine finished.
            yield return routine;
            end();
        }

        /// <summary>
        /// Formats each part set as name, "x", count, joined by commas; one part of ex1 gives
        /// "ex1x1", and an empty list gives "".
        /// </summary>
        static string Parts(List<BaseAddon.ItemPartsSet> parts)
        {
            return string.Join(",", parts.Select(p => p.item.name + "x" + p.partsNumber));
        }

        [Fact]
        public void SimpleMetalAndDiamondCratesGiveTheirMoneySpannersAndAddons()
        {
            BootWithAddons();
            var money = new Dictionary<BonusKitType, HashSet<int>>();
            var spanners = new Dictionary<BonusKitType, HashSet<int>>();
            foreach (BonusKitType type in new[] { BonusKitType.Simple, BonusKitType.Metal, BonusKitType.Diamond })
            {
                money[type] = new HashSet<int>();
                spanners[type] = new HashSet<int>();
                // Forty draws with the fixed seed are expected to reach every amount, and the sets
                // keep only distinct values.
                for (int i = 0; i < 40; i++)
                {
                    BaseBonusKit kit = BaseBonusKit.GenerateKit(type, false);
                    money[type].Add(kit.GetMoney());
                    spanners[type].Add(kit.GetSpanners());
                }
            }
            // Simple crates pay 500 to 2000 in steps of 500 with no spanners. Metal crates pay
            // 2500 to 10000 in steps of 2500 with 0 or 1 spanner. Diamond crates pay a fixed
            // 500000.
            Assert.Equal(new[] { 500, 1000, 1500, 2000 }, money[BonusKitType.Simple].OrderBy(m => m));
            Assert.Equal(new[] { 0 }, spanners[BonusKitType.Simple]);
            Assert.Equal(new[] { 2500, 5000, 7500, 10000 }, money[BonusKitType.Metal].OrderBy(m => m));
            Assert.Equal(new[] { 0, 1 }, spanners[BonusKitType.Metal].OrderBy(m => m));
            Assert.Equal(new[] { 500000 }, money[BonusKitType.Diamond]);
            Assert.Equal(new[] { 0 }, spanners[BonusKitType.Diamond]);

            var parts = new List<BaseAddon.ItemPartsSet>();
            // Only ex1 takes parts: a Simple crate gives one part of it, and a Metal crate
            // generated with true gives five.
            Run(SimpleBonusKit.GenerateKit().GetAddonParts(parts));
            Assert.Equal("ex1x1", Parts(parts));
            parts.Clear();
            Run(MetalBonusKit.GenerateKit(true).GetAddonParts(parts));
            Assert.Equal("ex1x5", Parts(parts));
            var items = new List<CarItemsInfo.SearchAddonData>();
            // A Diamond crate gives both whole addons, each tagged with Car1.
            Run(DiamondBonusKit.GenerateKit().GetFullAddons(items));
            Assert.Equal(new[] { "ex1", "ex2" }, items.Select(i => i.name));
            Assert.All(items, i => Assert.Equal("Car1", i.carId));

            // Once ex1 is available and ex2 is bought, neither crate has anything left to give, so
            // both lists stay empty.
            GameManager.SetAvailableAddons("Car1", new HashSet<string> { "ex1" });
            GameManager.SetBoughtAddons("Car1", new List<string> { "ex2" });
            parts.Clear();
            items.Clear();
            Run(MetalBonusKit.GenerateKit(true).GetAddonParts(parts));
            Run(DiamondBonusKit.GenerateKit().GetFullAddons(items));
            Assert.Empty(parts);
            Assert.Empty(items);
        }

        [Fact]
        public void AGoldCrateHoldsNineCellsOfFixedKindsThatPayByKind()
        {
            BootWithAddons();
            // GenerateKit(false) is expected to open 3 of the 9 cells, and GenerateKit(true) all
            // 9.
            GoldBonusKit closed = GoldBonusKit.GenerateKit(false);
            var kinds = Enumerable.Range(0, 9).Select(i => closed.GetCellAt(i).CellType).OrderBy(k => k);
            // After sorting, the kinds are one cell of value 0, three of 1, two each of 2 and 3,
            // and one of 4.
            Assert.Equal(new[] { 0, 1, 1, 1, 2, 2, 3, 3, 4 }, kinds.Select(k => (int)k));
            Assert.Equal(3, closed.GetOpenedCellsCount());
            Assert.Equal(9, GoldBonusKit.GenerateKit(true).GetOpenedCellsCount());
            // Two calls on the same cell take the opened count only from 3 to 2.
            closed.UseCell(0);
            closed.UseCell(0);
            Assert.Equal(2, closed.GetOpenedCellsCount());
            closed.UseCell(1);
            closed.UseCell(2);
            closed.UseCell(3);
            // Cells 0 to 2 end up used, while UseCell(3) is expected to leave cell 3 unused.
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => closed.GetCellAt(i).IsUsed));

            var expected = new Dictionary<GoldBonusKitCellType, string[]>
            {
                { GoldBonusKitCellType.Fail, new[] { "" } },
                { GoldBonusKitCellType.Simple, new[] { "$1000", "ex1x1" } },
                { GoldBonusKitCellType.Medium, new[] { "$5000", "ex1x3" } },
                { GoldBonusKitCellType.Good, new[] { "$15000", "ex1x5", "1 spanners" } },
                { GoldBonusKitCellType.Best, new[] { "$50000", "ex1x10", "3 spanners" } },
            };
            foreach (var kind in expected)
            {
                var seen = new HashSet<string>();
                for (int i = 0; i < 30; i++)
                {
                    // Both rewards start at 7 so that a cell must overwrite them; the Fail kind's
                    // only expected outcome, "", needs both numbers set to 0 or below.
                    var money = new Cell.NumbewrReward { number = 7 };
                    var spanners = new Cell.NumbewrReward { number = 7 };
                    var parts = new List<BaseAddon.ItemPartsSet>();
                    Run(new Cell { cellType = kind.Key }.GetReward(money, spanners, parts));
                    // Each draw becomes one string. Every expected entry names just one reward
                    // (for Good: "$15000", "ex1x5" or "1 spanners"), so a cell is expected to pay
                    // only one kind of reward per draw.
                    seen.Add((money.number > 0 ? "$" + money.number : "") + (spanners.number > 0 ? spanners.number + " spanners" : "") + Parts(parts));
                }
                // Over 30 draws, every listed outcome must appear and no other.
                Assert.Equal(kind.Value.OrderBy(s => s), seen.OrderBy(s => s));
            }
        }
    }
}
