/*
 * Runs the multiplayer pause menu. Start registers the static instance, subscribes to every input
 * manager and binds each of the five buttons to its action. Pause input, loss of window focus or
 * loss of a device opens the menu: time is frozen, action maps are switched, audio is paused and
 * Resume is highlighted. Back input or Resume undoes each of these steps. Before loading a scene,
 * every button action saves play time, and the GameData flags set beforehand tell the next scene
 * how to start.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class MultiplayerGameMenu : MultiplayerUIBase
{
	[SerializeField]
	MultiplayerButton _resumeButton;
	[SerializeField]
	MultiplayerButton _restartButton;
	[SerializeField]
	MultiplayerButton _loadCheckpointButton;
	[SerializeField]
	MultiplayerButton _giveUpButton;
	[SerializeField]
	MultiplayerButton _exitButton;
	[SerializeField]
	TextMeshProUGUI _deviceText;
	
	InputActionsManager[] _inputActionManagers;
	int _lostDevicesCount;

	public static MultiplayerGameMenu instance { get; private set; }
	/// <summary>
	/// Each getter builds a new delegate on every read, and Start reads each one once to hand it to
	/// its button.
	/// </summary>
	UnityAction resumeAction { get { return () => { ReturnToGame(); }; } }
	UnityAction restartAction { get { return () =>
	{
		// Setting the restart flag before the load is the only difference from
		// loadCheckpointAction, which reloads the same scene without it.
		GameData.isLevelRestart = true;
		GameData.AddPlayTimeAndSaveProfile();
		LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
		DeselectButton();
	}; } }
	UnityAction loadCheckpointAction { get { return () =>
	{
		GameData.AddPlayTimeAndSaveProfile();
		LoadingManager.Load(GameManager.currentLevelConfig.sceneName, true);
		InputActionsManager.SetCursorActive(InputActionsManager.isMouseInMultiplayer);
		DeselectButton();
	}; } }
	UnityAction giveUpAction { get { return () =>
	{
		GameData.ResetCurrentLevelData();
		GameData.isMenuMap = true;
		// keepMultiplayerSettings makes MultiplayerLobby ignore player joins and reuse the
		// existing input managers.
		GameData.keepMultiplayerSettings = true;
		GameData.AddPlayTimeAndSaveProfile();
		// The lobby is chosen by the current mode, so players go back to the same kind of lobby
		// they came from.
		LoadingManager.Load(GameManager.isMultiplayerSkirmish
			? SceneName.MultiplayerSkirmishLobby : SceneName.MultiplayerCampaignLobby);
		DeselectButton();
	}; } }
	UnityAction exitAction { get { return () =>
	{
		GameData.AddPlayTimeAndSaveProfile();
		// Inputs are marked and the mode is set back to Single before the main menu loads.
		GameManager.MarkMultiplayerInputsToDestroy();
		GameManager.gameMode = GameMode.Single;
		LoadingManager.Load(SceneName.MainMenu);
		DeselectButton();
	}; } }
	
	protected override void Start()
	{
		base.Start();
		
		instance = this;
		
		Initialize(InputActionsManager.all);
		
		_resumeButton.Initialize(resumeAction);
		_restartButton.Initialize(restartAction);
		_loadCheckpointButton.Initialize(loadCheckpointAction);
		_giveUpButton.Initialize(giveUpAction);
		_exitButton.Initialize(exitAction);
	}
	
	public override void Initialize(params InputActionsManager[] inputActionsManagers)
	{
		// The managers are stored before anything subscribes, so OnDisable can later unsubscribe
		// from the same managers.
		_inputActionManagers = inputActionsManagers;
		
		base.Initialize(inputActionsManagers);
		
		GameManager.onFocusLost += ShowGameMenu;
		
		foreach(InputActionsManager manager in _inputActionManagers)
		{
			manager.onPauseActive += ShowGameMenu;
			manager.onMenuBack += ReturnToGame;
			manager.onDeviceLost += OnDeviceLost;
			manager.onDeviceRegained += OnDeviceRegained;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		GameManager.onFocusLost -= ShowGameMenu;
		
		foreach(InputActionsManager manager in _inputActionManagers)
		{
			manager.onPauseActive -= ShowGameMenu;
			manager.onMenuBack -= ReturnToGame;
			manager.onDeviceLost -= OnDeviceLost;
			manager.onDeviceRegained -= OnDeviceRegained;
		}
	}

	void OnDeviceLost()
	{
		// Every loss adds one to the count, so several missing devices are tracked together.
		_lostDevicesCount++;
		
		// The menu is opened only while GameManager.isPlay holds, but the warning is shown in
		// every case.
		if(GameManager.isPlay)
			ShowGameMenu();
		
		SetDeviceErrorActive(true);
		DeselectButton();
	}

	void OnDeviceRegained()
	{
		_lostDevicesCount--;
		
		// The warning stays while any device is still missing. For example, with two lost and one
		// regained the count is 1 and the method returns here.
		if(!_lostDevicesCount.Equals(0))
			return;
		
		SetDeviceErrorActive(false);
		// OnDeviceLost cleared the selection, so Resume is highlighted again once every device is
		// back.
		SelectButton(_resumeButton);
	}

	void ShowGameMenu()
	{
		instance.SetState(State.On);
		// A time scale of 0 stops time-scaled updates and physics while the menu is open.
		Time.timeScale = 0;
		
		// ReturnToGame makes the same call on every manager when the menu closes.
		_inputActionManagers.ForEach(i => i.SwitchInputActionMap());
		InputActionsManager.SetCursorActive(false);
		
		GameManager.currentGameState = GameState.GameMenu;
		AudioManager.PauseAudioSources();
		
		SelectButton(_resumeButton);
	}

	void ReturnToGame()
	{
		instance.SetState(State.Off);
		Time.timeScale = 1;
		
		_inputActionManagers.ForEach(i => i.SwitchInputActionMap());
		// The cursor comes back only when a mouse is used in multiplayer.
		InputActionsManager.SetCursorActive(InputActionsManager.isMouseInMultiplayer);
		
		GameManager.currentGameState = GameState.Play;
		AudioManager.UnpauseAudioSources();
		DeselectButton();
	}

	void SetDeviceErrorActive(bool active) => _deviceText.enabled = active;
}
