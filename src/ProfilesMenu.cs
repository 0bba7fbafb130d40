/*
 * Profile-selection screen opened either to start or to load a game. The chosen mode is stored on
 * the single instance and passed to every child Profile whenever InitializeProfilesActions runs,
 * both on opening and after profile popups close. Back returns to the main menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProfilesMenu : UIBase
{
	public static ProfilesMenu instance { get; private set; }

	[SerializeField] private Button _backButton;

	private ProfilesMenuMode _profilesMenuMode;
	private Selectable _initialSelectable;
	private Profile[] _profiles;

	protected override void VirtualAwake()
	{
		base.VirtualAwake();
		instance = this;
		// Collected once here; the parameterless overload skips children that are inactive at that
		// moment.
		_profiles = GetComponentsInChildren<Profile>();

		_backButton.onClick.AddListener(() => CloseProfilesMenu());
	}

	public static void OpenProfilesMenu(ProfilesMenuMode profilesMenuMode)
	{
		if (!instance)
			return;

		instance._profilesMenuMode = profilesMenuMode;
		InitializeProfilesActions();
		instance.SetState(State.On);
		GameManager.currentGameState = GameState.ProfilesMenu;
		UIManager.SetCurrentUI(instance);
		UIManager.SelectSelectable();
	}

	public static void CloseProfilesMenu()
	{
		if (!instance)
			return;

		instance.SetState(State.Off);
		GameManager.currentGameState = GameState.MainMenu;
		UIManager.RevertRecentUI(GameState.MainMenu);
	}

	public static void InitializeProfilesActions()
	{
		if (instance)
			instance._profiles.ForEach(p => p.InitializeProfileActions(instance._profilesMenuMode));
	}
}
