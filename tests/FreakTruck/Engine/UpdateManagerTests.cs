using System;
using System.Collections;
using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class UpdateManagerTests : EngineTest
    {
        /// <summary>
        /// Each callback only counts its calls. Counts returns them in the order update, late
        /// update, fixed, late fixed, end of frame, and the assertions index into that order.
        /// </summary>
        class Probe : BaseObject
        {
            public int updates, lateUpdates, fixedUpdates, lateFixedUpdates, endOfFrames;

            /// <summary>
            /// The flags are set before base.Awake is called, so they are already in place when the
            /// base Awake runs.
            /// </summary>
            protected override void Awake()
            {
                autoRegisterUpdate = autoRegisterLateUpdate = autoRegisterFixedUpdate = true;
                autoRegisterLateFixedUpdate = autoRegisterEndOfFrame = true;
                updateEnable = lateUpdateEnable = fixedUpdateEnable = lateFixedUpdateEnable = endOfFrameEnable = true;
                base.Awake();
            }

            public override void OnUpdate() { updates++; }
            public override void OnLateUpdate() { lateUpdates++; }
            public override void OnFixedUpdate() { fixedUpdates++; }
            public override void OnLateFixedUpdate() { lateFixedUpdates++; }
            public override void OnEndOfFrame() { endOfFrames++; }

            public int[] Counts() { return new[] { updates, lateUpdates, fixedUpdates, lateFixedUpdates, endOfFrames }; }
        }

        [Fact]
        public void RegisteredObjectsGetEveryPhaseEachFrameWhileEnabledAndAreDroppedOnceDestroyed()
        {
            Probe probe = new GameObject("probe").AddComponent<Probe>();
            // One frame runs first so the probe has been registered. Each of the next three frames
            // must then add exactly one to every counter, the fixed and late fixed phases
            // included.
            Player.Frame();
            int[] before = probe.Counts();

            Player.Run(3);
            int[] after = probe.Counts();
            for (int i = 0; i < after.Length; i++)
                Assert.Equal(before[i] + 3, after[i]);

            // Only the update switch is turned off. The next frame adds no update but still adds a
            // late update, so each phase is switched on its own.
            probe.UpdateEnable = false;
            Player.Frame();
            Assert.Equal(after[0], probe.updates);
            Assert.Equal(after[1] + 1, probe.lateUpdates);

            // Destroy does not unregister at once. The probe is still registered for late update
            // right after the call, and it drops out of every list only after the next frame has
            // run.
            UnityEngine.Object.Destroy(probe.gameObject);
            Assert.True(UpdateManager.Current.LateUpdateRegistered(probe));
            Player.Frame();
            Assert.False(UpdateManager.Current.UpdateRegistered(probe));
            Assert.False(UpdateManager.Current.LateUpdateRegistered(probe));
            Assert.False(UpdateManager.Current.FixedUpdateRegistered(probe));
            Assert.False(UpdateManager.Current.EndOfFrameRegistered(probe));
        }

        class Owner : BaseObject
        {
        }

        /// <summary>
        /// With 0.25-second frames the expected list traces as follows. The sequence begins on
        /// frame 0. The null yield resumes on frame 1. The 0.5-second wait from frame 1 resumes on
        /// frame 3. AfterLateUpdate resumes within frame 3, and Nested starts in that same frame.
        /// </summary>
        static IEnumerator Sequence(List<string> steps)
        {
            steps.Add("start " + Time.frameCount);
            yield return null;
            steps.Add("after null " + Time.frameCount);
            yield return 0.5f;
            steps.Add("after 0.5s " + Time.frameCount);
            yield return UpdateManager.AfterLateUpdate;
            steps.Add("after late update " + Time.frameCount);
            yield return Nested(steps);
            steps.Add("end " + Time.frameCount);
            // A sequence begun here that ends within its first step, then yielded: the wait after it still holds.
            yield return UpdateManager.Current.BeginAction(Instant());
            steps.Add("after an instant one " + Time.frameCount);
            yield return 0.5f;
            steps.Add("after 0.5s " + Time.frameCount);
        }

        /// <summary>
        /// This ends on its first step, so the enumerator BeginAction returns has already finished
        /// when the outer sequence yields it.
        /// </summary>
        static IEnumerator Instant()
        {
            yield break;
        }

        /// <summary>
        /// Sequence yields this as a plain enumerator, so it runs as a nested step. It starts in
        /// the same frame, and the outer sequence goes on only after its BeforeFixedUpdate wait
        /// ends on frame 4.
        /// </summary>
        static IEnumerator Nested(List<string> steps)
        {
            steps.Add("nested " + Time.frameCount);
            yield return UpdateManager.BeforeFixedUpdate;
            steps.Add("nested before fixed " + Time.frameCount);
        }

        [Fact]
        public void BeginActionRunsASequenceThroughItsYields()
        {
            // Frame time and fixed step are both 0.25 seconds, so a half-second wait spans two
            // frames.
            Player.FrameTime = Time.fixedDeltaTime = 0.25f;
            Owner owner = new GameObject("owner").AddComponent<Owner>();
            List<string> steps = new List<string>();

            owner.BeginAction(Sequence(steps));
            Player.Run(8);

            Assert.Equal(new[]
            {
                "start 0", "after null 1", "after 0.5s 3", "after late update 3",
                "nested 3", "nested before fixed 4", "end 4", "after an instant one 4", "after 0.5s 5"
            }, steps);
        }

        /// <summary>
        /// This never ends by itself. It adds one entry per frame until something outside stops it.
        /// </summary>
        static IEnumerator Counting(List<int> frames)
        {
            while (true)
            {
                frames.Add(Time.frameCount);
                yield return null;
            }
        }

        [Fact]
        public void EndActionOrDestroyingTheOwnerStopsASequence()
        {
            Owner kept = new GameObject("kept").AddComponent<Owner>();
            Owner destroyedOwner = new GameObject("destroyed").AddComponent<Owner>();
            List<int> ended = new List<int>(), destroyed = new List<int>();
            IEnumerator first = kept.BeginAction(Counting(ended));
            destroyedOwner.BeginAction(Counting(destroyed));
            Player.Run(2);

            // Ending one sequence by its enumerator and destroying the other's GameObject must
            // both stop the next step. Each list keeps only 0 from BeginAction and 1 and 2 from
            // the earlier two frames.
            kept.EndAction(first);
            UnityEngine.Object.Destroy(destroyedOwner.gameObject);
            Player.Run(3);

            Assert.Equal(new[] { 0, 1, 2 }, ended);
            Assert.Equal(new[] { 0, 1, 2 }, destroyed);
        }

        [Fact]
        public void ASequenceCannotBeBegunTwiceAndNeedsAnOwner()
        {
            Owner owner = new GameObject("owner").AddComponent<Owner>();
            IEnumerator running = owner.BeginAction(Counting(new List<int>()));

            // Beginning an enumerator that is already running throws ArgumentException, and so
            // does a null owner. Assert.Throws matches the exact type, so StartCoroutine on a
            // running enumerator must throw System.Exception itself and not a subclass.
            Assert.Throws<ArgumentException>(() => owner.BeginAction(running));
            Assert.Throws<ArgumentException>(() => UpdateManager.Current.BeginAction((Component)null, Counting(new List<int>())));
            Assert.Throws<Exception>(() => owner.StartCoroutine(running));
        }

        [Fact]
        public void AnInstantiatedBaseObjectPointsAtItsOwnTransformAndRegistersItself()
        {
            Probe original = new GameObject("original").AddComponent<Probe>();

            // The clone must hold its own transform in SelfTransform, not the original's, while
            // the original keeps its own. The clone must also be initiated and registered for
            // update, as a new object is.
            Probe clone = UnityEngine.Object.Instantiate(original);

            Assert.True(clone.ComponentsInitiated);
            Assert.Same(clone.transform, clone.SelfTransform);
            Assert.Same(original.transform, original.SelfTransform);
            Assert.True(UpdateManager.Current.UpdateRegistered(clone));
        }
    }
}
