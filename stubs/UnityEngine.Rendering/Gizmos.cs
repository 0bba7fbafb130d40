// Engine stand-in: UnityEngine.Gizmos (Unity's editor scene-view drawing). There is no scene view: the drawing
// calls do nothing, and the colour keeps what is set.
namespace UnityEngine
{
    public static class Gizmos
    {
        private static Color _color = Color.white;

        public static Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
