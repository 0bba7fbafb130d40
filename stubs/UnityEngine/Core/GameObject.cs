// Engine stand-in: UnityEngine.GameObject (Unity's scene object holding components), with activation,
// component lookup and the messages the game sends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> ComponentList = new List<Component>();
        [NonSerialized] private bool _activeSelf = true;
        [NonSerialized] internal Scene _scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            _scene = SceneManager.GetActiveScene();
            Engine.Register(this);
            AddTransform(typeof(Transform));
            foreach (var t in components)
                AddComponent(t);
        }

        // Used by Instantiate: a bare object that gets its transform and components from the copy.
        internal GameObject(string name, Scene scene, bool active)
        {
            this.name = name;
            tag = "Untagged";
            _scene = scene;
            _activeSelf = active;
            Engine.Register(this);
        }

        internal Transform AddTransform(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            t._gameObject = this;
            ComponentList.Insert(0, t);
            return t;
        }

        public Transform transform
        {
            get { return (Transform)ComponentList[0]; }
        }

        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is accepted here. Unity keeps layers in the range 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public Scene scene
        {
            get { return transform.root.gameObject._scene; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed)
                    return false;
                var p = transform.parent;
                return _activeSelf && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
                return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
                Engine.OnHierarchyActiveChanged(this, isActive);
        }

        // ------------------------------------------------------------------------ components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A RectTransform replaces the plain Transform, as it does in Unity.
                if (type.IsInstanceOfType(transform))
                    return transform;
                var old = transform;
                ComponentList.RemoveAt(0);
                var rect = AddTransform(type);
                rect.CopyFrom(old);
                return rect;
            }
            // There is no [DisallowMultipleComponent] check, so a second copy of such a component
            // is added. Unity refuses it and logs a message instead.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            ComponentList.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return ComponentList.Where(c => !c._destroyed).OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return ComponentList.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            result.AddRange(GetComponents(type));
            foreach (var child in transform.Children)
                child.gameObject.CollectInChildren(type, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        // ------------------------------------------------------------------------ messages

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in ComponentList.OfType<MonoBehaviour>().ToArray())
                received |= Messages.Send(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, so no error is logged when nothing receives the
            // message. Unity logs one under RequireReceiver.
            foreach (var c in GetComponentsInChildren<MonoBehaviour>(true))
                Messages.Send(c, methodName, value);
        }

        // ------------------------------------------------------------------------ scene queries

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var go in Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]))
                {
                    var found = go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1)
                        return go;
                    if (found != null && found.gameObject.activeInHierarchy)
                        return found.gameObject;
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws.
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        internal void MoveToScene(Scene target)
        {
            _scene = target;
        }
    }
}
