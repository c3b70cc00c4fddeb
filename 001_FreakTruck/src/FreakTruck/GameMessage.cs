/*
 * Shows a pooled floating text message that drifts, shrinks and fades. InitMessage stores the
 * prefab, colour and text and parents the object under the level's message container, and
 * UpdateMessage replaces the colour and text for later use. ReuseEffect puts startText back on the
 * field. DelayDisable then moves the text from startPosition over lifeTime, with a random tilt,
 * sideways drift and height, and finally calls ResetEffect to hide it. CacheEffect returns the
 * instance to a per-prefab queue in LevelManager.Current.cachedMessages.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using FreakTruck.Base;
using UnityEngine;

namespace FreakTruck
{
    public class GameMessage : DelayEffect
    {
        public TMP_Text textField;
        public RectTransform selfRectTransform;
        public AnimationCurve alphaCurve;
        public float minFlyWidth = -200f;
        public float maxFlyWidth = 200f;
        public float randomRotation = 15f;
        public float flyHeight = 100f;
        public float minScale = 0.3f;

        #region private vars
        internal string startText;
        internal Color startColor;
        internal Vector2 startPosition;
        internal GameMessage messagePrefab;
        #endregion

        internal void InitMessage(GameMessage prefab, Color msgColor, string msgText)
        {
            this.messagePrefab = prefab;
            // Both fields get the same prefab; messagePrefab is the typed key that CacheEffect
            // uses for the queue.
            this.prefab = prefab;
            this.startColor = msgColor;
            this.startText = msgText;
            this.SelfTransform.SetParent(LevelManager.Current.messagesTransform);
        }

        internal void UpdateMessage(Color msgColor, string msgText)
        {
            this.startColor = msgColor;
            this.startText = msgText;
        }

        protected override void CacheEffect()
        {
            Queue<GameMessage> queue;
            // The first message cached for a prefab creates and registers that prefab's queue;
            // later messages join the same queue.
            if (!LevelManager.Current.cachedMessages.TryGetValue(this.messagePrefab, out queue))
            {
                queue = new Queue<GameMessage>();
                LevelManager.Current.cachedMessages.Add(this.messagePrefab, queue);
            }
            queue.Enqueue(this);
        }

        internal override void ResetEffect()
        {
            base.ResetEffect();
            // Hides the text so a pooled message stays invisible until it is reused.
            this.textField.enabled = false;
        }
        internal override void ReuseEffect()
        {
            this.textField.enabled = true;
            // Text is taken from startText at reuse, so a value set by UpdateMessage shows on the
            // next reuse.
            this.textField.text = this.startText;
            base.ReuseEffect();
        }
        protected override IEnumerator DelayDisable()
        {
            float lifeTimer = 0;
            Color textColor = this.startColor;
            textColor.a = 0;
            float angle = UnityEngine.Random.Range(-this.randomRotation, this.randomRotation);
            this.SelfTransform.localEulerAngles = new Vector3(0, 0, angle);

            float startX = this.startPosition.x;
            // With the defaults -200 and 200, endX falls anywhere up to 200 units left or right of
            // startX.
            float endX = (startX + UnityEngine.Random.Range(minFlyWidth, maxFlyWidth));
            float startY = this.startPosition.y;
            // With flyHeight 100, the message rises between 90 and 110 units.
            float endY = (startY + (this.flyHeight * UnityEngine.Random.Range(0.9f, 1.1f)));

            Vector3 pos = this.startPosition;
            float scale = 1;
            float lerpValue = 0;
            while (lifeTimer < this.lifeTime)
            {
                lifeTimer += Time.deltaTime;
                // On the last frame lerpValue can pass 1; Mathf.Lerp clamps it, but
                // alphaCurve.Evaluate receives the raw value.
                lerpValue = lifeTimer / this.lifeTime;
                pos.x = Mathf.Lerp(startX, endX, lerpValue);
                pos.y = Mathf.Lerp(startY, endY, lerpValue);
                // With the default minScale of 0.3, the scale is 0.65 halfway through.
                scale = Mathf.Lerp(1, this.minScale, lerpValue);
                textColor.a = this.alphaCurve.Evaluate(lerpValue);
                this.SelfTransform.localScale = new Vector3(scale, scale, scale);
                this.selfRectTransform.anchoredPosition = pos;
                this.textField.color = textColor;
                yield return null;
            }

            this.delayDisableAction = null;
            ResetEffect();
        }
    }
}
