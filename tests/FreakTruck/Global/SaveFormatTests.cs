/*
 * Tests the save format that GameManager keeps in PlayerPrefs. The first test checks Encrypt's
 * character substitution: it undoes itself, leaves some characters unchanged and changes the rest.
 * The second writes per-car lists, selected addons, parts, a level status and a power-up level,
 * then reads them back. That includes a hand-written parts entry with bad items and the defaults
 * for a car never saved. The third turns crates of every kind into the crates string and parses
 * them back.
 */
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.MainScene;
using UnityEngine;
using Xunit;
using AddonPositions = FreakTruck.Base.BaseAddon.AddonPositions;

namespace Tests.FreakTruck.Global
{
    /// <summary>The save's format: the Encrypt/Decrypt substitution, per-car lists, the crates string.</summary>
    public class SaveFormatTests : GlobalTest
    {
        [Fact]
        public void EncryptChangesEachPrintableCharacterAndUndoesItself()
        {
            // The input covers all 95 printable ASCII characters, from space (32) to '~' (126),
            // plus 'é' and a newline.
            string text = new string(Enumerable.Range(32, 95).Select(i => (char)i).ToArray()) + "é\n";
            string secret = GameManager.Encrypt(text);

            Assert.Equal(text, GameManager.Decrypt(secret));
            // Encrypting twice returns the text, so Encrypt is its own inverse and gives the same
            // result as Decrypt.
            Assert.Equal(text, GameManager.Encrypt(secret));
            // A character is expected to equal its encrypted form exactly when it is a space, a
            // newline or above '~'.
            Assert.All(text.Zip(secret, (a, b) => new { a, b }), p => Assert.Equal(p.a == ' ' || p.a > '~' || p.a == '\n', p.a == p.b));
            Assert.Equal("`a", GameManager.Encrypt("12"));
            // Empty text maps to empty text, and Decrypt passes null through.
            Assert.Equal("", GameManager.Encrypt(""));
            Assert.Null(GameManager.Decrypt(null));
        }

        [Fact]
        public void PerCarListsAreKeptUnderTheirCarAndReadBack()
        {
            GameManager.SetBoughtSkins("Car1", new List<string> { "skin1", "skin3" });
            GameManager.SetAvailableSkins("Car1", new HashSet<string> { "skin3", "skin4" });
            GameManager.SetBoughtAddons("Car1", new List<string> { "ex2" });
            GameManager.SetAvailableAddons("Car1", new HashSet<string> { "ex2", "ex5" });
            GameManager.SetSelectedAddons("Car1", new Dictionary<AddonPositions, string> { { AddonPositions.Roof, "ex2" }, { AddonPositions.Back, "ex5" } });
            // Written straight to PlayerPrefs, with encrypted key and value, as "name:count,"
            // items. "broken" has no count and "ex8:x" has no number, and the read-back below
            // expects both to be skipped, leaving ex7:3 and ex9:1.
            PlayerPrefs.SetString(GameManager.Encrypt("Car1__parts"), GameManager.Encrypt("ex7:3,broken,ex8:x,ex9:1,"));
            GameManager.SetCompanyLevelStatus(4, MapLevelStatus.Stars2);
            GameManager.SetPowerUpLevel("Nitro", 0.3f);

            List<string> list;
            HashSet<string> set;
            GameManager.GetBoughtSkins("Car1", out list);
            Assert.Equal(new[] { "skin1", "skin3" }, list);
            GameManager.GetAvailableSkins("Car1", out set);
            Assert.Equal(new[] { "skin3", "skin4" }, set.OrderBy(s => s));
            GameManager.GetBoughtAddonsIDs("Car1", out list);
            Assert.Equal(new[] { "ex2" }, list);
            GameManager.GetAvailableAddonsIDs("Car1", out set);
            Assert.Equal(new[] { "ex2", "ex5" }, set.OrderBy(s => s));
            Dictionary<AddonPositions, string> selected;
            GameManager.GetSelectedAddons("Car1", out selected);
            Assert.Equal("ex5", selected[AddonPositions.Back]);
            // Selected addons are stored under the encrypted key "Car1__usedaddons" as
            // "Position:id," pairs, in the order they were given.
            Assert.Equal("Roof:ex2,Back:ex5,", GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("Car1__usedaddons"), "")));
            Dictionary<string, int> parts;
            GameManager.GetAddonsParts("Car1", out parts);
            Assert.Equal(new Dictionary<string, int> { { "ex7", 3 }, { "ex9", 1 } }, parts);
            Assert.Equal(MapLevelStatus.Stars2, GameManager.GetCompanyLevelStatus(4));
            // A level that was never set reads as Disable.
            Assert.Equal(MapLevelStatus.Disable, GameManager.GetCompanyLevelStatus(5));
            Assert.Equal(0.3f, GameManager.GetPowerUpLevel("Nitro"));

            bool bought;
            string skin;
            // Car2 was never saved, so the defaults are expected: not bought, skin1 as the skin
            // and the only bought and available skin, and no available addons.
            GameManager.GetPlayerCarData("Car2", out bought, out skin);
            Assert.False(bought);
            Assert.Equal("skin1", skin);
            GameManager.GetBoughtSkins("Car2", out list);
            Assert.Equal(new[] { "skin1" }, list);
            GameManager.GetAvailableSkins("Car2", out set);
            Assert.Equal(new[] { "skin1" }, set);
            GameManager.GetAvailableAddonsIDs("Car2", out set);
            Assert.Empty(set);
        }

        [Fact]
        public void TheCratesStringKeepsEachCrateAndListsOpenedAndFullerOnesFirst()
        {
            var used = GoldBonusKit.GenerateKit(false);
            used.UseCell(2);
            used.OpenCell();
            var fresh = GoldBonusKit.GenerateKit(false);
            // ParseKits(null) gives an empty list for each of the four kinds, keyed in the order
            // Simple, Metal, Gold, Diamond.
            var crates = BaseBonusKit.ParseKits(null);
            Assert.Equal(new[] { BonusKitType.Simple, BonusKitType.Metal, BonusKitType.Gold, BonusKitType.Diamond }, crates.Keys);
            Assert.All(crates.Values, Assert.Empty);
            crates[BonusKitType.Simple].Add(SimpleBonusKit.GenerateKit());
            crates[BonusKitType.Metal].AddRange(new[] { MetalBonusKit.GenerateKit(false), MetalBonusKit.GenerateKit(true) });
            crates[BonusKitType.Gold].AddRange(new[] { used, fresh });
            crates[BonusKitType.Diamond].Add(DiamondBonusKit.GenerateKit());

            string data = BaseBonusKit.GetKitsString(crates);
            // Only the ends of the string are pinned: it begins with the Simple crate, the two
            // Metal crates and a Gold crate's prefix followed by its first cell's data string, and
            // it ends with the Diamond crate, each crate closed by ';'.
            Assert.StartsWith("1_1_;2_0_;2_1_;3_0_3_" + used.GetCellAt(0).GetDataString() + "|", data);
            Assert.EndsWith("|;4_1_;", data);
            GameManager.SetPlayerCrates(crates);
            var back = GameManager.GetPlayerCrates();

            // After the round trip the counts per kind are 1, 2, 2 and 1 as stored, and the Metal
            // crates come back in the order opened, then not opened.
            Assert.Equal(new[] { 1, 2, 2, 1 }, back.Values.Select(l => l.Count));
            Assert.Equal(new[] { true, false }, back[BonusKitType.Metal].Select(k => k.IsOpened));
            var gold = back[BonusKitType.Gold].Cast<GoldBonusKit>().ToArray();
            // The Gold crate with cell 2 used comes back second, with 8 unused cells and the same
            // nine cell kinds as used; both Gold crates report 3 opened cells.
            Assert.Equal(new[] { 9, 8 }, gold.Select(k => k.NotUsedCellsCount()));
            Assert.Equal(new[] { 3, 3 }, gold.Select(k => k.GetOpenedCellsCount()));
            Assert.True(gold[1].GetCellAt(2).IsUsed);
            Assert.Equal(Enumerable.Range(0, 9).Select(i => used.GetCellAt(i).CellType), Enumerable.Range(0, 9).Select(i => gold[1].GetCellAt(i).CellType));
            Assert.Equal(BonusKitType.Diamond, back[BonusKitType.Diamond][0].KitType);
        }
    }
}
