/*
 * Base for the multiplayer menus. It keeps one highlighted MultiplayerButton, moves the highlight
 * on directional input from the input managers and runs its action on apply. Initialize stores the
 * managers and subscribes, OnDisable unsubscribes, and SetState drives the Animator's integer
 * parameter "State".
 */
using UnityEngine;

public class MultiplayerUIBase : MonoBehaviour
{
    public enum State
    {
        Off,
        On,
    }

    protected Animator animator;
    protected MultiplayerButton currentButton;
    protected InputActionsManager[] inputActionsManagers;

    protected virtual void Awake() => animator = GetComponent<Animator>();
    protected virtual void Start()  {}
    protected virtual void Update() {}

    public virtual void Initialize(params InputActionsManager[] inputActionsManagers)
    {
        this.inputActionsManagers = inputActionsManagers;
        SetInputEventsActive(true);
    }

    protected virtual void OnDisable() => SetInputEventsActive(false);

    public virtual void SetInputEventsActive(bool active)
    {
        // Before Initialize there are no managers, so there is nothing to subscribe or
        // unsubscribe.
        if (Equals(inputActionsManagers, null))
            return;
        
        foreach (InputActionsManager manager in inputActionsManagers)
        {
            if (active)
            {
                manager.onMultiplayerUIChange += UpdateCurrentButton;
                manager.onMultiplayerApplyStart += InvokeCurrentButtonAction;
            }
            else
            {
                manager.onMultiplayerUIChange -= UpdateCurrentButton;
                manager.onMultiplayerApplyStart -= InvokeCurrentButtonAction;
            }
        }
    }
    
    protected void UpdateCurrentButton(Vector2 vector)
    {
        if (!currentButton)
            return;

        // The larger axis decides the direction, and a tie counts as horizontal. For example,
        // (0.5, -0.7) is vertical and negative, so it moves down.
        bool isHorizontal = Mathf.Abs(vector.x) >= Mathf.Abs(vector.y);
        bool isNegative = (isHorizontal ? vector.x : vector.y) < 0;
        
        MultiplayerButton newButton = null;

        if (!isHorizontal && !isNegative)
            newButton = currentButton.upButton;
        else if (!isHorizontal & isNegative)
            newButton = currentButton.downButton;
        else if (isHorizontal & isNegative)
            newButton = currentButton.leftButton;
        else
            newButton = currentButton.rightButton;

        // A missing or inactive neighbour leaves the current selection unchanged.
        if (newButton != null && newButton.active)
            SelectButton(newButton);
    }

    public void SelectButton(MultiplayerButton newButton)
    {
        // The old highlight is cleared first, so at most one button is highlighted.
        DeselectButton();
        currentButton = newButton;
        currentButton.SetHighlight(true);
    }

    public void DeselectButton()
    {
        if (currentButton)
            currentButton.SetHighlight(false);
        
        currentButton = null;
    }
    
    /// <summary>
    /// Does nothing when no button is selected.
    /// </summary>
    protected void InvokeCurrentButtonAction() => currentButton?.InvokeAction();

    /// <summary>
    /// The enum is sent as an integer: Off is 0 and On is 1.
    /// </summary>
    public void SetState(State state) => animator.SetInteger("State", (int)state);
}
