/*
 * Passes Unity's lifecycle messages on to virtual hooks so screens derived from it can extend
 * them. It shows either the gamepad or the keyboard controls group, depending on which device the
 * input manager reports. Outside multiplayer it subscribes to the device-switch events while
 * enabled and unsubscribes when disabled. SetState opens or closes the screen through an animator
 * integer, switches to menu music on open and plays the earlier music again on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBase : CustomMonoBehaviour
{
    [SerializeField] protected CanvasGroup gamepadGroup;
    [SerializeField] protected CanvasGroup keyboardGroup;
    [SerializeField] protected Selectable fallbackSelectable;

    public Selectable recentSelectable { get; set; }
    
    protected Animator animator;
    private MusicPlayer.Type _lastMusicType;

    public enum State { Off, On }

    private void Awake()
    {
        VirtualAwake();
    }

    private void OnEnable()
    {
        VirtualOnEnable();
    }

    private void OnDisable()
    {
        VirtualOnDisable();
    }

    private void Start()
    {
        VirtualStart();
    }

    private void Update()
    {
        VirtualUpdate();
    }

    protected virtual void VirtualAwake()
    {
        animator = GetComponent<Animator>();
        // Until a subclass records another control, the fallback is the one to return to.
        recentSelectable = fallbackSelectable;
    }

    protected virtual void VirtualOnEnable()
    {
        // The same multiplayer check guards unsubscribing, so each subscription made here is
        // removed on disable.
        if (GameManager.isMultiplayer) return;
        InputActionsManager.instance.onGamepadSwitch += SwitchToGamepad;
        InputActionsManager.instance.onKeyboardSwitch += SwitchToKeyboard;
    }

    protected virtual void VirtualOnDisable()
    {
        if (GameManager.isMultiplayer) return;
        InputActionsManager.instance.onGamepadSwitch -= SwitchToGamepad;
        InputActionsManager.instance.onKeyboardSwitch -= SwitchToKeyboard;
    }

    protected virtual void VirtualStart()
    {

    }

    protected virtual void VirtualUpdate()
    {

    }

    protected virtual void OnDeviceLost()
    { 

    }

    protected virtual void OnControlsChanged()
    {

    }

    protected virtual void OnDeviceRegained()
    {

    }

    protected virtual void SwitchToKeyboard()
    {
        // Moving to the keyboard hides the gamepad group and clears the current selection. Moving
        // to the gamepad reselects a control so it can be navigated.
        SwitchControlsGroup(false);
        UIManager.DeselectCurrent();
    }

    protected virtual void SwitchToGamepad()
    {
        SwitchControlsGroup(true);
        UIManager.SelectSelectable();
    }

    protected void SwitchControlsGroup(bool isGamepad)
    {
        SetControlsGroupActive(gamepadGroup, isGamepad);
        SetControlsGroupActive(keyboardGroup, !isGamepad);
    }

    private void SetControlsGroupActive(CanvasGroup canvasGroup, bool active)
    {
        if (!canvasGroup) return;
        // Setting alpha alone would still let the hidden group catch clicks, so raycasts and
        // interaction are turned off with it.
        canvasGroup.alpha = active ? 1f : 0f;
        canvasGroup.blocksRaycasts = active;
        canvasGroup.interactable = active;
    }

    public void SetState(State state)
    {
        // The animator gets the enum as an integer, Off as 0 and On as 1.
        animator.SetInteger("State", (int)state);
        switch (state)
        {
            case State.On: // turn On
                // The music playing before the screen opens is saved here so that Off can restore
                // it.
                _lastMusicType = MusicPlayer.CurrentType;
                MusicPlayer.PlayMusic(MusicPlayer.Type.Menu);
                break;
            case State.Off: // turn Off
                MusicPlayer.PlayMusic(_lastMusicType);
                break;
        }
    }

    public virtual void DestroyUI()
    {

    }
}
