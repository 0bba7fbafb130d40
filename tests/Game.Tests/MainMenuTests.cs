/*
 * Drives the main menu through its buttons and the Escape key, and checks game states, screen
 * animator State values, popups, save slots and input handling. Each menu test calls
 * StartMainMenu, which sets up managers, an event system and one player, then builds the scene
 * with BuildScene and runs a frame. BuildScene creates each screen and its parts through Screen
 * and Part, and keeps the buttons and slot labels in fields that the tests click and read.
 * WriteSave puts BinaryFormatter files under dataPath before the menu starts, so the menu finds
 * them at start. Back and Loads turn key presses and scene loading into frame-stepped Engine
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests : GameTest
    {
        /// <summary>
        /// Set by BuildScene; each holds the button stored in the MainMenu field of the matching
        /// name.
        /// </summary>
        private Button _newGame, _loadGame, _options, _multiplayer, _credits, _exit, _steam, _discord;
        /// <summary>
        /// The options screen's controls button, also set in BuildScene.
        /// </summary>
        private Button _controls;
        /// <summary>
        /// Indexed by slot 0 to 3, matching the _profileIndex given to Profile1 to Profile4 and the
        /// Profile1 to Profile4 save folders.
        /// </summary>
        private readonly Button[] _slotButtons = new Button[4];
        private readonly Button[] _resetButtons = new Button[4];
        private readonly TextMeshProUGUI[] _slotLabels = new TextMeshProUGUI[4];

        [Fact]
        public void MenuButtonsOpenTheirScreensAndBackClosesWhateverIsOpen()
        {
            StartMainMenu();
            // Each entry pairs a menu button with the state it should enter and a getter for its
            // screen; the getter is called only after the click because UIPopup.current changes
            // with each popup shown.
            var screens = new (Button button, GameState state, Func<UIBase> screen)[]
            {
                (_newGame, GameState.ProfilesMenu, () => ProfilesMenu.instance),
                (_multiplayer, GameState.MultiplayerSubmenu, () => MultiplayerSubmenu.instance),
                (_options, GameState.Options, () => GameOptions.instance),
                (_credits, GameState.UIPopup, () => UIPopup.current)
            };
            foreach (var (button, state, screen) in screens)
            {
                button.onClick.Invoke();
                Assert.Equal(state, GameManager.currentGameState);
                // An Animator State of 1 marks the screen as shown and 0 as hidden, as the checks
                // after Back show.
                Assert.Equal(1, screen().GetComponent<Animator>().GetInteger("State"));

                Back();

                Assert.Equal(GameState.MainMenu, GameManager.currentGameState);
                Assert.Equal(0, screen().GetComponent<Animator>().GetInteger("State"));
            }
            // StartsWith allows for a suffix on the instantiated name; UIPopup.current still
            // refers to the credits popup after it was closed.
            Assert.StartsWith("Credits", UIPopup.current.name);

            // Controls opens from inside Options, so each Back steps one screen up: Controls to
            // Options, then Options to MainMenu.
            _options.onClick.Invoke();
            _controls.onClick.Invoke();
            Assert.Equal(GameState.Controls, GameManager.currentGameState);
            Back();
            Assert.Equal(GameState.Options, GameManager.currentGameState);
            Back();
            Assert.Equal(GameState.MainMenu, GameManager.currentGameState);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ExitQuitsAndTheStoreAndCommunityButtonsOpenTheirLinks()
        {
            StartMainMenu();
            // Clears the recorded quit flag and URL list so only the clicks below are counted.
            Application.quitRequested = false;
            Application.openedUrls.Clear();

            _steam.onClick.Invoke();
            _discord.onClick.Invoke();
            _exit.onClick.Invoke();

            // URLs are recorded in click order, store link first; exit only sets the quit flag.
            Assert.Equal(new[] { "steam://store/1563870", "https://studio.example/discord/" }, Application.openedUrls);
            Assert.True(Application.quitRequested);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void LoadGameWithOnlyAMultiplayerSaveShowsTheNoProfilesWarning()
        {
            // A save in the MultiplayerCampaign folder does not count as a profile for Load Game.
            WriteSave("MultiplayerCampaign", new ProfileData());
            StartMainMenu();

            _loadGame.onClick.Invoke();

            Assert.Equal(GameState.UIPopup, GameManager.currentGameState);
            Assert.Equal("There are no saved games to load.", UIPopup.message01.text);
            // The profiles screen stays hidden; the warning popup holds the UIPopup state until
            // its button returns to MainMenu.
            Assert.Equal(0, ProfilesMenu.instance.GetComponent<Animator>().GetInteger("State"));
            UIPopup.current.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.Equal(GameState.MainMenu, GameManager.currentGameState);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void NewGameOnAnEmptySlotCreatesItsSaveAndLoadsTheMap()
        {
            StartMainMenu();
            _newGame.onClick.Invoke();
            // Slot index 2 has no save, so its label reads Empty.
            Assert.Equal("Empty", _slotLabels[2].text);

            _slotButtons[2].onClick.Invoke();

            // Index 2 writes to the Profile3 folder and becomes GameData.profileIndex before
            // MenuMap loads.
            Assert.True(File.Exists(Path.Combine(dataPath, "Profile3", "Save.dat")));
            Assert.Equal(2, GameData.profileIndex);
            Assert.True(Loads("MenuMap"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void NewGameOnAUsedSlotOverridesItOnlyAfterYes()
        {
            WriteSave("Profile1", new ProfileData { playTime = 100 });
            StartMainMenu();
            _newGame.onClick.Invoke();

            _slotButtons[0].onClick.Invoke();
            Assert.Equal("This will overwrite your existing save. Continue?", UIPopup.message01.text);
            // Declining keeps the player on the profiles screen and leaves the play time of 100 in
            // place.
            PopupButton(false).onClick.Invoke();
            Assert.Equal(GameState.ProfilesMenu, GameManager.currentGameState);
            Assert.Equal(100, GameData.GetProfileDataWithIndex(0).playTime);

            _slotButtons[0].onClick.Invoke();
            PopupButton(true).onClick.Invoke();

            // Accepting replaces the profile with a new one whose playTime is 0, then loads
            // MenuMap.
            Assert.Equal(0, GameData.GetProfileDataWithIndex(0).playTime);
            Assert.True(Loads("MenuMap"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void LoadGameLoadsAUsedSlotsLastLevelAndIgnoresAnEmptySlot()
        {
            // With isMenuMap false and lastPlayedLevelIndex 1, the slot loads Level02 instead of
            // the map.
            WriteSave("Profile2", new ProfileData { isMenuMap = false, lastPlayedLevelIndex = 1 });
            StartMainMenu();
            _loadGame.onClick.Invoke();
            Assert.Equal(GameState.ProfilesMenu, GameManager.currentGameState);

            // Kept so the empty slot's click can be shown to change nothing, even after 30 frames.
            int profileIndex = GameData.profileIndex;
            _slotButtons[0].onClick.Invoke();
            Engine.RunFrames(30);
            Assert.Equal(GameState.ProfilesMenu, GameManager.currentGameState);
            Assert.Equal(profileIndex, GameData.profileIndex);

            _slotButtons[1].onClick.Invoke();

            Assert.Equal(1, GameData.profileIndex);
            Assert.True(Loads("Level02"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ResetAsksThenDeletesTheSlotAndRefreshesTheSlotsAndTheLoadButton()
        {
            WriteSave("Profile4", new ProfileData());
            StartMainMenu();
            _loadGame.onClick.Invoke();
            // Reset on the empty slot at index 2 opens no popup; the state stays ProfilesMenu.
            _resetButtons[2].onClick.Invoke();
            Assert.Equal(GameState.ProfilesMenu, GameManager.currentGameState);

            _resetButtons[3].onClick.Invoke();
            Assert.Equal("Delete this save? This cannot be undone.", UIPopup.message01.text);
            PopupButton(true).onClick.Invoke();

            // Confirming removes the whole Profile4 folder, relabels the slot Empty and keeps the
            // profiles screen open.
            Assert.False(Directory.Exists(Path.Combine(dataPath, "Profile4")));
            Assert.Equal("Empty", _slotLabels[3].text);
            Assert.Equal(GameState.ProfilesMenu, GameManager.currentGameState);
            Back();
            // With no saves left, Load Game now gives the no-saves warning, so the button reads
            // the slots afresh.
            _loadGame.onClick.Invoke();
            Assert.Equal("There are no saved games to load.", UIPopup.message01.text);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SavesAreReadBackAtStartAndACorruptSaveIsSkipped()
        {
            WriteSave("Profile1", new ProfileData { playTime = 3725 });
            // Profile2 holds text that is not a BinaryFormatter stream; the menu must skip that
            // slot without an exception being recorded.
            Directory.CreateDirectory(Path.Combine(dataPath, "Profile2"));
            File.WriteAllText(Path.Combine(dataPath, "Profile2", "Save.dat"), "not a save");
            StartMainMenu();

            _loadGame.onClick.Invoke();

            // 3725 seconds is 1 hour, 2 minutes and 5 seconds, shown as 01:02:05.
            Assert.Equal("01:02:05", _slotLabels[0].text);
            Assert.Equal("Empty", _slotLabels[1].text);
            Assert.False(GameData.IsProfileExists(1));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AClosedPopupGivesFocusBackToTheMenuAndGoesWhenItsCloseAnimationEnds()
        {
            // The gamepad variant lets the test check popup focus and closing with the East
            // button.
            StartMainMenu(gamepad: true);
            EventSystem.current.SetSelectedGameObject(_credits.gameObject);

            _credits.onClick.Invoke();
            var popup = UIPopup.current;
            // Opening the popup moves selection to its _noButton, the fallbackSelectable that
            // Popup set for the credits prefab.
            Assert.Equal(popup.transform.Find("_noButton").gameObject, EventSystem.current.currentSelectedGameObject);
            // The East button closes the popup, and selection returns to the credits button that
            // was selected before it opened.
            InputSystem.PressAndRelease(Gamepad.current.buttonEast);
            Engine.RunFrame();

            Assert.Equal(_credits.gameObject, EventSystem.current.currentSelectedGameObject);
            // The closed popup stays alive until its animation fires DestroyUI; a destroyed Unity
            // object then converts to false.
            Assert.True(popup);
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            Engine.RunFrame();
            Assert.False(popup);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheTimedPopupClosesItselfWhenItsTimeRunsOutOrOnItsKey()
        {
            StartMainMenu();
            int applied = 0, timedOut = 0;
            // Shown with a 1 second timeout: after 0.5 s nothing has fired and the popup is on;
            // after 1.1 s in total the timeout callback has run once and State is back to 0.
            TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, null, () => applied++, () => timedOut++, "Warning", "Return to the main menu?", 1f);
            var popup = UnityEngine.Object.FindObjectOfType<TimeoutPopup>();
            Engine.RunSeconds(0.5f);
            Assert.Equal(0, timedOut);
            Assert.Equal(1, popup.GetComponent<Animator>().GetInteger("State"));
            Engine.RunSeconds(0.6f);
            Assert.Equal(1, timedOut);
            Assert.Equal(0, popup.GetComponent<Animator>().GetInteger("State"));
            // Completes the close animation so the first popup is gone before the second is shown.
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            Engine.RunFrame();

            // Escape runs the apply callback, and the 3 seconds that follow add no timeout call
            // because that popup has already closed.
            TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, null, () => applied++, () => timedOut++);
            InputSystem.PressKey(Key.Escape);
            Engine.RunFrame();
            Engine.RunSeconds(3f);

            Assert.Equal(1, applied);
            Assert.Equal(1, timedOut);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AHintHiddenAndShownAgainStillFollowsTheInputScheme()
        {
            StartMainMenu();
            // The hint is shown only for the KeyboardMouse scheme, so with the keyboard player its
            // alpha is 1.
            var hint = SceneData.Add<DynamicUIElement>("KeyboardHint");
            SceneData.Set(hint, "_inputTypes", new[] { InputSchemeType.KeyboardMouse });
            Engine.RunFrame();
            Assert.Equal(1f, hint.GetComponent<CanvasGroup>().alpha);
            // Disabling and enabling the hint must keep it following scheme changes, so a press on
            // a newly added gamepad hides it.
            hint.gameObject.SetActive(false);
            hint.gameObject.SetActive(true);

            InputSystem.Press(InputSystem.AddDevice<Gamepad>().buttonSouth);
            Engine.RunFrame();
            Assert.Equal(0f, hint.GetComponent<CanvasGroup>().alpha);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void APlayerWithNeitherMouseNorGamepadStillGetsItsInput()
        {
            // Only a keyboard is added, with no mouse or gamepad; the player still gets a scheme,
            // GenericPad.
            Rigs.Managers();
            InputSystem.AddDevice<Keyboard>();
            Rigs.PlayerInputObject();
            Engine.RunFrame();
            Assert.Equal(InputSchemeType.GenericPad, InputActionsManager.currentScheme);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheFadeRunsItsStepsInOrderWhilePausedAndThenGoes()
        {
            var steps = new List<string>();
            // With timeScale at 0 the fade still advances through Engine.RunSeconds, so it must
            // not rely on scaled time.
            Time.timeScale = 0f;

            ScreenFader.Initialize(() => steps.Add("started"), () => steps.Add("full"), () => steps.Add("ended"));
            // A second Initialize while a fade is running is ignored: its callback never appears
            // in steps.
            ScreenFader.Initialize(() => steps.Add("second"));
            Assert.True(ScreenFader.IsActive);
            // About 0.35 s reaches full cover, calling started and full; another 0.35 s finishes
            // the fade and calls ended.
            Engine.RunSeconds(0.35f);
            Assert.Equal(new[] { "started", "full" }, steps);
            Engine.RunSeconds(0.35f);

            Assert.Equal(new[] { "started", "full", "ended" }, steps);
            Assert.False(ScreenFader.IsActive);
            Assert.Empty(Engine.exceptions);
        }

        private void StartMainMenu(bool gamepad = false)
        {
            Rigs.Managers();
            Rigs.EventSystem();
            // In gamepad mode the device is added before the player object is created; otherwise a
            // keyboard player is used.
            if (gamepad)
            {
                InputSystem.AddDevice<Gamepad>();
                Rigs.PlayerInputObject();
            }
            else
            {
                Rigs.KeyboardPlayer();
            }
            // One frame after the build lets the menu's start-up code, including reading saves,
            // run before the test acts.
            Engine.Build(BuildScene);
            Engine.RunFrame();
        }

        /// <summary>The main menu scene's objects, and the popup prefabs that GameManager hands out.</summary>
        private void BuildScene()
        {
            // Popups built under this inactive holder stay dormant until GameManager hands them
            // out.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            // Popup parts are named after their fields, which is how PopupButton later finds
            // _yesButton and _noButton on the shown popup.
            SceneData.Set(GameManager.instance, "_uiPopupYesNo", Popup(prefabs, "YesNo", "_title", "_message01", "_yesButton", "_noButton"));
            SceneData.Set(GameManager.instance, "_uiPopupYesNo2", Popup(prefabs, "YesNo2", "_title", "_message01", "_message02", "_yesButton", "_noButton"));
            SceneData.Set(GameManager.instance, "_uiPopupNo", Popup(prefabs, "No", "_title", "_message01", "_noButton"));
            SceneData.Set(GameManager.instance, "_creditsPopup", Popup(prefabs, "Credits", "_noButton"));
            var timeout = Screen<TimeoutPopup>("Timeout", prefabs.transform);
            Part<Image>(timeout, "_timeoutImage");
            Part<TextMeshProUGUI>(timeout, "_title");
            Part<TextMeshProUGUI>(timeout, "_message");
            Part<CanvasGroup>(timeout, "_pressToConfirm");
            Part<CanvasGroup>(timeout, "_pressToClose");
            SceneData.Set(GameManager.instance, "_timeoutPopup", timeout.gameObject);

            var rebinding = SceneData.Add<InputRebindingManager>("InputRebindingManager");
            // One gamepad sprite library serves both the Xbox and generic pad fields.
            var padSprites = Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/Gamepad");
            SceneData.Set(rebinding, "_xboxPadSprites", padSprites);
            SceneData.Set(rebinding, "_genericPadSprites", padSprites);
            SceneData.Set(rebinding, "_keyboardActionsSprites", Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/KeyboardLatin"));

            var menu = Screen<MainMenu>("MainMenu");
            _newGame = Part<Button>(menu, "_newGameButton");
            _loadGame = Part<Button>(menu, "_loadGameButton");
            _options = Part<Button>(menu, "_optionsButton");
            _multiplayer = Part<Button>(menu, "_multiplayerButton");
            _credits = Part<Button>(menu, "_creditsButton");
            _exit = Part<Button>(menu, "_exitButton");
            _steam = Part<Button>(menu, "_steamButton");
            _discord = Part<Button>(menu, "_discordButton");
            Part<Animator>(menu, "_frankTorsoAnimator");
            // New Game is the menu's fallbackSelectable.
            SceneData.Set(menu, "fallbackSelectable", _newGame);

            var profiles = Screen<ProfilesMenu>("ProfilesMenu");
            Part<Button>(profiles, "_backButton");
            // Four slots, each a Profile with its _profileIndex, button, reset button and label,
            // kept in the arrays at the same index.
            for (int i = 0; i < 4; i++)
            {
                var slot = SceneData.Add<Profile>("Profile" + (i + 1), profiles.transform);
                SceneData.Set(slot, "_profileIndex", i);
                _slotButtons[i] = Part<Button>(slot, "_profileButton");
                _resetButtons[i] = Part<Button>(slot, "_resetButton");
                _slotLabels[i] = Part<TextMeshProUGUI>(slot, "_profileLabel");
            }

            var multiplayer = Screen<MultiplayerSubmenu>("MultiplayerSubmenu");
            foreach (var field in new[] { "_newCampaignButton", "_loadCampaignButton", "_skirmishButton", "_backButton" })
                Part<Button>(multiplayer, field);

            var options = Screen<GameOptions>("Options");
            foreach (var field in new[] { "_applyButton", "_cancelButton", "_leftResolutionButton", "_rightResolutionButton", "_leftLanguageButton", "_rightLanguageButton" })
                Part<Button>(options, field);
            _controls = Part<Button>(options, "_controlsButton");
            Part<TextMeshProUGUI>(options, "_resolutionText");
            Part<TextMeshProUGUI>(options, "_languageText");
            Part<Toggle>(options, "_fullScreenToggle");
            Part<Toggle>(options, "_cameraShakeToggle");
            foreach (var field in new[] { "_masterVolumeSlider", "_musicVolumeSlider", "_SFXVolumeSlider" })
                Part<Slider>(options, field);
            // The options screen also gets a mixer and keyboard sprite libraries for Latin,
            // Cyrillic and Chinese layouts.
            SceneData.Set(options, "_masterMixer", new AudioMixer());
            SceneData.Set(options, "_latinInputSprites", Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/KeyboardLatin"));
            SceneData.Set(options, "_cyrillicInputSprites", Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/KeyboardCyrillic"));
            SceneData.Set(options, "_chineseInputSprites", Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/KeyboardChinese"));

            Part<Button>(Screen<GameControls>("Controls"), "_backButton");
        }

        /// <summary>
        /// Builds a UIPopup under the holder with a part for each field name. Names ending in
        /// Button become Buttons and each one is also set as fallbackSelectable, so the last button
        /// listed wins: _noButton in the yes/no popups. Other names become TextMeshProUGUI texts.
        /// </summary>
        private static GameObject Popup(GameObject holder, string name, params string[] parts)
        {
            var popup = Screen<UIPopup>(name, holder.transform);
            foreach (var field in parts)
            {
                if (field.EndsWith("Button"))
                    SceneData.Set(popup, "fallbackSelectable", Part<Button>(popup, field));
                else
                    Part<TextMeshProUGUI>(popup, field);
            }
            return popup.gameObject;
        }

        /// <summary>
        /// Every screen gets an Animator because the tests read its State integer to tell shown
        /// from hidden.
        /// </summary>
        private static T Screen<T>(string name, Transform parent = null) where T : Component
        {
            var screen = SceneData.Add<T>(name, parent);
            screen.gameObject.AddComponent<Animator>();
            return screen;
        }

        /// <summary>
        /// Adds a child named after the field and stores it in the owner's field of that name, so
        /// the part can also be found later by transform name.
        /// </summary>
        private static T Part<T>(Component owner, string field) where T : Component
        {
            var part = SceneData.Add<T>(field, owner.transform);
            SceneData.Set(owner, field, part);
            return part;
        }

        /// <summary>
        /// Looks the button up by child name on the popup currently shown, relying on Part naming
        /// children after fields.
        /// </summary>
        private static Button PopupButton(bool yes)
        {
            return UIPopup.current.transform.Find(yes ? "_yesButton" : "_noButton").GetComponent<Button>();
        }

        /// <summary>
        /// Writes Save.dat in dataPath/folder; called before StartMainMenu so the menu reads it at
        /// start.
        /// </summary>
        private void WriteSave(string folder, ProfileData profile)
        {
            Directory.CreateDirectory(Path.Combine(dataPath, folder));
            using (var file = File.Create(Path.Combine(dataPath, folder, "Save.dat")))
                new BinaryFormatter().Serialize(file, profile);
        }

        /// <summary>
        /// Press and release happen on separate frames so the game sees one press and one release
        /// of Escape.
        /// </summary>
        private static void Back()
        {
            InputSystem.PressKey(Key.Escape);
            Engine.RunFrame();
            InputSystem.ReleaseKey(Key.Escape);
            Engine.RunFrame();
        }

        /// <summary>
        /// True once the named scene becomes active within the limit of 300 passed to
        /// Engine.RunUntil.
        /// </summary>
        private static bool Loads(string scene)
        {
            return Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene, 300);
        }
    }
}
