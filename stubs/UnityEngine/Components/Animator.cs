// Stand-in for Unity's Animator (UnityEngine): it keeps the current state and its normalized time,
// stepped by Play and Update; no pose is applied. The controller's clips are not shipped, so a
// state's length is 0 until the host or a test gives it one with SetStateLength.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float length, float normalizedTime)
        {
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>Seconds of one run of the state.</summary>
        public float length { get; private set; }
        public float normalizedTime { get; private set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> stateLengths = new Dictionary<string, float>();
        private string state;
        private float normalizedTime;

        /// <summary>Stand-in only: the clip length of a state of this animator's controller.</summary>
        public void SetStateLength(string stateName, float length)
        {
            stateLengths[stateName] = length;
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>Moves the current state on by deltaTime seconds (back, for a negative one).</summary>
        public void Update(float deltaTime)
        {
            float length = CurrentLength();
            if (length > 0)
                normalizedTime += deltaTime / length;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(CurrentLength(), normalizedTime);
        }

        private float CurrentLength()
        {
            float length;
            return state != null && stateLengths.TryGetValue(state, out length) ? length : 0f;
        }
    }
}
