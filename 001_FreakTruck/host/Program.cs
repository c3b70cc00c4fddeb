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

        static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "Main";
            int frames = args.Length > 1 ? int.Parse(args[1]) : 500;
            string saveFolder = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "save");

            Start(scene, saveFolder);
            Player.Run(frames);
            Player.Quit();

            Console.WriteLine();
            Console.WriteLine("save folder: " + Path.GetFullPath(saveFolder));
            Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name + " after " + frames + " frames");
            Console.WriteLine("GameManager initiated: " + GameManager.Current.Initiated);
            Console.WriteLine("money: " + GameManager.PlayerMoney + ", spanners: " + GameManager.PlayerSpanners
                + ", player level: " + GameManager.GetLevelOfPlayerXP(GameManager.PlayerXP));
            Console.WriteLine("selected car: " + GameManager.PlayerCarID);
            Console.WriteLine("daily missions: " + (LevelManager.dailyMissions == null ? "none" : LevelManager.dailyMissions.Count.ToString()));
            if (LevelManager.dailyMissions != null)
                foreach (BaseMission mission in LevelManager.dailyMissions)
                    Console.WriteLine("  " + mission.GetType().Name + ": " + mission.MissionText);
            return 0;
        }
    }
}
