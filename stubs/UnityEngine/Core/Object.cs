// Engine stand-in: UnityEngine.Object (Unity's base object), with Unity's "fake null" for destroyed objects,
// Instantiate, Destroy and the object queries that the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;

        [NonSerialized] private readonly int _instanceId;
        [NonSerialized] private string _name = string.Empty;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal string _resourcePath;

        public Object()
        {
            _instanceId = ++_nextInstanceId;
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? string.Empty; }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
                return this == o;
            return other == null && !IsAlive(this);
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o._destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull)
                return true;
            if (bNull)
                return a._destroyed;
            if (aNull)
                return b._destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        // ------------------------------------------------------------------------ destruction

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj))
                return;
            // allowDestroyingAssets is ignored, so an asset loaded through Resources is destroyed
            // like any other object. Unity refuses to destroy an asset unless that argument is
            // true and logs an error instead.
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go))
                return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        // ------------------------------------------------------------------------ instantiation

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        // ------------------------------------------------------------------------ queries

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var result = new List<Object>();
            foreach (var go in Engine.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    result.Add(go);
                foreach (var c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c))
                        result.Add(c);
                }
            }
            return result.ToArray();
        }
    }
}
