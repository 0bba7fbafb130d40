/*
 * Options screen that edits a working copy of the settings and then commits it. Controls write
 * into Settings.temporary, while Settings.current holds the applied values. SetAndSaveSettings
 * commits a settings object: it applies resolution, mixer volumes and language, saves the settings
 * to PlayerPrefs as JSON and raises onSettingsApply. A resolution change takes effect at once but
 * must be confirmed in a popup within a five-second real-time countdown, or RevertResolution
 * restores the applied size. Cancel reapplies Settings.current and returns to whichever game state
 * was active when the menu opened.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Translatrone;

public class GameOptions : UIBase
{
	public static GameOptions instance { get; private set; }

	[SerializeField] private Button _applyButton;
	[SerializeField] private Button _cancelButton;
	[SerializeField] private Button _leftResolutionButton;
	[SerializeField] private Button _rightResolutionButton;
	[SerializeField] private Button _leftLanguageButton;
	[SerializeField] private Button _rightLanguageButton;
	[SerializeField] private Button _controlsButton;
	[SerializeField] private AudioMixer _masterMixer;
	[SerializeField] private TextMeshProUGUI _resolutionText;
	[SerializeField] private TextMeshProUGUI _languageText;
	[SerializeField] private Toggle _fullScreenToggle;
	[SerializeField] private Toggle _cameraShakeToggle;
	[SerializeField] private Slider _masterVolumeSlider;
	[SerializeField] private Slider _musicVolumeSlider;
	[SerializeField] private Slider _SFXVolumeSlider;
	[SerializeField] private InputSpritesLibrary _latinInputSprites;
	[SerializeField] private InputSpritesLibrary _cyrillicInputSprites;
	[SerializeField] private InputSpritesLibrary _chineseInputSprites;

	/// <summary>
	/// Index into Settings.resolutions for the size shown. The arrow buttons step it, and it is
	/// resynced from the settings when the menu opens and after a revert.
	/// </summary>
	private int _resolutionIndex;
	/// <summary>
	/// Countdown of the resolution confirmation. SetAndSaveSettings and RevertResolution stop it,
	/// so confirming or cancelling ends the timer.
	/// </summary>
	private Coroutine _resolutionCoroutine;
	/// <summary>
	/// Recorded in OpenOptions and restored by ApplyAndCloseOptions, so the menu returns to the
	/// screen that opened it.
	/// </summary>
	private GameState _initialGameState;
	/// <summary>
	/// languageIndex in every settings object indexes this array, so it must be filled before
	/// LoadOptions runs.
	/// </summary>
	private Translatrone.Language[] _availableLanguages;

	/// <summary>
	/// Confirm action of the resolution popup. It commits the temporary settings, which also stops
	/// the countdown, then returns focus to the options screen.
	/// </summary>
	private UnityEngine.Events.UnityAction onApplyResolutionPopup
	{
		get
		{
			return () =>
			{
				SetAndSaveSettings(Settings.temporary);
				GameManager.currentGameState = GameState.Options;
				UIManager.RevertRecentUI(GameManager.currentGameState);
			};
		}
	}

	private UnityEngine.Events.UnityAction onCancelResolutionPopup
	{
		get { return () => RevertResolution(); }
	}

	private const string OptionsKey = "Options";

	public event Action onOptionsLoad;
	public event Action onSettingsApply;

	protected override void VirtualAwake()
	{
		base.VirtualAwake();
		instance = this;
		// Settings is initialised before any listener or LoadOptions touches its static members.
		Settings.Initialize();

		_applyButton.onClick.AddListener(() => ApplySettings());
		// Cancel drops pending edits by reapplying the settings that are already applied.
		_cancelButton.onClick.AddListener(() => ApplyAndCloseOptions(Settings.current));
		_leftResolutionButton.onClick.AddListener(() => SwitchResolution(-1));
		_rightResolutionButton.onClick.AddListener(() => SwitchResolution(1));
		_leftLanguageButton.onClick.AddListener(() => SwitchLanguage(-1));
		_rightLanguageButton.onClick.AddListener(() => SwitchLanguage(1));
		_controlsButton.onClick.AddListener(() => GameControls.OpenControls());

		// The listeners read the control's own state rather than the event argument. Volume
		// changes reach the mixer immediately, before Apply is pressed.
		_fullScreenToggle.onValueChanged.AddListener(a => ToggleFullScreen(_fullScreenToggle.isOn));
		_cameraShakeToggle.onValueChanged.AddListener(a => ToggleCameraShake(_cameraShakeToggle.isOn));
		_masterVolumeSlider.onValueChanged.AddListener(a => SetVolume(Settings.VolumeType.MasterVolume, _masterVolumeSlider.value));
		_musicVolumeSlider.onValueChanged.AddListener(a => SetVolume(Settings.VolumeType.MusicVolume, _musicVolumeSlider.value));
		_SFXVolumeSlider.onValueChanged.AddListener(a => SetVolume(Settings.VolumeType.SFXVolume, _SFXVolumeSlider.value));

		//Load available languages from dictionary.
		_availableLanguages = Translatrone.TranslationsManager.GetAvailableTranslations();

		// Languages are loaded first because SetAndSaveSettings indexes _availableLanguages.
		// onOptionsLoad is raised only after the saved settings have been applied.
		LoadOptions();
		onOptionsLoad?.Invoke();
	}

	protected override void VirtualStart()
	{
		base.VirtualStart();
	}

	private void LoadOptions()
	{
		// Without a saved entry a default Settings is used; otherwise the stored JSON is parsed
		// back into the same type.
		Settings newSettings = PlayerPrefs.HasKey(OptionsKey) ? JsonUtility.FromJson<Settings>(PlayerPrefs.GetString(OptionsKey)) : new Settings();

		int newResolutionIndex;
		// On failure the index that is output is still used as a valid entry in
		// Settings.resolutions.
		if (!Settings.TryGetResolutionIndex(newSettings, out newResolutionIndex))
		{
			//Change settings to one that supports current resolution, because there is no way to change resolution within settings menu.
			newSettings.screenWidth = Settings.resolutions[newResolutionIndex].width;
			newSettings.screenHeight = Settings.resolutions[newResolutionIndex].height;
		}

		//Remember index of current resolution from settings, so we can switch resolution from it
		_resolutionIndex = newResolutionIndex;
		// Committing the loaded settings applies the screen, volumes and language and rewrites the
		// PlayerPrefs entry.
		SetAndSaveSettings(newSettings);
	}

	public static void OpenOptions()
	{
		if (!instance)
			return;

		//Open options using currently applied resolution (switch only can use resolutions)
		int newResolutionIndex;
		if (Settings.TryGetResolutionIndex(Settings.current, out newResolutionIndex))
			instance._resolutionIndex = newResolutionIndex;

		// The previous state is recorded before it is overwritten with Options.
		instance._initialGameState = GameManager.currentGameState;
		// The controls show the applied values.
		instance.ModifyUIElements(Settings.current);
		instance.SetState(State.On);
		GameManager.currentGameState = GameState.Options;
		UIManager.SetCurrentUI(instance);
		UIManager.SelectSelectable();
	}

	public static void CloseOptions()
	{
		if (instance)
			instance.ApplyAndCloseOptions(Settings.current);
	}

	/// <summary>
	/// If the resolution differs, the new size is applied at once and a popup asks whether to keep
	/// it, with the countdown writing into the popup's second message label. Otherwise the
	/// temporary settings are committed and the menu closes.
	/// </summary>
	private void ApplySettings()
	{
		if (Settings.hasResolutionChanged)
		{
			Screen.SetResolution(Settings.temporary.screenWidth, Settings.temporary.screenHeight, Settings.temporary.fullScreen);
			UIPopup.ShowPopup("warning".Translate(), "keep-resolution".Translate(), string.Empty, onApplyResolutionPopup, onCancelResolutionPopup);
			_resolutionCoroutine = StartCoroutine(DecreaseResolutionCounter(UIPopup.message02));
		}
		else
		{
			ApplyAndCloseOptions(Settings.temporary);
		}
	}

	private void SwitchLanguage(int direction)
	{
		// Clamping stops at the ends rather than wrapping. For example, with 3 languages at index
		// 2, pressing right gives 3, which is clamped to 2, so nothing changes and the UI is not
		// redrawn.
		int index = Settings.temporary.languageIndex + direction;
		//Make index available. Last index == count - 1
		index = Mathf.Clamp(index, 0, _availableLanguages.Length - 1);
		if (index != Settings.temporary.languageIndex)
		{
			Settings.temporary.languageIndex = index;
			ModifyUIElements(Settings.temporary);
		}
	}

	private void SwitchResolution(int direction)
	{
		// This is also clamped. For example, with 4 resolutions at index 0, pressing left gives
		// -1, which is clamped to 0, so the temporary size is rewritten with the same entry.
		_resolutionIndex += direction;
		_resolutionIndex = Mathf.Clamp(_resolutionIndex, 0, Settings.resolutions.Length - 1);

		Settings.temporary.screenWidth = Settings.resolutions[_resolutionIndex].width;
		Settings.temporary.screenHeight = Settings.resolutions[_resolutionIndex].height;

		ModifyUIElements(Settings.temporary);
	}

	private void ToggleFullScreen(bool fullScreen)
	{
		Settings.temporary.fullScreen = fullScreen;
	}

	private void ToggleCameraShake(bool cameraShake)
	{
		Settings.temporary.cameraShake = cameraShake;
	}

	/// <summary>
	/// Pushes a settings object into every control. The language label uses the font that is
	/// supplied along with that language's name.
	/// </summary>
	private void ModifyUIElements(Settings settings)
	{
		_resolutionText.text = string.Format("{0} X {1}", settings.screenWidth, settings.screenHeight);
		_fullScreenToggle.isOn = settings.fullScreen;
		_cameraShakeToggle.isOn = settings.cameraShake;
		_masterVolumeSlider.value = settings.volumeMaster;
		_musicVolumeSlider.value = settings.volumeMusic;
		_SFXVolumeSlider.value = settings.volumeSFX;

		Translatrone.OptionsLanguageNameWrapper languageNameWrapper = Translatrone.TranslationsManager.GetLanguageName(_availableLanguages[settings.languageIndex]);
		_languageText.font = languageNameWrapper.font;
		_languageText.text = languageNameWrapper.languageName;
	}

	/// <summary>
	/// Commits the given settings, hides the menu and restores the state recorded in OpenOptions.
	/// </summary>
	private void ApplyAndCloseOptions(Settings settings)
	{
		SetAndSaveSettings(settings);
		instance.SetState(State.Off);

		GameManager.currentGameState = _initialGameState;
		UIManager.RevertRecentUI(GameManager.currentGameState);
	}

	private void SetAndSaveSettings(Settings settings)
	{
		Settings.SetNewSettings(settings);
		Screen.SetResolution(Settings.current.screenWidth, Settings.current.screenHeight, Settings.current.fullScreen);

		// Volumes come from the passed object, and SetVolume also copies each one into
		// Settings.temporary.
		SetVolume(Settings.VolumeType.MasterVolume, settings.volumeMaster);
		SetVolume(Settings.VolumeType.MusicVolume, settings.volumeMusic);
		SetVolume(Settings.VolumeType.SFXVolume, settings.volumeSFX);

		// Saved as indented JSON under OptionsKey, the key LoadOptions reads back.
		PlayerPrefs.SetString(OptionsKey, JsonUtility.ToJson(settings, true));
		Translatrone.TranslationsManager.SetLanguage(_availableLanguages[settings.languageIndex]);
		onSettingsApply?.Invoke();
		// Stopping the countdown here means confirming the popup ends the timer before it can
		// revert.
		this.KillCoroutine(ref _resolutionCoroutine);
	}

	private void SetVolume(Settings.VolumeType volumeType, float value)
	{
		// The mixer parameter name is the enum member's name, so the mixer's exposed parameters
		// must be named MasterVolume, MusicVolume and SFXVolume. The slider value is converted to
		// decibels first.
		_masterMixer.SetFloat(volumeType.ToString(), value.ToDecibels());
		Settings.temporary.SetVolume(volumeType, value);
	}

	private IEnumerator DecreaseResolutionCounter(TextMeshProUGUI label)
	{
		// Shows 5, 4, 3, 2, 1 one real-time second apart, unaffected by Time.timeScale, then shows
		// 0 and reverts.
		for (int seconds = 5; seconds > 0; seconds--)
		{
			label.text = seconds.ToString();
			yield return new WaitForSecondsRealtime(1);
		}

		label.text = 0.ToString();
		RevertResolution();
		_resolutionCoroutine = null;
	}

	/// <summary>
	/// Copies only width, height and full-screen from the applied settings, so other pending edits
	/// such as volumes remain. It then reapplies the screen, resyncs the index, refreshes the
	/// controls, stops the countdown, closes the popup and refocuses Options.
	/// </summary>
	private void RevertResolution()
	{
		Settings.temporary.screenWidth = Settings.current.screenWidth;
		Settings.temporary.screenHeight = Settings.current.screenHeight;
		Settings.temporary.fullScreen = Settings.current.fullScreen;

		Screen.SetResolution(Settings.temporary.screenWidth, Settings.temporary.screenHeight, Settings.temporary.fullScreen);

		int newResolutionIndex;
		if (Settings.TryGetResolutionIndex(Settings.temporary, out newResolutionIndex))
			instance._resolutionIndex = newResolutionIndex;

		ModifyUIElements(Settings.temporary);
		this.KillCoroutine(ref _resolutionCoroutine);
		UIPopup.ClosePopup();
		GameManager.currentGameState = GameState.Options;
		UIManager.RevertRecentUI(GameManager.currentGameState);
	}

	/// <summary>
	/// Chooses the input-icon library from the applied language. Both Chinese variants share one
	/// set, Russian uses the Cyrillic set and every other language the Latin set. An instance must
	/// exist.
	/// </summary>
	public static InputSpritesLibrary GetCurrentKeyboardSprites()
	{
		Translatrone.Language currentLanguage = instance._availableLanguages[Settings.current.languageIndex];
		switch (currentLanguage)
		{
			case Translatrone.Language.ChineseSimplified:
			case Translatrone.Language.ChineseTraditional:
				return instance._chineseInputSprites;
			case Translatrone.Language.Russian:
				return instance._cyrillicInputSprites;
			default:
				return instance._latinInputSprites;
		}
	}
}
