// Engine stand-in: UnityEngine.Screen, Resolution, FullScreenMode, Cursor and CursorLockMode (Unity's display and
// mouse-cursor settings). There is no window: the screen is a 1920x1080 full-screen display whose size and mode
// change when the game calls SetResolution; the cursor keeps what is set.
using System.Linq;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3
    }

    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int refreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        internal static Resolution Of(int width, int height, int refreshRate)
        {
            return new Resolution { m_Width = width, m_Height = height, m_RefreshRate = refreshRate };
        }

        public override string ToString()
        {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;
        private const int DefaultRefreshRate = 60;

        // The display modes the stand-in's monitor offers, smallest first as Unity lists them.
        private static readonly Resolution[] Modes =
        {
            Resolution.Of(800, 600, 60),
            Resolution.Of(1024, 768, 60),
            Resolution.Of(1280, 720, 60),
            Resolution.Of(1280, 800, 60),
            Resolution.Of(1366, 768, 60),
            Resolution.Of(1440, 900, 60),
            Resolution.Of(1600, 900, 60),
            Resolution.Of(1680, 1050, 60),
            Resolution.Of(1920, 1080, 60),
            Resolution.Of(1920, 1080, 144),
            Resolution.Of(1920, 1200, 60),
            Resolution.Of(2560, 1440, 60),
            Resolution.Of(3840, 2160, 60)
        };

        private static int _width = DefaultWidth;
        private static int _height = DefaultHeight;
        private static Resolution _current = Resolution.Of(DefaultWidth, DefaultHeight, DefaultRefreshRate);
        private static FullScreenMode _mode = FullScreenMode.FullScreenWindow;

        public static int width
        {
            get { return _width; }
        }

        public static int height
        {
            get { return _height; }
        }

        public static Resolution currentResolution
        {
            get { return _current; }
        }

        /// <summary>The supported display modes; the current one is always among them.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var list = Modes.ToList();
                if (!list.Any(r => r.width == _current.width && r.height == _current.height && r.refreshRate == _current.refreshRate))
                    list.Add(_current);
                return list.OrderBy(r => r.width).ThenBy(r => r.height).ThenBy(r => r.refreshRate).ToArray();
            }
        }

        public static bool fullScreen
        {
            get { return _mode != FullScreenMode.Windowed; }
            set
            {
                if (value == fullScreen)
                    return;
                _mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            if (width <= 0 || height <= 0)
                return;
            // The new size and mode show at once in width, height, fullScreen and
            // currentResolution; Unity applies a resolution or mode switch only when the current
            // frame has finished.
            _width = width;
            _height = height;
            _mode = fullscreenMode;
            int refresh = preferredRefreshRate > 0 ? preferredRefreshRate : _current.refreshRate;
            _current = Resolution.Of(width, height, refresh);
        }

        internal static void Reset()
        {
            SetResolution(DefaultWidth, DefaultHeight, FullScreenMode.FullScreenWindow, DefaultRefreshRate);
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        private static bool _visible = true;
        private static CursorLockMode _lockState = CursorLockMode.None;

        public static bool visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public static CursorLockMode lockState
        {
            get { return _lockState; }
            set { _lockState = value; }
        }
    }
}
