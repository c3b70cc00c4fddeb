/*
 * Replays an animation at random intervals. Awake hooks the completion callback and starts a 5 to
 * 15 second wait; after each completion another wait runs, then the animation restarts from time
 * zero.
 */
using System.Collections;
using UnityEngine;
using Alnolix.Unity.Core;

 
public class EyeAnimScript : MonoBehaviour
{
    public AnimationController anim;

    void Awake()
    {
        anim.AnimationCompleted = new AnimationController.AnimationEvent(AnimationComplete);
        StartCoroutine(DelayStart());
    }

    void AnimationComplete(AnimationController anim)
    {
        StartCoroutine(DelayStart());
    }

    IEnumerator DelayStart()
    {
        yield return new WaitForSeconds(Random.Range(5.0f, 15.0f));

        anim.SetNormalizedTime(0);
        anim.IsPlaying = true;
    }
}
