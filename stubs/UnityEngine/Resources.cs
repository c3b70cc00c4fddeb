// Stand-in for Unity's UnityEngine.Resources and TextAsset. A data file that ships with the game
// (under Application.streamingAssetsPath, with one of Unity's text-asset extensions) loads as a
// TextAsset for real; any other asset is a blank placeholder of the asked type (Placeholders.cs).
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

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type type)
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
                asset = Placeholders.CreateAsset(type, name);
            }
            loaded[key] = asset;
            return asset;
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
        }
    }
}
