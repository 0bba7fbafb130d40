/*
 * Runs the multiplayer lobby scene. Awake chooses skirmish or campaign mode from the active
 * scene's name. Players then join through the PlayerInputManager, and each Update smooth-damps the
 * camera toward the current target point. When every seat is filled, the lobby switches to skin
 * selection and removes the join manager. Once each player panel reports its skins selected, it
 * opens the skirmish UI or moves on to the campaign. With kept settings, joining is skipped and
 * the level UI gets the existing inputs. Escape or the gamepad east button opens a confirm popup
 * for going back to the main menu.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Translatrone;
using UnityEngine.SceneManagement;

public class MultiplayerLobby : MonoBehaviour
{
	[SerializeField]
	GameObject _eventSystemPrefab;
	[SerializeField, Range(0.2f, 0.5f)]
	float _cameraSmoothTime = 0.2f;
	[SerializeField]
	float _cameraOffsetZ = -10;
	[SerializeField]
	Transform _cameraPointJoin;
	[SerializeField]
	Transform _cameraPointSkins;
	[SerializeField]
	Transform _cameraPointLevel;
	[SerializeField]
	Sprite[] _playerPortraits;
	[SerializeField]
	Sprite[] _minionPortraits;
	
	bool _isAlreadyPopup;
	
	Camera _mainCamera;
	SkinIndex[] _skinIndexes;
	PlayerLobbyUI[] _playerLobbies;
	PlayerInputManager _playerInputManager;
	Vector3 _cameraGoalPosition;
	Vector3 _cameraVelocity;
	
	public static MultiplayerLobby instance { get; private set; }
	/// <summary>
	/// With no instance, a read returns false and a write is ignored.
	/// </summary>
	public static bool isAlreadyPopup { get { return instance && instance._isAlreadyPopup; } set { if(instance) instance._isAlreadyPopup = value; } }

	public static event Action onLobbyStarted;

	public static float cameraSmoothTime => instance._cameraSmoothTime;
	public static Vector3 cameraGoalPosition => instance._cameraGoalPosition;
	public static SkinIndex[] skinIndexes => instance._skinIndexes;
	bool wasKeyboardBackButtonPressed => Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
	bool wasGamepadBackButtonPressed => Gamepad.current != null && Gamepad.current.buttonEast.wasPressedThisFrame;
	/// <summary>
	/// Returns 0 when there is no instance, while the accessors around it read the instance
	/// directly.
	/// </summary>
	public static float cameraOffsetZ => instance ? instance._cameraOffsetZ : 0;
	public static Sprite[] playerPortraits => instance._playerPortraits;
	public static Sprite[] minionPortraits => instance._minionPortraits;
	
	void Awake()
	{
		instance = this;
		
		_mainCamera = Camera.main;
		_playerInputManager = GetComponentInChildren<PlayerInputManager>();
		// Panels are sorted by playerIndex, so a position in the array matches the
		// PlayerInput.playerIndex used in OnPlayerJoined.
		_playerLobbies = GetComponentsInChildren<PlayerLobbyUI>().OrderBy(l => l.playerIndex).ToArray();
		// Any scene other than the skirmish lobby is treated as campaign.
		GameManager.gameMode = SceneManager.GetActiveScene().name.ToSceneName() == SceneName.MultiplayerSkirmishLobby
			? GameMode.MultiplayerSkirmish
			: GameMode.MultiplayerCampaign;
	}
	
	void Start()
	{
		Time.timeScale = 1;
		// The goal starts at the camera's own position, so SmoothDamp leaves the camera still
		// until a target is set.
		_cameraGoalPosition = _mainCamera.transform.position;
		InputActionsManager.SetCursorActive(false);

		if (GameData.keepMultiplayerSettings)
			OnKeepMultiplayerSettings();
		else
			_skinIndexes = SkinIndex.GetInitializedSkinIndexes();
		
		// Listeners are notified only after the skin indexes or the kept settings are in place.
		onLobbyStarted?.Invoke();
	}

	void OnDisable() => InputActionsManager.SetCursorActive(InputActionsManager.isMouseInMultiplayer);

	void Update()
	{
		MoveCamera();
		
		if (wasKeyboardBackButtonPressed || wasGamepadBackButtonPressed)
			InvokeBackTimoutPopup();
	}

	public void OnPlayerJoined(PlayerInput playerInput)
	{
		// With kept settings the join manager is already destroyed in Start, so join events are
		// ignored.
		if(GameData.keepMultiplayerSettings)
			return;
		
		AudioManager.PlayMultiplayerJoinClip();

		InputActionsManager inputActionsManager = playerInput.GetComponent<InputActionsManager>();
		// The player index picks the panel at the same position. For example, the player with
		// index 1 gets _playerLobbies[1].
		_playerLobbies[playerInput.playerIndex].Initialize(inputActionsManager);
		
		// Players whose devices include a mouse get their own event system under their object.
		if(InputActionsManager.IsMouseInDevices(playerInput))
			Instantiate(_eventSystemPrefab, playerInput.transform);
		
		// Fires on the join that fills the last seat. For example, with maxPlayerCount 2 this
		// happens on the second join.
		if (_playerInputManager.playerCount == _playerInputManager.maxPlayerCount)
		{
			SetCameraTarget(_cameraPointSkins);
			_playerLobbies.ForEach(c => c.SwitchToCharactersSelection());
			// Destruction waits until the end of the frame instead of destroying the manager while
			// its join callback is still running.
			StartCoroutine(DestroyInputManagerWithDelay());
		}
	}

	IEnumerator DestroyInputManagerWithDelay()
	{
		yield return new WaitForEndOfFrame();
		
		Destroy(_playerInputManager.gameObject);
	}
	
	public static void RegisterPlayerReadiness()
	{
		// Each call checks all panels, so the UI switches only when the last player confirms.
		if(instance._playerLobbies.All(l => l.areSkinsSelected))
			instance.SwitchToLevelsUI();
	}

	void OnKeepMultiplayerSettings()
	{
		Destroy(_playerInputManager.gameObject);

		// In campaign the inputs go to the campaign UI and the camera stays where it is.
		if(!GameManager.isMultiplayerSkirmish)
		{
			MultiplayerCampaignUI.InitializeStatic(InputActionsManager.all);
			return;
		}
		
		SetCameraTarget(_cameraPointLevel);
		// In skirmish the camera snaps straight to the level point instead of gliding there from
		// its start position.
		_mainCamera.transform.position = _cameraGoalPosition;
		
		MultiplayerSkirmishUI.InitializeStatic(InputActionsManager.all);
	}

	void SwitchToLevelsUI()
	{
		if(GameManager.isMultiplayerSkirmish)
		{
			SetCameraTarget(instance._cameraPointLevel);
			
			MultiplayerSkirmishUI.InitializeStatic(InputActionsManager.all);
		}
		else
		{
			// Away from the menu map the last played level loads directly. On the menu map the
			// screen fades to the campaign map.
			if (!GameData.isMenuMap)
				LoadMultiplayerCampaign();
			else
				InvokeTransitionToCampaignMap();
		}
	}
	
	void LoadMultiplayerCampaign()
	{
		ApplySettingsBeforeStart();
		GameManager.LoadLevel(GameData.lastPlayedLevelIndex);
	}

	void InvokeTransitionToCampaignMap()
	{
		// The campaign UI starts with input off while the fader hides the screen, and input comes
		// on only when the fade finishes.
		Action onScreenFaderInactive = () =>
		{
			MultiplayerCampaignUI.InitializeStatic(InputActionsManager.all);
			MultiplayerCampaignUI.SetInputActionsActive(false);
		};
		Action onScreenFaderFinished = () => { MultiplayerCampaignUI.SetInputActionsActive(true); };
			
		ScreenFader.Initialize(null, onScreenFaderInactive, onScreenFaderFinished);
	}
	public static void ApplySettingsBeforeStart()
	{
		// Skins are assigned only from a fresh selection; kept settings reuse the skins assigned
		// earlier.
		if (!GameData.keepMultiplayerSettings)
			GameData.AssignMultiplayerSkins(instance._playerLobbies.Select(i => i.skinsData).ToArray());
		
		// The input managers must survive the scene load into the level.
		InputActionsManager.all.ForEach(p => DontDestroyOnLoad(p));
	}

	public static void SetCameraTarget(Transform point)
	{
		if(!instance)
			return;
		
		// X and Y come from the point, and Z is the fixed offset, so the camera keeps its depth.
		instance._cameraGoalPosition = new Vector3(point.position.x, point.position.y, instance._cameraOffsetZ);
	}

	/// <summary>
	/// _cameraVelocity carries over between frames, and _cameraSmoothTime is roughly the time taken
	/// to reach the goal.
	/// </summary>
	void MoveCamera() => _mainCamera.transform.position = Vector3.SmoothDamp(_mainCamera.transform.position, _cameraGoalPosition,
		ref _cameraVelocity, _cameraSmoothTime);

	void InvokeBackTimoutPopup()
	{
		// No popup opens while one is already up, while the screen fader is active, or outside
		// multiplayer.
		if (_isAlreadyPopup)
			return;
		if (ScreenFader.IsActive)
			return;
		if (!GameManager.isMultiplayer)
			return;
		
		// Opening the popup turns off input for both UIs; each static setter does nothing if its
		// UI has no instance.
		Action onShow = () =>
		{
			_isAlreadyPopup = true;
			
			MultiplayerCampaignUI.SetInputActionsActive(false);
			MultiplayerSkirmishUI.SetInputActionsActive(false);
			AudioManager.PlayUIConfirmClip();
		};
		Action onAccept = () =>
		{
			_isAlreadyPopup = false;
			
			BackToMainMenu();
		};
		Action onDecline = () =>
		{
			_isAlreadyPopup = false;
			MultiplayerCampaignUI.SetInputActionsActive(true);
			MultiplayerSkirmishUI.SetInputActionsActive(true);
		};
		
		TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, onShow, onAccept, onDecline, "warning".Translate(), "back-menu".Translate());
	}

	void BackToMainMenu()
	{
		GameManager.gameMode = GameMode.Single;
		GameManager.MarkMultiplayerInputsToDestroy();
		// Every manager is disabled before the load, so no input reaches the lobby while it
		// unloads.
		InputActionsManager.all.ForEach(i => i.SetInputActionsEnable(false));
		
		LoadingManager.Load(SceneName.MainMenu);
		AudioManager.PlayUIConfirmClip();
	}
}
