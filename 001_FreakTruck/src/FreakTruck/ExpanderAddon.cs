/*
 * Plays an expander's open animation forward or backward on an AnimationController. Once an open
 * finishes, it switches to a looping skill animation. SetExpandEnable is a coroutine: when
 * interrupted mid-move it reverses from the clip's current position, and it stops waiting once the
 * open clip stops or another clip takes over. ForceDisbaleExpander snaps the expander shut without
 * animating.
 */
using System.Collections;
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck {
    public class ExpanderAddon : CustomAddon
    {
        public  AnimationController expanderAnim;
        public  string              openAnimName;
        public  string              skillAnimName;
        public  float               animSpeed      = 2;
        public  float               skillAnimSpeed = 1;
        public  AudioSource         expandAudio;
        public  AudioClip           expandSound;
        
        /// <summary>
        /// Time 0 of the open clip is the closed pose, the same point where a close ends.
        /// </summary>
        internal void ForceDisbaleExpander() {
            expanderAnim.IsPlaying = false;
            expanderAnim.SetNormalizedTime(openAnimName, 0);
        }
        
        internal IEnumerator SetExpandEnable(bool enable) {
            // Drops any pending open-to-skill hand-off from an earlier call, so a close started
            // mid-open is not followed by the skill loop.
            expanderAnim.AnimationCompleted = null;

            if (enable) {
                // The sound plays only when opening.
                if (expandSound != null)
                    GameManager.Current.PlaySoundEffect(expandAudio, expandSound);

                if (!string.IsNullOrEmpty(openAnimName)) {
                    // Reversing mid-close continues from the current clip position, so there is
                    // no jump.
                    if (expanderAnim.IsPlaying && expanderAnim.AnimationName == openAnimName && expanderAnim.Speed < 0)
                        expanderAnim.SetNormalizedTime(openAnimName, expanderAnim.NormalizedTime);
                    else
                        expanderAnim.SetNormalizedTime(openAnimName, 0);

                    expanderAnim.Speed = animSpeed;
                    expanderAnim.IsLoop = false;
                    expanderAnim.IsPlaying = true;

                    // Runs when the non-looping open clip completes. If no skill clip is set, the
                    // expander stays at the end of the open clip.
                    expanderAnim.AnimationCompleted = (anim) => {
                        if (!string.IsNullOrEmpty(skillAnimName)) {
                            // Cleared first so this hand-off runs only once.
                            expanderAnim.AnimationCompleted = null;
                            expanderAnim.SetNormalizedTime(skillAnimName, 0);
                            expanderAnim.Speed = skillAnimSpeed;
                            expanderAnim.IsLoop = true;
                            expanderAnim.IsPlaying = true;
                        }
                    };
                }
            } else if (!string.IsNullOrEmpty(openAnimName)) {
                // Mirrors the open case: reversing mid-open continues from the current time.
                // Otherwise it starts fully open.
                if (expanderAnim.IsPlaying && expanderAnim.AnimationName == openAnimName && expanderAnim.Speed > 0)
                    expanderAnim.SetNormalizedTime(openAnimName, expanderAnim.NormalizedTime);
                else
                    expanderAnim.SetNormalizedTime(openAnimName, 1);

                // A negative speed plays the open clip backward toward time 0, the closed pose.
                expanderAnim.Speed = -animSpeed;
                expanderAnim.IsLoop = false;
                expanderAnim.IsPlaying = true;
            }

            // Waits until the open clip stops or the controller switches to another clip, such as
            // the skill loop after an open.
            while (expanderAnim.IsPlaying && expanderAnim.AnimationName == openAnimName)
                yield return null;
        }
    }
}
