/*
 * Drives the options and controls screens end to end, from a game started at the main menu.
 * StartGame builds the managers, a yes/no popup prefab, the options menu, the controls screen and
 * a translated label. Each widget is created as a child named after the private field it fills,
 * and that field is set by name through SceneData.Set. Tests open the options, change widgets
 * directly or through Click, and then check mixer volumes, Screen, PlayerPrefs, label texts and
 * GameManager.currentGameState. RestartGame rebuilds everything without clearing PlayerPrefs, so a
 * value read after it shows what was saved. Every test ends by checking that Engine.exceptions is
 * empty.
 */
using Example;
using TMPro;
using Translatrone;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OptionsTests : GameTest
    {
        /// <summary>
        /// Replaced by each StartGame, so after RestartGame it refers to the rebuilt menu, not the
        /// first one.
        /// </summary>
        private GameOptions _options;
        private GameControls _controls;
        /// <summary>
        /// A new mixer on each start and the one MixerVolume reads. A volume checked after a
        /// restart must therefore have been applied again from saved settings.
        /// </summary>
        private AudioMixer _mixer;
        /// <summary>
        /// Its text comes from the TranslationField keyed "warning", so it shows which language has
        /// been applied.
        /// </summary>
        private TextMeshProUGUI _warningLabel;

        /// <summary>
        /// A start of the game up to the main menu, with the objects its scene holds for these screens: the options
        /// and controls screens with their widgets, the rebinding manager and a translated label.
        /// </summary>
        private void StartGame()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            // Needs GameManager.instance, so it must come after Rigs.Managers. It is set before
            // Engine.Build, so the popup prefab is already in place when the scene below is built.
            SceneData.Set(GameManager.instance, "_uiPopupYesNo2", PopupPrefab());
            _mixer = new AudioMixer();
            // Everything in this callback becomes the scene Engine.Build sets up. Field names
            // given to SceneData.Set must match the components' private field names exactly, or
            // the widget stays unassigned.
            Engine.Build(() =>
            {
                var rebinding = SceneData.Add<InputRebindingManager>("InputRebindingManager");
                // The Xbox and generic pads share one library, so the gamepad test can compare
                // against Library("Gamepad") whichever pad type is detected.
                SceneData.Set(rebinding, "_xboxPadSprites", Library("Gamepad"));
                SceneData.Set(rebinding, "_genericPadSprites", Library("Gamepad"));
                // The gamepad and language tests both compare shown sprites against this Latin
                // keyboard library.
                SceneData.Set(rebinding, "_keyboardActionsSprites", Library("KeyboardLatin"));

                _options = Menu<GameOptions>("Options");
                // Each button's child object carries the field's own name, which is the name Click
                // later looks up through Transform.Find.
                foreach (string button in new[] { "_applyButton", "_cancelButton", "_leftResolutionButton", "_rightResolutionButton",
                             "_leftLanguageButton", "_rightLanguageButton", "_controlsButton" })
                    SceneData.Set(_options, button, SceneData.Add<Button>(button, _options.transform));
                foreach (string toggle in new[] { "_fullScreenToggle", "_cameraShakeToggle" })
                    SceneData.Set(_options, toggle, SceneData.Add<Toggle>(toggle, _options.transform));
                foreach (string slider in new[] { "_masterVolumeSlider", "_musicVolumeSlider", "_SFXVolumeSlider" })
                    SceneData.Set(_options, slider, SceneData.Add<Slider>(slider, _options.transform));
                // These two texts are named "Resolution" and "Language", not after their fields,
                // and tests look them up by these names.
                SceneData.Set(_options, "_resolutionText", SceneData.Add<TextMeshProUGUI>("Resolution", _options.transform));
                SceneData.Set(_options, "_languageText", SceneData.Add<TextMeshProUGUI>("Language", _options.transform));
                SceneData.Set(_options, "_masterMixer", _mixer);
                // One keyboard library for each script. Which one is shown depends on the chosen
                // language.
                SceneData.Set(_options, "_latinInputSprites", Library("KeyboardLatin"));
                SceneData.Set(_options, "_cyrillicInputSprites", Library("KeyboardCyrillic"));
                SceneData.Set(_options, "_chineseInputSprites", Library("KeyboardChinese"));

                _controls = Menu<GameControls>("Controls");
                SceneData.Set(_controls, "_backButton", SceneData.Add<Button>("Back", _controls.transform));
                // The rebind button is a child of this group, so tests first find "Keyboard" and
                // then the button inside it.
                var keyboardGroup = SceneData.Add<CanvasGroup>("Keyboard", _controls.transform);
                SceneData.Set(_controls, "keyboardGroup", keyboardGroup);
                // The gamepad test checks this group's alpha to see that the pad layout is shown.
                SceneData.Set(_controls, "gamepadGroup", SceneData.Add<CanvasGroup>("Gamepad", _controls.transform));
                // A persistent listener, as an inspector-set event would be. A click calls
                // StartRebinding on the manager with PrimaryAction passed as an int.
                SceneData.Add<Button>("RebindPrimaryAction", keyboardGroup.transform).onClick
                    .AddPersistentListener(rebinding, "StartRebinding", (int)InteractionType.PrimaryAction);

                // Created at the scene root, outside both menus. Its field key "warning" makes it
                // read "Warning" or "Uwaga" depending on the applied language.
                _warningLabel = SceneData.Add<TextMeshProUGUI>("Title");
                SceneData.Set(_warningLabel.gameObject.AddComponent<TranslationField>(), "_fieldKey", "warning");
            });
            // The state is set only after the build, and one frame is then run so the new
            // components start while the game is in the main menu. BackClosesTheOptions expects to
            // return to MainMenu.
            GameManager.currentGameState = GameState.MainMenu;
            Engine.RunFrame();
        }

        /// <summary>The game quits and starts again, with its saved settings kept.</summary>
        private void RestartGame()
        {
            // Order matters: the engine is reset, then input, then the game is started again.
            // PlayerPrefs is not touched, so saved options and rebinds carry into the new start.
            Engine.Reset();
            InputSystem.ResetStandIn();
            StartGame();
        }

        /// <summary>
        /// Every menu gets an Animator because tests read its "State" integer, which is 0 once the
        /// menu is closed.
        /// </summary>
        private static T Menu<T>(string name) where T : UIBase
        {
            var menu = SceneData.Add<T>(name);
            menu.gameObject.AddComponent<Animator>();
            return menu;
        }

        /// <summary>
        /// Tests call this again to compare sprites with Assert.Same, so they rely on the same
        /// loaded asset coming back for the same path.
        /// </summary>
        private static InputSpritesLibrary Library(string name)
        {
            return Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/" + name);
        }

        /// <summary>The two-message yes/no popup prefab; its root is held under an inactive object, as an asset that is not in the scene.</summary>
        private static GameObject PopupPrefab()
        {
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            var popup = SceneData.Add<UIPopup>("PopupYesNo2", assets.transform);
            popup.gameObject.AddComponent<Animator>();
            // Three text fields. message02 is the one tests read for the resolution countdown.
            foreach (string text in new[] { "_title", "_message01", "_message02" })
                SceneData.Set(popup, text, SceneData.Add<TextMeshProUGUI>(text, popup.transform));
            SceneData.Set(popup, "_yesButton", SceneData.Add<Button>("Yes", popup.transform));
            SceneData.Set(popup, "_noButton", SceneData.Add<Button>("No", popup.transform));
            return popup.gameObject;
        }

        /// <summary>
        /// Transform.Find matches a child path by name, so the parent given must be the widget's
        /// own parent. A missing name gives null, and GetComponent on it throws.
        /// </summary>
        private static T Widget<T>(Component parent, string name) where T : Component
        {
            return parent.transform.Find(name).GetComponent<T>();
        }

        /// <summary>
        /// Invokes onClick directly, without the EventSystem, so the button's interactable flag
        /// does not stop the click.
        /// </summary>
        private static void Click(Component parent, string name)
        {
            Widget<Button>(parent, name).onClick.Invoke();
        }

        /// <summary>
        /// The bool that GetFloat returns is ignored, so a missing exposed parameter is not
        /// reported by this helper.
        /// </summary>
        private float MixerVolume(string name)
        {
            _mixer.GetFloat(name, out float value);
            return value;
        }

        [Fact]
        public void AppliedOptionsAreSavedAndAppliedAgainAtTheNextStart()
        {
            StartGame();
            // The starting resolution, kept to show that applying changed it.
            Resolution start = Screen.currentResolution;
            GameOptions.OpenOptions();

            // The mixer follows the slider at once, before Apply. The expected value equals 20
            // times the base-10 log of 0.5.
            Widget<Slider>(_options, "_musicVolumeSlider").value = 0.5f;
            Assert.Equal(-6.0206f, MixerVolume("MusicVolume"), 3);
            // Only the language label changes here. Translated texts change on Apply, as the
            // language test checks.
            Click(_options, "_rightLanguageButton");
            Assert.Equal("Polski", Widget<TextMeshProUGUI>(_options, "Language").text);
            Widget<Toggle>(_options, "_cameraShakeToggle").isOn = false;
            Click(_options, "_rightResolutionButton");
            // Apply switches the resolution at once and opens the keep-or-revert popup, whose
            // countdown starts at "5".
            Click(_options, "_applyButton");

            Assert.Equal(GameState.UIPopup, GameManager.currentGameState);
            Assert.Equal(Widget<TextMeshProUGUI>(_options, "Resolution").text, Screen.width + " X " + Screen.height);
            Assert.NotEqual(start, Screen.currentResolution);
            Assert.Equal("5", UIPopup.message02.text);
            // Choosing Yes keeps the new resolution. Running 6 seconds, past the 5-second
            // countdown, shows that nothing reverts it afterwards.
            Widget<Button>(UIPopup.current, "Yes").onClick.Invoke();
            Resolution chosen = Screen.currentResolution;
            Engine.RunSeconds(6);
            Assert.Equal(chosen, Screen.currentResolution);
            Assert.Equal(GameState.Options, GameManager.currentGameState);

            RestartGame();

            // After the restart, the resolution, the music volume, the Polish label and the camera
            // shake setting all come back from the saved settings.
            Assert.Equal(chosen, Screen.currentResolution);
            Assert.Equal(-6.0206f, MixerVolume("MusicVolume"), 3);
            Assert.Equal("Uwaga", _warningLabel.text);
            Assert.False(Settings.current.cameraShake);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AResolutionNotKeptRevertsWhenItsCountdownEnds()
        {
            StartGame();
            Resolution start = Screen.currentResolution;
            GameOptions.OpenOptions();
            // Any resolution other than the start is enough here, so left is used instead of
            // right.
            Click(_options, "_leftResolutionButton");
            Click(_options, "_applyButton");
            Assert.NotEqual(start, Screen.currentResolution);

            // At 4.5 seconds the countdown reads "1". One more second takes it past its 5-second
            // end.
            Engine.RunSeconds(4.5f);
            Assert.Equal("1", UIPopup.message02.text);
            Engine.RunSeconds(1f);

            Assert.Equal("0", UIPopup.message02.text);
            Assert.Equal(start, Screen.currentResolution);
            // The revert also rewrites the saved "Options", which hold the starting width again.
            Assert.Equal(start.width, JsonUtility.FromJson<Settings>(PlayerPrefs.GetString("Options")).screenWidth);
            // A popup Animator "State" of 0 means the popup has closed.
            Assert.Equal(0, UIPopup.current.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(GameState.Options, GameManager.currentGameState);
            Assert.Equal(start.width + " X " + start.height, Widget<TextMeshProUGUI>(_options, "Resolution").text);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void BackClosesTheOptionsWithoutApplyingThem()
        {
            StartGame();
            GameOptions.OpenOptions();
            // The master volume moves at once, to 20 times the base-10 log of 0.1, which is -20.
            Widget<Slider>(_options, "_masterVolumeSlider").value = 0.1f;
            Assert.Equal(-20f, MixerVolume("MasterVolume"), 3);
            Click(_options, "_rightLanguageButton");
            Widget<Toggle>(_options, "_fullScreenToggle").isOn = false;

            // Cancel undoes the slider, language and full-screen changes. The volume is back to 0
            // dB, and the saved master volume is still 1.
            Click(_options, "_cancelButton");

            Assert.Equal(0f, MixerVolume("MasterVolume"));
            Assert.Equal("Warning", _warningLabel.text);
            Assert.True(Screen.fullScreen);
            Assert.Equal(1f, JsonUtility.FromJson<Settings>(PlayerPrefs.GetString("Options")).volumeMaster);
            Assert.Equal(0, _options.GetComponent<Animator>().GetInteger("State"));
            // Cancel leaves the options for the main menu, where StartGame put the game.
            Assert.Equal(GameState.MainMenu, GameManager.currentGameState);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ARebindWaitsForTheNextKeyAndIsKeptAtTheNextStart()
        {
            StartGame();
            InputSprite shown = null;
            // Keeps the last sprite sent for the primary action, so the test sees what the
            // controls screen would show.
            InputRebindingManager.instance.onSpriteSwap += (type, sprite) => { if (type == InteractionType.PrimaryAction) shown = sprite; };
            GameOptions.OpenOptions();
            Click(_options, "_controlsButton");
            Assert.Equal(GameState.Controls, GameManager.currentGameState);

            // The rebind button sits under the keyboard group, so it is found through "Keyboard".
            Click(_controls.transform.Find("Keyboard"), "RebindPrimaryAction");
            Assert.Equal(GameState.InputRebinding, GameManager.currentGameState);
            // Back is disabled while a rebind waits for its key.
            Assert.False(Widget<Button>(_controls, "Back").interactable);
            // One frame with T pressed is enough to take the binding and enable Back again.
            InputSystem.PressKey(Key.T);
            Engine.RunFrame();

            Assert.True(Widget<Button>(_controls, "Back").interactable);
            Assert.Equal(Key.T, shown.key);
            InputSystem.ReleaseKey(Key.T);
            Engine.RunFrame();
            // The state returns to Controls only after T is released, a frame after the binding
            // itself.
            Assert.Equal(GameState.Controls, GameManager.currentGameState);

            RestartGame();

            // After the restart the primary action is still bound to T, so the rebind was saved
            // and loaded again.
            InputSprite[] sprites = InputRebindingManager.GetCurrentInputSprites(InputActionsManager.instance);
            Assert.Equal(Key.T, sprites.Find(s => s.interactionType == InteractionType.PrimaryAction).key);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ACancelledRebindKeepsTheKeyAndTheRebindingStateUntilEscapeIsReleased()
        {
            StartGame();
            GameOptions.OpenOptions();
            Click(_options, "_controlsButton");
            Click(_controls.transform.Find("Keyboard"), "RebindPrimaryAction");

            // Escape ends the wait for a key without binding it.
            InputSystem.PressKey(Key.Escape);
            Engine.RunFrame();

            Assert.True(Widget<Button>(_controls, "Back").interactable);
            // As with a taken key, the rebinding state lasts until Escape is released.
            Assert.Equal(GameState.InputRebinding, GameManager.currentGameState);
            InputSystem.ReleaseKey(Key.Escape);
            Engine.RunFrame();
            Assert.Equal(GameState.Controls, GameManager.currentGameState);
            InputSprite[] sprites = InputRebindingManager.GetCurrentInputSprites(InputActionsManager.instance);
            // E is the primary action's binding before any rebind, and it is kept. Nothing is
            // saved under InputRebindsKey.
            Assert.Equal(Key.E, sprites.Find(s => s.interactionType == InteractionType.PrimaryAction).key);
            Assert.False(PlayerPrefs.HasKey(GameControls.InputRebindsKey));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SwitchingTheLanguageInTheOptionsChangesFieldsTextsAndKeySpritesAtOnce()
        {
            StartGame();
            InputSprite shown = null;
            InputRebindingManager.instance.onSpriteSwap += (type, sprite) => { if (type == InteractionType.PrimaryAction) shown = sprite; };
            GameOptions.OpenOptions();
            // Choosing a language only changes its label. The warning text stays English until
            // Apply.
            Click(_options, "_rightLanguageButton");
            Assert.Equal("Warning", _warningLabel.text);

            Click(_options, "_applyButton");

            // After Apply, the scene's TranslationField and direct Translate calls both give
            // Polish.
            Assert.Equal("Uwaga", _warningLabel.text);
            Assert.Equal("Wrócić do menu głównego?", "back-menu".Translate());
            // Polish uses the Latin keyboard sprites, so Apply sends the primary action's Latin
            // sprite through onSpriteSwap.
            Assert.Same(Library("KeyboardLatin").inputSprites[0].sprite, shown.sprite);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SwitchingToAGamepadCancelsARebindAndShowsThePadSprites()
        {
            StartGame();
            InputSprite shown = null;
            InputRebindingManager.instance.onSpriteSwap += (type, sprite) => { if (type == InteractionType.PrimaryAction) shown = sprite; };
            GameOptions.OpenOptions();
            Click(_options, "_controlsButton");
            Click(_controls.transform.Find("Keyboard"), "RebindPrimaryAction");

            // A newly added gamepad's south button is pressed while the keyboard rebind waits.
            InputSystem.Press(InputSystem.AddDevice<Gamepad>().buttonSouth);
            Engine.RunFrame();

            // The pad press ends the keyboard rebind without saving it and switches the shown
            // sprites and the visible group to the gamepad.
            Assert.Same(Library("Gamepad").inputSprites[0].sprite, shown.sprite);
            Assert.True(Widget<Button>(_controls, "Back").interactable);
            Assert.Equal(1f, _controls.transform.Find("Gamepad").GetComponent<CanvasGroup>().alpha);
            Assert.False(PlayerPrefs.HasKey(GameControls.InputRebindsKey));
            Assert.Empty(Engine.exceptions);
        }
    }
}
