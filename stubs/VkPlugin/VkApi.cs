// Stand-in for the VK plugin for Unity (com.playGenesis.VkUnityPlugin). There is no VK account:
// no token is ever found, Login answers AccessDenied, and no post is made. Answers are delivered at
// once. VKShare.cs is compiled with the game (it answers with the game's own VKRequest).
using System;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class Error
    {
        public int error_code;
        public string error_msg;
    }

    public enum ImageType
    {
        Png
    }

    public class ShareImage
    {
        public byte[] data;
        public string imageName;
        public ImageType imagetype;
    }

    public class VkApi : MonoBehaviour
    {
#pragma warning disable 67 // never raised: nobody logs in or out here
        public event Action LoggedIn;
        public event Action LoggedOut;
#pragma warning restore 67
        public event EventHandler<Error> AccessDenied;

        /// <summary>False: no token is ever saved here.</summary>
        public bool IsUserLoggedIn { get { return false; } }

        /// <summary>Looks for a saved token; there is none.</summary>
        public void InitToken()
        {
        }

        /// <summary>Answers AccessDenied with VK's "User authorization failed".</summary>
        public void Login()
        {
            if (AccessDenied != null)
                AccessDenied(this, new Error { error_code = 5, error_msg = "User authorization failed" });
        }
    }

    public class QueueElement<T>
    {
        public T Element;
        public QueueElement<T> NextElement;
    }

    /// <summary>
    /// Works through queued items one at a time: StartProcessing shows _current, and the subclass
    /// calls ProccessNext when it is done with it.
    /// </summary>
    public abstract class QueueWorker<T> : MonoBehaviour
    {
        protected QueueElement<T> _current;
        private QueueElement<T> last;

        public void QueueTask(T element)
        {
            var node = new QueueElement<T> { Element = element };
            if (_current == null)
            {
                _current = last = node;
                StartProcessing();
                return;
            }
            last.NextElement = node;
            last = node;
        }

        protected abstract void StartProcessing();

        protected void ProccessNext()
        {
            _current = _current.NextElement;
            if (_current != null)
                StartProcessing();
        }
    }
}
