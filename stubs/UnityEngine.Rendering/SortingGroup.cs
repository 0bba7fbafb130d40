// Engine stand-in: UnityEngine.Rendering.SortingGroup (Unity's component that sorts a group of renderers
// together), a state holder for its sorting layer and order.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }
}
