// Engine stand-in: UnityEngine.TextMesh (a 3D text in the world) with TextAnchor and TextAlignment; it keeps what is
// set and draws nothing. Like Unity's, it comes with a MeshRenderer.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private TextAnchor m_Anchor;
        [SerializeField] private TextAlignment m_Alignment;
        [SerializeField] private int m_FontSize;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_CharacterSize = 1f;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public TextAnchor anchor
        {
            get { return m_Anchor; }
            set { m_Anchor = value; }
        }

        public TextAlignment alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public float characterSize
        {
            get { return m_CharacterSize; }
            set { m_CharacterSize = value; }
        }
    }
}
