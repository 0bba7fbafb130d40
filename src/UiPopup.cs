/*
 * Shows modal popups through static calls. Each overload picks a prefab (yes/no, yes/no with two
 * messages, cancel-only, or one the caller passes) and hands it to one private builder. The
 * builder creates the popup, stores it in current, fills in the non-empty texts, saves the
 * callbacks and wires the buttons to the static apply and cancel handlers. Those handlers close
 * the popup and then run the matching callback. The string constants are label keys passed as
 * titles or messages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// UI for Popup miscellaneous sources.
/// </summary>
public class UIPopup : UIBase
{
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _message01;
    [SerializeField] private TextMeshProUGUI _message02;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;

    private UnityAction _onApplyPopup;
    private UnityAction _onCancelPopup;

    public const string WarningLabel = "warning";
    public const string ResolutionLabel = "keep-resolution";
    public const string OverrideProfileText = "override-profile";
    public const string NotProfileSaveText = "no-profiles";
    public const string SkirmishInvalidLoadText = "no-saves";
    public const string ResetProfileText = "reset-profile";
    public const string BackToMainMenuText = "back-menu";
    public const string DemoContentText = "not-available-in-demo";
    public const string PrologueContentText = "not-available-in-prologue";
    public const string LevelLockedText = "level-locked";
    public const string BuyUpgradeNotAvailableText = "buy-upgrade-not-available";

    public static UIPopup current { get; private set; }
    /// <summary>
    /// These read from current, so they need a popup to have been shown first.
    /// </summary>
    public static TextMeshProUGUI message01 => current._message01;
    public static TextMeshProUGUI message02 => current._message02;

    public static void ShowPopup(GameObject popupPrefab, UnityAction onCancelPopup)
    {
        // Empty strings fail the IsNullOrEmpty checks, so the caller's prefab keeps its own texts.
        ShowPopup(popupPrefab, null, onCancelPopup, string.Empty, string.Empty);
    }

    public static void ShowPopup(string titleText, UnityAction onApplyPopup, UnityAction onCancelPopup)
    {
        ShowPopup(GameManager.uiPopupPrefabYesNo, onApplyPopup, onCancelPopup, titleText);
    }

    public static void ShowPopup(string titleText, string messageText, UnityAction onApplyPopup, UnityAction onCancelPopup)
    {
        ShowPopup(GameManager.uiPopupPrefabYesNo, onApplyPopup, onCancelPopup, titleText, messageText);
    }

    public static void ShowPopup(string titleText, string messageText01, string messageText02, UnityAction onApplyPopup, UnityAction onCancelPopup)
    {
        ShowPopup(GameManager.uiPopupPrefabYesNo2, onApplyPopup, onCancelPopup, titleText, messageText01, messageText02);
    }

    public static void ShowPopup(string titleText, string messageText, UnityAction onCancelPopup)
    {
        ShowPopup(GameManager.uiPopupPrefabNo, null, onCancelPopup, titleText, messageText);
    }

    private static void ShowPopup(GameObject popupPrefab, UnityAction onApplyPopup = null, UnityAction onCancelPopup = null, string titleText = null, string messageText01 = null, string messageText02 = null)
    {
        // Opening a popup replaces current. Only the newest popup is reached by the static
        // handlers.
        current = Instantiate(popupPrefab).GetComponent<UIPopup>();
        current.SetState(State.On);
        if (!string.IsNullOrEmpty(titleText)) current._title.text = titleText;
        if (!string.IsNullOrEmpty(messageText01)) current._message01.text = messageText01;
        // A prefab may have no second message field, so it is checked before use.
        if (current._message02 && !string.IsNullOrEmpty(messageText02)) current._message02.text = messageText02;
        current._onApplyPopup = onApplyPopup;
        current._onCancelPopup = onCancelPopup;

        // The buttons call the static handlers, which act on whatever current is at the moment of
        // the click.
        if (current._yesButton) current._yesButton.onClick.AddListener(() => OnApplyPopup());
        if (current._noButton) current._noButton.onClick.AddListener(() => OnCancelPopup());
        GameManager.currentGameState = GameState.UIPopup;
        UIManager.RevertRecentUI(GameManager.currentGameState);
    }
    
    public static void OnApplyPopup()
    {
        if (!current) return;
        // The popup closes before the callback runs. current is not cleared, so the stored
        // callbacks can still be read.
        ClosePopup();
        current._onApplyPopup?.Invoke();
    }

    public static void OnCancelPopup()
    {
        if (!current) return;
        ClosePopup();
        current._onCancelPopup?.Invoke();
    }

    public static void ClosePopup()
    {
        if (!current) return;
        // Closing only animates the popup to Off and restores the earlier music. DestroyUI is what
        // removes the object.
        current.SetState(State.Off);
    }

    public override void DestroyUI()
    {
        base.DestroyUI();
        Destroy(gameObject);
    }
}
