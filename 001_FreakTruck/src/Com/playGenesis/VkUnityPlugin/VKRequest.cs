/*
 * Holds the state of one request: its url, response or error, attempt count, callback and extra
 * data.
 */
namespace com.playGenesis.VkUnityPlugin
{
    using System;
    using UnityEngine;

    [Serializable]
    public class VKRequest
    {
        public string response;
        public Error error;
        public int attempt;

        private string _url = string.Empty;
        public string fullurl = string.Empty;
        public Action<VKRequest> CallBackFunction;

        public object[] data;

        public bool needsToBeeConfirmed;

        public string url
        {
            get
            {
                return this._url;
            }
            // Setting url clears fullurl, so a full address built from an earlier url does not
            // outlive the change.
            set
            {
                this._url = value;
                this.fullurl = string.Empty;
            }
        }

    }
}
