// Engine stand-in: UnityEngine.UI.Image and RawImage (Unity's UI pictures). They keep their sprite, override sprite,
// fill amount and texture; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite _overrideSprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Shown instead of sprite while set; reads back the sprite that is shown.</summary>
        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : m_Sprite; }
            set { _overrideSprite = value; }
        }

        /// <summary>The filled part, kept between 0 and 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
