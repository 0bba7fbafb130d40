// Engine stand-in: UnityEngine.AnimationCurve (Unity's keyframed float curve), written for the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A float curve through keys sorted by time. Between two keys it is the cubic Hermite curve
    /// fixed by their values and by the first key's outTangent and the second key's inTangent
    /// (slopes in value per unit of time); with weighted tangents it is the Bezier curve whose
    /// handles reach the weight's share of the segment. Before the first key and after the last
    /// the curve holds those keys' values.
    /// </summary>
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        private void SetKeys(Keyframe[] keys)
        {
            m_Keys.Clear();
            if (keys == null)
            {
                return;
            }
            m_Keys.AddRange(keys);
            SortKeys();
        }

        private void SortKeys()
        {
            // A stable sort, so keys given in order stay in order.
            Keyframe[] sorted = m_Keys.ToArray();
            float[] times = new float[sorted.Length];
            int[] order = new int[sorted.Length];
            for (int i = 0; i < sorted.Length; i++)
            {
                times[i] = sorted[i].time;
                order[i] = i;
            }
            Array.Sort(order, (a, b) =>
            {
                int byTime = times[a].CompareTo(times[b]);
                return byTime != 0 ? byTime : a.CompareTo(b);
            });
            m_Keys.Clear();
            foreach (int index in order)
            {
                m_Keys.Add(sorted[index]);
            }
        }

        // ---- evaluation ----

        /// <summary>The curve's value at the given time (0 for a curve without keys).</summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[count - 1];
            if (count == 1 || time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }

            // The last key whose time is at or before 'time'.
            int low = 0;
            int high = count - 1;
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                if (m_Keys[middle].time <= time)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            return EvaluateSegment(m_Keys[low], m_Keys[low + 1], time);
        }

        private static float EvaluateSegment(Keyframe from, Keyframe to, float time)
        {
            float span = to.time - from.time;
            if (span <= 0f)
            {
                return to.value;
            }
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }

            bool outWeighted = (from.weightedMode & WeightedMode.Out) != 0;
            bool inWeighted = (to.weightedMode & WeightedMode.In) != 0;
            float s = (time - from.time) / span;
            if (!outWeighted && !inWeighted)
            {
                return Hermite(from.value, from.outTangent * span, to.value, to.inTangent * span, s);
            }

            float outWeight = outWeighted ? Mathf.Clamp01(from.outWeight) : Keyframe.DefaultWeight;
            float inWeight = inWeighted ? Mathf.Clamp01(to.inWeight) : Keyframe.DefaultWeight;
            return WeightedBezier(from, to, span, outWeight, inWeight, s);
        }

        /// <summary>
        /// Cubic Hermite interpolation on 0..1 between p0 and p1, with start slope m0 and end slope
        /// m1 already scaled to the segment's length.
        /// </summary>
        private static float Hermite(float p0, float m0, float p1, float m1, float s)
        {
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * p0 + h10 * m0 + h01 * p1 + h11 * m1;
        }

        /// <summary>
        /// The Bezier segment with handles at outWeight and (1 - inWeight) of the span in time,
        /// following the tangents. Finds the Bezier parameter whose time matches s, then its value.
        /// </summary>
        private static float WeightedBezier(Keyframe from, Keyframe to, float span, float outWeight, float inWeight, float s)
        {
            double x1 = outWeight;
            double x2 = 1.0 - inWeight;
            double y0 = from.value;
            double y1 = from.value + outWeight * span * from.outTangent;
            double y2 = to.value - inWeight * span * to.inTangent;
            double y3 = to.value;

            double lowU = 0.0;
            double highU = 1.0;
            double u = s;
            for (int step = 0; step < 60; step++)
            {
                u = (lowU + highU) * 0.5;
                double x = BezierPoint(0.0, x1, x2, 1.0, u);
                if (x < s)
                {
                    lowU = u;
                }
                else
                {
                    highU = u;
                }
            }
            return (float)BezierPoint(y0, y1, y2, y3, u);
        }

        private static double BezierPoint(double p0, double p1, double p2, double p3, double u)
        {
            double v = 1.0 - u;
            return v * v * v * p0 + 3.0 * v * v * u * p1 + 3.0 * v * u * u * p2 + u * u * u * p3;
        }

        // ---- ready-made curves ----

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // ---- equality ----

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.m_Keys.Count != m_Keys.Count)
            {
                return false;
            }
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (!m_Keys[i].Equals(other.m_Keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object o)
        {
            return Equals(o as AnimationCurve);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Keyframe key in m_Keys)
            {
                hash = hash * 31 + key.time.GetHashCode();
                hash = hash * 31 + key.value.GetHashCode();
            }
            return hash;
        }
    }
}
