/*
 * Runs each kind of Tween on one Transform through UpdateManager and checks the end state: move,
 * scale, rotate, fade of the Renderer's material alpha, path move and shake. Play registers the
 * tween, waits up to 100 frames for its end event and unregisters it. Each tween starts from
 * wherever the previous one left the target.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class TweenTests : EngineTest
    {
        static void Play(Tween tween)
        {
            bool ended = false;
            tween.UpdateEnable = true;
            // Unregistering inside the end callback stops the finished tween from being updated
            // during later Play calls.
            tween.EndAnimationEvent = t =>
            {
                ended = true;
                UpdateManager.Current.UnRegisterUpdate(t);
            };
            UpdateManager.Current.RegisterUpdate(tween);
            Assert.True(Player.RunUntil(() => ended, 100));
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares by a distance under 1e-3 rather than exactly, since tweened positions and
            // Euler angles carry float error.
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void TweensBringTheirTargetToTheEndValueAndCallTheirCompletion()
        {
            Transform target = new GameObject("target").transform;
            Renderer renderer = target.gameObject.AddComponent<Renderer>();

            Play(new TweenMove(target, new Vector3(1f, 2f, 3f), 0.1f));
            Near(new Vector3(1f, 2f, 3f), target.position);

            Play(new TweenScale(target, Tween.AnimatorMode.SpeedAnimate, new Vector3(2f, 2f, 2f), 0.25f));
            Near(new Vector3(2f, 2f, 2f), target.localScale);

            Play(new TweenRotate(target, new Vector3(0f, 90f, 0f), 0.1f));
            Near(new Vector3(0f, 90f, 0f), target.eulerAngles);

            Play(new TweenFade(target, 0f, 0.1f));
            Assert.Equal(0f, renderer.material.color.a);

            Play(new TweenPathMove(target, new[] { new Vector3(1f, 2f, 3f), new Vector3(4f, 2f, 3f), new Vector3(4f, 5f, 3f) }, 0.2f));
            Near(new Vector3(4f, 5f, 3f), target.position);
            // The path ends on a step up from (4,2,3) to (4,5,3), and forward is expected to point
            // along that last segment.
            Near(Vector3.up, target.forward);

            Play(new TweenShake(target, 1f, 0.1f));
            // The shake is expected to leave the target where the path move ended.
            Near(new Vector3(4f, 5f, 3f), target.localPosition);
        }
    }
}
