/*
 * Single-player pause menu. It opens on focus loss, the pause action or device loss during play:
 * it stops time, switches the input action map, pauses audio, and makes itself the current UI in
 * the GameMenu state. Resume, or back from GameMenu, reverses each of those steps. Back input
 * otherwise closes whichever options, controls or UI popup screen the game state names. The
 * restart, checkpoint, exit and give-up buttons save play time before loading a scene. A device
 * error text shown on device loss is hidden again by a regained device, changed controls or a
 * keyboard or gamepad switch.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinglePlayerGameMenu : UIBase
{
    /// <summary>
    /// Set in VirtualAwake. GiveUp returns without effect while it is unset.
    /// </summary>
    public static SinglePlayerGameMenu instance { get; private set; }

    [SerializeField] private Button _resumeButton;
    [SerializeField] private Button _restartButton;
    [SerializeField] private Button _optionsButton;
    [SerializeField] private Button _loadCheckpointButton;
    [SerializeField] private Button _giveUpButton;
    [SerializeField] private Button _exitButton;

    [SerializeField] private TMPro.TextMeshProUGUI _deviceText;

    /// <summary>
    /// Load checkpoint reloads the level without setting the restart flag, which Restart sets. Both
    /// save play time before loading, as every way out does.
    /// </summary>
    private UnityEngine.Events.UnityAction loadCheckpointAction => () => { GameData.AddPlayTimeAndSaveProfile(); LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true); };
    private UnityEngine.Events.UnityAction restartAction => () =>
    {
        GameData.isLevelRestart = true;
        GameData.AddPlayTimeAndSaveProfile();
        LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
    };
    /// <summary>
    /// Exit loads the main menu without the second argument that the level reloads pass.
    /// </summary>
    private UnityEngine.Events.UnityAction exitAction => () => { GameData.AddPlayTimeAndSaveProfile(); LoadingManager.Load(SceneName.MainMenu); };

    protected override void VirtualAwake()
    {
        base.VirtualAwake();

        instance = this;

        _exitButton.onClick.AddListener(exitAction);
        _restartButton.onClick.AddListener(restartAction);
        _loadCheckpointButton.onClick.AddListener(loadCheckpointAction);
        // Give up calls the static GiveUp, which other code can also call directly.
        _giveUpButton.onClick.AddListener(() => GiveUp());
        _resumeButton.onClick.AddListener(() => ReturnToGame());
        _optionsButton.onClick.AddListener(() => GameOptions.OpenOptions());
    }

    protected override void VirtualOnEnable()
    {
        base.VirtualOnEnable();

        // Handlers are added on enable and removed on disable in matching pairs, so a disabled
        // menu reacts to no input or focus events.
        GameManager.onFocusLost += ShowGameMenu;
        InputActionsManager.instance.onPauseActive += ShowGameMenu;
        InputActionsManager.instance.onMenuBack += BackToPreviousState;
        InputActionsManager.instance.onDeviceLost += OnDeviceLost;
        InputActionsManager.instance.onDeviceRegained += OnDeviceRegained;
        InputActionsManager.instance.onControlsChanged += OnControlsChanged;
    }
    protected override void VirtualOnDisable()
    {
        base.VirtualOnDisable();

        GameManager.onFocusLost -= ShowGameMenu;
        InputActionsManager.instance.onPauseActive -= ShowGameMenu;
        InputActionsManager.instance.onMenuBack -= BackToPreviousState;
        InputActionsManager.instance.onDeviceLost -= OnDeviceLost;
        InputActionsManager.instance.onDeviceRegained -= OnDeviceRegained;
        InputActionsManager.instance.onControlsChanged -= OnControlsChanged;
    }

    protected override void OnDeviceLost()
    {
        base.OnDeviceLost();

        UIManager.DeselectCurrent();
        // The menu is forced open only during play, but the device error text is shown in any
        // state.
        if (GameManager.isPlay) ShowGameMenu();
        SetDeviceErrorActive(true);
    }
    protected override void OnControlsChanged()
    {
        base.OnControlsChanged();

        SetDeviceErrorActive(false);
    }
    protected override void OnDeviceRegained()
    {
        base.OnDeviceRegained();

        SetDeviceErrorActive(false);
    }
    protected override void SwitchToKeyboard()
    {
        base.SwitchToKeyboard();

        SetDeviceErrorActive(false);
    }
    protected override void SwitchToGamepad()
    {
        base.SwitchToGamepad();

        SetDeviceErrorActive(false);
    }

    private void BackToPreviousState()
    {
        UIManager.DeselectCurrent();

        // Each state is closed by its own screen. LoseMenu is listed but does nothing, so back
        // cannot leave the lose screen; states not listed are ignored.
        switch (GameManager.currentGameState)
        {
            case GameState.Options:

                GameOptions.CloseOptions();
                break;

            case GameState.Controls:

                GameControls.CloseControls();
                break;

            case GameState.GameMenu:

                ReturnToGame();
                break;

            case GameState.UIPopup:

                UIPopup.OnCancelPopup();
                break;

            case GameState.LoseMenu:

                break;
        }
    }


    private void ShowGameMenu()
    {
        SetState(State.On);

        // Stopping time here freezes play while the menu is open; ReturnToGame sets it back to 1.
        Time.timeScale = 0;

        // Called both when opening and when returning, once for each change of state.
        InputActionsManager.instance.SwitchInputActionMap();
        GameManager.currentGameState = GameState.GameMenu;
        AudioManager.PauseAudioSources();
        UIManager.SetCurrentUI(instance);
        UIManager.SelectSelectable();
    }
    private void ReturnToGame()
    {
        SetState(State.Off);

        Time.timeScale = 1;

        InputActionsManager.instance.SwitchInputActionMap();
        GameManager.currentGameState = GameState.Play;
        AudioManager.UnpauseAudioSources();
        // Returns the UI to what it was for the Play state, the reverse of SetCurrentUI in
        // ShowGameMenu.
        UIManager.RevertRecentUI(GameState.Play);
    }

    public static void GiveUp()
    {
        if (!instance) return;

        // Level data is reset before the menu-map flag is set and the profile saved, so the save
        // holds the cleared level.
        GameData.ResetCurrentLevelData();
        GameData.isMenuMap = true;
        GameData.AddPlayTimeAndSaveProfile();
        LoadingManager.Load(SceneName.MenuMap, false);
    }

    private void SetDeviceErrorActive(bool active) => _deviceText.enabled = active;
}
