// Engine stand-in: UnityEngine.UI.Text (Unity's legacy UI label). It keeps its text; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        /// <summary>The label's text; null is kept as an empty string.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
