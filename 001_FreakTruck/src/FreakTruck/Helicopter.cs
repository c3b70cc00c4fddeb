/*
 * Shows a helicopter for the length of one animation run. The coroutine activates it, starts its
 * animation and sound, and moves it each frame until IsPlaying turns false, then hides it.
 */
using Alnolix.Unity.Core;
using System.Collections;
using UnityEngine;

namespace FreakTruck
{
    public class Helicopter : BaseObject 
    {
        public AnimationController anim;
        public AudioSource audioSrc;



        public IEnumerator PlayStartAnim(LevelManager lm)
        {
            gameObject.SetActive(true);
            anim.IsPlaying = true;
            GameManager.Current.PlaySoundEffect(audioSrc, audioSrc.clip);

            Vector3 startPos = SelfTransform.position;
            Vector3 pos = startPos;
            while(anim.IsPlaying)
            {
                // Only z follows the player (starting z plus lm.playerPos.z); x and y stay at
                // their start values.
                pos.z = startPos.z + lm.playerPos.z;
                SelfTransform.position = pos;
                yield return null;
            }

            gameObject.SetActive(false);

            yield break;
        } 
    }
}
