// Stand-in for Unity's UnityEngine.SceneManagement. Scenes are not shipped: loading a scene
// destroys every object not kept with DontDestroyOnLoad, makes the named scene active, and
// creates the root objects the host registered for it (UnityEngine.StandIn.Player.RegisterSceneRoot).
// As in Unity, the load happens at the start of the next frame.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public string name { get { return SceneRegistry.NameOf(m_Handle); } }
    }

    public class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(SceneRegistry.ActiveHandle); }

        public static void LoadScene(string sceneName)
        {
            // Any scene name loads here, even one the host never registered; Unity refuses a scene
            // that is not in the build settings and logs an error.
            SceneRegistry.QueueLoad(sceneName, new AsyncOperation());
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            SceneRegistry.QueueLoad(sceneName, operation);
            return operation;
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static class SceneRegistry
    {
        internal const int AssetHandle = 0;
        internal const int DontDestroyOnLoadHandle = -1;

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, List<System.Type>> roots = new Dictionary<string, List<System.Type>>();
        static int lastHandle;
        static string pendingName;
        static AsyncOperation pendingOperation;

        internal static int ActiveHandle { get; private set; }

        static SceneRegistry() { Reset(); }

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return "DontDestroyOnLoad";
            string name;
            return names.TryGetValue(handle, out name) ? name : "";
        }

        internal static SceneManagement.Scene Get(int handle) { return new SceneManagement.Scene(handle); }

        internal static void RegisterRoot(string sceneName, System.Type componentType)
        {
            List<System.Type> list;
            if (!roots.TryGetValue(sceneName, out list)) roots[sceneName] = list = new List<System.Type>();
            list.Add(componentType);
        }

        internal static void QueueLoad(string sceneName, AsyncOperation operation)
        {
            if (pendingOperation != null) pendingOperation.Complete();
            pendingName = sceneName;
            pendingOperation = operation;
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingOperation == null) return;
            string sceneName = pendingName;
            AsyncOperation operation = pendingOperation;
            pendingName = null;
            pendingOperation = null;
            Load(sceneName);
            operation.Complete();
        }

        static void Load(string sceneName)
        {
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
                if (go.m_SceneHandle == AssetHandle || go.m_SceneHandle == DontDestroyOnLoadHandle) continue;
                Engine.DestroyNow(go);
            }
            names.Remove(ActiveHandle);
            ActiveHandle = ++lastHandle;
            names[ActiveHandle] = sceneName;
            List<System.Type> types;
            if (roots.TryGetValue(sceneName, out types))
            {
                foreach (System.Type type in types)
                    Placeholders.CreateSceneRoot(type, sceneName, ActiveHandle);
            }
        }

        internal static void Reset()
        {
            names.Clear();
            roots.Clear();
            pendingName = null;
            pendingOperation = null;
            ActiveHandle = ++lastHandle;
            names[ActiveHandle] = "";
        }
    }
}
