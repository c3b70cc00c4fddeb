using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Alnolix.Unity.Core;
using Alnolix.Utils;
using FreakTruck;
using FreakTruck.MainScene;
using Tests.FreakTruck.Engine;
using UnityEngine;
using UnityEngine.StandIn;

namespace Tests.FreakTruck.Host
{
    /// <summary>
    /// Base of the tests that start the game the way its host does (FreakTruck.Host.Program.Start):
    /// each test starts from a reset player, a fresh save folder and the game's statics as a new
    /// process has them. Boot(scene) loads the scene (the prefab content the boot needs ships in
    /// 001_FreakTruck/Resources) and runs frames until GameManager is initiated and the scene's
    /// PrepareScene has ended.
    /// </summary>
    public abstract class BootTest : EngineTest
    {
        protected BootTest()
        {
            ResetGame();
        }

        /// <summary>Sets the game's static fields back to what a new process starts with.</summary>
        protected static void ResetGame()
        {
            GameStatics.Restore();
        }

        /// <summary>
        /// Starts the game from the scene as the host does, on the save folder of this test, and runs
        /// frames until GameManager is initiated and the scene's PrepareScene has ended. True if it
        /// ended without an exception. sceneContent, if given, runs once the scene's root has woken
        /// (before its PrepareScene goes past the boot), to put in what the scene would hold.
        /// </summary>
        protected static bool Boot(string scene, Action sceneContent = null, int maxFrames = 2000)
        {
            global::FreakTruck.Host.Program.Start(scene, Player.PersistentDataPath);
            Player.Frame();
            if (sceneContent != null) sceneContent();
            bool seen = false;
            Player.RunUntil(() => (seen |= Preparing()) && !Preparing(), maxFrames);
            bool failed = Player.Log.Any(e => e.type == LogType.Exception && e.message.Contains("PrepareScene()"));
            return seen && !Preparing() && !failed && GameManager.Current.Initiated;
        }

        /// <summary>The GameManager prefab, as the boot loads it.</summary>
        protected static GameManager Prefab { get { return Resources.Load<GameManager>("FreakTruck/GameManager"); } }

        /// <summary>Quits the game and starts a new process on the same save folder (not booted yet).</summary>
        protected static void Restart()
        {
            string save = Player.PersistentDataPath;
            Player.Quit();
            Player.Reset();
            Player.EchoLog = false;
            Player.PersistentDataPath = save;
            ResetGame();
        }

        /// <summary>Presses the menu's Play button and runs until the mode window has opened.</summary>
        protected static void OpenModeWindow()
        {
            MainSceneManager menu = MainSceneManager.Current;
            menu.GetComponentsInChildren<UnityEngine.UI.Button>(true).Single(b => b.name == "playButton").Press();
            Xunit.Assert.True(WaitWindow(menu.selectModeWindow));
        }

        /// <summary>Runs frames until the window has opened (or closed) and its animation ended.</summary>
        protected static bool WaitWindow(UIWindow window, bool open = true, int maxFrames = 200)
        {
            return Player.RunUntil(() => window.gameObject.activeSelf == open && !window.windowAnim.IsPlaying, maxFrames);
        }

        /// <summary>Exceptions the game logged (an exception in a frame is logged and the frame goes on).</summary>
        protected static string[] Exceptions()
        {
            return Player.Log.Where(e => e.type == LogType.Exception).Select(e => e.message).ToArray();
        }

        /// <summary>Whether a scene manager's PrepareScene is among the running actions.</summary>
        static bool Preparing()
        {
            object updateManager = typeof(UpdateManager).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (updateManager == null) return false;
            IDictionary actions = (IDictionary)typeof(UpdateManager).GetField("actions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updateManager);
            return actions.Keys.Cast<object>().Any(e => e.GetType().Name.StartsWith("<PrepareScene>"));
        }
    }

    /// <summary>
    /// Every static field of the game's assemblies as a new process has it (singletons, loaded texts,
    /// combos, statistics, daily missions...), taken when the tests load, before any test runs, and
    /// put back by Restore (collections as copies, so a test's changes don't reach the next).
    /// </summary>
    static class GameStatics
    {
        static readonly List<KeyValuePair<FieldInfo, object>> initial = new List<KeyValuePair<FieldInfo, object>>();

        [ModuleInitializer]
        internal static void Take()
        {
            foreach (Type type in new[] { typeof(GameManager).Assembly, typeof(Variables).Assembly }.SelectMany(a => a.GetTypes()))
            {
                if (type.ContainsGenericParameters || type.IsEnum) continue;
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        initial.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
            }
        }

        internal static void Restore()
        {
            foreach (KeyValuePair<FieldInfo, object> field in initial)
                field.Key.SetValue(null, Copy(field.Value));
        }

        static object Copy(object value)
        {
            if (value is Array array) return array.Clone();
            if (value == null || value.GetType().Namespace != "System.Collections.Generic") return value;
            Type items = value.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            ConstructorInfo copy = items == null ? null : value.GetType().GetConstructor(new[] { items });
            return copy == null ? value : copy.Invoke(new[] { value });
        }
    }
}
