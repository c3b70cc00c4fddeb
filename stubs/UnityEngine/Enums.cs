// Stand-in for Unity's small enums and the LayerMask struct. Layer names are the engine's
// built-in ones and those the project's settings name (001_FreakTruck/ProjectSettings/TagManager.json),
// unless a test names more (UnityEngine.StandIn.Player.SetLayerName).
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        internal static readonly string[] names = new string[32];

        internal static void ResetNames()
        {
            Array.Clear(names, 0, names.Length);
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string settings = System.IO.Path.Combine(StandIn.Player.ProjectSettingsPath, "TagManager.json");
            if (!System.IO.File.Exists(settings)) return;
            using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(settings)))
            {
                int layer = 0;
                foreach (System.Text.Json.JsonElement name in doc.RootElement.GetProperty("layers").EnumerateArray())
                {
                    if (name.GetString() != "") names[layer] = name.GetString();
                    layer++;
                }
            }
        }

        static LayerMask() { ResetNames(); }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>The layer's index, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++)
                if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
