/*
 * Shows queued yes/no prompts in a UI box one after another. StartProcessing activates the box and
 * shows the current item's message. Each button handler runs that item's yes or no action, hides
 * the box when no item follows, and then calls ProccessNext.
 */
using com.playGenesis.VkUnityPlugin;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKYesNoMessageBox : QueueWorker<YesNoTaskData>
    {
        public Text Message;
        void Start()
        {
            // Start replaces any assigned Message with the first child Text component, and
            // StartProcessing later writes each prompt into it.
            Message = GetComponentInChildren<Text>();
        }

        protected override void StartProcessing()
        {
            gameObject.SetActive(true);
            Message.text = _current.Element.Message;
        }
        public void OkButtonClicked()
        {
            _current.Element.OnYesButton();
            if (_current.NextElement == null)
            {
                gameObject.SetActive(false);
            }
            ProccessNext();
        }

        public void CancelButtonClicked()
        {
            _current.Element.OnNoButton();
            if (_current.NextElement == null)
            {
                gameObject.SetActive(false);
            }
            ProccessNext();
        }
    }

    public class YesNoTaskData
    {
        public Action OnYesButton { get; set; }
        public Action OnNoButton { get; set; }
        public string Message { get; set; }
        public object[] CustomData { get; set;}
    }
}
