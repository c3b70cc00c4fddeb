/*
 * Drives the booted Main scene through its buttons and checks what the menu shows and where it
 * sends the player. Each test seeds the save through GameManager setters before calling BootMenu,
 * so the menu finds that state when it boots, and then reads MainSceneManager.Current. Player.Run
 * and Player.RunUntil advance frames so that windows can open and scene loads can finish before
 * the asserts run. Ride choices are checked through the static LevelManager fields
 * campaignMission, levelNum and levelIds, which the menu fills before it loads the Game or Garage
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.FreakTruck.MainScene
{
    public class MenuTests : SceneTest
    {
        /// <summary>
        /// Set only by BootMenu and null until then, so every test boots before it touches the
        /// menu.
        /// </summary>
        MainSceneManager menu;

        void BootMenu()
        {
            // Boot must succeed before Current is read; otherwise menu would hold no live manager.
            Assert.True(Boot("Main"));
            menu = MainSceneManager.Current;
        }

        /// <summary>Presses the menu's button of that name.</summary>
        void Press(string name)
        {
            // Single throws when no button, or more than one button, has the name, so a renamed or
            // duplicated button fails the test instead of pressing the wrong one. Passing true to
            // GetComponentsInChildren also finds buttons inside hidden windows.
            menu.GetComponentsInChildren<Button>(true).Single(b => b.name == name).Press();
        }

        [Fact]
        public void PlayOpensTheModeWindowThatHoldsTheRideButtonsAndBackClosesIt()
        {
            BootMenu();
            // The ride buttons are pressed before the mode window is open and must do nothing:
            // five frames later the event system still runs and the map is still hidden.
            menu.freeplayButton.button.Press();
            menu.companyButton.button.Press();
            Player.Run(5);
            Assert.True(menu.unityEventSystem.enabled);
            Assert.False(menu.companyMap.gameObject.activeSelf);

            OpenModeWindow();
            menu.backSelectModeButton.button.Press();

            // RunUntil returns false if the window is still active after 200 frames.
            Assert.True(Player.RunUntil(() => !menu.selectModeWindow.gameObject.activeSelf, 200));
        }

        [Fact]
        public void MenuShowsTheSavedTruckWithItsSkinAndAddons()
        {
            // The bumper is built for Car2 and saved twice: once fitted on the FrontBumper mount
            // and once in the owned addon list.
            BaseAddon bumper = Addon("ex14", "Car2");
            GameManager.PlayerCarID = "Car2";
            GameManager.SetPlayerCarData("Car2", "skin2", new Dictionary<BaseAddon.AddonPositions, BaseAddon> { { BaseAddon.AddonPositions.FrontBumper, bumper } },
                new List<BaseAddon> { bumper }, new List<BaseSkin>(), new HashSet<string>(), new Dictionary<string, int>());
            // 250000 must show as "250 km" in the score field, so 250000 / 1000 = 250 followed by
            // the unit.
            GameManager.PlayerScores = 250000;

            BootMenu();

            Assert.Equal("Monster", menu.player.carName);
            Assert.Equal("skin2", menu.player.skin.name);
            Assert.Equal("ex14", menu.player.addedAddons[BaseAddon.AddonPositions.FrontBumper].name);
            // The shown truck must be parented under playerCarPoint, not just exist in the scene.
            Assert.Same(menu.playerCarPoint, menu.player.transform.parent);
            Assert.Equal("250 km", menu.scoresTextField.generalText.text);
        }

        [Fact]
        public void FreeRideStartsInTheTownsTheCampaignUnlocked()
        {
            // A status at 11 or 21 counts as reaching that campaign block, so free ride gets
            // TownLevel2 and TownLevel3 after the base TownLevel1.
            GameManager.SetCompanyLevelStatus(11, MapLevelStatus.Stars2);
            GameManager.SetCompanyLevelStatus(21, MapLevelStatus.Current);
            BootMenu();

            OpenModeWindow();
            menu.freeplayButton.button.Press();

            Assert.Null(LevelManager.campaignMission);
            Assert.Equal(-1, LevelManager.levelNum);
            Assert.Equal(new[] { "TownLevel1", "TownLevel2", "TownLevel3" }, LevelManager.levelIds);
            // The event system is off as soon as a ride starts, so no further menu input is taken
            // while the Game scene loads.
            Assert.False(menu.unityEventSystem.enabled);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 500));
        }

        [Fact]
        public void MapShowsSavedLevelsRefusesUnreachedOrBlockedOnesAndStartsTheCurrentOne()
        {
            // Levels 1–5 have three stars, level 6 has one star and level 7 is current, so levels
            // 8 and up are unreached. levelPoints is indexed by level minus one: index 6 is level
            // 7 and index 7 is level 8, which is labelled "8".
            for (int level = 1; level < 6; level++) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Stars3);
            GameManager.SetCompanyLevelStatus(6, MapLevelStatus.Stars1);
            GameManager.SetCompanyLevelStatus(7, MapLevelStatus.Current);
            BootMenu();
            CompanyMap map = menu.companyMap;

            OpenModeWindow();
            menu.companyButton.button.Press();
            Player.Run(5);
            Assert.True(map.gameObject.activeSelf);
            MapLevelPoint done = map.levelPoints[0], current = map.levelPoints[6], unreached = map.levelPoints[7];
            Assert.True(done.enableState.activeSelf && done.star3On.activeSelf && !done.currentState.activeSelf);
            Assert.True(current.currentState.activeSelf && !current.star1On.activeSelf);
            Assert.True(unreached.disableState.activeSelf && !unreached.enableState.activeSelf);
            Assert.Equal("8", unreached.numberField.generalText.text);

            // Even an unreached point opens the info window, with its text in gray. Its go button
            // then leads to needAnyWindow instead of a ride.
            unreached.selfButton.Press();
            Player.Run(30);
            Assert.True(map.imageLevelWindow.gameObject.activeSelf);
            Assert.Equal("Mission 8", map.imageLevelWindow.infoField.generalText.text);
            Assert.Equal(Color.gray, map.imageLevelWindow.infoField.TextColor);
            map.imageLevelWindow.goButton.button.Press();
            Player.Run(30);
            Assert.Equal("Complete the previous levels first.", map.needAnyWindow.infoField.generalText.text);

            // Level 7 is current but still blocked. With no power-up upgraded, its go button asks
            // for an upgrade and leaves campaignMission null.
            current.selfButton.Press();
            Player.Run(30);
            map.imageLevelWindow.goButton.button.Press();
            Player.Run(30);
            Assert.Equal("Upgrade a power-up in the garage first.", map.needAnyWindow.infoField.generalText.text);
            Assert.Null(LevelManager.campaignMission);

            // Level 2 is finished and can be replayed. Go sets mission2 and levelNum 2 and plays
            // TownLevel1, the town of the first block of levels.
            map.levelPoints[1].selfButton.Press();
            Player.Run(30);
            map.imageLevelWindow.goButton.button.Press();
            Assert.Same(map.missions.mission2, LevelManager.campaignMission);
            Assert.Equal(2, LevelManager.levelNum);
            Assert.Equal(new[] { "TownLevel1" }, LevelManager.levelIds);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 500));
        }

        [Fact]
        public void GarageButtonLeavesTheMenuForTheGarage()
        {
            BootMenu();

            // The garage button has no field on the manager, so it is found by its object name.
            Press("garageButton");

            Assert.False(menu.unityEventSystem.enabled);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Garage", 500));
            Assert.NotNull(GarageManager.Current);
        }

        [Fact]
        public void AfterACompletedLevelTheMapReopensAndAnnouncesWhatItsStarsUnlocked()
        {
            // Levels 1–3 are finished and 4 is current. fromLevelComplete together with levelNum 3
            // makes this boot reopen the map at once.
            for (int level = 1; level < 4; level++) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Stars2);
            GameManager.SetCompanyLevelStatus(4, MapLevelStatus.Current);
            MainSceneManager.fromLevelComplete = true;
            LevelManager.levelNum = 3;
            // openedCars holds the cars a finished level unlocked. After the boot, Car2 must be
            // announced under its car name Monster, the list must be empty and fromLevelComplete
            // must be cleared, so the next boot doesn't announce it again.
            CompanyMap.openedCars.Add("Car2");

            BootMenu();

            Assert.True(menu.companyMap.gameObject.activeSelf);
            Assert.True(menu.companyMap.levelPoints[3].currentState.activeSelf);
            Assert.False(MainSceneManager.fromLevelComplete);
            Assert.Equal("Monster", GameManager.Current.unlockItemWindow.itemNameField.generalText.text);
            Assert.Empty(CompanyMap.openedCars);
        }

        [Theory]
        [InlineData(new int[0], new[] { "TownLevel1" })]
        [InlineData(new[] { 11, 21, 31, 41, 51 }, new[] { "TownLevel1", "TownLevel2", "TownLevel3", "TownLevel1", "TownLevel3", "TownLevel2" })]
        [InlineData(new[] { 31, 51 }, new[] { "TownLevel1", "TownLevel1", "TownLevel2" })]
        public void FreeRideAddsTheTownOfEachCampaignBlockReached(int[] reached, string[] towns)
        {
            // Setting a level to Current counts as reaching its block. In the first row nothing is
            // reached and only TownLevel1 is offered; in the third row, 31 and 51 add TownLevel1
            // and TownLevel2.
            foreach (int level in reached) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Current);
            BootMenu();

            // A null mission with level -1 is the free-ride path of GotoGame.
            menu.GotoGame(null, -1);

            Assert.Equal(towns, LevelManager.levelIds);
        }

        [Theory]
        [InlineData(10, "TownLevel1")]
        [InlineData(11, "TownLevel2")]
        [InlineData(30, "TownLevel3")]
        [InlineData(31, "TownLevel1")]
        [InlineData(50, "TownLevel3")]
        [InlineData(51, "TownLevel2")]
        public void CampaignLevelPlaysInTheTownOfItsBlock(int level, string town)
        {
            BootMenu();

            // Blocks of ten levels map to towns: 1–10 TownLevel1, 11–20 TownLevel2, 21–30
            // TownLevel3, 31–40 TownLevel1 and 51 onward TownLevel2, matching the towns that free
            // ride adds for each block reached.
            menu.GotoGame(new DistanceMission(), level);

            Assert.Equal(new[] { town }, LevelManager.levelIds);
        }

        /// <summary>
        /// garage: what the save holds, by words: Car2 (selected), Nitro (upgraded once), or
        /// mount:addon fitted to the selected car, a shipped one, or one of the test's own named after
        /// the skill it opens. need: the item the blocked level's popup asks for.
        /// </summary>
        [Theory]
        [InlineData(7, "", true, null)]
        [InlineData(7, "Nitro", false, null)]
        [InlineData(11, "Car2 FrontBumper:ex14", true, "ex14")]
        [InlineData(12, "Roof:ex1", true, null)]
        [InlineData(13, "", true, "Monster")]
        [InlineData(23, "FrontBumper:ex16", true, null)]
        [InlineData(25, "Roof:ex1", true, null)]
        [InlineData(34, "FrontBumper:Slowdown", true, null)]
        [InlineData(46, "Roof:ex4", true, null)]
        public void LevelIsBlockedUntilTheGarageMeetsItsRequirement(int level, string garage, bool blocked, string need)
        {
            // The car stays Car1 unless the word Car2 appears. Car2 has to come before any addon
            // word, because each addon is built for whatever car is current at that point.
            string car = "Car1";
            var fitted = new Dictionary<BaseAddon.AddonPositions, string>();
            // RemoveEmptyEntries makes an empty garage string produce no words, so only an empty
            // fitting is saved.
            foreach (string word in garage.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fit = word.Split(':');
                if (word == "Car2") GameManager.PlayerCarID = car = "Car2";
                else if (word == "Nitro") GameManager.SetPowerUpLevel("Nitro", 0.1f);
                else
                {
                    BaseAddon addon = Addon(fit[1], car);
                    // An addon name that parses as a SkillType, such as Slowdown, gets one added
                    // skill that opens that skill. Names like ex14 don't parse and are left as
                    // Addon built them.
                    if (System.Enum.TryParse(fit[1], out SkillType skill))
                        addon.addedSkills = new[] { new BaseAddon.Skillptions { skillType = skill, openSkill = true } };
                    // Keys are mount names and values are addon names; a second word for the same
                    // mount overwrites the first.
                    fitted[System.Enum.Parse<BaseAddon.AddonPositions>(fit[0])] = fit[1];
                }
            }
            GameManager.SetSelectedAddons(car, fitted);
            BootMenu();
            OpenModeWindow();
            menu.companyButton.button.Press();

            // levelPoints is indexed by level minus one.
            MapLevelPoint point = menu.companyMap.levelPoints[level - 1];

            Assert.Equal(blocked, point.blocked);
            if (need == null) return;
            // blockedAction is invoked directly to read the popup; rows with a null need skip this
            // step.
            point.blockedAction();
            Assert.Equal(need, menu.companyMap.needItemWindow.infoField.generalText.text);
        }

        /// <summary>
        /// Each shipped car with each set of its shipped addons the garage can fit (one or none on each
        /// of its mounts), saved and shown on the map: between them they open every level from 10 to 50.
        /// </summary>
        [Fact]
        public void TheShippedCarsAndAddonsOpenEveryLevelFrom10To50()
        {
            var opened = new HashSet<int>();
            // Collects every level that is unblocked for at least one shipped car with some
            // fitting of that car's own addons.
            foreach (GameManager.PlayerCarItem car in Prefab.playerCars)
            {
                string path = "FreakTruck/PlayerCars/" + car.carId + "/";
                CarItemsInfo items = Resources.Load<CarItemsInfo>(path + "itemsInfo");
                var sets = new List<Dictionary<BaseAddon.AddonPositions, string>> { new Dictionary<BaseAddon.AddonPositions, string>() };
                foreach (BaseAddon.AddonContainer mount in Resources.Load<PlayerVehicle>(path + "Player").addonLocations)
                    sets = sets.SelectMany(set => new string[] { null }.Concat(items.addons.Where(a => (a.addonPositions & mount.positionType) != 0).Select(a => a.name))
                        .Select(id => id == null ? set : new Dictionary<BaseAddon.AddonPositions, string>(set) { [mount.positionType] = id })).ToList();
                foreach (Dictionary<BaseAddon.AddonPositions, string> set in sets)
                {
                    // Each set is saved and booted on its own, after Restart.
                    Restart();
                    GameManager.PlayerCarID = car.carId;
                    GameManager.SetSelectedAddons(car.carId, set);
                    BootMenu();
                    OpenModeWindow();
                    menu.companyButton.button.Press();
                    opened.UnionWith(menu.companyMap.levelPoints.Where(p => !p.blocked).Select(p => p.levelNum));
                }
            }
            // Range(10, 41) covers levels 10 to 50 inclusive; Except leaves any level that no set
            // unblocked.
            Assert.Empty(Enumerable.Range(10, 41).Except(opened));
        }
    }
}
