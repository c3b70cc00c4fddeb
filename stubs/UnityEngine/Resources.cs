// Stand-in for Unity's UnityEngine.Resources and TextAsset. A data file that ships with the game
// (under Application.streamingAssetsPath, with one of Unity's text-asset extensions) loads as a
// TextAsset for real; any other asset is a blank placeholder of the asked type (Placeholders.cs),
// except the later members of a numbered series, which are missing (LaterInSeries). An asset whose
// data ships (<path>.json under Player.ResourcesPath, or data a test added with Player.AddAsset) is
// in the build, and that JSON fills its root object's serialized fields (the prefab's component of
// the asked type, or the ScriptableObject).
// A path loads the same object until it is unloaded; LoadAsync finishes on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];

        public TextAsset() { }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

        public override string ToString() { return text; }
    }

    public sealed class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly List<KeyValuePair<AsyncOperation, Func<Object>>> pending = new List<KeyValuePair<AsyncOperation, Func<Object>>>();
        static readonly Dictionary<string, string> added = new Dictionary<string, string>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type type)
        {
            return Load(path, type, false);
        }

        /// <summary>inBuild: the host or a test puts the asset in the build even if it is a later member of a series.</summary>
        internal static Object Load(string path, Type type, bool inBuild)
        {
            string key = type.FullName + "|" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && !asset.m_Destroyed) return asset;
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset))
            {
                string file = FindDataFile(path);
                asset = file != null ? new TextAsset(File.ReadAllBytes(file)) : new TextAsset();
                asset.name = name;
            }
            else
            {
                string data = FindAssetData(path);
                if (data == null && !inBuild && LaterInSeries(path)) return null;
                asset = Placeholders.CreateAsset(type, name, data);
            }
            loaded[key] = asset;
            return asset;
        }

        /// <summary>
        /// The game finds some assets by counting (road1, road2, ... or Musics/1/, Musics/2/, ...)
        /// until one is missing. None of them ships, so of each such series only number 1 is there,
        /// unless the host or a test put a later one in the build (Player.AddAsset).
        /// </summary>
        static bool LaterInSeries(string path)
        {
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                int start = part.Length;
                while (start > 0 && char.IsDigit(part[start - 1])) start--;
                long number;
                bool counted = i == parts.Length - 1 || start == 0;
                if (counted && start < part.Length && long.TryParse(part.Substring(start), out number) && number > 1)
                    return true;
            }
            return false;
        }

        static string FindDataFile(string path)
        {
            string root = Application.streamingAssetsPath;
            if (string.IsNullOrEmpty(root)) return null;
            foreach (string extension in textExtensions)
            {
                string file = Path.Combine(root, path + extension);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        /// <summary>Ships data for the asset at path, as <path>.json would (Player.AddAsset).</summary>
        internal static void AddData(string path, Type type, string data)
        {
            added[path] = data;
            loaded.Remove(type.FullName + "|" + path);
        }

        static string FindAssetData(string path)
        {
            string data;
            if (added.TryGetValue(path, out data)) return data;
            string root = Player.ResourcesPath;
            if (string.IsNullOrEmpty(root)) return null;
            string file = Path.Combine(root, path + ".json");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest();
            pending.Add(new KeyValuePair<AsyncOperation, Func<Object>>(request, () => Load(path, typeof(T))));
            return request;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(loaded))
                if (ReferenceEquals(entry.Value, assetToUnload)) loaded.Remove(entry.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Func<Object>>(operation, null));
            return operation;
        }

        internal static void CompletePending()
        {
            KeyValuePair<AsyncOperation, Func<Object>>[] batch = pending.ToArray();
            pending.Clear();
            foreach (KeyValuePair<AsyncOperation, Func<Object>> entry in batch)
            {
                ResourceRequest request = entry.Key as ResourceRequest;
                if (request != null) request.m_Asset = entry.Value();
                entry.Key.Complete();
            }
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            added.Clear();
        }
    }
}
