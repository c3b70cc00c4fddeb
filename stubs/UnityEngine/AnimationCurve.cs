// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: a curve of keys, evaluated with
// cubic Hermite segments from the keys' tangents and clamped outside the first and last key.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time;
        [SerializeField] float m_Value;
        [SerializeField] float m_InTangent;
        [SerializeField] float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] Keyframe[] m_Curve;

        /// <summary>
        /// The array passed in becomes the curve's own and is not copied, so later changes to its
        /// elements change this curve. Unity copies the keys into the curve when it is created.
        /// </summary>
        public AnimationCurve(params Keyframe[] keys) { m_Curve = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Curve.Clone(); }
            // The assigned array is also kept without a copy. In Unity, later edits to that array
            // leave the curve unchanged until keys is assigned again.
            set { m_Curve = value ?? new Keyframe[0]; }
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public bool Equals(AnimationCurve other)
        {
            if ((object)other == null) return false;
            if (other.m_Curve.Length != m_Curve.Length) return false;
            for (int i = 0; i < m_Curve.Length; i++)
                if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            return true;
        }
        public override bool Equals(object other) { return Equals(other as AnimationCurve); }
        public override int GetHashCode() { return m_Curve.Length; }
    }
}
