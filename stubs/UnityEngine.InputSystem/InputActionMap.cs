// Engine stand-in: UnityEngine.InputSystem.InputActionMap (a named set of actions and their bindings) and the
// IInputActionCollection interfaces that maps and assets share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's IInputActionCollection also declares bindingMask, Contains, Enable and Disable; this
    /// stub's interface has only devices and controlSchemes, so code typed against the interface
    /// cannot reach the others here.
    /// </summary>
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
    }

    /// <summary>
    /// Unity's IInputActionCollection2 also declares FindAction and FindBinding; this stub adds
    /// only bindings, so callers holding the interface must cast to the asset or map to look
    /// actions up.
    /// </summary>
    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
    }

    [Serializable]
    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal string m_Id;
        [SerializeField] internal InputAction[] m_Actions = new InputAction[0];
        [SerializeField] internal InputBinding[] m_Bindings = new InputBinding[0];

        [NonSerialized] internal InputActionAsset m_Asset;
        [NonSerialized] internal bool m_Singleton;
        [NonSerialized] internal InputAction m_SingletonAction;
        [NonSerialized] private ReadOnlyArray<InputDevice>? m_Devices;
        [NonSerialized] private InputBinding? m_BindingMask;
        [NonSerialized] private bool m_IndicesValid;

        public event Action<InputAction.CallbackContext> actionTriggered;

        /// <summary>Stand-in internal: lets PlayerInput hear every action of the asset.</summary>
        internal event Action<InputAction.CallbackContext> actionTriggeredInternal;

        public InputActionMap()
        {
            m_Id = Guid.NewGuid().ToString();
        }

        public InputActionMap(string name) : this()
        {
            m_Name = name;
        }

        public string name
        {
            get { return m_Name; }
        }

        public Guid id
        {
            get
            {
                if (string.IsNullOrEmpty(m_Id))
                    m_Id = Guid.NewGuid().ToString();
                // An m_Id that does not parse as a GUID gives Guid.Empty in this stub, while
                // Unity's map builds the Guid straight from the string and so throws.
                return Guid.TryParse(m_Id, out var g) ? g : Guid.Empty;
            }
        }

        public InputActionAsset asset
        {
            get { return m_Asset; }
        }

        public ReadOnlyArray<InputAction> actions
        {
            get { return new ReadOnlyArray<InputAction>((InputAction[])(m_Actions ?? new InputAction[0]).Clone()); }
        }

        public ReadOnlyArray<InputBinding> bindings
        {
            get { return new ReadOnlyArray<InputBinding>((InputBinding[])(m_Bindings ?? new InputBinding[0]).Clone()); }
        }

        IEnumerable<InputBinding> IInputActionCollection2.bindings
        {
            get { return bindings; }
        }

        public ReadOnlyArray<InputControlScheme> controlSchemes
        {
            get { return m_Asset == null ? new ReadOnlyArray<InputControlScheme>(new InputControlScheme[0]) : m_Asset.controlSchemes; }
        }

        public ReadOnlyArray<InputDevice>? devices
        {
            get { return m_Devices ?? m_Asset?.devices; }
            set
            {
                m_Devices = value;
                InputRuntime.BumpVersion();
            }
        }

        public void Enable()
        {
            foreach (var a in (m_Actions ?? new InputAction[0]).ToArray())
                a.Enable();
        }

        public void Disable()
        {
            foreach (var a in (m_Actions ?? new InputAction[0]).ToArray())
                a.Disable();
        }

        public void Dispose()
        {
            Disable();
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
                throw new ArgumentNullException(nameof(actionNameOrId));
            string wanted = actionNameOrId;
            if (wanted.StartsWith("{", StringComparison.Ordinal) && wanted.EndsWith("}", StringComparison.Ordinal))
                wanted = wanted.Substring(1, wanted.Length - 2);
            InputAction found = null;
            foreach (var a in m_Actions ?? new InputAction[0])
            {
                if (string.Equals(a.m_Name, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(a.m_Id, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    found = a;
                    break;
                }
            }
            if (found == null && throwIfNotFound)
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'", nameof(actionNameOrId));
            return found;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return ((IEnumerable<InputAction>)(m_Actions ?? new InputAction[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return (m_Asset != null ? m_Asset.name + ":" : string.Empty) + (m_Name ?? "<Unnamed>");
        }

        // ------------------------------------------------------------------------------------------ internals

        internal InputAction ActionForBinding(InputBinding binding)
        {
            if (m_Singleton)
                return m_SingletonAction;
            var name = binding.action;
            if (string.IsNullOrEmpty(name))
                return null;
            int slash = name.LastIndexOf('/');
            if (slash >= 0 && m_Name != null && string.Equals(name.Substring(0, slash), m_Name, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(slash + 1);
            return FindAction(name);
        }

        internal void Relink(InputActionAsset asset)
        {
            m_Asset = asset;
            if (m_Actions == null)
                m_Actions = new InputAction[0];
            if (m_Bindings == null)
                m_Bindings = new InputBinding[0];
            if (string.IsNullOrEmpty(m_Id))
                m_Id = Guid.NewGuid().ToString();
            foreach (var a in m_Actions)
            {
                a.m_ActionMap = this;
                if (a.m_BindingIndices == null)
                    a.m_BindingIndices = new List<int>();
            }
            m_IndicesValid = false;
            InputRuntime.BumpVersion();
        }

        internal void BindingsChanged()
        {
            m_IndicesValid = false;
            InputRuntime.BumpVersion();
        }

        internal void EnsureBindingIndices()
        {
            if (m_IndicesValid)
                return;
            m_IndicesValid = true;
            foreach (var a in m_Actions ?? new InputAction[0])
            {
                if (a.m_BindingIndices == null)
                    a.m_BindingIndices = new List<int>();
                a.m_BindingIndices.Clear();
            }
            var all = m_Bindings ?? new InputBinding[0];
            InputAction owner = null;
            for (int i = 0; i < all.Length; i++)
            {
                // Parts of a composite belong to the composite's action, whatever they name.
                if (!all[i].isPartOfComposite)
                    owner = ActionForBinding(all[i]);
                owner?.m_BindingIndices.Add(i);
            }
        }

        internal ReadOnlyArray<InputDevice> EffectiveDevices()
        {
            var list = devices;
            if (list.HasValue)
                return new ReadOnlyArray<InputDevice>(list.Value.Where(d => d.added && d.enabled).ToArray());
            return new ReadOnlyArray<InputDevice>(InputSystem.DeviceList().Where(d => d.enabled).ToArray());
        }

        /// <summary>
        /// Nothing in this stub sets m_BindingMask, so the asset's bindingMask always decides;
        /// Unity's InputActionMap has a public bindingMask setter that lets a map override its
        /// asset's mask.
        /// </summary>
        internal InputBinding? EffectiveBindingMask()
        {
            return m_BindingMask ?? m_Asset?.bindingMask;
        }

        internal void RaiseActionTriggered(InputAction.CallbackContext context)
        {
            InputRuntime.InvokeSafely(actionTriggered, context);
            InputRuntime.InvokeSafely(actionTriggeredInternal, context);
        }
    }
}
