// Engine stand-in: UnityEngine.U2D.Spline and SpriteShapeController (Unity's 2D SpriteShape package), the members
// the game calls. A spline is a list of control points with left and right tangents, kept in the controller's
// object space; nothing is tessellated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode
    {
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

        public void Clear()
        {
            m_ControlPoints.Clear();
        }

        public Vector3 GetPosition(int index)
        {
            return At(index).position;
        }

        /// <summary>The incoming tangent, as an offset from the point.</summary>
        public Vector3 GetLeftTangent(int index)
        {
            return At(index).leftTangent;
        }

        /// <summary>The outgoing tangent, as an offset from the point.</summary>
        public Vector3 GetRightTangent(int index)
        {
            return At(index).rightTangent;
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
