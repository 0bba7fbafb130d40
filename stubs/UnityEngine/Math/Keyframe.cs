// Engine stand-in: UnityEngine.Keyframe and WeightedMode (one key of an AnimationCurve), written for the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>Which tangents of a key use their weight (otherwise a weight of 1/3 applies).</summary>
    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3
    }

    /// <summary>
    /// One key of an AnimationCurve: a time, a value, the slopes arriving at (inTangent) and
    /// leaving (outTangent) the key, and optional tangent weights. An infinite tangent makes the
    /// curve hold the earlier key's value across that segment (a step).
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        /// <summary>The weight a tangent has when its weighting is off.</summary>
        internal const float DefaultWeight = 1f / 3f;

        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private WeightedMode m_WeightedMode;
        private float m_InWeight;
        private float m_OutWeight;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            m_WeightedMode = WeightedMode.None;
            m_InWeight = DefaultWeight;
            m_OutWeight = DefaultWeight;
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public float inTangent
        {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        public float outTangent
        {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }

        public float inWeight
        {
            get { return m_InWeight; }
            set { m_InWeight = value; }
        }

        public float outWeight
        {
            get { return m_OutWeight; }
            set { m_OutWeight = value; }
        }

        public WeightedMode weightedMode
        {
            get { return m_WeightedMode; }
            set { m_WeightedMode = value; }
        }
    }
}
