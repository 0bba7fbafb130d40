// Engine stand-in: UnityEngine.SceneManagement (scenes, SceneManager) and AsyncOperation. Scene contents are
// editor data: a host registers a builder per scene name (SceneManager.RegisterScene, stand-in only) that makes
// the objects the scene would hold; an unregistered scene loads empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool _isDone;

        public bool isDone
        {
            get { return _isDone; }
        }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            _isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int _handle;

        public string name
        {
            get { return SceneManager.NameOf(_handle); }
        }

        public string path
        {
            // The path is always built from a fixed Assets/Scenes folder. Unity returns the
            // scene's real asset path, wherever the scene file lies.
            get { return "Assets/Scenes/" + name + ".unity"; }
        }

        public bool Equals(Scene other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene s && Equals(s);
        }

        public override int GetHashCode()
        {
            return _handle;
        }
    }

    public static class SceneManager
    {
        private sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private static readonly List<int> _loaded = new List<int>();
        private static readonly List<string> _buildScenes = new List<string>();
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static readonly List<PendingLoad> _pending = new List<PendingLoad>();
        private static int _nextHandle = 2;
        private static int _active;
        private static int _building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static Scene DontDestroyOnLoadScene
        {
            get { return new Scene { _handle = -1 }; }
        }

        /// <summary>Stand-in only: registers a scene as in the build's scene list, with the builder that makes its objects.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            if (!_buildScenes.Contains(name))
                _buildScenes.Add(name);
            _builders[name] = builder;
        }

        internal static void Reset()
        {
            _builders.Clear();
            _buildScenes.Clear();
            _names.Clear();
            _loaded.Clear();
            _pending.Clear();
            _names[-1] = "DontDestroyOnLoad";
            _names[1] = "Untitled";
            _loaded.Add(1);
            _active = 1;
            _building = 0;
        }

        internal static string NameOf(int handle)
        {
            return _names.TryGetValue(handle, out var n) ? n : null;
        }

        public static Scene GetActiveScene()
        {
            // While a scene's builder runs, this returns the scene being built. Unity returns the
            // active scene, which after an additive load is not the scene being loaded.
            return new Scene { _handle = _building != 0 ? _building : _active };
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null)
                throw new ArgumentException("Gameobject is not a root in a scene");
            go.MoveToScene(scene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(sceneName, mode);
        }

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            _pending.Add(new PendingLoad { Name = name, Mode = mode, Operation = op });
            return op;
        }

        /// <summary>
        /// Called by the frame loop: a load reaches 0.9 in its first frame and holds there while
        /// allowSceneActivation is false; then the scene is activated. Loads complete in the order asked.
        /// </summary>
        internal static void ProcessLoads()
        {
            while (_pending.Count > 0)
            {
                var load = _pending[0];
                if (load.Operation.progress < 0.9f)
                {
                    load.Operation.progress = 0.9f;
                    if (!load.Operation.allowSceneActivation)
                        return;
                }
                if (!load.Operation.allowSceneActivation)
                    return;
                _pending.RemoveAt(0);
                Activate(load);
            }
        }

        private static void Activate(PendingLoad load)
        {
            if (load.Mode == LoadSceneMode.Single)
            {
                foreach (var h in _loaded.ToArray())
                    Unload(h);
            }
            int handle = _nextHandle++;
            _names[handle] = load.Name;
            _loaded.Add(handle);
            var scene = new Scene { _handle = handle };
            if (load.Mode == LoadSceneMode.Single)
            {
                var old = new Scene { _handle = _active };
                _active = handle;
                activeSceneChanged?.Invoke(old, scene);
                Time.OnLevelLoaded();
            }
            if (!_buildScenes.Contains(load.Name))
                Debug.Log("Scene '" + load.Name + "' has no registered builder: it loads empty.");
            if (_builders.TryGetValue(load.Name, out var builder) && builder != null)
            {
                int previous = _building;
                _building = handle;
                try
                {
                    Engine.Build(builder);
                }
                finally
                {
                    _building = previous;
                }
            }
            load.Operation.Complete();
            sceneLoaded?.Invoke(scene, load.Mode);
        }

        private static void Unload(int handle)
        {
            foreach (var go in Engine.AllGameObjects().Where(g => g.transform.parent == null && g._scene._handle == handle))
                Engine.DestroyNow(go);
            _loaded.Remove(handle);
            sceneUnloaded?.Invoke(new Scene { _handle = handle });
        }
    }
}
