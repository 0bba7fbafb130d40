// Engine stand-in: UnityEngine.InputSystem.UI.InputSystemUIInputModule (the Input System's UI input module). It keeps
// whether its event system has it active; UI clicks and selection in the stand-in go through the UI stand-in's events
// (a host clicks by invoking a button's onClick), so Process does nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] private InputActionAsset m_ActionsAsset;

        /// <summary>Stand-in: true between ActivateModule and DeactivateModule.</summary>
        public bool isModuleActive { get; private set; }

        public override void ActivateModule()
        {
            base.ActivateModule();
            isModuleActive = true;
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            isModuleActive = false;
        }

        public override void Process()
        {
        }
    }
}
