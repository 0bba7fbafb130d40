/*
 * Shows popups built from prefab pages in a popup library, steps interactive groups through their
 * pages and restores the game afterwards. ShowInteractivePopup picks the group's pages, skips a
 * group already recorded as passed in PlayerPrefs, spawns page 0, stops time during play and moves
 * the game to the GamePopup state. Each onPopupSwitch from an input manager hides the current page
 * and then either spawns the next page or, after the last page, records the group as passed,
 * restores the stored state and time scale, and runs the end callback. Non-interactive popups are
 * only spawned and hidden on request, and leave game state and time alone.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GamePopupManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Of the static entry points, only ShowInteractivePopup returns early when it is
    /// missing.
    /// </summary>
    public static GamePopupManager instance { get; private set; }
    /// <summary>
    /// Raised only while GameManager.isPlay holds: once when a popup stops time and again when the
    /// last page restores it.
    /// </summary>
    public static event Action onPlayPopupToggle;
    public static Popup currentPopup => instance._currentPopup;

    [SerializeField] private PopupsLibrary _fullPopupsLibrary;
    [SerializeField] private PopupsLibrary _prologuePopupsLibrary;
    /// <summary>
    /// The state from before the first popup of a chain; the last page restores it, both to the UI
    /// and to GameManager.
    /// </summary>
    GameState _initialGameState;
    private Popup _currentPopup;

    /// <summary>
    /// Can hold several chained delegates when popups replace one another before the last page is
    /// passed.
    /// </summary>
    private Action onPopupEnd;

    /// <summary>
    /// IsPopupPassed checks only whether the key exists, so the stored text itself is never read.
    /// </summary>
    const string PopupPassedValue = "Passed";

    private void Awake() => instance = this;

    private void OnEnable()
    {
        // Every input manager is subscribed, so the page advances when any of them raises
        // onPopupSwitch.
        foreach (var inputActionManager in InputActionsManager.all) inputActionManager.onPopupSwitch += SwitchInteractivePopup;
    }
    private void OnDisable()
    {
        foreach (var inputActionManager in InputActionsManager.all) inputActionManager.onPopupSwitch -= SwitchInteractivePopup;
    }

    public static void ShowInteractivePopup(PopupGroupType groupType, Action onPopupEnd = null)
    {
        if (!instance) return;

        // Each call overwrites the callback, unless a popup is still showing: its callback then
        // runs too, when the last page is passed.
        bool isPopupShown = GameManager.currentGameState == GameState.GamePopup;
        instance.onPopupEnd = isPopupShown ? instance.onPopupEnd + onPopupEnd : onPopupEnd;
        GetPopupGroup(groupType, out var popupGroup, out var prefabs);

        // For a passed group nothing is shown and the game state is left as it was, but the
        // callback assignment above has already happened.
        if (IsPopupPassed(popupGroup)) return;

        // A popup still showing gives way to this one.
        if (isPopupShown) instance._currentPopup.HidePopup();
        InitializePopup(popupGroup, prefabs);

        // Outside play the time scale is not touched, so the last page also resets it only during
        // play.
        if (GameManager.isPlay)
        {
            Time.timeScale = 0;
            onPlayPopupToggle?.Invoke();
        }

        // The previous state is stored so the last page can restore it; a popup still showing
        // keeps the one it stored.
        if (!isPopupShown) instance._initialGameState = GameManager.currentGameState;
        GameManager.currentGameState = GameState.GamePopup;
    }

    private void SwitchInteractivePopup()
    {
        // The group is read before hiding, and the same page object keeps supplying index and
        // prefabs for the next step.
        var popupGroup = _currentPopup.popupGroup;
        _currentPopup.HidePopup();

        // With 3 pages, index 1 gives 2 < 3 and spawns page 2; index 2 gives 3 < 3, which is
        // false, so the group ends.
        if (_currentPopup.index + 1 < _currentPopup.prefabs.Length)
        {
            InitializePopup(popupGroup, _currentPopup.prefabs, _currentPopup.index + 1);
            return;
        }

        // Progress is saved and the UI and state restored before time resumes and the callback
        // runs, so the callback sees the game as it was before the popup.
        SavePopupProgress(popupGroup);

        UIManager.RevertRecentUI(_initialGameState);

        GameManager.currentGameState = _initialGameState;

        if (GameManager.isPlay)
        {
            Time.timeScale = 1;
            onPlayPopupToggle?.Invoke();
        }

        onPopupEnd?.Invoke();
    }

    /// <summary>
    /// Always reads the full library, even while the prologue library is in use.
    /// </summary>
    public static float GetDelay(PopupGroupType popupGroup) => instance._fullPopupsLibrary.popupGroups.Find(p => p.groupType == popupGroup).showDelay;

    public static void ShowNonInteractivePopup(PopupGroupType groupType)
    {
        GetPopupGroup(groupType, out var popupGroup, out var prefabs);
        InitializePopup(popupGroup, prefabs);
    }
    public static void HideNonInteractivePopup() => instance._currentPopup.HidePopup();

    private static void InitializePopup(PopupGroup popupGroup, GameObject[] prefabs, int index = 0)
    {
        // Each page is spawned at the origin. The index defaults to 0, so a new group starts on
        // its first page.
        var popup = Instantiate(prefabs[index], Vector3.zero, Quaternion.identity).GetComponent<Popup>();

        popup.Initialize(index, popupGroup, prefabs);
        instance._currentPopup = popup;
    }
    private static void GetPopupGroup(PopupGroupType groupType, out PopupGroup popupGroup, out GameObject[] prefabs)
    {
        var popupsLibrary = instance._fullPopupsLibrary;
        // The prologue library is used only when a tutorial manager exists and the game is in
        // prologue mode.
        if(TutorialManager.instance && GameManager.isPrologue) popupsLibrary = instance._prologuePopupsLibrary;

        // Find returns null when the library has no group of that type, and GetPopupPrefabs then
        // returns null.
        popupGroup = popupsLibrary.popupGroups.Find(p => p.groupType == groupType);
        prefabs = GetPopupPrefabs(popupGroup);
    }
    private static GameObject[] GetPopupPrefabs(PopupGroup popupGroup)
    {
        if (popupGroup == null) return null;

        // In multiplayer, pages marked skipInMultiplayer are dropped: pages [A, B(skip), C] become
        // [A, C], so C has index 1.
        if (!GameManager.isMultiplayer) return popupGroup.popups.Select(p => p.prefab).ToArray();

        return popupGroup.popups.Where(p => !p.skipInMultiplayer).Select(p => p.prefab).ToArray();
    }

    private static void SavePopupProgress(PopupGroup popupGroup)
    {
        // Persistent groups are never recorded, so they show every time. The key is the group
        // type's enum name.
        if (!popupGroup.persistent) PlayerPrefs.SetString(popupGroup.groupType.ToString(), PopupPassedValue);
    }
    private static bool IsPopupPassed(PopupGroup popupGroup) => !popupGroup.persistent && PlayerPrefs.HasKey(popupGroup.groupType.ToString());
}
