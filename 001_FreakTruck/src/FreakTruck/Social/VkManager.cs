using System;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FreakTruck.Social
{
    public class VKManager : SocialManager
    {
        #region Singleton

        private static VKManager current;
        private static bool hasInstance;

        public static VKManager GetInstance()
        {
            if (!hasInstance)
            {
                current = new VKManager();
                hasInstance = true;
            }

            return current;
        }

        public VKManager()
        {
        }

        #endregion

        private VkApi _vkInst { get; set; }
        private Action<bool> callBack { get; set; }

        protected override void Init(Action<bool> initCallback)
        {
            if (isInitiated)
            {
                initCallback.Invoke(true);
                return;
            }

#if UNITY_IOS || UNITY_ANDROID
            if ((_vkInst = Object.FindObjectOfType<VkApi>()) == null)
            {
                _vkInst = Object.Instantiate(Resources.Load<VkApi>("FreakTruck/VkApi"));
                Object.DontDestroyOnLoad(_vkInst.gameObject);
                _vkInst.InitToken();
            }
            else
            {
                Debug.Log("Vk Exits VkApi in scene");
            }

            _vkInst.LoggedIn += OnLogin;
            _vkInst.AccessDenied += OnFailLogin;
            _vkInst.LoggedOut += OnLoggedOut;
#endif

            isInitiated = true;
            initCallback.Invoke(true);
        }

        protected override bool IsAuth()
        {
            return _vkInst.IsUserLoggedIn;
        }

        void CallResponse(bool status)
        {
            if (callBack != null)
            {
                callBack(status);
                callBack = null;
            }
        }

        private void OnLogin()
        {
            Debug.Log("VK OnLogin");
            CallResponse(true);
        }

        private void OnFailLogin(object sender, Error failInfo)
        {
            Debug.LogWarning("Fail Auth Vk: " + failInfo.error_code + " Desc: " + failInfo.error_msg);
            CallResponse(false);
        }

        private void OnLoggedOut()
        {
            Debug.Log("VK OnLoggedOut");
            CallResponse(false);
        }

        protected override void Auth(Action<bool> callbackIn)
        {
            Debug.Log("Vk Call Auth");
            callBack = callbackIn;

            _vkInst.Login();
        }

        protected override void Share(Texture2D image, string message, Action<bool> callback)
        {
            Debug.Log("Call Share VK");

            List<ShareImage> images = new List<ShareImage>();

            if (image != null)
            {
                var imageData = new ShareImage
                {
                    data = image.EncodeToPNG(),
                    imageName = "FreakTruck.png",
                    imagetype = ImageType.Png
                };

                images.Add(imageData);
            }
            else
            {
                images = null;
            }

            VKShare share = new VKShare(resp =>
            {
                if (resp.error != null)
                {
                    Debug.Log("VK Share Error=" + resp.error.error_msg + " code=" + resp.error.error_code);
                }
                else
                {
                    Debug.Log("VK Share Success");
                }

                callback.Invoke(resp.error == null);
            },
                message,
                images);

            share.Share();
        }
    }
}
