using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tracks the UIBase screen that has focus and drives the EventSystem selection for it. A screen's
/// recentSelectable starts as its fallbackSelectable and then follows what was last selected on
/// it, so returning to a screen selects the same button again. Something is selected only while
/// the single player uses a gamepad; with keyboard and mouse, and in multiplayer, nothing is.
/// </summary>
public static class UIManager
{
    private static UIBase _currentUI;

    /// <summary>
    /// The screen losing focus keeps its selection as recentSelectable. Null leaves no screen
    /// focused, as during play.
    /// </summary>
    public static void SetCurrentUI(UIBase ui)
    {
        DeselectCurrent();
        _currentUI = ui;
    }

    public static void SelectSelectable()
    {
        if (!_currentUI) return;
        if (!InputActionsManager.instance || !InputActionsManager.instance.isGamepad) return;

        Selectable selectable = _currentUI.recentSelectable;
        if (selectable) EventSystem.current.SetSelectedGameObject(selectable.gameObject);
    }

    /// <summary>
    /// Clears the EventSystem selection. A selected Selectable is first stored as the focused
    /// screen's recentSelectable, so SelectSelectable can bring it back.
    /// </summary>
    public static void DeselectCurrent()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (_currentUI && selected)
        {
            Selectable selectable = selected.GetComponent<Selectable>();
            if (selectable) _currentUI.recentSelectable = selectable;
        }

        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Gives focus back to the screen of the given state and selects its recent selectable.
    /// States without a screen of their own (Play, GamePopup, InputRebinding, LoseMenu, Controls)
    /// leave no screen focused; the lose menu and the controls screen set themselves with
    /// SetCurrentUI.
    /// </summary>
    public static void RevertRecentUI(GameState state)
    {
        SetCurrentUI(GetUIOfState(state));
        SelectSelectable();
    }

    private static UIBase GetUIOfState(GameState state)
    {
        switch (state)
        {
            case GameState.MainMenu:
                return MainMenu.instance;
            case GameState.MenuMap:
                return MenuMap.instance;
            case GameState.GameMenu:
                return SinglePlayerGameMenu.instance;
            case GameState.Options:
                return GameOptions.instance;
            case GameState.ProfilesMenu:
                return ProfilesMenu.instance;
            case GameState.UIPopup:
                return UIPopup.current;
            case GameState.MultiplayerSubmenu:
                return MultiplayerSubmenu.instance;
            default:
                return null;
        }
    }
}
