using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.MainScene
{
    public class MenuTests : SceneTest
    {
        MainSceneManager menu;

        /// <summary>
        /// Boots into the menu, its fields each with an object of its own, and the campaign map the scene
        /// holds (closed) with a point per level for the first levels.
        /// </summary>
        void BootMenu(int levels = 3)
        {
            Assert.True(Boot("Main", () =>
            {
                Separate(menu = MainSceneManager.Current);
                CompanyMap map = menu.companyMap = Own<CompanyMap>(menu.transform);
                map.scroll.content = Own<RectTransform>(map.transform);
                map.levelPoints = new MapLevelPoint[levels];
                for (int i = 0; i < levels; i++) map.levelPoints[i] = Own<MapLevelPoint>(map.scroll.content);
                map.gameObject.SetActive(false);
            }));
        }

        [Fact]
        public void J21_MenuShowsTheSavedTruckWithItsSkinAndAddons()
        {
            BaseAddon bumper = Player.AddAsset<BaseAddon>("FreakTruck/PlayerCars/Car2/addons/ex14");
            Player.AddAsset<BaseSkin>("FreakTruck/PlayerCars/Car2/Skins/skin2");
            Resources.Load<PlayerVehicle>("FreakTruck/PlayerCars/Car2/Player").carName = "Monster";
            GameManager.PlayerCarID = "Car2";
            GameManager.SetPlayerCarData("Car2", "skin2", new Dictionary<BaseAddon.AddonPositions, BaseAddon> { { BaseAddon.AddonPositions.FrontBumper, bumper } },
                new List<BaseAddon> { bumper }, new List<BaseSkin>(), new HashSet<string>(), new Dictionary<string, int>());
            GameManager.PlayerScores = 250000;

            BootMenu();

            Assert.Equal("Monster", menu.player.carName);
            Assert.Equal("skin2", menu.player.skin.name);
            Assert.Equal("ex14", menu.player.addedAddons[BaseAddon.AddonPositions.FrontBumper].name);
            Assert.Same(menu.playerCarPoint, menu.player.transform.parent);
            Assert.Equal("250 km", menu.scoresTextField.generalText.text);
        }

        [Fact]
        public void J22_FreeRideStartsInTheTownsTheCampaignUnlocked()
        {
            GameManager.SetCompanyLevelStatus(11, MapLevelStatus.Stars2);
            GameManager.SetCompanyLevelStatus(21, MapLevelStatus.Current);
            BootMenu();

            menu.ShowSelectModeWindow();
            Player.Run(30);
            Assert.True(menu.selectModeWindow.gameObject.activeSelf);
            menu.freeplayButton.button.Press();

            Assert.Null(LevelManager.campaignMission);
            Assert.Equal(-1, LevelManager.levelNum);
            Assert.Equal(new[] { "TownLevel1", "TownLevel2", "TownLevel3" }, LevelManager.levelIds);
            Assert.False(menu.unityEventSystem.enabled);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 500));
        }

        [Fact]
        public void J23_MapShowsSavedLevelsRefusesUnreachedOrBlockedOnesAndStartsTheCurrentOne()
        {
            for (int level = 1; level < 6; level++) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Stars3);
            GameManager.SetCompanyLevelStatus(6, MapLevelStatus.Stars1);
            GameManager.SetCompanyLevelStatus(7, MapLevelStatus.Current);
            BootMenu(8);
            CompanyMap map = menu.companyMap;

            menu.companyButton.button.Press();
            Player.Run(5);
            Assert.True(map.gameObject.activeSelf);
            MapLevelPoint done = map.levelPoints[0], current = map.levelPoints[6], unreached = map.levelPoints[7];
            Assert.True(done.enableState.activeSelf && done.star3On.activeSelf && !done.currentState.activeSelf);
            Assert.True(current.currentState.activeSelf && !current.star1On.activeSelf);
            Assert.True(unreached.disableState.activeSelf && !unreached.enableState.activeSelf);
            Assert.Equal("8", unreached.numberField.generalText.text);

            unreached.selfButton.Press();
            Player.Run(30);
            Assert.True(map.imageLevelWindow.gameObject.activeSelf);
            Assert.Equal("Mission 8", map.imageLevelWindow.infoField.generalText.text);
            Assert.Equal(Color.gray, map.imageLevelWindow.infoField.TextColor);
            map.imageLevelWindow.goButton.button.Press();
            Player.Run(30);
            Assert.Equal("Complete the previous levels first.", map.needAnyWindow.infoField.generalText.text);

            current.selfButton.Press();
            Player.Run(30);
            map.imageLevelWindow.goButton.button.Press();
            Player.Run(30);
            Assert.Equal("Upgrade a power-up in the garage first.", map.needAnyWindow.infoField.generalText.text);
            Assert.Null(LevelManager.campaignMission);

            map.levelPoints[1].selfButton.Press();
            Player.Run(30);
            map.imageLevelWindow.goButton.button.Press();
            Assert.Same(map.missions.mission2, LevelManager.campaignMission);
            Assert.Equal(2, LevelManager.levelNum);
            Assert.Equal(new[] { "TownLevel1" }, LevelManager.levelIds);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 500));
        }

        [Fact]
        public void J24_GarageButtonLeavesTheMenuForTheGarage()
        {
            BootMenu();

            menu.GotoGarage();

            Assert.False(menu.unityEventSystem.enabled);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Garage", 500));
            Assert.NotNull(GarageManager.Current);
        }

        [Fact]
        public void J25_AfterACompletedLevelTheMapReopensAndAnnouncesWhatItsStarsUnlocked()
        {
            for (int level = 1; level < 4; level++) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Stars2);
            GameManager.SetCompanyLevelStatus(4, MapLevelStatus.Current);
            MainSceneManager.fromLevelComplete = true;
            LevelManager.levelNum = 3;
            CompanyMap.openedCars.Add("Car2");

            BootMenu(5);

            Assert.True(menu.companyMap.gameObject.activeSelf);
            Assert.True(menu.companyMap.levelPoints[3].currentState.activeSelf);
            Assert.False(MainSceneManager.fromLevelComplete);
            Assert.Equal("Monster", GameManager.Current.unlockItemWindow.itemNameField.generalText.text);
            Assert.Empty(CompanyMap.openedCars);
        }
    }
}
