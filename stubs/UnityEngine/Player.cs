// Stand-in for the Unity player itself, for the host and the tests only (the game never calls it):
// it runs frames, sets where the player's folders are, registers each scene's root objects, sets
// the screen and the input the device would give, raises the application events, keeps the log,
// and resets every piece of engine state between tests.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.StandIn
{
    public struct LogEntry
    {
        public LogType type;
        public string message;

        public override string ToString() { return type + ": " + message; }
    }

    public static class Player
    {
        static readonly List<LogEntry> log = new List<LogEntry>();
        static string persistentDataPath;
        static string streamingAssetsPath;
        static string resourcesPath;
        static string scenesPath;

        /// <summary>Unscaled seconds one frame advances (by default one fixed step, 0.02).</summary>
        public static float FrameTime { get; set; } = 0.02f;

        /// <summary>Whether log lines are also written to the console.</summary>
        public static bool EchoLog { get; set; } = true;

        /// <summary>
        /// Application.persistentDataPath (where PlayerPrefs are kept). By default the environment
        /// variable UNITY_PERSISTENT_DATA_PATH, else a folder under the system's temp folder.
        /// </summary>
        public static string PersistentDataPath
        {
            get
            {
                if (persistentDataPath == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    persistentDataPath = !string.IsNullOrEmpty(fromEnvironment)
                        ? fromEnvironment
                        : Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
                }
                return persistentDataPath;
            }
            set
            {
                persistentDataPath = value;
                PlayerPrefs.Unload();
            }
        }

        /// <summary>
        /// Application.streamingAssetsPath, the game's shipped data (also where Resources finds text
        /// assets). By default the environment variable UNITY_STREAMING_ASSETS_PATH, else the folder
        /// 001_FreakTruck/StreamingAssets of the checkout this program runs from.
        /// </summary>
        public static string StreamingAssetsPath
        {
            get { return Shipped(ref streamingAssetsPath, "UNITY_STREAMING_ASSETS_PATH", "StreamingAssets"); }
            set { streamingAssetsPath = value; }
        }

        /// <summary>
        /// Where the data of the game's Resources assets ships: e.g. the file FreakTruck/GameManager.json
        /// there fills the serialized fields of Resources.Load("FreakTruck/GameManager"), as Unity's
        /// serialized asset would.
        /// By default the environment variable UNITY_RESOURCES_PATH, else the folder
        /// 001_FreakTruck/Resources of the checkout this program runs from.
        /// </summary>
        public static string ResourcesPath
        {
            get { return Shipped(ref resourcesPath, "UNITY_RESOURCES_PATH", "Resources"); }
            set { resourcesPath = value; }
        }

        /// <summary>
        /// Where each scene's data ships: the file Main.json there fills the serialized fields of the
        /// root that scene Main holds (RegisterSceneRoot), in the form of Resources data. By default
        /// the environment variable UNITY_SCENES_PATH, else the folder 001_FreakTruck/Scenes of the checkout.
        /// </summary>
        public static string ScenesPath
        {
            get { return Shipped(ref scenesPath, "UNITY_SCENES_PATH", "Scenes"); }
            set { scenesPath = value; }
        }

        /// <summary>
        /// The project's settings: TagManager.json there names the layers ({"layers": [name of layer
        /// 0, 1, ...]}), read whenever the player starts or resets. The folder 001_FreakTruck/ProjectSettings
        /// of the checkout.
        /// </summary>
        internal static string ProjectSettingsPath { get { return FindShippedData("ProjectSettings"); } }

        /// <summary>The folder the environment variable names, else the checkout's 001_FreakTruck/folder.</summary>
        static string Shipped(ref string path, string variable, string folder)
        {
            if (path == null)
            {
                string fromEnvironment = Environment.GetEnvironmentVariable(variable);
                path = !string.IsNullOrEmpty(fromEnvironment) ? fromEnvironment : FindShippedData(folder);
            }
            return path;
        }

        static string FindShippedData(string folder)
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string game = Path.Combine(dir.FullName, "001_FreakTruck");
                if (Directory.Exists(game)) return Path.Combine(game, folder);
            }
            return Path.Combine(AppContext.BaseDirectory, folder);
        }

        /// <summary>
        /// Loading the scene creates a blank placeholder (as Resources gives) of this component
        /// type as one of its root objects.
        /// </summary>
        public static void RegisterSceneRoot(string sceneName, Type rootComponentType)
        {
            if (!typeof(Component).IsAssignableFrom(rootComponentType))
                throw new ArgumentException(rootComponentType + " is not a component type.");
            SceneRegistry.RegisterRoot(sceneName, rootComponentType);
        }

        /// <summary>
        /// The asset at this Resources path, put in the build (a blank placeholder unless shipped),
        /// even where a numbered series would end before it; a test fills in what the asset would hold.
        /// </summary>
        public static T AddAsset<T>(string path) where T : Object
        {
            return (T)Resources.Load(path, typeof(T), true);
        }

        /// <summary>
        /// The asset at this Resources path, put in the build with this data (the JSON of its root
        /// object's fields, as if it shipped as path.json), so it loads with it again after an unload.
        /// </summary>
        public static T AddAsset<T>(string path, string data) where T : Object
        {
            Resources.AddData(path, typeof(T), data);
            return AddAsset<T>(path);
        }

        /// <summary>Names a layer, as the project's layer settings would.</summary>
        public static void SetLayerName(int layer, string name) { LayerMask.names[layer] = name; }

        public static void Frame() { Engine.Frame(); }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>Runs frames until the condition holds (checked before each); false if it never did.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Engine.Frame();
            }
            return condition();
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.s_Width = width;
            Screen.s_Height = height;
        }

        /// <summary>The mouse for the next frames: its position and whether the left button is held.</summary>
        public static void SetMouse(Vector3 position, bool leftButton)
        {
            Input.s_MousePosition = position;
            Input.SetMouseButton(0, leftButton);
        }

        /// <summary>The touches Input reports from the next frame on.</summary>
        public static void SetTouches(params Touch[] touches) { Input.s_Touches = touches ?? new Touch[0]; }

        public static void SetKey(KeyCode key, bool pressed) { Input.SetKey(key, pressed); }

        /// <summary>OnApplicationPause(paused) to every script, as when the app goes to the background.</summary>
        public static void Pause(bool paused) { Engine.SendApplicationMessage("OnApplicationPause", paused, true); }

        /// <summary>OnApplicationFocus(focused) to every script.</summary>
        public static void Focus(bool focused) { Engine.SendApplicationMessage("OnApplicationFocus", focused, true); }

        /// <summary>OnApplicationQuit to every script, then PlayerPrefs are saved, as Unity does.</summary>
        public static void Quit()
        {
            Engine.SendApplicationMessage("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
        }

        public static IReadOnlyList<LogEntry> Log { get { return log; } }

        internal static void AddLog(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            log.Add(new LogEntry { type = type, message = text });
            if (!EchoLog) return;
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine(type + ": " + text);
        }

        /// <summary>
        /// Forgets all engine state: every object (DontDestroyOnLoad ones too) is destroyed, time,
        /// input, screen, scenes and their registered roots, loaded resources, layer names and the
        /// log start afresh, as do the other stand-ins' settings (StandInState), and PlayerPrefs are read again from the (possibly new) persistent path.
        /// The game's own static fields are the caller's business.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneRegistry.Reset();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            LayerMask.ResetNames();
            PlayerPrefs.Unload();
            StandInState.Reset();
            log.Clear();
            FrameTime = 0.02f;
        }
    }
}
