// Engine stand-in: UnityEngine.EventSystems.AbstractEventData, BaseEventData and PointerEventData (the data that
// Unity's event system hands to UI handlers).
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used
        {
            get { return m_Used; }
        }

        public virtual void Reset()
        {
            m_Used = false;
        }

        public virtual void Use()
        {
            m_Used = true;
        }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public BaseInputModule currentInputModule
        {
            get { return _eventSystem != null ? _eventSystem.currentInputModule : null; }
        }

        public GameObject selectedObject
        {
            get { return _eventSystem != null ? _eventSystem.currentSelectedGameObject : null; }
            set
            {
                if (_eventSystem != null)
                    _eventSystem.SetSelectedGameObject(value, this);
            }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }
    }
}
