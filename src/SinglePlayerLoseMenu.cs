/*
 * Lose screen for single play. ShowLoseMenu stops time, saves play time, pauses audio, enters the
 * LoseMenu state (where back input is ignored), switches the action map and shows itself as the
 * current UI. Its buttons restart the level, reload the checkpoint or go to the menu map. Unlike
 * the pause menu's buttons they do not save play time again, because it was already saved when the
 * screen opened.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinglePlayerLoseMenu : UIBase
{
    private static SinglePlayerLoseMenu _instance;

    [SerializeField] private Button _restartButton;
    [SerializeField] private Button _loadCheckpointButton;
    [SerializeField] private Button _exitButton;

    private UnityEngine.Events.UnityAction loadCheckpointAction => () => { LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true); };
    private UnityEngine.Events.UnityAction exitAction => () => { LoadingManager.Load(SceneName.MenuMap); };
    private UnityEngine.Events.UnityAction restartAction => () =>
    {
        GameData.isLevelRestart = true;
        LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
    };
    

    protected override void VirtualAwake()
    {
        base.VirtualAwake();

        _instance = this;

        _restartButton.onClick.AddListener(restartAction);
        _loadCheckpointButton.onClick.AddListener(loadCheckpointAction);
        _exitButton.onClick.AddListener(exitAction);
    }

    public static void ShowLoseMenu()
    {
        // Returns without effect when no lose menu exists in the scene.
        if (!_instance) return;

        Time.timeScale = 0;

        GameData.AddPlayTimeAndSaveProfile();
        AudioManager.PauseAudioSources();
        GameManager.currentGameState = GameState.LoseMenu;
        InputActionsManager.instance.SwitchInputActionMap();
        _instance.SetState(State.On);

        UIManager.SetCurrentUI(_instance);
        UIManager.SelectSelectable();
    }
}
