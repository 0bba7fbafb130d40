// Engine stand-in: UnityEngine.EventSystems.BaseInputModule (the base of Unity's UI input modules), which its
// EventSystem activates, deactivates and ticks.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>Handles input for the frame; called by the event system while this module is its current one.</summary>
        public abstract void Process();

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }
    }
}
