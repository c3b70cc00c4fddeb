using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class AnimationControllerTests : EngineTest
    {
        /// <summary>
        /// Returns the number of frames until IsPlaying turns false; if that takes more than 100
        /// frames the test fails.
        /// </summary>
        static int FramesToStop(AnimationController anim)
        {
            int start = Time.frameCount;
            Assert.True(Player.RunUntil(() => !anim.IsPlaying, 100));
            return Time.frameCount - start;
        }

        [Fact]
        public void AnimationControllerPlaysLoopsChangesSpeedAndReportsCompletion()
        {
            // With 0.1 s frames, the "open" state set to 1 s lasts 1 / 0.1 = 10 frames, and at
            // Speed 2 it lasts 5 frames, which gives the counts expected below.
            Player.FrameTime = Time.fixedDeltaTime = 0.1f;
            AnimationController anim = Object.Instantiate(Resources.Load<AnimationController>("UI/window"));
            anim.GetComponentInChildren<Animator>().SetStateLength("open", 1f);
            int completed = 0;
            anim.AnimationCompleted += c => completed++;

            anim.SetNormalizedTime("open", 0f);
            anim.IsPlaying = true;
            Assert.Equal(10, FramesToStop(anim));
            Assert.Equal(1, completed);
            // The time is expected to stop just short of the end (0.9999), not at 1.
            Assert.Equal(0.9999f, anim.NormalizedTime);

            anim.Speed = 2f;
            anim.SetNormalizedTime(0f);
            anim.IsPlaying = true;
            Assert.Equal(5, FramesToStop(anim));
            Assert.Equal(2, completed);

            anim.Speed = 1f;
            anim.IsLoop = true;
            anim.SetNormalizedTime(0f);
            anim.IsPlaying = true;
            // 25 frames of 0.1 s cover 2.5 passes of the 1 s looped state, so two more completions
            // are expected (2 to 4) and playing never stops.
            Player.Run(25);
            Assert.True(anim.IsPlaying);
            Assert.Equal(4, completed);
        }
    }
}
