/*
 * Multiplayer submenu offering a new campaign, a saved campaign or a skirmish. On opening it
 * records whether the multiplayer campaign profile exists. That flag decides whether New Campaign
 * asks before overwriting the profile and whether Load Campaign proceeds. Both campaign actions
 * are refused with a warning popup unless GameManager.isFull, while skirmish creates its profile
 * when needed and loads its lobby.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Translatrone;

public class MultiplayerSubmenu : UIBase
{
	public static MultiplayerSubmenu instance { get; private set; }

	[SerializeField] private Button _newCampaignButton;
	[SerializeField] private Button _loadCampaignButton;
	[SerializeField] private Button _skirmishButton;
	[SerializeField] private Button _backButton;

	/// <summary>
	/// Cached in OpenMultiplayerSubmenu, so it reflects the profile as it was when the menu opened,
	/// not its live state.
	/// </summary>
	private bool _isLoadButtonInteractable;

	/// <summary>
	/// Creating the profile happens before the lobby load, whether called directly or from the
	/// overwrite confirmation.
	/// </summary>
	private UnityAction onNewCampaign
	{
		get
		{
			return () =>
			{
				GameData.CreateProfile(GameData.MultiplayerCampaignProfile);
				LoadingManager.Load(SceneName.MultiplayerCampaignLobby, false);
			};
		}
	}

	/// <summary>
	/// Popup dismissal action that puts the submenu back in focus.
	/// </summary>
	private UnityAction onClosePopup
	{
		get
		{
			return () =>
			{
				GameManager.currentGameState = GameState.MultiplayerSubmenu;
				UIManager.RevertRecentUI(GameManager.currentGameState);
			};
		}
	}

	protected override void VirtualAwake()
	{
		base.VirtualAwake();
		instance = this;

		_newCampaignButton.onClick.AddListener(() => StartNewCampaign());
		_loadCampaignButton.onClick.AddListener(() => LoadCampaign());
		_backButton.onClick.AddListener(() => CloseMultiplayerSubmenu());
		_skirmishButton.onClick.AddListener(() => StartSkirmish());
	}

	public static void OpenMultiplayerSubmenu()
	{
		if (!instance)
			return;

		instance._isLoadButtonInteractable = GameData.IsProfileExists(GameData.MultiplayerCampaignProfile);
		instance.SetState(State.On);
		GameManager.currentGameState = GameState.MultiplayerSubmenu;
		UIManager.SetCurrentUI(instance);
		UIManager.SelectSelectable();
	}

	public static void CloseMultiplayerSubmenu()
	{
		if (!instance)
			return;

		instance.SetState(State.Off);
		GameManager.currentGameState = GameState.MainMenu;
		UIManager.RevertRecentUI(GameState.MainMenu);
	}

	private void StartNewCampaign()
	{
		if (!GameManager.isFull)
		{
			// The message differs between demo builds and other builds that are not full.
			string text = GameManager.isDemo ? "not-available-in-demo" : "not-available-in-prologue";
			UIPopup.ShowPopup("warning".Translate(), text.Translate(), onClosePopup);
		}
		else
		{
			if (_isLoadButtonInteractable)
				UIPopup.ShowPopup("warning".Translate(), "override-profile".Translate(), onNewCampaign, onClosePopup);
			else
				onNewCampaign.Invoke();
		}
	}

	private void LoadCampaign()
	{
		if (!GameManager.isFull)
		{
			string text = GameManager.isDemo ? "not-available-in-demo" : "not-available-in-prologue";
			UIPopup.ShowPopup("warning".Translate(), text.Translate(), onClosePopup);
		}
		else
		{
			if (!_isLoadButtonInteractable)
				UIPopup.ShowPopup("warning".Translate(), "no-profiles".Translate(), onClosePopup);
			else
			{
				GameData.profileIndex = GameData.MultiplayerCampaignProfile;
				LoadingManager.Load(SceneName.MultiplayerCampaignLobby, false);
			}
		}
	}

	private void StartSkirmish()
	{
		// The profile is created only if absent, so existing skirmish data is kept.
		if (!GameData.IsProfileExists(GameData.MultiplayerSkirmishProfile))
			GameData.CreateProfile(GameData.MultiplayerSkirmishProfile);

		GameData.profileIndex = GameData.MultiplayerSkirmishProfile;
		LoadingManager.Load(SceneName.MultiplayerSkirmishLobby, false);
	}
}
