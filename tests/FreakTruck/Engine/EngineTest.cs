using System;
using System.IO;
using System.Reflection;
using Alnolix.Unity.Core;
using Alnolix.Unity.PhysicsUtils3D;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    /// <summary>
    /// Base of the tests that drive the game's engine-side library through the Unity stand-in:
    /// every test starts from a reset player, and the library's lazily created singletons are
    /// forgotten so that each test builds its own.
    /// </summary>
    [Collection("Engine")]
    public abstract class EngineTest : IDisposable
    {
        readonly string persistentPath = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Player.Reset();
            Player.EchoLog = false;
            Player.PersistentDataPath = persistentPath;
            foreach (Type singleton in new[] { typeof(UpdateManager), typeof(TouchController), typeof(Physics3DManager) })
            {
                singleton.GetField("created", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                singleton.GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        public void Dispose()
        {
            Player.Reset();
            if (Directory.Exists(persistentPath)) Directory.Delete(persistentPath, true);
        }
    }
}
