/*
 * Checks the rules the global jobs depend on, mostly by calling GameManager, DailyMissions and
 * GameStatistic directly rather than through the UI. Daily missions are generated and sent through
 * their date-stamped save string. Special offers are seeded into the prefab before Boot and judged
 * against the current time. Statistics go through WriteChanges and back in after a Restart. Number
 * formatting and the locale file parser, including its loader callbacks, are checked against fixed
 * input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alnolix.Utils;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Interval = FreakTruck.GameManager.SpecialOfferInterval;

namespace Tests.FreakTruck.Global
{
    /// <summary>
    /// Rules the global jobs rest on: daily missions, special offers' dates, statistics in the save,
    /// number strings and the locale file's parser.
    /// </summary>
    public class RulesTests : GlobalTest
    {
        [Fact]
        public void DailyMissionsAreFiveOfFixedDifficultiesAndTheSaveHoldsOnlyTodays()
        {
            // Seeds the daily-missions save with a stale date and nothing after it. After boot its
            // start must hold today's date instead, so an old save is replaced rather than loaded.
            PlayerPrefs.SetString("lmdsvryt73456", GameManager.Encrypt("1:1:2000;"));
            Assert.True(Boot("Main"));
            DateTime now = DateTime.UtcNow;
            // The date prefix is day:month:year with no zero padding, followed by a semicolon.
            Assert.StartsWith(now.Day + ":" + now.Month + ":" + now.Year + ";", GameManager.Decrypt(PlayerPrefs.GetString("lmdsvryt73456", "")));
            Assert.Equal(5, LevelManager.dailyMissions.Count);

            DailyMissions daily = Resources.Load<DailyMissions>("FreakTruck/DailyMissions");
            // Generation involves chance, so it is repeated 20 times. Every run must give
            // difficulties 0, 0, 1, 1, 2 and survive a round trip through the save string
            // unchanged.
            for (int i = 0; i < 20; i++)
            {
                List<BaseMission> missions = daily.GenerateDailyMissions();
                Assert.Equal(new[] { 0, 0, 1, 1, 2 }, missions.Select(m => m.difficulty).OrderBy(d => d));
                Assert.All(missions, m => Assert.InRange(m.advancedConditions, 0, m.MaxConditions));
                Assert.All(missions, m => Assert.NotEmpty(m.MissionText));

                string data = DailyMissions.GetDailyMissionsStringData(missions, now);
                List<BaseMission> back = DailyMissions.ParseDailyMissionsStringData(data, now);
                Assert.Equal(missions.Select(m => m.GetType()), back.Select(m => m.GetType()));
                Assert.Equal(missions.Select(m => m.GetFullStringData()), back.Select(m => m.GetFullStringData()));
                Assert.All(back, m => Assert.True(m.isDaily));
                // The same data read with tomorrow's date gives no missions, so a save holds only
                // the missions of the day it was written. An empty string also gives none.
                Assert.Empty(DailyMissions.ParseDailyMissionsStringData(data, now.AddDays(1)));
            }
            Assert.Empty(DailyMissions.ParseDailyMissionsStringData("", now));
        }

        static GameManager.SpecialOffer Offer(string id, Interval interval, DateTime start, float hours, int priority = 1)
        {
            // Every offer built here gets customDaysInterval 3, which only matters for the
            // CustomDays interval.
            return new GameManager.SpecialOffer { serviceID = id, interval = interval, startTime = ShopJobsTests.Date(start), durationInHours = hours, priority = priority, customDaysInterval = 3 };
        }

        [Fact]
        public void ASpecialOfferRunsWithinItsWindowOrItsRepeatsAndTheHighestPriorityWins()
        {
            DateTime now = DateTime.UtcNow;
            // Traced against now: open started 1h ago and runs 2h, so it is on. over ended an hour
            // ago. soon has not started. weekly began 14 days and 1h ago, so its current repeat
            // began 1h ago. lastWeek's repeat began 3 days ago and ran only 48h. monthly, yearly
            // and every3 (6 days and 1h ago, every 3 days) are each 1h into a repeat. inactive is
            // switched off below.
            var offers = new[]
            {
                Offer("open", Interval.None, now.AddHours(-1), 2),
                Offer("over", Interval.None, now.AddHours(-3), 2),
                Offer("soon", Interval.None, now.AddHours(1), 2),
                Offer("weekly", Interval.Week, now.AddDays(-14).AddHours(-1), 2, 5),
                Offer("lastWeek", Interval.Week, now.AddDays(-10), 48, 9),
                Offer("monthly", Interval.Month, now.AddMonths(-2).AddHours(-1), 120, 5),
                Offer("yearly", Interval.Year, now.AddYears(-1).AddHours(-1), 120),
                Offer("every3", Interval.CustomDays, now.AddDays(-6).AddHours(-1), 2),
                Offer("inactive", Interval.None, now.AddHours(-1), 2, 9),
            };
            offers.Last().isActive = false;
            Prefab.specialOffers = offers;
            Assert.True(Boot("Main"));

            foreach (var offer in Game.specialOffers)
                offer.CheckAndUpdateOffer();
            Assert.Equal(new[] { "open", "weekly", "monthly", "yearly", "every3" }, Game.specialOffers.Where(o => o.offerEnable).Select(o => o.serviceID));
            // Among the offers that are on, weekly and monthly share the highest priority, 5, and
            // monthly is the one returned. lastWeek and inactive have priority 9 but are off, so
            // they are not picked.
            Assert.Equal("monthly", Game.FindCurrentSpecialOffer().serviceID);

            // An offer that is not among the game's loaded offers stays off, even though its
            // window is open right now.
            var unknown = Offer("unknown", Interval.None, now.AddHours(-1), 2);
            unknown.CheckAndUpdateOffer();
            Assert.False(unknown.offerEnable);
        }

        static string Saved(string name)
        {
            // Both the key and the value of a statistic are stored encrypted, so the key is built
            // from the stat_ prefix plus the name.
            return GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_" + name), ""));
        }

        [Fact]
        public void StatisticsAreWrittenWhenChangedAndReadBackSkippingUnreadableRecords()
        {
            Assert.True(Boot("Main"));
            GameStatistic.AddUsedBonus(BonusType.Nitro, 2);
            GameStatistic.AddUpgradeBonus(BonusType.Shell, 4);
            GameStatistic.AddDestroyedObject(GameTag.Woman, 3);
            // 101 run distances, 1 to 101, are added so the trimming to the last 100 can be seen:
            // 1 is dropped, so the saved list starts with 2 and ends with 101.
            for (int i = 1; i <= 101; i++)
                GameStatistic.AddAverageOneRunDistance(i);
            // Changes stay in memory until WriteChanges, so nothing has been saved yet.
            Assert.Equal("", Saved("usedBonuses"));
            GameStatistic.WriteChanges();

            // Every bonus type is written, including those that were never used, such as Shell
            // with 0.
            Assert.StartsWith("Nitro:2,Shell:0,", Saved("usedBonuses"));
            Assert.Contains("Shell:4,", Saved("stat_upgradeBonuses"));
            Assert.StartsWith("2,3,", Saved("averageOneRunDistance"));
            Assert.EndsWith(",101,", Saved("averageOneRunDistance"));
            // Tampers with the saved record. Bogus is not a bonus type and Shell's value is not a
            // number, so both must be skipped on load, while Nitro and Warp around them are still
            // read.
            PlayerPrefs.SetString(GameManager.Encrypt("stat_usedBonuses"), GameManager.Encrypt("Nitro:2,Bogus:5,Shell:x,Warp:7,"));

            Restart();
            Assert.True(Boot("Main"));
            Assert.Equal(2UL, GameStatistic.UsedBonuses[BonusType.Nitro]);
            Assert.Equal(7UL, GameStatistic.UsedBonuses[BonusType.Warp]);
            Assert.Equal(0UL, GameStatistic.UsedBonuses[BonusType.Shell]);
            Assert.Equal(4UL, GameStatistic.UpgradeBonuses[BonusType.Shell]);
            Assert.Equal(3UL, GameStatistic.DestroyedObjects[GameTag.Woman]);
            // After reload only 100 distances come back, and the daily-missions statistic has
            // entries for difficulties 0, 1 and 2 even though none were recorded.
            Assert.Equal(100, GameStatistic.AverageOneRunDistance.Count);
            Assert.Equal(new[] { 0, 1, 2 }, GameStatistic.DailyMissions.Keys.OrderBy(k => k));

            // A device whose culture writes a decimal comma reads a fraction back whole.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Switches to a culture whose decimal separator is a comma. The 2.5 written under it
            // must still read back as 2.5, and the original culture is restored in the finally
            // block.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GameStatistic.AddAverageOneRunMoney(2.5);
                GameStatistic.WriteChanges();
                Restart();
                Assert.True(Boot("Main"));
                Assert.Equal(2.5, GameStatistic.AverageOneRunMoney.Last());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NumbersAreGroupedBySpacesAndShortenedFromAHundredThousand()
        {
            Assert.True(Boot("Main"));
            GameManager game = Game;
            // Below 100 000, numbers are only grouped in threes with spaces, so 99999 shows in
            // full. From 123456 on they are cut to a suffix: 123456 becomes 123 K, with the
            // fraction dropped.
            Assert.Equal("999", game.GetNumberString(999));
            Assert.Equal("$1 500", game.GetNumberString(1500, "$"));
            Assert.Equal("99 999", game.GetNumberString(99999));
            Assert.Equal("123 K", game.GetNumberString(123456));
            Assert.Equal("1.5 M", game.GetNumberString(1500000));
            Assert.Equal("2.5 B", game.GetNumberString(2500000000));
            Assert.Equal("1.5 T", game.GetNumberString(1500000000000));
            // T is the largest suffix, so 1.5e15 stays in trillions and the 1500 is grouped: 1 500
            // T.
            Assert.Equal("1 500 T", game.GetNumberString(1500000000000000));
            Assert.Equal("$123 456 789", game.GetDetailNumberString(123456789, "$"));
            // The detail form writes 123456789 in full but still shortens 2.5 billion to 2.5 B.
            Assert.Equal("2.5 B", game.GetDetailNumberString(2500000000, ""));
        }

        [Fact]
        public void ALocaleFileIsSplitIntoNamedTextsAndABrokenOrMissingFileIsReported()
        {
            // Each entry starts with ":: $name=". The value runs to the next entry, so it can hold
            // "=" and line breaks, and a trailing \r is dropped. An entry with no "=", such as $z,
            // is left out.
            var items = GameManager.ParseTextCollectionItems(GameManager.GetTextCollectionItems(":: $a=1\n:: $b=x=y\r\n:: $c=two\nlines\n:: $z"));
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x=y" }, { "c", "two\nlines" } }, items);

            string folder = Player.PersistentDataPath;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "good.txt"), ":: $hello=Hi {0}\n:: $bye=Bye\n");
            File.WriteAllText(Path.Combine(folder, "twice.txt"), ":: $hello=Hi\n:: $hello=Hey\n");
            var errors = new List<string>();
            foreach (string file in new[] { "good", "twice", "missing" })
            {
                // The loader is an enumerator and is run to its end right here. The first callback
                // reports a failed load and the second a failed parse.
                var loader = GameManager.LoadTextCollection(file, "file://" + Path.Combine(folder, file + ".txt"), www => errors.Add("load " + file), www => errors.Add("parse " + file));
                while (loader.MoveNext()) { }
            }
            // good loads cleanly. twice defines hello twice, which counts as a parse error, and
            // none of its texts are kept. missing cannot be loaded at all.
            Assert.Equal(new[] { "parse twice", "load missing" }, errors);
            Assert.Equal("Hi {0}", Variables.GetTextVar("good", "hello"));
            Assert.False(Variables.HasTextVars("twice"));
        }
    }
}
