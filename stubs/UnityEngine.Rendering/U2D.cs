// Engine stand-in: UnityEngine.U2D.Spline and SpriteShapeController (Unity's 2D SpriteShape package), the members
// the game calls. A spline is a list of control points with left and right tangents, kept in the controller's
// object space; nothing is tessellated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode
    {
        Linear = 0,
        Continuous = 1,
        Broken = 2
    }

    [Serializable]
    public class Spline
    {
        [Serializable]
        private sealed class ControlPoint
        {
            public Vector3 position;
            public Vector3 leftTangent;
            public Vector3 rightTangent;
            public ShapeTangentMode mode;
        }

        [SerializeField] private bool m_IsOpenEnded;
        [SerializeField] private List<ControlPoint> m_ControlPoints = new List<ControlPoint>();

        public bool isOpenEnded
        {
            get { return m_IsOpenEnded; }
            set { m_IsOpenEnded = value; }
        }

        public int GetPointCount()
        {
            return m_ControlPoints.Count;
        }

        private ControlPoint At(int index)
        {
            if (index < 0 || index >= m_ControlPoints.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            return m_ControlPoints[index];
        }

        /// <summary>Adds a point before index (index == count appends).</summary>
        public void InsertPointAt(int index, Vector3 point)
        {
            if (index < 0 || index > m_ControlPoints.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            m_ControlPoints.Insert(index, new ControlPoint { position = point });
        }

        public void RemovePointAt(int index)
        {
            At(index);
            m_ControlPoints.RemoveAt(index);
        }

        public void Clear()
        {
            m_ControlPoints.Clear();
        }

        public Vector3 GetPosition(int index)
        {
            return At(index).position;
        }

        public void SetPosition(int index, Vector3 point)
        {
            At(index).position = point;
        }

        /// <summary>The incoming tangent, as an offset from the point.</summary>
        public Vector3 GetLeftTangent(int index)
        {
            return At(index).leftTangent;
        }

        public void SetLeftTangent(int index, Vector3 tangent)
        {
            At(index).leftTangent = tangent;
        }

        /// <summary>The outgoing tangent, as an offset from the point.</summary>
        public Vector3 GetRightTangent(int index)
        {
            return At(index).rightTangent;
        }

        public void SetRightTangent(int index, Vector3 tangent)
        {
            At(index).rightTangent = tangent;
        }

        public ShapeTangentMode GetTangentMode(int index)
        {
            return At(index).mode;
        }

        public void SetTangentMode(int index, ShapeTangentMode mode)
        {
            At(index).mode = mode;
        }
    }

    public class SpriteShapeController : MonoBehaviour
    {
        [SerializeField] private Spline m_Spline = new Spline();

        public Spline spline
        {
            get { return m_Spline; }
        }
    }
}
