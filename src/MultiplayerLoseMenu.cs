/*
 * Shows the lose screen in multiplayer. Start registers the static instance, subscribes to all
 * input managers and binds the restart, checkpoint and exit buttons. ShowLoseMenu does nothing if
 * no instance has started. Otherwise it freezes time, saves play time, pauses audio, marks the
 * lose state, switches action maps, hides the cursor and shows the menu with Restart highlighted.
 * Play time is saved once when the menu opens, not in the button actions.
 */
using UnityEngine;
using UnityEngine.Events;

public class MultiplayerLoseMenu : MultiplayerUIBase
{
    static MultiplayerLoseMenu _instance;
    [SerializeField]
    MultiplayerButton _restartButton = default;
    [SerializeField]
    MultiplayerButton _loadCheckpointButton = default;
    [SerializeField]
    MultiplayerButton _exitButton = default;

    UnityAction restartAction { get { return () =>
    {
        // The restart flag is the only difference from loadCheckpointAction, which reloads the
        // same scene without it.
        GameData.isLevelRestart = true;
		LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
        InputActionsManager.SetCursorActive(InputActionsManager.isMouseInMultiplayer);
        DeselectButton();
    }; } }
    UnityAction loadCheckpointAction { get { return () =>
    {
		LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
        InputActionsManager.SetCursorActive(InputActionsManager.isMouseInMultiplayer);
        DeselectButton();
    }; } }
    UnityAction exitAction { get { return () =>
    {
        GameManager.MarkMultiplayerInputsToDestroy();
        GameManager.gameMode = GameMode.Single;
		LoadingManager.Load(SceneName.MainMenu);
        DeselectButton();
    }; } }
    
    protected override void Start()
    {
        base.Start();
        
        _instance = this;
        
        Initialize(InputActionsManager.all);
        _restartButton.Initialize(restartAction);
        _loadCheckpointButton.Initialize(loadCheckpointAction);
        _exitButton.Initialize(exitAction);
    }

    public static void ShowLoseMenu()
    {
        // Calls that arrive before Start has set the instance are ignored.
        if (!_instance)
            return;

        Time.timeScale = 0;
        GameData.AddPlayTimeAndSaveProfile();
        AudioManager.PauseAudioSources();
        GameManager.currentGameState = GameState.LoseMenu;
        InputActionsManager.all.ForEach(i => i.SwitchInputActionMap());
        InputActionsManager.SetCursorActive(false);
        _instance.SetState(State.On);
        // Highlighting Restart gives gamepad and keyboard players a starting point for navigation.
        _instance.SelectButton(_instance._restartButton);
    }
}
