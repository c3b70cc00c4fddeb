using System;
using System.IO;
using UnityEngine;
using TwitterKit.Unity;

namespace FreakTruck.Social
{
    public class TWManager : SocialManager
    {
        #region Singleton
        private static TWManager current;
        private static bool hasInstance = false;

        public static TWManager GetInstance()
        {
            if (!hasInstance)
            {
                current = new TWManager();
                hasInstance = true;
            }

            return current;
        }

        public TWManager() { }
        #endregion

        private Action<bool> callBack { get; set; }

        protected override void Init(Action<bool> initCallback)
        {
            if (isInitiated)
            {
                initCallback.Invoke(true);
                return;
            }

#if UNITY_IOS || UNITY_ANDROID
            Debug.Log("Call Twitter Init");
            TwitterKit.Unity.Twitter.Init();
#endif

            isInitiated = true;
            initCallback.Invoke(true);
        }

        protected override bool IsAuth()
        {
#if UNITY_IOS || UNITY_ANDROID
            return (Twitter.Session != null && Twitter.Session.authToken != null);
#else
            return false;
#endif
        }

        protected override void Auth(Action<bool> callbackIn)
        {
#if UNITY_IOS || UNITY_ANDROID
            Debug.Log("Call Twitter Auth");

            callBack = callbackIn;

            Twitter.LogIn(LoginCompleteCallback, LoginErrorCallback);

            void LoginCompleteCallback(TwitterSession session)
            {
                Debug.Log("Call Twitter Auth Success");
                CallResponse(true);
            }

            void LoginErrorCallback(ApiError error)
            {
                Debug.Log("Twitter LoginFail=" + error.message);
                CallResponse(false);
            }
#else
            callbackIn.Invoke(false);
#endif
        }

        void CallResponse(bool status)
        {
            if (callBack != null)
            {
                callBack(status);
                callBack = null;
            }
        }

        protected override void Share(Texture2D image, string message, Action<bool> callback)
        {
#if UNITY_IOS || UNITY_ANDROID
            Debug.Log("Call Twitter Share");
            string preSave = Path.Combine(Application.persistentDataPath, "Screenshot.png");
            File.WriteAllBytes(preSave, image.EncodeToPNG());

            Twitter.Compose(Twitter.Session, "file://" + preSave, message, new string[] { "#freaktruck" }, (tweetId) =>
            {
                Debug.Log("Tweet Success, tweetId=" + tweetId);
                callback.Invoke(true);

            }, (error) =>
            {
                Debug.Log("Tweet Failed " + error.message);
                callback.Invoke(false);
            }, () =>
            {
                Debug.Log("Tweet Compose cancelled");
                callback.Invoke(false);
            });
#else
            callback.Invoke(false);
#endif
        }
    }
}
