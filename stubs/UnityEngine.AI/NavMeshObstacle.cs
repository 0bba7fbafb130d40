// Engine stand-in: UnityEngine.AI.NavMeshObstacle (Unity's moving hole in the navigation mesh), a state holder:
// the stand-in's agents walk straight lines and do not steer around obstacles.
namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        [SerializeField] private NavMeshObstacleShape m_Shape = NavMeshObstacleShape.Box;
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private bool m_Carve;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }
}
