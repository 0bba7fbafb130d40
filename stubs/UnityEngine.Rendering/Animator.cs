// Engine stand-in: UnityEngine.Animator, RuntimeAnimatorController and AnimatorControllerParameter(Type) (Unity's
// state-machine animation). Nothing is played: the animator keeps its parameters. Parameters come from the
// controller's list when the stand-in controller holds one (then unknown names are warned about and ignored, as in
// Unity); otherwise a parameter becomes known the first time it is set. A trigger stays set until ResetTrigger (no
// transition consumes it). As in Unity, disabling the animator (or its object) returns parameters to their defaults
// unless its serialized keep-state-on-disable setting is on.
// Animation events are methods that clips call by name: FireAnimationEvent (stand-in only) calls one as a clip would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        [SerializeField] private string m_Name = string.Empty;
        [SerializeField] private AnimatorControllerParameterType m_Type = AnimatorControllerParameterType.Float;
        [SerializeField] private float m_DefaultFloat;
        [SerializeField] private int m_DefaultInt;
        [SerializeField] private bool m_DefaultBool;

        public string name
        {
            get { return m_Name; }
            set { m_Name = value ?? string.Empty; }
        }

        public AnimatorControllerParameterType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float defaultFloat
        {
            get { return m_DefaultFloat; }
            set { m_DefaultFloat = value; }
        }

        public int defaultInt
        {
            get { return m_DefaultInt; }
            set { m_DefaultInt = value; }
        }

        public bool defaultBool
        {
            get { return m_DefaultBool; }
            set { m_DefaultBool = value; }
        }

        internal AnimatorControllerParameter Copy()
        {
            return new AnimatorControllerParameter
            {
                m_Name = m_Name,
                m_Type = m_Type,
                m_DefaultFloat = m_DefaultFloat,
                m_DefaultInt = m_DefaultInt,
                m_DefaultBool = m_DefaultBool
            };
        }
    }

    /// <summary>A controller asset. Stand-in: a placeholder that may hold the controller's parameter list.</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();

        /// <summary>Stand-in only: the controller's parameters (with their defaults), as the asset would declare them.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get { return m_Parameters.Select(p => p.Copy()).ToArray(); }
            set { m_Parameters = value == null ? new List<AnimatorControllerParameter>() : value.Select(p => p.Copy()).ToList(); }
        }
    }

    public class Animator : Behaviour
    {
        private sealed class Parameter
        {
            public AnimatorControllerParameterType Type;
            public float Float;
            public int Int;
            public bool Bool;
            public AnimatorControllerParameter Declared;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private bool m_ApplyRootMotion;
        [SerializeField] private bool m_KeepAnimatorStateOnDisable;

        [NonSerialized] private List<string> _order = new List<string>();
        [NonSerialized] private Dictionary<string, Parameter> _parameters = new Dictionary<string, Parameter>();
        [NonSerialized] private Dictionary<string, int> _triggerCounts = new Dictionary<string, int>();
        [NonSerialized] private RuntimeAnimatorController _loadedFrom;
        [NonSerialized] private bool _loaded;
        [NonSerialized] private string _state = string.Empty;
        [NonSerialized] private float _stateTime;

        // ------------------------------------------------------------------------ settings

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        // ------------------------------------------------------------------------ parameters

        private bool Declares()
        {
            return Object.IsAlive(m_Controller) && m_Controller.parameters.Length > 0;
        }

        private void Load()
        {
            if (_loaded && ReferenceEquals(_loadedFrom, m_Controller))
                return;
            _loaded = true;
            _loadedFrom = m_Controller;
            _order.Clear();
            _parameters.Clear();
            if (!Declares())
                return;
            foreach (var declared in m_Controller.parameters)
            {
                if (_parameters.ContainsKey(declared.name))
                    continue;
                _order.Add(declared.name);
                _parameters[declared.name] = FromDeclared(declared);
            }
        }

        private static Parameter FromDeclared(AnimatorControllerParameter declared)
        {
            return new Parameter
            {
                Type = declared.type,
                Float = declared.defaultFloat,
                Int = declared.defaultInt,
                Bool = declared.type == AnimatorControllerParameterType.Bool && declared.defaultBool,
                Declared = declared
            };
        }

        // The parameter to write, or null (with Unity's warning) when the controller has no such parameter of that type.
        private Parameter Write(string name, AnimatorControllerParameterType type)
        {
            Load();
            name = name ?? string.Empty;
            if (_parameters.TryGetValue(name, out var p))
            {
                if (p.Type != type)
                {
                    Debug.LogWarning("Parameter type '" + name + "' does not match.");
                    return null;
                }
                return p;
            }
            if (Declares())
            {
                Debug.LogWarning("Parameter '" + name + "' does not exist.");
                return null;
            }
            p = new Parameter { Type = type };
            _order.Add(name);
            _parameters[name] = p;
            return p;
        }

        private Parameter Read(string name, AnimatorControllerParameterType type)
        {
            Load();
            if (name != null && _parameters.TryGetValue(name, out var p) && p.Type == type)
                return p;
            if (Declares())
                Debug.LogWarning("Parameter '" + name + "' does not exist.");
            return null;
        }

        /// <summary>The parameters known so far (the controller's list, or those set so far), with their defaults.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                Load();
                return _order.Select(n =>
                {
                    var p = _parameters[n];
                    return p.Declared != null ? p.Declared.Copy() : new AnimatorControllerParameter { name = n, type = p.Type };
                }).ToArray();
            }
        }

        public void SetBool(string name, bool value)
        {
            var p = Write(name, AnimatorControllerParameterType.Bool);
            if (p != null)
                p.Bool = value;
        }

        public bool GetBool(string name)
        {
            var p = Read(name, AnimatorControllerParameterType.Bool);
            return p != null && p.Bool;
        }

        public void SetInteger(string name, int value)
        {
            var p = Write(name, AnimatorControllerParameterType.Int);
            if (p != null)
                p.Int = value;
        }

        public int GetInteger(string name)
        {
            var p = Read(name, AnimatorControllerParameterType.Int);
            return p != null ? p.Int : 0;
        }

        public void SetTrigger(string name)
        {
            var p = Write(name, AnimatorControllerParameterType.Trigger);
            if (p == null)
                return;
            p.Bool = true;
            _triggerCounts.TryGetValue(name, out int count);
            _triggerCounts[name] = count + 1;
        }

        public void ResetTrigger(string name)
        {
            var p = Write(name, AnimatorControllerParameterType.Trigger);
            if (p != null)
                p.Bool = false;
        }

        /// <summary>Stand-in only: whether the trigger is set (it stays set until ResetTrigger).</summary>
        public bool GetTrigger(string name)
        {
            var p = Read(name, AnimatorControllerParameterType.Trigger);
            return p != null && p.Bool;
        }

        /// <summary>Stand-in only: calls an animation event's function on the scripts of this animator's object, as a clip would.</summary>
        public void FireAnimationEvent(string functionName, object argument = null)
        {
            bool received = false;
            foreach (var c in gameObject.GetComponents<MonoBehaviour>())
                received |= Messages.Send(c, functionName, argument);
            if (!received)
                Debug.LogError("AnimationEvent '" + functionName + "' has no receiver! Are you missing a component?");
        }

        /// <summary>Returns every parameter to its default and forgets the played state.</summary>
        public void Rebind()
        {
            foreach (var name in _order)
            {
                var p = _parameters[name];
                var d = p.Declared;
                p.Float = d != null ? d.defaultFloat : 0f;
                p.Int = d != null ? d.defaultInt : 0;
                p.Bool = d != null && d.type == AnimatorControllerParameterType.Bool && d.defaultBool;
            }
            _state = string.Empty;
            _stateTime = 0f;
        }

        // ------------------------------------------------------------------------ states

        /// <summary>Evaluates the animator by hand in Unity; the stand-in has nothing to evaluate.</summary>
        public void Update(float deltaTime)
        {
        }

        private void OnDisable()
        {
            if (!m_KeepAnimatorStateOnDisable)
                Rebind();
        }
    }
}
