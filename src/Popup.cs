/*
 * Base for one popup page. It keeps the page index, its group and the group's full page list,
 * which GamePopupManager reads to spawn the next page. Pages of interactive groups switch their
 * controls group to match the current input device when initialized and on device changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : UIBase
{
    public int index { get; private set; }
    public PopupGroup popupGroup { get; private set; }
    public GameObject[] prefabs { get; private set; }

    protected override void SwitchToKeyboard()
    {
        if (popupGroup.interactive) SwitchControlsGroup(false);
    }
    protected override void SwitchToGamepad()
    {
        if (popupGroup.interactive) SwitchControlsGroup(true);
    }

    public virtual void Initialize(int index, PopupGroup popupGroup, GameObject[] prefabs)
    {
        this.index = index;
        this.popupGroup = popupGroup;
        this.prefabs = prefabs;

        // Non-interactive pages ignore input devices, and the overrides above check the same flag.
        if (!popupGroup.interactive) return;

        if (InputActionsManager.instance.isGamepad) SwitchToGamepad();
        else SwitchToKeyboard();
    }

    /// <summary>
    /// Hiding only sets the animator's State parameter to Off. Removal is left to subclasses
    /// through DestroyPopup.
    /// </summary>
    public void HidePopup() => animator.SetInteger("State", (int)State.Off);
    protected void DestroyPopup() => Destroy(gameObject);
}
