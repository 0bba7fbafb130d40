// Engine stand-in: UnityEngine.Events.UnityEvent and UnityEvent<T0> (Unity's serializable events). Invoke runs the
// persistent calls (those a prefab holds, copied by Instantiate), then the listeners added by code, in the order they
// were added. Listeners added by code belong to one instance and are never copied.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>A call wired in the inspector: a method of a target object, found by name.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] private Object m_Target;
        [SerializeField] private string m_MethodName;
        [SerializeField] private object m_Argument;

        public PersistentCall()
        {
        }

        public PersistentCall(Object target, string methodName, object argument = null)
        {
            m_Target = target;
            m_MethodName = methodName;
            m_Argument = argument;
        }

        // A call to a destroyed target, or to a method it does not have, does nothing. A method with one parameter
        // gets the event's argument when its type fits, or the static argument the inspector holds for the call.
        internal void Invoke(object[] args)
        {
            if (!m_Target || string.IsNullOrEmpty(m_MethodName))
                return;
            if (m_Argument != null)
                args = new[] { m_Argument };
            foreach (var m in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != m_MethodName)
                    continue;
                var ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    m.Invoke(m_Target, null);
                    return;
                }
                if (ps.Length == args.Length && ArgumentsFit(ps, args))
                {
                    m.Invoke(m_Target, args);
                    return;
                }
            }
        }

        private static bool ArgumentsFit(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>
        /// Stand-in only: wires a call as the inspector does (a public method of the target, by name). Such calls
        /// are serialized, so Instantiate copies them, pointed at the copy when the target is inside the copied
        /// hierarchy. An argument is the static value the inspector gives the call.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            if (m_PersistentCalls == null)
                m_PersistentCalls = new List<PersistentCall>();
            m_PersistentCalls.Add(new PersistentCall(target, methodName, argument));
        }

        protected void InvokePersistent(object[] args)
        {
            if (m_PersistentCalls == null)
                return;
            foreach (var call in m_PersistentCalls.ToArray())
                call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> _listeners;

        private List<UnityAction> listeners
        {
            get { return _listeners ?? (_listeners = new List<UnityAction>()); }
        }

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            // Listeners added or removed while the event runs take effect from the next Invoke.
            foreach (var l in listeners.ToArray())
                l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> _listeners;

        private List<UnityAction<T0>> listeners
        {
            get { return _listeners ?? (_listeners = new List<UnityAction<T0>>()); }
        }

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToArray())
                l(arg0);
        }
    }
}
