// The game's start: does the engine's part and no more. It points persistentDataPath at a save
// folder, registers each scene's root component with the engine stand-in, loads the first scene,
// runs frames, and prints the game's log and the state it reached.
using System;
using System.Collections.Generic;
using System.IO;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace FreakTruck.Host
{
    public static class Program
    {
        /// <summary>Each scene's root component, as the built scenes would hold it.</summary>
        public static readonly Dictionary<string, Type> SceneRoots = new Dictionary<string, Type>
        {
            { "Main", typeof(MainSceneManager) },
            { "Garage", typeof(GarageManager) },
            { "Game", typeof(LevelManager) },
        };

        /// <summary>Sets the save folder, registers the scene roots and loads the first scene.</summary>
        public static void Start(string scene, string saveFolder)
        {
            if (!SceneRoots.ContainsKey(scene)) throw new ArgumentException("No scene " + scene + "; one of Main, Garage, Game.");
            Directory.CreateDirectory(saveFolder);
            Player.PersistentDataPath = saveFolder;
            // A phone held upright: the game runs in portrait (its first start waits for it).
            Player.SetScreenSize(720, 1280);
            Screen.orientation = ScreenOrientation.Portrait;
            foreach (KeyValuePair<string, Type> root in SceneRoots) Player.RegisterSceneRoot(root.Key, root.Value);
            SceneManager.LoadScene(scene);
        }

        /// <summary>
        /// One frame, with the physics engine's part in a run: the road's collider holds the truck on
        /// the road (the level lifts it by playerY each frame).
        /// </summary>
        public static void Frame()
        {
            Player.Frame();
            LevelManager level = LevelManager.Current;
            if (level != null && level.player != null && level.player.GetComponent<Road>() == null)
                level.player.gameObject.AddComponent<Road>();
        }

        /// <summary>The road's collider under the truck: each physics step the truck is back on the road.</summary>
        public class Road : MonoBehaviour
        {
            void FixedUpdate()
            {
                Vector3 position = transform.position;
                position.y = 0;
                transform.position = position;
            }
        }

        static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "Main";
            int frames = args.Length > 1 ? int.Parse(args[1]) : 500;
            string saveFolder = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "save");

            Start(scene, saveFolder);
            for (int i = 0; i < frames; i++) Frame();
            Player.Quit();

            Console.WriteLine();
            Console.WriteLine("save folder: " + Path.GetFullPath(saveFolder));
            Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name + " after " + frames + " frames");
            Console.WriteLine("GameManager initiated: " + GameManager.Current.Initiated);
            Console.WriteLine("money: " + GameManager.PlayerMoney + ", spanners: " + GameManager.PlayerSpanners
                + ", player level: " + GameManager.GetLevelOfPlayerXP(GameManager.PlayerXP));
            Console.WriteLine("selected car: " + GameManager.PlayerCarID);
            LevelManager level = LevelManager.Current;
            if (level != null)
                Console.WriteLine("run started: " + level.isGameStarted + ", truck at " + level.playerPos.z.ToString("0") + " m, road fragments: "
                    + level.spawnedRoads.Count + ", cars: " + level.spawnedCars.Count + ", humans: " + level.spawnedHumans.Count);
            Console.WriteLine("daily missions: " + (LevelManager.dailyMissions == null ? "none" : LevelManager.dailyMissions.Count.ToString()));
            if (LevelManager.dailyMissions != null)
                foreach (BaseMission mission in LevelManager.dailyMissions)
                    Console.WriteLine("  " + mission.GetType().Name + ": " + mission.MissionText);
            return 0;
        }
    }
}
