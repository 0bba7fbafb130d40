/*
 * One save slot in the profiles menu. InitializeProfileActions rebuilds the slot button's listener
 * for the current mode. In new-game mode an empty slot creates a profile and loads it, while an
 * occupied slot asks before overwriting. In load-game mode only an occupied slot loads. The reset
 * button removes an existing profile after confirmation, and closing any popup reinitialises every
 * slot through ProfilesMenu.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Translatrone;

public class Profile : MonoBehaviour
{
	/// <summary>
	/// Slot number passed to every GameData call; the inspector limits it to 0–3.
	/// </summary>
	[SerializeField, Range(0, 3)] private int _profileIndex;
	[SerializeField] private Button _profileButton;
	[SerializeField] private Button _resetButton;
	[SerializeField] private TextMeshProUGUI _profileLabel;

	private bool _isProfileButtonInteractable;
	private bool _isResetButtonInteractable;

	private const string EmptyProfileText = "Empty";

	/// <summary>
	/// Stored play time truncated to whole seconds and shown as a TimeSpan. For example, 3725.9
	/// becomes 01:02:05.
	/// </summary>
	private string formattedPlayTime { get { return new TimeSpan(0, 0, (int)GameData.GetProfileDataWithIndex(_profileIndex).playTime).ToString(); } }

	private UnityAction onCreateProfile
	{
		get
		{
			return () =>
			{
				GameData.CreateProfile(_profileIndex);
				GameManager.LoadLastLevelOrMap();
			};
		}
	}

	private UnityAction onResetProfile
	{
		get
		{
			return () =>
			{
				GameData.RemoveProfile(_profileIndex);
				onCloseProfilePopup?.Invoke();
			};
		}
	}

	private UnityAction onLoadProfile
	{
		get
		{
			return () =>
			{
				GameData.profileIndex = _profileIndex;
				GameManager.LoadLastLevelOrMap();
			};
		}
	}

	private UnityAction onCloseProfilePopup
	{
		get
		{
			return () =>
			{
				ProfilesMenu.InitializeProfilesActions();
				GameManager.currentGameState = GameState.ProfilesMenu;
				UIManager.RevertRecentUI(GameManager.currentGameState);
			};
		}
	}


	private void Awake()
	{
		_resetButton.onClick.AddListener(() => ShowResetConfirmation());
	}

	public void InitializeProfileActions(ProfilesMenuMode profileMenuMode)
	{
		// Listeners are cleared first because this runs again after every popup. The reset
		// listener added in Awake is on a different button and stays.
		_profileButton.onClick.RemoveAllListeners();

		bool isProfileExist = GameData.IsProfileExists(_profileIndex);
		_profileLabel.text = isProfileExist ? formattedPlayTime : EmptyProfileText.Translate();
		_isResetButtonInteractable = isProfileExist;

		switch (profileMenuMode)
		{
			case ProfilesMenuMode.NewGame:
			{
				_isProfileButtonInteractable = true;
				if (!isProfileExist)
					_profileButton.onClick.AddListener(onCreateProfile);
				else
					_profileButton.onClick.AddListener(() => ShowOverrideConfirmation());

				break;
			}
			case ProfilesMenuMode.LoadGame:
			{
				// In load-game mode an empty slot gets no listener at all.
				_isProfileButtonInteractable = isProfileExist;
				if (isProfileExist)
					_profileButton.onClick.AddListener(onLoadProfile);

				break;
			}
		}
	}

	private void ShowResetConfirmation()
	{
		if (!_isResetButtonInteractable)
			return;

		UIPopup.ShowPopup("warning".Translate(), "reset-profile".Translate(), onResetProfile, onCloseProfilePopup);
	}

	private void ShowOverrideConfirmation()
	{
		if (!_isProfileButtonInteractable)
			return;

		UIPopup.ShowPopup("warning".Translate(), "override-profile".Translate(), onCreateProfile, onCloseProfilePopup);
	}
}
