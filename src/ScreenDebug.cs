/*
 * Debug overlay that lists "id: value" lines on screen and places text labels in the world. In
 * debug builds, a single instance is created at startup and survives scene loads. In other builds
 * no instance exists, and every static call returns at once. Log and WorldLog update an existing
 * entry with the same id or add a new one. OnGUI draws the screen lines while the overlay is
 * toggled on, and Update keeps the world labels facing the camera. RemoveDebug and ClearDebugs
 * drop entries from the lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenDebug : MonoBehaviour
{
    private static ScreenDebug _instance;

    private List<DebugContainer> _debugs = new List<DebugContainer>();
    private List<WorldDebugContainer> _worldDebugs = new List<WorldDebugContainer>();
    private Camera _camera;
    private bool _debugOn;

    private const int FontSize = 16;
    private const int Padding = 10;
    private const int Width = 960;
    private const int Height = 20;

    /// <summary>
    /// Runs automatically once the first scene has loaded, so no scene object is needed.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        // if build is not a development build return
        if (!Debug.isDebugBuild) return;

        // if object was already initialized return
        if (_instance) return;

        _instance = new GameObject(nameof(ScreenDebug)).AddComponent<ScreenDebug>();

        DontDestroyOnLoad(_instance.gameObject);
    }

    private void Update()
    {
        // Texts destroyed with their scene or parent are dropped from the list.
        _worldDebugs.RemoveAll(d => !d.debug);

        // With no world labels, the camera is not looked up at all.
        if (_worldDebugs.Count == 0) return;

        // The camera is fetched again only when there is no cached one or it has been destroyed.
        if (!_camera) _camera = Camera.main;

        for (int i = 0; i < _worldDebugs.Count; i++)
        {
            // Copying the camera's rotation keeps each label parallel to the view plane from any
            // camera angle.
            _worldDebugs[i].debug.transform.rotation = _camera.transform.rotation;
        }
    }

    private void OnGUI()
    {
        Event e = Event.current;
        // The Tab toggle is read only in the editor, and _debugOn starts false, so in a player
        // build the overlay stays hidden.
        if (Application.isEditor && e.isKey && e.type == EventType.KeyDown && e.keyCode == KeyCode.Tab)
        {
            _debugOn = !_debugOn;
        }

        if (!_debugOn) return;

        GUI.skin.box.fontSize
            = GUI.skin.button.fontSize
            = GUI.skin.label.fontSize
            = FontSize;

        GUI.skin.label.normal.background = Texture2D.whiteTexture;
        GUI.skin.label.normal.textColor = Color.black;

        for (int i = 0; i < _debugs.Count; i++)
        {
            // Each entry gets its own 20-pixel row below a 10-pixel margin. Entry 2 is drawn at y
            // = 10 + 20 × 2 = 50.
            GUI.Label(new Rect(Padding, Padding + (Height * i), Width, Height), $"{_debugs[i].id}: {_debugs[i].debug}");
        }
    }

    /// <summary>
    /// Ids stay unique in the list, because an entry is added only when none with that id exists.
    /// debug must be non-null, since ToString is called on it.
    /// </summary>
    public static void Log<T>(string id, T debug)
    {
        if (!_instance) return;

        DebugContainer match = _instance._debugs.Where(d => d.id == id).FirstOrDefault();
        if (match != null)
        {
            match.debug = debug.ToString();
            return;
        }

        _instance._debugs.Add(new DebugContainer(id, debug.ToString()));
    }

    public static void WorldLog<T>(string id, T debug, Vector3 localPosition, Transform parent = null)
    {
        if (!_instance) return;

        // Entries whose TextMesh has been destroyed are skipped. A fresh label is created for that
        // id, and Update removes the dead entry on its next run.
        WorldDebugContainer match = _instance._worldDebugs.Where(d => d.id == id && d.debug).FirstOrDefault();
        if (match != null)
        {
            match.debug.text = debug.ToString();
            return;
        }

        TextMesh worldText = CreateWorldText(debug, localPosition, parent);
        _instance._worldDebugs.Add(new WorldDebugContainer(id, worldText));
    }

    public static TextMesh CreateWorldText<T>(T text, Vector3 localPosition, Transform parent = null, int fontSize = 100,
                                              TextAnchor textAnchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, int sortingOrder = 999)
    {
        return CreateWorldText<T>(text, localPosition, Color.white, parent, fontSize, textAnchor, alignment, sortingOrder);
    }

    /// <summary>
    /// With a null parent, the object sits at the scene root and localPosition acts as its world
    /// position.
    /// </summary>
    public static TextMesh CreateWorldText<T>(T text, Vector3 localPosition, Color color, Transform parent = null, int fontSize = 100,
                                              TextAnchor textAnchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, int sortingOrder = 999)
    {
        GameObject textObject = new GameObject("WorldText");
        textObject.transform.SetParent(parent, false);
        textObject.transform.localPosition = localPosition;
        TextMesh textMesh = textObject.AddComponent<TextMesh>();
        textMesh.anchor = textAnchor;
        textMesh.alignment = alignment;
        textMesh.text = text.ToString();
        textMesh.fontSize = fontSize;
        textMesh.color = color;
        textMesh.characterSize = 0.1f;
        textMesh.GetComponent<MeshRenderer>().sortingOrder = sortingOrder;

        return textMesh;
    }

    public static void RemoveDebug(string id)
    {
        if (!_instance) return;

        DebugContainer match = _instance._debugs.Where(d => d.id == id).FirstOrDefault();
        if (match != null)
        {
            _instance._debugs.Remove(match);
        }
    }

    /// <summary>
    /// Only the lists are cleared. World TextMesh objects stay in the scene and are no longer
    /// turned toward the camera.
    /// </summary>
    public static void ClearDebugs()
    {
        if (!_instance) return;

        _instance._debugs.Clear();
        _instance._worldDebugs.Clear();
    }

    /// <summary>
    /// One screen line: its id and the last value logged for it, already converted to text.
    /// </summary>
    private class DebugContainer
    {
        public string id;
        public string debug;

        public DebugContainer(string id, string debug)
        {
            this.id = id;
            this.debug = debug;
        }
    }

    private class WorldDebugContainer
    {
        public string id;
        public TextMesh debug;

        public WorldDebugContainer(string id, TextMesh debug)
        {
            this.id = id;
            this.debug = debug;
        }
    }
}
