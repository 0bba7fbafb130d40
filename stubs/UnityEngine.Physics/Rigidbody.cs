// Engine stand-in: UnityEngine.Rigidbody (Unity's physics body). The stand-in simulates no motion: a body keeps its
// settings as state, and its presence is what lets its colliders take part in trigger messages, as
// Unity requires (see Triggers.cs).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }
    }
}
