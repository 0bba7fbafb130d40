// Engine stand-in: UnityEngine.EventSystems.EventSystem (Unity's UI event dispatcher). It keeps the selected object and
// tells the old and new selections (OnDeselect/OnSelect), activates and ticks its input module each frame, and answers
// whether the pointer is over UI from what a host has said.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;

        [System.NonSerialized] private GameObject _currentSelected;
        [System.NonSerialized] private BaseInputModule _currentInputModule;
        [System.NonSerialized] private bool _selecting;

        /// <summary>The enabled event system that handles input (the first one enabled, unless set).</summary>
        public static EventSystem current
        {
            get
            {
                _systems.RemoveAll(s => !s);
                return _systems.Count > 0 ? _systems[0] : null;
            }
            set
            {
                if (!value)
                    return;
                _systems.Remove(value);
                _systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        /// <summary>True while a selection change is being sent.</summary>
        public bool alreadySelecting
        {
            get { return _selecting; }
        }

        /// <summary>
        /// Stand-in only: the UI object under the pointer, as a host or test places the pointer; null when the
        /// pointer is over no UI.
        /// </summary>
        public GameObject pointerOverGameObject { get; set; }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject && pointerOverGameObject.activeInHierarchy;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + (selected ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            // A destroyed selection counts as none, as it does for Unity's null checks.
            if (selected == _currentSelected)
                return;
            _selecting = true;
            try
            {
                var previous = _currentSelected;
                if (previous)
                {
                    foreach (var handler in Handlers<IDeselectHandler>(previous))
                        handler.OnDeselect(pointer);
                }
                _currentSelected = selected;
                if (selected)
                {
                    foreach (var handler in Handlers<ISelectHandler>(selected))
                        handler.OnSelect(pointer);
                }
            }
            finally
            {
                _selecting = false;
            }
        }

        // The components of the object that handle the event: those that are behaviours only while active and enabled.
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            var result = new List<T>();
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    result.Add(handler);
            }
            return result;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_systems.Contains(this))
                _systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (_currentInputModule)
            {
                _currentInputModule.DeactivateModule();
                _currentInputModule = null;
            }
            _systems.Remove(this);
            base.OnDisable();
        }

        // Each frame the current event system picks the first module on its object that wants to run, activating it
        // (and deactivating the one before), then lets the running module process input.
        protected virtual void Update()
        {
            if (current != this)
                return;
            // A module that was disabled or removed stops being the current one.
            if (_currentInputModule != null && !_currentInputModule.isActiveAndEnabled)
            {
                if (_currentInputModule)
                    _currentInputModule.DeactivateModule();
                _currentInputModule = null;
            }
            var modules = new List<BaseInputModule>();
            foreach (var m in GetComponents<BaseInputModule>())
            {
                if (m.isActiveAndEnabled && m.IsModuleSupported())
                    modules.Add(m);
            }
            BaseInputModule wanted = null;
            foreach (var m in modules)
            {
                if (m.ShouldActivateModule())
                {
                    wanted = m;
                    break;
                }
            }
            if (wanted == null && !_currentInputModule && modules.Count > 0)
                wanted = modules[0];
            if (wanted != null && wanted != _currentInputModule)
            {
                ChangeModule(wanted);
                return;
            }
            if (_currentInputModule)
                _currentInputModule.Process();
        }

        private void ChangeModule(BaseInputModule module)
        {
            if (_currentInputModule)
                _currentInputModule.DeactivateModule();
            _currentInputModule = module;
            module.ActivateModule();
            // An event system that starts with nothing selected selects its first selected object.
            if (!_currentSelected && m_FirstSelected)
                SetSelectedGameObject(m_FirstSelected);
        }
    }
}
