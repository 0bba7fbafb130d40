/*
 * Turns Unity Input System callbacks and per-frame polled actions into gameplay and menu events,
 * filtered by the linked player's phase and the global game state. PlayerInput calls the public On
 * handlers with a callback context, while Update polls the main axis, secondary axis and mouse
 * attack actions each frame during play. Listeners subscribe to the C# events, and the properties
 * expose axis values, the cursor position and the current input scheme. In single player the
 * component becomes the static instance; in multiplayer each PlayerInput carries its own copy and
 * `all` gathers them by player index.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

public class InputActionsManager : MonoBehaviour
{
    private InputAction _mainAxisAction;
    private InputAction _secondaryAxisAction;
    private InputAction _mouseAttackAction;
    /// <summary>
    /// Holds whether the last multiplayer navigation value was past NavigationDeadzone, so a held
    /// stick fires OnMultiplayerUIChange only once per push.
    /// </summary>
    private bool _isNavigationExecuted;
    /// <summary>
    /// Counts down in Update. While it is above zero, gamepad zoom steps are held back, so a held
    /// stick gives about one step every GamepadZoomBreakTime seconds.
    /// </summary>
    private float _gamepadZoomTimer;
    private const float NavigationDeadzone = 0.5f;
    private const float GamepadZoomBreakTime = 0.3f;
    /// <summary>
    /// True from the Started phase to the Canceled phase of the zoom toggle. While set, the right
    /// stick zooms instead of starting an attack.
    /// </summary>
    private bool _isGamepadZoom;
    /// <summary>
    /// Set by the primary, secondary, upgrade and cancel handlers and cleared in LateUpdate, so
    /// only the first of these handlers to run in a frame acts.
    /// </summary>
    private bool _wasActionButtonUsedThisFrame;
    private InputSchemeType _currentInputType;
    private bool _isLevelStateOverride;
    /// <summary>
    /// Set in Start so that OnEnable knows whether the static event subscriptions need to be made
    /// again.
    /// </summary>
    private bool _isStarted;
    
    private const string MenuActionsMap = "Menu";
    private const string PlayerActionsMap = "Player";
    
    public const string GamepadControlScheme = "Gamepad";
    public const string KeyboardMouseControlScheme = "KeyboardMouse";
    public const string XboxControllerName = "Xbox Controller";
    public const string BuildPanelActionName = "BuildPanel";

    private const string MainAxisActionPath = "Player/MainAxis";
    private const string SecondaryAxisActionPath = "Player/SecondaryAxis";
    private const string MouseAttackActionPath = "Player/MouseAttack";

    /// <summary>
    /// Assigned only when the game is not multiplayer. The static helpers treat a missing instance
    /// as Unspecified or as no-op.
    /// </summary>
    public static InputActionsManager instance { get; private set; }
    public float holdTime { get; private set; }
    public float minDeadzone { get; private set; }
    public Vector2 mainAxis { get; private set; }
    public Vector2 secondaryAxis { get; private set; }
    public Vector2 cursorPosition { get; private set; }
    public bool isCursorOverUI { get; private set; }
    public bool isLeftMouseButtonHold { get; private set; }
    public PlayerInput playerInput { get; private set; }

    private PawnPlayer _player;
    
    private bool isDefaultPhase => IsSomePhaseActive(PlayerPhase.Default);
    public bool isGamepad => isXboxPad || isGenericPad;
    public bool isXboxPad => _currentInputType == InputSchemeType.XboxPad;
    public bool isGenericPad=> _currentInputType == InputSchemeType.GenericPad;
    /// <summary>
    /// Without a player set through SetPlayerReference, the phase is Unspecified, so every
    /// phase-gated event stays silent.
    /// </summary>
    private PlayerPhase playerPhase => !_player ? PlayerPhase.Unspecified : _player.phase;
    public static bool isLevelStateOverride => 
        instance && instance._isLevelStateOverride;
    /// <summary>
    /// True if any joined PlayerInput has a mouse among its paired devices.
    /// </summary>
    public static bool isMouseInMultiplayer => 
        PlayerInput.all.Any(p => IsMouseInDevices(p));
    
    public static InputSchemeType currentScheme => 
        !instance ? InputSchemeType.Unspecified : instance._currentInputType;
    public static InputActionsManager[] all =>
        PlayerInput.all
            .OrderBy(p => p.playerIndex)
            .Select(p => p.GetComponent<InputActionsManager>())
            .ToArray();

    public event Action onMenuBack;
    public event Action onPopupSwitch;
    public event Action onMapModeToggle;
    public event Action onGamepadSwitch;
    public event Action onKeyboardSwitch;
    public event Action onMapApply;
    public event Action<Vector2Int> onMapNavigation;
    public event Action onMultiplayerApplyStart;
    public event Action<Vector2> onMultiplayerUIChange;
    public event Action onDeviceLost;
    public event Action onDeviceRegained;
    public event Action onControlsChanged;
    public event Action<int> onInteractionStart;
    public event Action onInteractionPerform;
    public event Action onActionCancel;
    public event Action onPauseActive;
    public event Action onAttackStart;
    public event Action onAttackExecute;
    public event Action onAttackCancel;
    public event Action onMainAxisPerform;
    public event Action onLeftClickDown;
    public event Action onLeftClickHold;
    public event Action onLeftClickUp;
    public event Action onBuildingSelect;
    public event Action onBuildPanelToggle;
    public event Action onBuildingInfoToggle;
    public event Action onBuildingShadowMove;
    public event Action<int> onZoom;
    public event Action<int> onBuildPanelNavigation;
    
    private void Awake()
    {
        // Only a single-player session registers a global instance, because multiplayer has one
        // manager per PlayerInput.
        if(!GameManager.isMultiplayer) instance = this;
        playerInput = GetComponent<PlayerInput>();
        holdTime = InputSystem.settings.defaultHoldTime;
        minDeadzone = InputSystem.settings.defaultDeadzoneMin;
        // The starting scheme is guessed from the paired devices: a mouse means KeyboardMouse, and
        // anything else goes through the gamepad name check in GetNewInputType.
        _currentInputType = GetNewInputType(IsMouseInDevices(playerInput) 
            ? KeyboardMouseControlScheme 
            : GamepadControlScheme);
        // The three actions are looked up once here and polled in Update instead of being driven
        // by callbacks.
        _mainAxisAction = playerInput.actions.FindAction(MainAxisActionPath, false);
        _secondaryAxisAction = playerInput.actions.FindAction(SecondaryAxisActionPath, false);
        _mouseAttackAction = playerInput.actions.FindAction(MouseAttackActionPath, false);
    }

    /// <summary>
    /// Subscribes to the static events. OnDisable removes the same four handlers, so the two lists
    /// must change together.
    /// </summary>
    private void Start()
    {
        _isStarted = true;
        GameManager.onFocusLost += OnFocusLost;
        MultiplayerLobby.onLobbyStarted += EnableInputActions;
        LoadingManager.onLoadingStarted += DisableInputActions;
        GamePopupManager.onPlayPopupToggle += SwitchInputActionMap;
    }

    private void OnEnable()
    {
        // The first enable comes before Start, which subscribes; a later one re-adds what
        // OnDisable removed.
        if (_isStarted) Start();
    }

    private void OnDisable()
    {
        GameManager.onFocusLost -= OnFocusLost;
        MultiplayerLobby.onLobbyStarted -= EnableInputActions;
        LoadingManager.onLoadingStarted -= DisableInputActions;
        GamePopupManager.onPlayPopupToggle -= SwitchInputActionMap;
    }

    public void SetPlayerReference(PawnPlayer player) => _player = player;

    private void Update()
    {
        // Computed before the play check so that it stays current in menus. Players without a
        // mouse always read false.
        isCursorOverUI = IsMouseInDevices(playerInput) && EventSystem.current.IsPointerOverGameObject();
        // Outside play, the axes keep their last values and the zoom timer stops.
        if (!GameManager.isPlay) return;
        UpdateMainAxis();
        UpdateSecondaryAxis();
        UpdateMouseAttack();
        if(_gamepadZoomTimer > 0) _gamepadZoomTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Runs after every callback and Update in the frame, so the guard on action buttons lasts
    /// exactly one frame.
    /// </summary>
    private void LateUpdate() => _wasActionButtonUsedThisFrame = default;

    public static void SetSinglePlayerControls() => instance?.OnControlsChanged(instance.playerInput);
    
    private void UpdateMainAxis()
    {
        // The axis is read every play frame whatever the phase. Only the event below is gated.
        mainAxis = _mainAxisAction.ReadValue<Vector2>();
        if (!IsSomePhaseActive(PlayerPhase.Default, PlayerPhase.Attack)) return;
        if (!_mainAxisAction.WasPerformedThisFrame()) return;
        onMainAxisPerform?.Invoke();
        // Moving clears the hold flag, so a left-click hold stops counting once the player moves.
        isLeftMouseButtonHold = default;
    }

    private void UpdateSecondaryAxis()
    {
        // Only gamepads read the right stick. For other schemes secondaryAxis keeps its last
        // value.
        if(!isGamepad) return;
        secondaryAxis = _secondaryAxisAction.ReadValue<Vector2>();
        // If minDeadzone were 0.125, a push of 0.6 would start an attack in Default phase, and
        // easing it to 0.1 while in Attack would cancel it. Zoom mode keeps the stick from
        // starting attacks.
        if (isDefaultPhase && !_isGamepadZoom && secondaryAxis.magnitude > minDeadzone) 
            onAttackStart?.Invoke();
        if (IsSomePhaseActive(PlayerPhase.Attack) && secondaryAxis.magnitude <= minDeadzone) 
            onAttackCancel?.Invoke();
        // Stick up (y > 0) gives -1, the same sign rule as a positive mouse wheel in
        // OnMouseZoomStart.
        if (isDefaultPhase && _isGamepadZoom && Mathf.Abs(secondaryAxis.y) > minDeadzone 
                                             && _gamepadZoomTimer <= 0)
        {
            _gamepadZoomTimer = GamepadZoomBreakTime;
            // Re-arming the timer before invoking makes a held stick step again only after 0.3 s.
            onZoom?.Invoke(secondaryAxis.y > 0 ? -1 : 1);
        }
    }
    
    private void UpdateMouseAttack()
    {
        // Holding the button keeps raising onAttackStart each frame while the phase is Default.
        // Releasing it during Attack executes the attack.
        if (isDefaultPhase && _mouseAttackAction.IsPressed()) 
            onAttackStart?.Invoke();
        if (IsSomePhaseActive(PlayerPhase.Attack) && _mouseAttackAction.WasReleasedThisFrame())
            onAttackExecute?.Invoke();
    }

    public void OnUIDeselect(InputAction.CallbackContext context)
    {
        if(!context.phase.Canceled()) UIManager.DeselectCurrent();
    }

    public void OnMultiplayerUIChange(InputAction.CallbackContext context)
    {
        Vector2 currentNavigation = context.ReadValue<Vector2>();
        // Fires on the rising edge only: for values 0.2, 0.7, 0.8, 0.3, 0.9 it fires at 0.7 and
        // again at 0.9.
        bool isNavigatingValue = currentNavigation.magnitude >= NavigationDeadzone;
        if(!_isNavigationExecuted & isNavigatingValue) 
            onMultiplayerUIChange?.Invoke(currentNavigation);
        _isNavigationExecuted = isNavigatingValue;
    }

    public void OnMultiplayerApplyStart(InputAction.CallbackContext context)
    {
        if(context.phase.Started()) onMultiplayerApplyStart?.Invoke();
    }

    public void OnLeftClick(InputAction.CallbackContext context)
    {
        // An ignored Started only skips the down events. Later Performed or Canceled callbacks for
        // the same press still set or clear the hold flag.
        switch (context.phase)
        {
            // Clicks over UI or while moving past the deadzone start nothing in the world.
            case InputActionPhase.Started when isCursorOverUI:
            case InputActionPhase.Started when mainAxis.magnitude > minDeadzone:
                return;
            case InputActionPhase.Started:
            {
                if(isDefaultPhase) onLeftClickDown?.Invoke();
                if (IsSomePhaseActive(PlayerPhase.Building)) onBuildingShadowMove?.Invoke();
                return;
            }
            case InputActionPhase.Performed:
                if(isDefaultPhase) onLeftClickHold?.Invoke();
                isLeftMouseButtonHold = true;
                return;
            case InputActionPhase.Canceled:
                if(isDefaultPhase) onLeftClickUp?.Invoke();
                isLeftMouseButtonHold = default;
                break;
        }
    }

    public void OnPrimaryActionStart(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(_wasActionButtonUsedThisFrame) return;
        _wasActionButtonUsedThisFrame = true;
         // In the build panel the button confirms a card. In Default or Building it requests the
         // primary interaction, and other phases ignore it.
         if(IsSomePhaseActive(PlayerPhase.BuildPanel)) onBuildingSelect?.Invoke();
         else if(IsSomePhaseActive(PlayerPhase.Default, PlayerPhase.Building)) 
            onInteractionStart?.Invoke((int)InteractionType.PrimaryAction);
    }

    public void OnSecondaryActionStart(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(_wasActionButtonUsedThisFrame) return;
        _wasActionButtonUsedThisFrame = true;
        if(isDefaultPhase) onInteractionStart?.Invoke((int)InteractionType.SecondaryAction);
    }

    public void OnCancelActionExecute(InputAction.CallbackContext context)
    {
        // The frame guard is checked and set for every phase of the callback, including Performed
        // and Canceled, before the phase switch runs.
        if(_wasActionButtonUsedThisFrame) return;
        _wasActionButtonUsedThisFrame = true;
        switch (playerPhase)
        {
            // The cancel interaction is requested only from Default phase, on press.
            case PlayerPhase.Default when context.started:
                onInteractionStart?.Invoke((int)InteractionType.CancelAction);
                break;
            case PlayerPhase.BuildPanel when context.started:
            case PlayerPhase.Building when context.started:
            case PlayerPhase.MoveToInteractable when context.started:
            case PlayerPhase.IntaractionWithEntity when context.started:
                onActionCancel?.Invoke();
                break;
            // In a holding action, a completed hold performs the interaction and a canceled press
            // cancels it. Started does nothing here.
            case PlayerPhase.HoldingAction:
                if(context.performed) onInteractionPerform?.Invoke();
                if(context.canceled) onActionCancel?.Invoke();
                break;
        }
    }

    public void OnUpgradeActionStart(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(_wasActionButtonUsedThisFrame) return;
        _wasActionButtonUsedThisFrame = true;
        if(isDefaultPhase) onInteractionStart?.Invoke((int)InteractionType.UpgradeAction);
    }

    public void OnBuildPanelToggle(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        // The same button opens the panel from Default and closes it from BuildPanel.
        if(IsSomePhaseActive(PlayerPhase.Default, PlayerPhase.BuildPanel)) 
            onBuildPanelToggle?.Invoke();
    }

    public void OnBuildingInfoToggle(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(IsSomePhaseActive(PlayerPhase.BuildPanel))  onBuildingInfoToggle?.Invoke();
    }
    
    public void OnBuildPanelCardLeft(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(IsSomePhaseActive(PlayerPhase.BuildPanel)) onBuildPanelNavigation?.Invoke(-1);
    }
    
    public void OnBuildPanelCardRight(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        if(IsSomePhaseActive(PlayerPhase.BuildPanel)) onBuildPanelNavigation?.Invoke(1);
    }

    public void OnPauseStart(InputAction.CallbackContext context)
    {
        // Pause acts on release. It first cancels an attack or holding action so that none stays
        // active behind the pause.
        if (!context.phase.Canceled()) return;
        if(IsSomePhaseActive(PlayerPhase.Attack, PlayerPhase.HoldingAction)) onActionCancel?.Invoke();
        onPauseActive?.Invoke();
    }

    public void OnGamepadZoomToggle(InputAction.CallbackContext context)
    {
        if (context.phase.Started()) _isGamepadZoom = true;
        if (context.phase.Canceled()) _isGamepadZoom = default;
    }

    public void OnGamepadAttackExecute(InputAction.CallbackContext context)
    {
        if(context.phase.Started() && IsSomePhaseActive(PlayerPhase.Attack)) 
            onAttackExecute?.Invoke();
    }

    public void OnCursorMove(InputAction.CallbackContext context) => 
        cursorPosition = context.ReadValue<Vector2>();

    public void OnMouseZoomStart(InputAction.CallbackContext context)
    {
        if (!context.phase.Started()) return;
        // A positive wheel value (scrolling up) zooms with -1, and any other value with 1.
        var directionSign = context.ReadValue<float>() > 0 ? -1 : 1;
        onZoom?.Invoke(directionSign);
    }

    public void OnMenuBackStart(InputAction.CallbackContext context)
    {
        // Back acts on release. The guarded GamePopup case must stay above the plain one, so that
        // the Start button does nothing in a popup while other back controls switch the popup.
        if (!context.phase.Canceled()) return;
        switch (GameManager.currentGameState)
        {
            case GameState.MenuMap:
            case GameState.GameMenu:
                onMenuBack?.Invoke();
                break;
            case GameState.Play:
            case GameState.MainMenu:
            case GameState.GamePopup when IsControlAsGamepadButton(context.control, GamepadButton.Start):
            case GameState.LoseMenu:
            case GameState.InputRebinding:
                break;
            case GameState.GamePopup:
                onPopupSwitch?.Invoke();
                break;
            // States not listed go back on any control except a gamepad Start button.
            default:
                if(!IsControlAsGamepadButton(context.control, GamepadButton.Start)) 
                    onMenuBack?.Invoke();
                break;
        }
    }

    public void OnMapNavigationUp(InputAction.CallbackContext context)
    {
        // Map navigation and mode toggling are ignored during input rebinding. OnMapApply has no
        // such check.
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) onMapNavigation?.Invoke(Vector2Int.up);
    }
    
    public void OnMapNavigationDown(InputAction.CallbackContext context)
    {
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) onMapNavigation?.Invoke(Vector2Int.down);
    }
    
    public void OnMapNavigationLeft(InputAction.CallbackContext context)
    {
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) onMapNavigation?.Invoke(Vector2Int.left);
    }
    
    public void OnMapNavigationRight(InputAction.CallbackContext context)
    {
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) onMapNavigation?.Invoke(Vector2Int.right);
    }
    
    public void OnMapModeToggle(InputAction.CallbackContext context)
    {
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) onMapModeToggle?.Invoke();
    }
    
    public void OnMapApply(InputAction.CallbackContext context)
    {
        if(context.phase.Started()) onMapApply?.Invoke();
    }

    public void OnLevelStateOverride(InputAction.CallbackContext context)
    {
        // The override can only be held in debug builds. Elsewhere it stays false.
        if(!Debug.isDebugBuild) return;
        if (GameManager.isInputRebinding) return;
        if(context.phase.Started()) _isLevelStateOverride = true;
        if(context.phase.Canceled())  _isLevelStateOverride = false;
    }

    public void OnDeviceLost()
    {
        // In single player the scheme becomes Unspecified, so isGamepad is false and the right
        // stick is not polled until the controls change again.
        if(!GameManager.isMultiplayer) _currentInputType = InputSchemeType.Unspecified;
        onDeviceLost?.Invoke();
    }

    public void OnDeviceRegained() => onDeviceRegained?.Invoke();

    /// <summary>
    /// Reached from PlayerInput's controls-changed callback or from SetSinglePlayerControls, which
    /// passes the instance's own PlayerInput.
    /// </summary>
    public void OnControlsChanged(PlayerInput playerInput)
    {
        _currentInputType = GetNewInputType(playerInput.currentControlScheme);
        SwitchInputTypeDependencies();
        onControlsChanged?.Invoke();
    }
    
    private bool IsSomePhaseActive(params PlayerPhase[] phases) =>
        phases.Any(p => p == playerPhase);
    
    /// <summary>
    /// The guarded gamepad case comes first. Any pad not named XboxControllerName, including no
    /// current pad (null differs from the name), maps to GenericPad, and other scheme names map to
    /// Unspecified.
    /// </summary>
    private InputSchemeType GetNewInputType(string currentControlScheme) =>
        currentControlScheme switch
        {
            GamepadControlScheme when Gamepad.current?.displayName != XboxControllerName
                => InputSchemeType.GenericPad,
            KeyboardMouseControlScheme => InputSchemeType.KeyboardMouse,
            GamepadControlScheme => InputSchemeType.XboxPad,
            _ => InputSchemeType.Unspecified
        };

    private void SwitchInputTypeDependencies()
    {
        // Unspecified raises no switch event and leaves the cursor as it is.
        switch (_currentInputType)
        {
            case InputSchemeType.KeyboardMouse:
                onKeyboardSwitch?.Invoke();
                SetCursorActive(true);
                break;
            case InputSchemeType.GenericPad:
            case InputSchemeType.XboxPad:
                onGamepadSwitch?.Invoke();
                SetCursorActive(default);
                break;
        }
    }

    private void DisableInputActions()
    {
        // Single player disables the whole action asset. Multiplayer disables only the current
        // map, which EnableInputActions re-enables when the lobby starts.
        if(!GameManager.isMultiplayer) SetInputActionsEnable(default);
        else playerInput.currentActionMap.Disable();
    }

    public void EnableInputActions()
    {
        // Outside multiplayer this does nothing, so single player must call
        // SetInputActionsEnable(true) to restore input.
        if(GameManager.isMultiplayer) playerInput.currentActionMap.Enable();
    }
    
    public static void SetUIModuleActive(bool active)
    {
        if(!instance) return;
        if(active) instance.playerInput.uiInputModule.ActivateModule();
        else instance.playerInput.uiInputModule.DeactivateModule();
    }
    
    public void SetInputActionsEnable(bool enable)
    {
        if(enable) playerInput.actions.Enable();
        else playerInput.actions.Disable();
    }
    
    /// <summary>
    /// Toggles between the Menu and Player maps. A current map with any other name switches to
    /// Menu.
    /// </summary>
    public void SwitchInputActionMap() => 
        playerInput.SwitchCurrentActionMap(playerInput.currentActionMap.name == MenuActionsMap
            ? PlayerActionsMap
            : MenuActionsMap);

    /// <summary>
    /// Compares the control with that button on every connected gamepad, not only the current one.
    /// </summary>
    private bool IsControlAsGamepadButton(InputControl control, GamepadButton gamepadButton) =>
        control is not null && Gamepad.all.Any(g => control == g[gamepadButton]);
    
    /// <summary>
    /// Finds the joined PlayerInput with the given index and checks its devices for a mouse.
    /// </summary>
    public static bool IsMouseInDevices(int playerIndex) => 
        IsMouseInDevices(PlayerInput.all.Find(i => i.playerIndex == playerIndex));

    public static bool IsMouseInDevices(PlayerInput playerInput) => playerInput.devices.Any(d => d is Mouse);
    
    /// <summary>
    /// A visible cursor is confined to the window. A hidden one is locked, as gamepad schemes need.
    /// </summary>
    public static void SetCursorActive(bool active)
    {
        Cursor.visible = active;
        Cursor.lockState = active ? CursorLockMode.Confined : CursorLockMode.Locked;
    }

    private void OnFocusLost()
    {
        // Losing focus cancels an attack or holding action, since its release input would not
        // arrive.
        if(IsSomePhaseActive(PlayerPhase.Attack, PlayerPhase.HoldingAction)) onActionCancel?.Invoke();
    }
}
