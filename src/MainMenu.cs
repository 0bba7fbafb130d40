/*
 * Main menu screen built on UIBase. Awake wires each button to a menu, popup or external action.
 * The enable and disable pair subscribes to profile removal and menu-back input. Start resets time
 * scale and game state and registers this menu as the current UI. Back input closes whichever
 * submenu the current GameState names.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Translatrone;

public class MainMenu : UIBase
{
    public static MainMenu instance
    {
        get;
        private set;
    }

    [SerializeField]
    Button _newGameButton = null,
           _loadGameButton = null,
           _optionsButton = null,
           _multiplayerButton = null,
           _creditsButton = null,
           _exitButton = null,
           _steamButton =  null,
           _discordButton =  null;

    [SerializeField]
    Animator _frankTorsoAnimator = null;

    bool _isLoadButtonInteractable;

    /// <summary>
    /// Each access builds a new delegate that returns the state to MainMenu and restores that
    /// state's recent UI; popups run it when they close.
    /// </summary>
    UnityEngine.Events.UnityAction onClosePopup => () =>
    {
        GameManager.currentGameState = GameState.MainMenu;
        UIManager.RevertRecentUI(GameManager.currentGameState);
    };

    protected override void VirtualAwake()
    {
        base.VirtualAwake();

        instance = this;

        _newGameButton.onClick.AddListener(() => ProfilesMenu.OpenProfilesMenu(ProfilesMenuMode.NewGame));
        _loadGameButton.onClick.AddListener(() => OpenLoadProfileMenu());
        _multiplayerButton.onClick.AddListener(() => MultiplayerSubmenu.OpenMultiplayerSubmenu());
        _optionsButton.onClick.AddListener(() => GameOptions.OpenOptions());
        _creditsButton.onClick.AddListener(() => OpenCreditsMenu());
        _exitButton.onClick.AddListener(() => Application.Quit());
        _steamButton.onClick.AddListener(() => Application.OpenURL("steam://store/1563870"));
        _discordButton.onClick.AddListener(() => Application.OpenURL("https://studio.example/discord/"));
    }

    protected override void VirtualOnEnable()
    {
        base.VirtualOnEnable();

        // Each subscription has a matching removal in VirtualOnDisable, so a disabled menu
        // receives no callbacks.
        GameData.onRemoveProfile += VerifyLoadButton;
        InputActionsManager.instance.onMenuBack += BackToPreviousState;
    }

    protected override void VirtualOnDisable()
    {
        base.VirtualOnDisable();

        GameData.onRemoveProfile -= VerifyLoadButton;
        InputActionsManager.instance.onMenuBack -= BackToPreviousState;
    }

    protected override void VirtualStart()
    {
        base.VirtualStart();

        // Restores normal time whenever the menu starts, whatever scale was left before.
        Time.timeScale = 1;
        GameData.keepMultiplayerSettings = false;
        GameManager.currentGameState = GameState.MainMenu;
        UIManager.SetCurrentUI(instance);
        // The Load button stays clickable either way; this cached flag picks between the warning
        // popup and the profiles menu.
        VerifyLoadButton();
    }

    void OpenLoadProfileMenu()
    {
        if (!_isLoadButtonInteractable)
        {
            UIPopup.ShowPopup("warning".Translate(), "no-profiles".Translate(), onClosePopup);
        }
        else
        {
            ProfilesMenu.OpenProfilesMenu(ProfilesMenuMode.LoadGame);
        }
    }

    void OpenCreditsMenu() => UIPopup.ShowPopup(GameManager.creditsPopupPrefab, onClosePopup);

    /// <summary>
    /// Also runs on profile removal, so deleting the last profile switches Load to the warning
    /// popup.
    /// </summary>
    void VerifyLoadButton() => _isLoadButtonInteractable = GameData.IsSinglePlayerProfileExists();

    protected override void SwitchToKeyboard()
    {
        base.SwitchToKeyboard();
        
        // Resets the torso animator to state 0 when keyboard input takes over.
        SetFrankTorsoState(0);
    }

    void BackToPreviousState()
    {
        // Deselection and the confirm sound happen on every back press, even when no case below
        // matches.
        UIManager.DeselectCurrent();

        AudioManager.PlayUIConfirmClip();

        switch (GameManager.currentGameState)
        {
            case GameState.Options:
                GameOptions.CloseOptions();
                break;
            case GameState.Controls:
                GameControls.CloseControls();
                break;
            case GameState.ProfilesMenu:
                ProfilesMenu.CloseProfilesMenu();
                break;
            case GameState.UIPopup:
                UIPopup.OnCancelPopup();
                break;
            case GameState.MultiplayerSubmenu:
                MultiplayerSubmenu.CloseMultiplayerSubmenu();
                break;
        }
    }

    public void SetFrankTorsoState(int stateIndex) => _frankTorsoAnimator.SetInteger("State", stateIndex);
}
