using System;
using UnityEngine;

namespace FreakTruck.Social
{
    /// <summary>
    /// Static facade for sharing on social networks: each platform's calls go to its manager's
    /// singleton. The platform names are also the prefixes of their post text vars, e.g.
    /// "VKPost".
    /// </summary>
    public abstract class SocialManager
    {
        public enum SocialPlatform
        {
            VK,
            Twitter,
        }

        /// <summary>
        /// Set by the subclass once its Init has run.
        /// </summary>
        protected bool isInitiated;

        static SocialManager GetManager(SocialPlatform platform)
        {
            if (platform == SocialPlatform.VK)
                return VKManager.GetInstance();

            return TWManager.GetInstance();
        }

        public static void Init(SocialPlatform platform, Action<bool> initCallback)
        {
            GetManager(platform).Init(initCallback);
        }

        public static bool IsAuth(SocialPlatform platform)
        {
            return GetManager(platform).IsAuth();
        }

        public static void Auth(SocialPlatform platform, Action<bool> callback)
        {
            GetManager(platform).Auth(callback);
        }

        public static void Share(SocialPlatform platform, Texture2D image, string message, Action<bool> callback)
        {
            GetManager(platform).Share(image, message, callback);
        }

        protected abstract void Init(Action<bool> initCallback);
        protected abstract bool IsAuth();
        protected abstract void Auth(Action<bool> callbackIn);
        protected abstract void Share(Texture2D image, string message, Action<bool> callback);
    }
}
