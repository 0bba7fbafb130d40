// Engine stand-in: UnityEngine.Rigidbody (Unity's physics body). The stand-in simulates no motion: a body keeps its
// settings and velocity as state, and its presence is what lets its colliders take part in trigger messages, as
// Unity requires (see Triggers.cs).
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;

        [NonSerialized] private Vector3 _velocity;
        [NonSerialized] private Vector3 _angularVelocity;

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public Vector3 velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public Vector3 angularVelocity
        {
            get { return _angularVelocity; }
            set { _angularVelocity = value; }
        }
    }
}
