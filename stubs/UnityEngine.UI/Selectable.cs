// Engine stand-in: UnityEngine.UI.Selectable (the base of Unity's interactive UI controls). It keeps interactable,
// takes the event system's selection, and is interactable only while every CanvasGroup above it allows it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                // A control that stops being interactable gives up the selection.
                var es = EventSystem.current;
                if (!value && es != null && _gameObject != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Whether the control takes input: it is interactable and no enabled CanvasGroup on it or above it has
        /// interactable off (a group with ignoreParentGroups hides the groups above it).
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stopHere = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                        continue;
                    if (!group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        stopHere = true;
                }
                if (stopHere)
                    break;
            }
            return true;
        }

        /// <summary>Makes this control the current event system's selection.</summary>
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting)
                return;
            es.SetSelectedGameObject(gameObject);
        }

        // Selection only changes how the control is drawn.
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
