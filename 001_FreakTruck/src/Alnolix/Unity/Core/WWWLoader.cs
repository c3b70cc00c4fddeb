using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Alnolix.Unity.Core
{
    /// <summary>
    /// Loads one url through WWW as a nested action: yielded from a BeginAction sequence (or a
    /// coroutine), it ends once the load is over and the callback has run. A failed load is tried
    /// again until the attempts run out; the callback then gets false and the last WWW, whose error
    /// tells why. A path without a scheme is read from Application.streamingAssetsPath.
    /// </summary>
    public class WWWLoader : IEnumerator
    {
        public delegate void CompleteCallback(bool success, WWW www);

        static bool blockNextLoad;

        /// <summary>
        /// Makes the next created loader wait for its load inside its first step instead of over
        /// frames, so the result is there as soon as the loader is first stepped. Meant for local
        /// files.
        /// </summary>
        public static void BlockOnTheNextLoad()
        {
            blockNextLoad = true;
        }

        /// <summary>
        /// The load starts when the loader is first stepped. attempts counts every try, the first
        /// one included.
        /// </summary>
        public static WWWLoader Create(string url, CompleteCallback onComplete, uint attempts)
        {
            WWWLoader loader = new WWWLoader(url, onComplete, attempts, blockNextLoad);
            blockNextLoad = false;
            return loader;
        }

        readonly string url;
        readonly CompleteCallback onComplete;
        readonly bool blocking;
        uint attemptsLeft;
        WWW www;
        bool completed;

        WWWLoader(string url, CompleteCallback onComplete, uint attempts, bool blocking)
        {
            this.url = ToFullUrl(url);
            this.onComplete = onComplete;
            this.attemptsLeft = attempts;
            this.blocking = blocking;
        }

        static string ToFullUrl(string path)
        {
            if (path.Contains("://"))
                return path;

            // On Android streamingAssetsPath is already a jar:file:// url.
            string fullPath = Application.streamingAssetsPath + "/" + path;
            return fullPath.Contains("://") ? fullPath : "file://" + fullPath;
        }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            if (completed)
                return false;

            while (true)
            {
                if (www == null)
                {
                    www = new WWW(url);
                    attemptsLeft = attemptsLeft > 0 ? attemptsLeft - 1 : 0;
                }

                while (blocking && !www.isDone)
                    Thread.Sleep(1);

                if (!www.isDone)
                    return true;

                if (string.IsNullOrEmpty(www.error) || attemptsLeft == 0)
                    break;

                www.Dispose();
                www = null;
            }

            completed = true;
            if (onComplete != null)
                onComplete(string.IsNullOrEmpty(www.error), www);

            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
