// Engine stand-in: UnityEngine.Component, Behaviour and MonoBehaviour (Unity's scripts), with enabling,
// coroutines, Invoke and the component lookups that forward to the GameObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public bool CompareTag(string tag)
        {
            return _gameObject.CompareTag(tag);
        }

        /// <summary>
        /// Unity's Component also has non-generic lookups such as GetComponent(Type), and
        /// GetComponentsInParent; this stub has only these generic forms.
        /// </summary>
        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return _gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (_gameObject != null && !_destroyed && _gameObject.activeInHierarchy)
                    Engine.OnBehaviourEnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy; }
        }
    }

    /// <summary>
    /// Unity's MonoBehaviour also has StopAllCoroutines, InvokeRepeating, CancelInvoke and
    /// StartCoroutine by method name; this stub has none of them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Engine.InvokeTimer> _invokes = new List<Engine.InvokeTimer>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            _coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            _invokes.Add(new Engine.InvokeTimer(this, methodName, Time.time + time, -1f));
        }
    }
}
