// Engine stand-in: UnityEngine.GUI, GUISkin, GUIStyle, GUIStyleState, Event and EventType (Unity's immediate-mode GUI,
// as the game's ScreenDebug and HackingPanel use it). Each frame, after LateUpdate, OnGUI runs on every active
// behaviour once per queued input event (key presses from the keyboard stand-in, a host's clicks and typing), then
// once for Layout and once for Repaint, with Event.current set. Drawing draws nothing: labels, buttons and fields only
// leave their texts in GUI.drawnTexts (the latest Repaint pass). A button returns true in the pass of a click a host
// made on it; a focused text field takes typed characters.
// Stand-in only: GUI.ClickButton, GUI.drawnTexts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseUp = 1,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed class Event
    {
        internal string _clickText;

        public Event()
        {
        }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int button { get; set; }

        public bool isKey
        {
            get { return type == EventType.KeyDown || type == EventType.KeyUp; }
        }

        public void Use()
        {
            type = EventType.Used;
        }

        public override string ToString()
        {
            return "Event:" + type + (isKey ? " " + keyCode + " '" + character + "'" : string.Empty);
        }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public string name { get; set; } = string.Empty;
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public static GUIStyle none
        {
            get { return new GUIStyle { name = "none" }; }
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }

    public class GUI
    {
        private static GUISkin _skin;
        private static string _nextControlName;
        private static string _focusedControl = string.Empty;
        private static readonly List<Event> _queue = new List<Event>();
        private static readonly Dictionary<string, string> _fieldValues = new Dictionary<string, string>();
        private static readonly List<string> _drawn = new List<string>();
        private static readonly List<string> _drawing = new List<string>();

        public static GUISkin skin
        {
            get
            {
                if (_skin == null)
                    _skin = ScriptableObject.CreateInstance<GUISkin>();
                return _skin;
            }
            set { _skin = value; }
        }

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }

        /// <summary>Stand-in only: the texts of the labels, buttons and fields drawn in the latest Repaint pass.</summary>
        public static IReadOnlyList<string> drawnTexts
        {
            get { return _drawn.ToArray(); }
        }

        // ------------------------------------------------------------------------------------------ controls

        public static void Label(Rect position, string text)
        {
            Label(position, text, skin.label);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            CheckInOnGUI();
            TakeControlName();
            Draw(text);
        }

        public static bool Button(Rect position, string text)
        {
            return Button(position, text, skin.button);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var e = CheckInOnGUI();
            TakeControlName();
            Draw(text);
            // A click is matched by button text alone, with no position test and no earlier
            // MouseDown. In Unity, a button needs a press and release inside its rectangle. Use
            // turns the event into Used, so only the first button with that text drawn in the
            // click pass returns true.
            if (!enabled || e.type != EventType.MouseUp || e._clickText == null || e._clickText != text)
                return false;
            e.Use();
            changed = true;
            return true;
        }

        public static string TextField(Rect position, string text, int maxLength)
        {
            return TextField(position, text, maxLength, skin.textField);
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            var e = CheckInOnGUI();
            var controlName = TakeControlName();
            text = text ?? string.Empty;
            if (controlName != null && _fieldValues.TryGetValue(controlName, out var hostValue))
            {
                _fieldValues.Remove(controlName);
                text = hostValue ?? string.Empty;
                changed = true;
            }
            bool focused = controlName != null && controlName == _focusedControl;
            if (focused && enabled && e.type == EventType.KeyDown)
            {
                // Typing always edits the end of the text, because this stub keeps no cursor or
                // selection. Backspace drops the last character and typed characters are appended.
                // Unity edits at the field's cursor and replaces any selected text.
                if (e.keyCode == KeyCode.Backspace)
                {
                    if (text.Length > 0)
                        text = text.Substring(0, text.Length - 1);
                    e.Use();
                    changed = true;
                }
                else if (e.character != '\0' && !char.IsControl(e.character))
                {
                    if (maxLength < 0 || text.Length < maxLength)
                        text += e.character;
                    e.Use();
                    changed = true;
                }
            }
            if (maxLength >= 0 && text.Length > maxLength)
                text = text.Substring(0, maxLength);
            Draw(text);
            return text;
        }

        public static void SetNextControlName(string name)
        {
            _nextControlName = name;
        }

        public static void FocusControl(string name)
        {
            _focusedControl = name ?? string.Empty;
        }

        private static Event CheckInOnGUI()
        {
            var e = Event.current;
            if (e == null)
                throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
            return e;
        }

        private static string TakeControlName()
        {
            var name = _nextControlName;
            _nextControlName = null;
            return name;
        }

        private static void Draw(string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint)
                _drawing.Add(text ?? string.Empty);
        }

        // ------------------------------------------------------------------------------------------ stand-in driving

        /// <summary>Stand-in only: clicks the IMGUI button with this text in the next frame's GUI pass.</summary>
        public static void ClickButton(string text)
        {
            _queue.Add(new Event { type = EventType.MouseUp, button = 0, _clickText = text });
        }

        internal static void QueueKeyEvent(KeyCode key, bool down, char character)
        {
            _queue.Add(new Event { type = down ? EventType.KeyDown : EventType.KeyUp, keyCode = key });
            // A key that types a character also sends a KeyDown carrying the character, as Unity does.
            if (down && character != '\0')
                _queue.Add(new Event { type = EventType.KeyDown, keyCode = KeyCode.None, character = character });
        }

        /// <summary>The frame's IMGUI passes: queued input events, then Layout, then Repaint.</summary>
        internal static void RunFramePasses()
        {
            var events = _queue.ToArray();
            _queue.Clear();
            foreach (var e in events)
                RunPass(e);
            // Only one Layout pass runs, after all the queued input events. Unity runs a Layout
            // pass before each event for behaviours that use GUILayout.
            RunPass(new Event { type = EventType.Layout });
            _drawing.Clear();
            RunPass(new Event { type = EventType.Repaint });
            _drawn.Clear();
            _drawn.AddRange(_drawing);
            _drawing.Clear();
        }

        private static void RunPass(Event e)
        {
            var previous = Event.current;
            Event.current = e;
            _nextControlName = null;
            try
            {
                Engine.Broadcast("OnGUI");
            }
            finally
            {
                Event.current = previous;
            }
        }

        internal static void ResetStandIn()
        {
            _queue.Clear();
            _fieldValues.Clear();
            _drawn.Clear();
            _drawing.Clear();
            _focusedControl = string.Empty;
            _nextControlName = null;
            Event.current = null;
        }
    }
}
