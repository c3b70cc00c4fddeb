/*
 * Plays full runs to check how a run is built and played. Settings come from the saved car,
 * addons, power-ups and level options. Road pieces spawn ahead and are recycled behind, with
 * traffic and rising difficulty. Swipes change lanes, and a crossroad choice loads the next
 * location, both in a direct run and in a free ride started from the main menu. The debug menu
 * saves edited options and restarts the level. Each test ends by requiring that no exception was
 * logged.
 */
using System.IO;
using System.Linq;
using Alnolix.Utils;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.DebugMenu;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class RunTests : LevelTest
    {
        [Fact]
        public void TheRunIsBuiltFromTheSavedCarAddonsPowerUpsAndLevelOptions()
        {
            BaseAddon addon = FitAddon();
            addon.healthMultiply = 1.5f;
            addon.startSpeedMultiply = 2f;
            FitAddon("ex14", BaseAddon.AddonPositions.FrontBumper);
            GameManager.SetPowerUpLevel("Nitro", 3);
            Directory.CreateDirectory(Path.Combine(Player.PersistentDataPath, Location));
            // This saved file has version 10 and is accepted, so its speed and difficulty replace
            // the defaults.
            File.WriteAllText(Path.Combine(Player.PersistentDataPath, Location, "levelData.txt"), "{\"version\":10,\"startPlayerSpeed\":9,\"startDifficulty\":60}");

            Assert.True(StartRun());
            Assert.True(RunUntilStarted());

            LevelManager level = Level;
            Assert.True(level.freeMode);
            Assert.Equal(Location, level.locationLoader.locationId);
            Assert.Equal(9f, level.levelOptions.startPlayerSpeed);
            Assert.Equal(60, level.levelOptions.startDifficulty);
            // The start speed is the saved 9 doubled by the addon, 18, and the expected 150 health
            // reflects the addon's 1.5.
            Assert.Equal(18f, level.player.StartPlayerSpeed);
            Assert.Equal(150f, level.player.maxHealth);
            Assert.Equal(SkillType.Dash, level.currentSkillType);
            Assert.Equal(3f, level.bonusDict[BonusType.Nitro].bonusLevel);
            Assert.True(level.locationLoader.LocationLoaded);
            Assert.Equal(4, level.locationLoader.buildings.Count);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }

        [Fact]
        public void TheRoadIsGeneratedAheadAndRecycledBehindWithTrafficAndRampingDifficulty()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            // Read before the 500 steps so the ramp can be shown by comparison.
            float difficulty = level.difficulty;
            float speed = level.speedMultiplier;

            Player.Run(500);

            Assert.True(level.playerPos.z > 50);
            // The last road must end more than 10 units ahead of the truck. Every kept road must
            // reach past the truck minus its own length and 4, so pieces far behind have been
            // recycled, and two to five pieces stay alive.
            Assert.True(level.lastSpawnerRoad.SelfTransform.position.z + level.lastSpawnerRoad.EndBound > level.playerPos.z + 10);
            Assert.InRange(level.spawnedRoads.Count, 2, 5);
            Assert.All(level.spawnedRoads, r => Assert.True(r.SelfTransform.position.z + r.EndBound > level.playerPos.z - r.EndBound - 4));
            Assert.NotEmpty(level.spawnedCars);
            Assert.NotEmpty(level.spawnedHumans);
            Assert.True(level.difficulty > difficulty);
            Assert.True(level.speedMultiplier > speed);
            // Points trail the truck's z: z − 1 − points lies between 0 and 1.
            Assert.InRange(level.playerPos.z - 1 - level.playerPoints, 0f, 1f);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    
        [Fact]
        public void AHorizontalSwipeChangesLaneUpToTheOuterLaneWhereTheNextStreetLightWarns()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            PlayerVehicle truck = Level.player;

            // A rightward swipe of 20 with a small vertical 3 still moves one lane, to x =
            // laneWidth.
            Swipe(20, 3);
            Assert.Equal(1, truck.lane);
            Assert.Equal(Level.laneWidth, truck.SelfTransform.position.x, 3);

            // Two more right swipes stop at lane 2, the outer lane, where the next street light
            // ahead on the right shows its warning sign.
            Swipe(20, 0);
            Swipe(20, 0);
            Assert.Equal(2, truck.lane);
            Assert.Equal(2 * Level.laneWidth, truck.SelfTransform.position.x, 3);
            StreetLight ahead = Level.spawnedRoads.SelectMany(r => r.spawnedLights)
                .Where(l => l.SelfTransform.position.x > 0 && l.SelfTransform.position.z > truck.SelfTransform.position.z)
                .OrderBy(l => l.SelfTransform.position.z).First();
            Assert.True(ahead.warningSign.gameObject.activeSelf);

            // A left swipe returns to lane 1. A 2-unit swipe is too short to change lane, and so
            // is a vertical one.
            Swipe(-20, 0);
            Assert.Equal(1, truck.lane);
            Swipe(2, 0);
            Swipe(0, 20);
            Assert.Equal(1, truck.lane);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    
        [Fact]
        public void AtACrossroadTheButtonsOfferTheOtherLocationsAndATurnLoadsTheNextOne()
        {
            // An event location running now goes first in the free ride's locations.
            GameManager game = Prefab;
            // The event began an hour ago and lasts 24 hours, so it is running and the run starts
            // in TownLevel1.
            game.eventLocation = new GameManager.GameLocation { id = "TownLevel1", name = "TownLevel1", colorSchemes = new[] { ColorSchemeType.RedScheme } };
            System.DateTime start = System.DateTime.UtcNow.AddHours(-1);
            game.eventLocationDate = new SpecialOfferSlot.SpecialOfferDate { year = start.Year, month = start.Month, days = start.Day, hours = start.Hour, minutes = start.Minute };
            game.eventLocationHours = 24;
            Assert.True(StartRun());
            LevelManager run = Level;
            Assert.Equal(new[] { "TownLevel1", Location }, LevelManager.levelIds);
            Assert.Equal("TownLevel1", run.locationLoader.locationId);

            Assert.True(Player.RunUntil(() => run.rightCrossroadButton.activeSelf, 1000));
            Assert.True(run.leftCrossroadButton.activeSelf);
            // Both crossroad buttons show the localised name of the one other location.
            string name = Variables.GetTextVar("main", GameManager.Current.GetLocationFromID(Location).name);
            Assert.Equal(name, run.rightCrossroadField.generalText.text);
            Assert.Equal(name, run.leftCrossroadField.generalText.text);
            run.rightCrossroadButton.GetComponent<Button>().Press();
            Assert.False(run.rightCrossroadButton.activeSelf);

            // The turn starts and finishes. The run is then at location index 1, distance has been
            // recorded for TownLevel1, and the new location loads and keeps spawning road ahead.
            Assert.True(Player.RunUntil(() => run.isCrossroadTurn, 300));
            Assert.True(Player.RunUntil(() => !run.isCrossroadTurn, 300));
            Assert.Equal(1, run.levelIdNum);
            Assert.Equal(Location, run.locationLoader.locationId);
            Assert.Equal(Location, run.currentLocation.id);
            Assert.True(GameStatistic.GameDistances["TownLevel1"] > 0);
            Assert.True(Player.RunUntil(() => run.locationLoader.LocationLoaded, 100));
            Assert.Equal(4, run.locationLoader.buildings.Count);
            float z = run.playerPos.z;
            Player.Run(200);
            Assert.True(run.playerPos.z > z + 10);
            Assert.True(run.lastSpawnerRoad.SelfTransform.position.z + run.lastSpawnerRoad.EndBound > run.playerPos.z + 10);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    
        [Theory]
        [InlineData(false, "TownLevel2")]
        [InlineData(true, "TownLevel3")]
        public void InAFreeRideFromTheMenuTheCrossroadButtonTurnsIntoItsTown(bool left, string town)
        {
            // These statuses for levels 11 and 21 are set before booting. With them, the crossroad
            // offers TownLevel2 on the right and TownLevel3 on the left.
            GameManager.SetCompanyLevelStatus(11, MapLevelStatus.Stars2);
            GameManager.SetCompanyLevelStatus(21, MapLevelStatus.Current);
            Assert.True(Boot("Main"));
            MainSceneManager menu = MainSceneManager.Current;
            // The free ride is started through the menu's play and free play buttons, as a player
            // would.
            menu.GetComponentsInChildren<Button>(true).Single(b => b.name == "playButton").Press();
            Assert.True(Player.RunUntil(() => menu.freeplayButton.button.gameObject.activeInHierarchy, 200));
            menu.freeplayButton.button.Press();
            Assert.True(Player.RunUntil(() => Level != null && Level.player != null, 1000));
            Level.player.gameObject.AddComponent<global::FreakTruck.Host.Program.Road>();
            LevelManager run = Level;

            Assert.True(Player.RunUntil(() => run.leftCrossroadButton.activeSelf, 1000));
            // The chosen button's field shows the localised name of the town that turn leads to.
            Assert.Equal(Variables.GetTextVar("main", town), (left ? run.leftCrossroadField : run.rightCrossroadField).generalText.text);
            (left ? run.leftCrossroadButton : run.rightCrossroadButton).GetComponent<Button>().Press();

            Assert.True(Player.RunUntil(() => run.isCrossroadTurn, 300));
            Assert.True(Player.RunUntil(() => !run.isCrossroadTurn, 300));
            Assert.Equal(town, run.currentLocation.id);
            float z = run.playerPos.z;
            Player.Run(200);
            Assert.True(run.playerPos.z > z + 10);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }

        [Fact]
        public void TheDebugMenuSavesTheEditedLevelOptionsAndRestartsTheLevelWithThem()
        {
            // A developer build's scene holds the debug menu's button.
            Assert.True(StartRun(level => level.debugMenuButton = new GameObject("debugMenuButton").AddComponent<Button>()));
            LevelManager run = Level;
            DebugMenuGroup options = run.debugMenu.GetGroup("LevelOptions");
            // The fields start at the defaults: difficulty 40 and speed 7.5, formatted with n3
            // under the current culture just as the field shows it.
            Assert.Equal("40", options.GetInputFieldValue("startDifficulty"));
            Assert.Equal(7.5f.ToString("n3"), options.GetInputFieldValue("startPlayerSpeed"));

            // Opening the menu shows its scroll view and slows time to 0.001 rather than stopping
            // it.
            run.debugMenuButton.Press();
            Assert.True(run.debugMenu.scrollRect.gameObject.activeSelf);
            Assert.Equal(0.001f, Time.timeScale);
            ((DebugInputField)options.fields["startDifficulty"]).inputField.text = "70";
            ((DebugInputField)options.fields["startPlayerSpeed"]).inputField.text = "9.5";
            ((DebugButtonField)options.fields["SaveAndRestart"]).buttonField.Press();

            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
            // The saved file carries the edits at the current optVersion and keeps untouched
            // options, such as carTurnChance at 25.
            LevelOptions saved = LevelOptions.LoadData(Location);
            Assert.Equal(70, saved.startDifficulty);
            Assert.Equal(9.5f, saved.startPlayerSpeed);
            Assert.Equal(LevelOptions.optVersion, saved.version);
            Assert.Equal(25, saved.carTurnChance);
            // A new LevelManager replaces the old one and is built with the saved difficulty.
            Assert.True(Player.RunUntil(() => Level != run && Level.levelOptions != null, 100));
            Assert.Equal(70, Level.levelOptions.startDifficulty);
        }
    }
}
