/*
 * Lets players pick a skirmish level and difficulty in the lobby. Awake sets the static instance
 * and switches to the skirmish save profile. Start works out the allowed range of level indexes
 * from the build type. Initialize, reached through InitializeStatic from the lobby, binds six
 * buttons, restores the saved difficulty and level, and refreshes the preview and whether loading
 * is possible. Arrow buttons step the level or difficulty within clamped bounds. New Game and Load
 * apply the lobby settings and load the level, but Load without saved progress shows a warning
 * popup instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Translatrone;

public class MultiplayerSkirmishUI : MultiplayerUIBase
{
	static MultiplayerSkirmishUI _instance;
	
	[SerializeField]
	Image _levelImage;
	[SerializeField]
	Image _difficultyImage;
	[SerializeField]
	Sprite[] _difficultySprites;
	[SerializeField]
	TextMeshProUGUI _difficultyText;
	[SerializeField]
	MultiplayerButton _leftLevelButton;
	[SerializeField]
	MultiplayerButton _rightLevelButton;
	[SerializeField]
	MultiplayerButton _leftDifficultyButton;
	[SerializeField]
	MultiplayerButton _rightDifficultyButton;
	[SerializeField]
	MultiplayerButton _newGameButton;
	[SerializeField]
	MultiplayerButton _loadGameButton;

	int _levelIndex;
	int _levelIndexOffset;
	int _levelsCount;
	int _difficultyIndex;
	bool _isLoadWarningPopup;
	bool _isLoadButtonInteractable;

	UnityAction rightLevelButtonAction => () => SwitchLevel(1);
	UnityAction leftLevelButtonAction => () => SwitchLevel(-1);
	UnityAction rightDifficultyButtonAction => () => SwitchDifficultyLevel(1);
	UnityAction leftDifficultyButtonAction => () => SwitchDifficultyLevel(-1);
	UnityAction newGameButtonAction => () => ApplySettingsAndStart(true);
	UnityAction loadGameButtonAction => () => ApplySettingsAndStart(false);

	public static bool isLoadWarningPopup => _instance ? _instance._isLoadWarningPopup : false;

	protected override void Awake()
	{
		base.Awake();
		
		_instance = this;
		GameData.profileIndex = GameData.MultiplayerSkirmishProfile;
	}
	
	protected override void Start()
	{
		base.Start();
		
		// The prologue check runs last, so its offset and count win if the demo flag is also set.
		_levelIndexOffset = 50;
		
		if(GameManager.isDemo)
			_levelIndexOffset = 200;
		
		if(GameManager.isPrologue)
			_levelIndexOffset = 300;

		_levelsCount = GameManager.multiplayerSkirmishLevelsCount;
		
		if(GameManager.isDemo)
			_levelsCount = GameManager.demoSkirmishLevelsCount;
		
		if(GameManager.isPrologue)
			_levelsCount = GameManager.prologueSkirmishLevelsCount;
	}

	public static void InitializeStatic(params InputActionsManager[] inputActionsManagers)
	{
		if(_instance)
			_instance.Initialize(inputActionsManagers);
	}
	public static void SetInputActionsActive(bool active)
	{
		if(_instance)
			_instance.SetInputEventsActive(active);
	}

	public override void Initialize(params InputActionsManager[] inputActionsManagers)
	{
		base.Initialize(inputActionsManagers);
		
		_leftLevelButton.Initialize(leftLevelButtonAction);
		_rightLevelButton.Initialize(rightLevelButtonAction);
		_leftDifficultyButton.Initialize(leftDifficultyButtonAction);
		_rightDifficultyButton.Initialize(rightDifficultyButtonAction);
		_newGameButton.Initialize(newGameButtonAction);
		_loadGameButton.Initialize(loadGameButtonAction);
		
		// The saved difficulty and last played level set the starting selection.
		_difficultyIndex = (int)GameData.difficulty;
		_levelIndex = GameData.lastPlayedLevelIndex;
		
		// An index of -1 means no level has been played yet, so the first level of the range is
		// used.
		if(GameData.lastPlayedLevelIndex == -1)
		{
			_levelIndex = 50;
			
			if(GameManager.isDemo)
				_levelIndex = 200;
		
			if(GameManager.isPrologue)
				_levelIndex = 300;
		}
		
		SetDifficultyDependencies();
		SelectButton(_leftLevelButton);
		SetLevelDependencies();
	}
	
	void SwitchLevel(int direction)
	{
		int index = _levelIndex;
		
		index += direction;
		// Clamped to the range [offset, offset + count - 1]. For example, with offset 50 and count
		// 10, pressing right at 59 stays at 59 and nothing refreshes.
		index = Mathf.Clamp(index, _levelIndexOffset, _levelIndexOffset + _levelsCount - 1);
		
		if(index != _levelIndex)
		{
			_levelIndex = index;
			SetLevelDependencies();
		}
	}
	void SetLevelDependencies()
	{
		// The current level config changes here, so IsLoadEnabled reads the waves of the level
		// being shown.
		GameManager.SetCurrentLevelConfig(_levelIndex);
		
		_levelImage.overrideSprite = GameManager.currentLevelConfig.multiplierLobbySprite;
		_isLoadButtonInteractable = IsLoadEnabled();
	}

	void SwitchDifficultyLevel(int direction)
	{
		int index = _difficultyIndex;
		
		_difficultyIndex += direction;
		// Difficulty stays between 0 and the last entry of GameManager.difficultyLevels, and the
		// index also picks the sprite in _difficultySprites.
		_difficultyIndex = Mathf.Clamp(_difficultyIndex, 0, GameManager.difficultyLevels.Length - 1);
		
		if(_difficultyIndex != index)
		{
			SetDifficultyDependencies();
			// The profile is saved only when the difficulty actually changed.
			GameData.SaveCurrentProfile();
		}
	}
	void SetDifficultyDependencies()
	{
		_difficultyImage.overrideSprite = _difficultySprites[_difficultyIndex];
		// The enum name is used as the translation key.
		_difficultyText.text = ((DifficultyType)_difficultyIndex).ToString().Translate();
        
        GameData.SetDifficulty(_difficultyIndex);
	}

	void ApplySettingsAndStart(bool isNewGame)
	{
		// Load with no usable save shows a warning instead of starting.
		if(!isNewGame && !_isLoadButtonInteractable)
		{
			void OnShow()
			{
				// Setting MultiplayerLobby.isAlreadyPopup keeps the lobby's back popup from
				// opening over this one.
				MultiplayerLobby.isAlreadyPopup = true;
				_isLoadWarningPopup = true;
				
				SetInputActionsActive(false);
				AudioManager.PlayUIConfirmClip();
			}
			void OnAccept()
			{
				MultiplayerLobby.isAlreadyPopup = false;
				_isLoadWarningPopup = false;
				
				SetInputActionsActive(true);
				AudioManager.PlayUIConfirmClip();
			}
			void OnDecline()
			{
				MultiplayerLobby.isAlreadyPopup = false;
				_isLoadWarningPopup = false;
				SetInputActionsActive(true);
			}
		
			TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, OnShow, OnAccept, OnDecline, "warning".Translate(), "no-saves".Translate(), 0, false);
		}
		else
		{
			DeselectButton();
			// New Game marks a restart, while Load leaves the flag false so the level starts from
			// saved progress.
			GameData.isLevelRestart = isNewGame;
			
			MultiplayerLobby.ApplySettingsBeforeStart();
			GameManager.LoadLevel(_levelIndex);
		}
	}

	/// <summary>
	/// True only when some waves are done but not all of them. For example, with 5 waves a
	/// waveIndex of 3 gives true, and 0 or 5 give false.
	/// </summary>
	public static bool IsLoadEnabled() => GameData.waveIndex != 0 && GameManager.currentLevelConfig.enemyWaves.Length
	                                                              != GameData.waveIndex;
}
