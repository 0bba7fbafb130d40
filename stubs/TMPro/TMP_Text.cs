// Engine stand-in: TMPro.TMP_Text and TextMeshProUGUI (TextMesh Pro's UI label). They keep their text and font asset;
// nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset = TMP_FontAsset.DefaultFont;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
