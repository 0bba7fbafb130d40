using System;
using System.Collections;
using Translatrone;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Scene singleton for keyboard rebinding of the four interaction actions and for the input
/// sprites shown for them. The actions are found in the Player map under the InteractionType
/// names ("Player/PrimaryAction", ...). Overrides are saved under GameControls.InputRebindsKey and
/// applied to every player's actions on Start, so they are kept across starts.
/// </summary>
public class InputRebindingManager : MonoBehaviour
{
    public static InputRebindingManager instance { get; private set; }

    /// <summary>
    /// The pad libraries and the keyboard actions library hold one entry per InteractionType. The
    /// keyboard entries give the default key, whose sprite is replaced by the one of the bound key
    /// from GameOptions.GetCurrentKeyboardSprites.
    /// </summary>
    [SerializeField] private InputSpritesLibrary _xboxPadSprites;
    [SerializeField] private InputSpritesLibrary _genericPadSprites;
    [SerializeField] private InputSpritesLibrary _keyboardActionsSprites;

    private InputActionRebindingExtensions.RebindingOperation _rebindingOperation;
    private GameState _stateBeforeRebinding;
    private Coroutine _stateRestoreCoroutine;

    private const string PlayerActionsMap = "Player";
    private const string KeyboardPath = "<Keyboard>";
    private const string CancelRebindingPath = "<Keyboard>/escape";

    public event Action onRebindStart;
    public event Action onRebindCancel;
    public event Action onRebindComplete;
    /// <summary>
    /// Raised once per interaction type with the single player's current sprite, whenever the
    /// sprites to show may have changed: a control scheme change, a language change or a
    /// completed rebind. Never raised in multiplayer.
    /// </summary>
    public event Action<InteractionType, InputSprite> onSpriteSwap;

    private void Awake() => instance = this;

    private void Start()
    {
        LoadBindingOverrides();
        TranslationsManager.OnLanguageSet += SwapSprites;
        if (InputActionsManager.instance) InputActionsManager.instance.onControlsChanged += SwapSprites;
    }

    private void OnDisable()
    {
        TranslationsManager.OnLanguageSet -= SwapSprites;
        if (InputActionsManager.instance) InputActionsManager.instance.onControlsChanged -= SwapSprites;
    }

    /// <summary>
    /// Called by the rebind buttons of the controls screen's keyboard group (Button.onClick, with
    /// the InteractionType value as argument). The next key pressed becomes the single player's
    /// keyboard binding for that action; Escape cancels. Only one rebind runs at a time.
    /// </summary>
    public void StartRebinding(int interactionType)
    {
        if (_rebindingOperation != null) return;

        InputAction action = GetInteractionAction(InputActionsManager.instance.playerInput, (InteractionType)interactionType);
        // An enabled action cannot be rebound. It is enabled again afterwards only if it was.
        bool wasActionEnabled = action.enabled;
        action.Disable();

        // A state restore still waiting from the previous rebind is dropped, and its saved state
        // kept.
        this.KillCoroutine(ref _stateRestoreCoroutine);
        if (!GameManager.isInputRebinding) _stateBeforeRebinding = GameManager.currentGameState;
        GameManager.currentGameState = GameState.InputRebinding;

        _rebindingOperation = action.PerformInteractiveRebinding(GetKeyboardBindingIndex(action))
            .WithControlsHavingToMatchPath(KeyboardPath)
            .WithCancelingThrough(CancelRebindingPath)
            .OnCancel(operation => FinishRebinding(action, wasActionEnabled, false))
            .OnComplete(operation => FinishRebinding(action, wasActionEnabled, true))
            .Start();

        onRebindStart?.Invoke();
    }

    /// <summary>
    /// Cancels a running rebind, which raises onRebindCancel. Does nothing when none runs.
    /// </summary>
    public static void CancelRebindingOperation()
    {
        instance._rebindingOperation?.Cancel();
    }

    /// <summary>
    /// Pads get their library's sprites. Keyboard and mouse, and an unknown scheme, get the sprites
    /// of the keys bound to each action on that player's actions.
    /// </summary>
    public static InputSprite[] GetCurrentInputSprites(InputActionsManager inputActionsManager)
    {
        InputSpritesLibrary library = instance._keyboardActionsSprites;
        if (inputActionsManager.isXboxPad) library = instance._xboxPadSprites;
        if (inputActionsManager.isGenericPad) library = instance._genericPadSprites;

        // Clones, so the bound keys written below never reach the library asset.
        InputSprite[] inputSprites = InputSprite.GetClonesOfInputSprites(library);
        if (!inputActionsManager.isGamepad) SetBoundKeySprites(inputSprites, inputActionsManager.playerInput);

        return inputSprites;
    }

    /// <summary>
    /// The array needs an entry for the interaction type.
    /// </summary>
    public static Sprite GetInputSprite(InputSprite[] inputSprites, InteractionType interactionType)
    {
        return inputSprites.Find(s => s.interactionType == interactionType).sprite;
    }

    private void FinishRebinding(InputAction action, bool wasActionEnabled, bool isCompleted)
    {
        _rebindingOperation.Dispose();
        _rebindingOperation = null;
        if (wasActionEnabled) action.Enable();

        _stateRestoreCoroutine = StartCoroutine(RestoreStateOnKeysRelease());

        if (isCompleted)
        {
            SaveBindingOverrides();
            SwapSprites();
            onRebindComplete?.Invoke();
        }
        else
        {
            onRebindCancel?.Invoke();
        }
    }

    /// <summary>
    /// Back input acts on the release of its key and ignores it only in the InputRebinding state.
    /// The state therefore stays until the key that ended the rebind, e.g. Escape, is released, so
    /// cancelling does not also close the controls screen.
    /// </summary>
    private IEnumerator RestoreStateOnKeysRelease()
    {
        yield return new WaitWhile(() => Keyboard.current != null && Keyboard.current.anyKey.isPressed);
        GameManager.currentGameState = _stateBeforeRebinding;
    }

    private void SwapSprites()
    {
        if (!InputActionsManager.instance) return;

        GetCurrentInputSprites(InputActionsManager.instance).ForEach(s => onSpriteSwap?.Invoke(s.interactionType, s));
    }

    private static void SetBoundKeySprites(InputSprite[] inputSprites, PlayerInput playerInput)
    {
        InputSpritesLibrary keySprites = GameOptions.GetCurrentKeyboardSprites();
        foreach (InputSprite inputSprite in inputSprites)
        {
            inputSprite.key = GetBoundKey(playerInput, inputSprite.interactionType, inputSprite.key);
            // A key the language's library has no sprite for keeps the default sprite.
            InputSprite keySprite = keySprites.inputSprites.Find(s => s.key == inputSprite.key);
            if (keySprite != null) inputSprite.sprite = keySprite.sprite;
        }
    }

    /// <summary>
    /// Without a keyboard, or without a keyboard binding on the action, the default key is kept.
    /// </summary>
    private static Key GetBoundKey(PlayerInput playerInput, InteractionType interactionType, Key defaultKey)
    {
        if (Keyboard.current == null) return defaultKey;

        InputAction action = GetInteractionAction(playerInput, interactionType);
        int bindingIndex = GetKeyboardBindingIndex(action);
        if (bindingIndex < 0) return defaultKey;

        // Matched by the last path segment, e.g. "<Keyboard>/e" and "/Keyboard/e" both give "e".
        string inputName = action.bindings[bindingIndex].InputName();
        KeyControl keyControl = Keyboard.current.allKeys.Find(k => k.InputName() == inputName);
        return keyControl != null ? keyControl.keyCode : defaultKey;
    }

    /// <summary>
    /// Throws when the Player map has no action named after the interaction type.
    /// </summary>
    private static InputAction GetInteractionAction(PlayerInput playerInput, InteractionType interactionType)
    {
        return playerInput.actions.FindAction(PlayerActionsMap + "/" + interactionType, true);
    }

    /// <summary>
    /// The first binding of the keyboard and mouse scheme, or -1 when the action has none.
    /// </summary>
    private static int GetKeyboardBindingIndex(InputAction action)
    {
        return action.GetBindingIndex(InputBinding.MaskByGroup(InputActionsManager.KeyboardMouseControlScheme));
    }

    private static void SaveBindingOverrides()
    {
        PlayerPrefs.SetString(GameControls.InputRebindsKey, InputActionsManager.instance.playerInput.actions.SaveBindingOverridesAsJson());
    }

    private static void LoadBindingOverrides()
    {
        if (!PlayerPrefs.HasKey(GameControls.InputRebindsKey)) return;

        // In multiplayer each PlayerInput holds its own copy of the actions, so each gets them.
        string json = PlayerPrefs.GetString(GameControls.InputRebindsKey);
        foreach (PlayerInput playerInput in PlayerInput.all)
        {
            playerInput.actions.LoadBindingOverridesFromJson(json);
        }
    }
}
