// Engine stand-in: the members of UnityEngine.Texture, Texture2D and Sprite that the game calls (partial parts of
// the core's placeholder art types), plus RenderTexture. Pixels are kept in memory; nothing
// reaches a GPU. A placeholder sprite loaded for missing art has no pixels: an empty rect and zero-size bounds.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public partial class Texture
    {
        [SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
    }

    public partial class Texture2D
    {
        private static Texture2D _white;

        [SerializeField] private Color[] m_Pixels;

        /// <summary>A 4x4 texture of opaque white, shared, as Unity provides it.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (!Object.IsAlive(_white))
                {
                    _white = new Texture2D(4, 4);
                    _white.name = "UnityWhite";
                    var pixels = new Color[16];
                    for (int i = 0; i < pixels.Length; i++)
                        pixels[i] = Color.white;
                    _white.SetPixels(pixels);
                }
                return _white;
            }
        }

        private Color[] Pixels()
        {
            int count = Math.Max(0, width) * Math.Max(0, height);
            if (m_Pixels == null || m_Pixels.Length != count)
            {
                var fresh = new Color[count];
                if (m_Pixels != null)
                    Array.Copy(m_Pixels, fresh, Math.Min(m_Pixels.Length, count));
                m_Pixels = fresh;
            }
            return m_Pixels;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, width, height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            var pixels = Pixels();
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    int px = x + col;
                    int py = y + row;
                    if (px < 0 || py < 0 || px >= width || py >= height)
                        continue;
                    pixels[py * width + px] = colors[row * blockWidth + col];
                }
            }
        }
    }

    public partial class Sprite
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        /// <summary>The sprite's area of its texture, in pixels.</summary>
        public Rect rect
        {
            get { return m_Rect; }
        }

        /// <summary>Local bounds in world units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit > 0f ? m_PixelsPerUnit : 100f;
                var size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        /// <param name="pivot">Normalized pivot: (0.5, 0.5) is the rect's centre.</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));
            var sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }

    public class RenderTexture : Texture
    {
        [SerializeField] private int m_Depth;
        [NonSerialized] private bool _created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            m_Depth = depth;
        }

        public bool Create()
        {
            // This only marks the texture as created and always reports success; Unity allocates
            // the texture on the GPU here and can return false when that fails.
            _created = true;
            return true;
        }
    }
}
