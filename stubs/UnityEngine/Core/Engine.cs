// Engine stand-in: Unity's player loop. Stand-in only: a host or a test calls Engine.RunFrame(s) to run frames in
// Unity's order (fixed steps with triggers, Start, Update, Invoke, coroutines, awaited code, LateUpdate, end of frame,
// destruction). It also keeps the object registry and runs the lifecycle messages that Unity sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class InvokeTimer
        {
            public readonly MonoBehaviour Owner;
            public readonly string Method;
            public float Due;
            public readonly float Repeat;

            public InvokeTimer(MonoBehaviour owner, string method, float due, float repeat)
            {
                Owner = owner;
                Method = method;
                Due = due;
                Repeat = repeat;
            }
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float Due;
        }

        /// <summary>
        /// The main thread's synchronization context, as Unity has one: what code awaited on the thread that runs the
        /// frames posts back, from any thread, is queued and runs inside the next frame, on that thread.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback Callback, object State)> _posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_posted)
                    _posted.Enqueue((d, state));
            }

            /// <summary>Runs what was posted before this call; what that posts in turn waits for the next frame.</summary>
            public void RunPosted()
            {
                (SendOrPostCallback Callback, object State)[] due;
                lock (_posted)
                {
                    due = _posted.ToArray();
                    _posted.Clear();
                }
                foreach (var posted in due)
                    Call(() => posted.Callback(posted.State));
            }
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        private static readonly HashSet<Component> _awoken = new HashSet<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> _pendingDestroy = new List<PendingDestroy>();
        private static readonly List<Component> _deferred = new List<Component>();
        private static int _buildDepth;
        private static bool _behavioursSorted = true;
        // A reset starts a new queue, so what an earlier run left waiting never runs.
        private static MainThreadContext _mainThreadContext = new MainThreadContext();

        /// <summary>Exceptions thrown by the game's messages and coroutines, logged as Unity logs them.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Runs once per fixed step after FixedUpdate: the physics stand-in hooks its trigger pass here.</summary>
        public static event Action fixedStep;

        /// <summary>Runs once per frame before Update: device stand-ins reset their per-frame state here.</summary>
        public static event Action beforeUpdate;

        /// <summary>Runs once per frame after LateUpdate: stand-ins that keep per-frame state close the frame here.</summary>
        public static event Action afterUpdate;

        // ------------------------------------------------------------------------ frames

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(_mainThreadContext);
            Time.Advance(deltaTime);
            SceneManager.ProcessLoads();

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.BeginFixedStep();
                ForEachBehaviour("FixedUpdate");
                fixedStep?.Invoke();
                ResumeCoroutines(Phase.Fixed);
                Time.EndFixedStep();
            }

            // A frame here sends only FixedUpdate, Start, Update, timed invokes and LateUpdate.
            // Unity also sends messages such as OnGUI and the rendering callbacks each frame, and
            // no step here sends those.
            beforeUpdate?.Invoke();
            RunPendingStarts();
            ForEachBehaviour("Update");
            RunInvokes();
            ResumeCoroutines(Phase.Update);
            _mainThreadContext.RunPosted();
            RunPendingStarts();
            ForEachBehaviour("LateUpdate");
            afterUpdate?.Invoke();
            ResumeCoroutines(Phase.EndOfFrame);
            ProcessDestroy();
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
                RunFrame(deltaTime);
        }

        /// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                RunFrame(deltaTime);
            }
            return condition();
        }

        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = Mathf.CeilToInt(seconds / deltaTime);
            RunFrames(frames, deltaTime);
        }

        /// <summary>
        /// Starts the player: loads the first scene at once, then runs the game's [RuntimeInitializeOnLoadMethod]
        /// methods, as Unity does after the first scene has loaded.
        /// </summary>
        public static void Boot(string firstScene)
        {
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(firstScene);
            SceneManager.ProcessLoads();
            RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializeMethods(RuntimeInitializeLoadType when)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only the game's scripts: the assemblies compiled against the engine.
                if (asm.IsDynamic || asm == typeof(Engine).Assembly || !asm.GetReferencedAssemblies().Any(a => a.Name == typeof(Engine).Assembly.GetName().Name))
                    continue;
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in types)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a != null && a.loadType == when)
                            Call(() => m.Invoke(null, null));
                    }
                }
            }
        }

        /// <summary>
        /// Builds objects as a scene holds them: their fields are set first, and Awake/OnEnable run once the
        /// builder returns, in the order the components were added.
        /// </summary>
        public static void Build(Action builder)
        {
            _buildDepth++;
            try
            {
                builder();
            }
            finally
            {
                _buildDepth--;
            }
            if (_buildDepth == 0)
            {
                var list = _deferred.ToArray();
                _deferred.Clear();
                foreach (var c in list)
                {
                    if (!c._destroyed && c.gameObject.activeInHierarchy)
                        Activate(c);
                }
            }
        }

        /// <summary>
        /// Destroys every object, as quitting does (OnDisable and OnDestroy run), and clears all engine state, for a
        /// fresh start in tests.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToArray())
            {
                if (!go._destroyed && go.transform.parent == null)
                    DestroyNow(go);
            }
            foreach (var go in _objects.ToArray())
            {
                go._destroyed = true;
                foreach (var c in go.ComponentList)
                    c._destroyed = true;
            }
            _objects.Clear();
            _behaviours.Clear();
            _pendingStart.Clear();
            _awoken.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _deferred.Clear();
            exceptions.Clear();
            _buildDepth = 0;
            _mainThreadContext = new MainThreadContext();
            Time.Reset();
            Screen.Reset();
            SceneManager.Reset();
            Resources.ClearCache();
        }

        // ------------------------------------------------------------------------ registry and lifecycle

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return _objects.Where(o => !o._destroyed).ToArray();
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
                _behavioursSorted = false;
            }
            if (_buildDepth > 0)
            {
                _deferred.Add(c);
                return;
            }
            if (c.gameObject.activeInHierarchy)
                Activate(c);
        }

        internal static void RegisterClonedComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
                _behavioursSorted = false;
            }
        }

        internal static void ActivateAll(IEnumerable<Component> components)
        {
            if (_buildDepth > 0)
            {
                _deferred.AddRange(components);
                return;
            }
            foreach (var c in components.ToArray())
            {
                if (!c._destroyed && c.gameObject.activeInHierarchy)
                    Activate(c);
            }
        }

        private static void Activate(Component c)
        {
            if (!_awoken.Contains(c))
            {
                _awoken.Add(c);
                if (c is MonoBehaviour mb)
                {
                    _pendingStart.Add(mb);
                    Send(mb, "Awake");
                }
            }
            if (c is Behaviour b && b.enabled && !c._destroyed && c.gameObject.activeInHierarchy)
                Send(c, "OnEnable");
        }

        private static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                foreach (var co in mb._coroutines.ToArray())
                    co.Stop();
            }
            if (c is Behaviour b && b.enabled && _awoken.Contains(c))
                Send(c, "OnDisable");
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (_buildDepth > 0 && active)
            {
                foreach (var c in go.GetComponentsInChildren<Component>(false))
                {
                    if (!_deferred.Contains(c))
                        _deferred.Add(c);
                }
                return;
            }
            foreach (var c in go.ComponentList.ToArray())
            {
                if (c._destroyed)
                    continue;
                if (active)
                    Activate(c);
                else
                    Deactivate(c);
            }
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    OnHierarchyActiveChanged(child.gameObject, active);
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            if (!_awoken.Contains(b))
                return;
            if (enabled)
                Send(b, "OnEnable");
            else
                Send(b, "OnDisable");
        }

        private static void RunPendingStarts()
        {
            // Script execution order applies to Start as to the other messages; equal orders keep their order.
            foreach (var mb in _pendingStart.OrderBy(b => ExecutionOrder(b.GetType())).ToArray())
            {
                if (mb._destroyed)
                {
                    _pendingStart.Remove(mb);
                    continue;
                }
                if (!mb.isActiveAndEnabled)
                    continue;
                _pendingStart.Remove(mb);
                var m = Messages.Find(mb.GetType(), "Start");
                if (m == null)
                    continue;
                if (typeof(System.Collections.IEnumerator).IsAssignableFrom(m.ReturnType))
                    Call(() => mb.StartCoroutine((System.Collections.IEnumerator)m.Invoke(mb, null)));
                else
                    Send(mb, "Start");
            }
        }

        private static void ForEachBehaviour(string message)
        {
            if (!_behavioursSorted)
            {
                var sorted = _behaviours.Select((b, i) => (b, i)).OrderBy(x => ExecutionOrder(x.b.GetType())).ThenBy(x => x.i).Select(x => x.b).ToList();
                _behaviours.Clear();
                _behaviours.AddRange(sorted);
                _behavioursSorted = true;
            }
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb._destroyed || !mb.isActiveAndEnabled || _pendingStart.Contains(mb) || !_awoken.Contains(mb))
                    continue;
                if (Messages.Find(mb.GetType(), message) != null)
                    Send(mb, message);
            }
        }

        private static int ExecutionOrder(Type t)
        {
            var a = t.GetCustomAttribute<DefaultExecutionOrder>(true);
            return a == null ? 0 : a.order;
        }

        private static void RunInvokes()
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb._destroyed || mb._invokes.Count == 0 || !mb.gameObject.activeInHierarchy)
                    continue;
                foreach (var timer in mb._invokes.ToArray())
                {
                    if (Time.time + 1e-6f < timer.Due)
                        continue;
                    if (timer.Repeat > 0f)
                        timer.Due += timer.Repeat;
                    else
                        mb._invokes.Remove(timer);
                    Send(mb, timer.Method);
                }
            }
        }

        // ------------------------------------------------------------------------ coroutines

        internal enum Phase
        {
            Update,
            Fixed,
            EndOfFrame
        }

        internal static void AddCoroutine(Coroutine c)
        {
            _coroutines.Add(c);
        }

        internal static void RemoveCoroutine(Coroutine c)
        {
            _coroutines.Remove(c);
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (!c.IsDone && c.IsReady(phase))
                    c.Step();
            }
        }

        // ------------------------------------------------------------------------ destruction

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (_pendingDestroy.Any(p => ReferenceEquals(p.Target, obj)))
                return;
            _pendingDestroy.Add(new PendingDestroy { Target = obj, Due = delay > 0f ? Time.time + delay : float.NegativeInfinity });
        }

        private static void ProcessDestroy()
        {
            foreach (var p in _pendingDestroy.ToArray())
            {
                if (p.Due > Time.time + 1e-6f)
                    continue;
                _pendingDestroy.Remove(p);
                if (Object.IsAlive(p.Target))
                    DestroyNow(p.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.SetActive(false);
                }
                var all = new List<GameObject>();
                CollectHierarchy(go, all);
                foreach (var g in all)
                {
                    foreach (var c in g.ComponentList.ToArray())
                        DestroyComponentState(c);
                    g._destroyed = true;
                }
                var parent = go.transform.parent;
                if (parent != null)
                    parent.Children.Remove(go.transform);
                _objects.RemoveAll(o => o._destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                    return;
                }
                if (c.gameObject.activeInHierarchy)
                    Deactivate(c);
                DestroyComponentState(c);
                c.gameObject.ComponentList.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void CollectHierarchy(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.Children)
                CollectHierarchy(child.gameObject, all);
        }

        private static void DestroyComponentState(Component c)
        {
            if (c._destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                foreach (var co in mb._coroutines.ToArray())
                    co.Stop();
                mb._invokes.Clear();
                if (_awoken.Contains(c))
                    Send(mb, "OnDestroy");
                _behaviours.Remove(mb);
                _pendingStart.Remove(mb);
            }
            _awoken.Remove(c);
            c._destroyed = true;
        }

        // ------------------------------------------------------------------------ messages

        /// <summary>Sends a message to every active behaviour, as Unity does for application events.</summary>
        public static void Broadcast(string message, object value = null)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb._destroyed && mb.isActiveAndEnabled)
                    Messages.Send(mb, message, value);
            }
        }

        internal static void Send(Component c, string message)
        {
            Messages.Send(c, message, null);
        }

        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                exceptions.Add(e);
                Debug.LogException(e);
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out var m))
                return m;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length)
                    .FirstOrDefault();
                if (m != null)
                    break;
            }
            _cache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls the named method when the object has it; exceptions are logged as Unity logs them.</summary>
        public static bool Send(object target, string name, object value)
        {
            var m = Find(target.GetType(), name);
            if (m == null)
                return false;
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            Engine.Call(() =>
            {
                var result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            });
            return true;
        }
    }
}
