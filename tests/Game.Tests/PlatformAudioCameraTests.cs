/*
 * Tests the game's platform reporting, edition selection, audio and cameras. Each test builds a
 * small scene through SceneData and the rigs at the bottom of the class, drives frames with
 * Engine, then checks Steam's recorded calls, scene objects and transforms. Most tests end by
 * asserting that Engine.exceptions is empty, so an exception recorded there fails them. The build
 * edition and the achievements platform are process-wide statics: each test instance captures them
 * when it is constructed and Dispose writes them back, so a change made in one test does not leak
 * into the next. The rigs wire private serialized fields by their string names, so renaming such a
 * field in a component breaks the matching string here.
 */
using System;
using System.Linq;
using System.Reflection;
using Example;
using LORBEVEL;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Platform achievements and stats, the build editions, audio and the cameras.</summary>
    public class PlatformAudioCameraTests : GameTest
    {
        /// <summary>
        /// Reflection handle on BuildSettings' static non-public BuildType property. The tests both
        /// read it (to save the edition) and write it (through SetEdition); a null from GetProperty
        /// would make every use below throw.
        /// </summary>
        private static readonly PropertyInfo BuildTypeProperty =
            typeof(BuildSettings).GetProperty("BuildType", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Captured once per test instance, before the test body runs, so Dispose can restore
        /// exactly what was there before.
        /// </summary>
        private readonly object _edition = BuildTypeProperty.GetValue(null);
        private readonly AchievementsBuildPlatform _platform = BuildSettings.AchievementsPlatform;

        /// <summary>
        /// Restores both statics before base.Dispose, so they are back in place even though this
        /// test changed them and before the base teardown runs.
        /// </summary>
        public override void Dispose()
        {
            // The edition is process-wide, read once from the build data: put it back as it was.
            BuildTypeProperty.SetValue(null, _edition);
            BuildSettings.AchievementsPlatform = _platform;
            base.Dispose();
        }

        /// <summary>Sets the edition through BuildSettings' own (internal) setter, as the build tool does.</summary>
        private static void SetEdition(string edition) =>
            BuildTypeProperty.SetValue(null, Enum.Parse(BuildTypeProperty.PropertyType, edition));

        // ------------------------------------------------------------------------ platform

        [Fact]
        public void AchievementsAndStatsReachSteamInTheFullEditionInSinglePlayerAndResetClearsThem()
        {
            // Managers are needed before any SteamAchievementsManager call, since reporting
            // depends on the game mode and the edition they hold.
            Rigs.Managers();
            // Each tower's BUILD_* achievement comes from its shipped building config, as BuildingSite reports it.
            var towerAchievements = Resources.LoadAll<BuildingConfigObject>("BuildingConfigs")
                .Select(b => b.buildingConfig.achievementType).Where(a => a != AchievementType.NULL).ToArray();

            // NULL is passed along with the real achievements; the sorted list asserted below has
            // no NULL entry, so that call stores nothing.
            foreach (var achievement in towerAchievements.Concat(new[] { AchievementType.FIRST_WAVE, AchievementType.KILL_BOSS00,
                AchievementType.UPGRADE_TOWER, AchievementType.BUY_UPGRADE, AchievementType.NULL }))
                SteamAchievementsManager.SetAchievement(achievement);
            // Stats accumulate: two calls of +1 give the 2 asserted for KILLED_MONSTERS_STAT.
            SteamAchievementsManager.ModifyStat(StatType.KILLED_MONSTERS_STAT, 1);
            SteamAchievementsManager.ModifyStat(StatType.KILLED_MONSTERS_STAT, 1);
            SteamAchievementsManager.ModifyStat(StatType.BUILT_TOWERS_STAT, 1);

            // The shipped configs are expected to carry exactly six tower achievements; adding or
            // removing a tower config changes both this count and the list below.
            Assert.Equal(6, towerAchievements.Length);
            // Compared after sorting, so the order in which the achievements were set does not
            // matter.
            Assert.Equal(new[] { "BUILD_BOOMER", "BUILD_DRAGON", "BUILD_HAMMER", "BUILD_PRICKER", "BUILD_SPITTER", "BUILD_TESLA",
                "BUY_UPGRADE", "FIRST_WAVE", "KILL_BOSS00", "UPGRADE_TOWER" }, SteamUserStats.storedAchievements.OrderBy(a => a));
            Assert.Equal(2, SteamUserStats.storedStats["KILLED_MONSTERS_STAT"]);
            Assert.Equal(1, SteamUserStats.storedStats["BUILT_TOWERS_STAT"]);

            // Reset clears every stored achievement and sets existing stats back to zero rather
            // than removing their keys, which is why the stat is still indexed below.
            SteamAchievementsManager.ResetAllStats();

            Assert.Empty(SteamUserStats.storedAchievements);
            Assert.Equal(0, SteamUserStats.storedStats["KILLED_MONSTERS_STAT"]);
            Assert.Empty(Engine.exceptions);
        }

        /// <summary>
        /// Both the Demo edition and multiplayer must suppress reporting, while single player in
        /// the Full edition must still report.
        /// </summary>
        [Fact]
        public void NothingIsReportedInTheDemoEditionNorInMultiplayer()
        {
            Rigs.Managers();

            SetEdition("Demo");
            SteamAchievementsManager.SetAchievement(AchievementType.FIRST_WAVE);
            SteamAchievementsManager.ModifyStat(StatType.KILLED_MONSTERS_STAT);
            // Back to Full before the multiplayer check, so only the game mode can explain why
            // nothing is stored.
            SetEdition("Full");
            GameManager.gameMode = GameMode.MultiplayerSkirmish;
            SteamAchievementsManager.SetAchievement(AchievementType.FIRST_WAVE);
            SteamAchievementsManager.ModifyStat(StatType.KILLED_MONSTERS_STAT);

            // storeCount covers every call above, so neither the Demo edition nor multiplayer
            // reached Steam even once.
            Assert.Equal(0, SteamUserStats.storeCount);
            // Switching back to single player shows that the earlier silence came from the mode
            // and not from a broken rig.
            GameManager.gameMode = GameMode.Single;
            SteamAchievementsManager.SetAchievement(AchievementType.FIRST_WAVE);
            Assert.Equal(new[] { "FIRST_WAVE" }, SteamUserStats.storedAchievements);
        }

        [Fact]
        public void OpeningTheSteamOverlayDuringPlayPausesTheGame()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            var player = Rigs.KeyboardPlayer();
            SinglePlayerGameMenu menu = null;
            // The pause menu must exist and have run a frame before the overlay callback arrives,
            // or there would be nothing to open.
            Engine.Build(() => menu = PauseMenu());
            Engine.RunFrame();
            // m_bActive = 1 is Steam's flag for the overlay being shown.
            var overlayOpened = new GameOverlayActivated_t { m_bActive = 1 };

            // In a menu the overlay changes nothing.
            GameManager.currentGameState = GameState.MainMenu;
            // Posted while in the main menu, the callback must leave the state alone; only play is
            // paused.
            SteamAPI.Post(overlayOpened);
            Engine.RunFrame();
            Assert.Equal(GameState.MainMenu, GameManager.currentGameState);

            // As the level's start leaves it: playing, the player's actions on, combat music.
            player.SwitchInputActionMap();
            // The state is set by hand, after switching the action map and starting combat music,
            // to stand in for a running level.
            GameManager.currentGameState = GameState.Play;
            MusicPlayer.PlayMusic(MusicPlayer.Type.Combat);
            SteamAPI.Post(overlayOpened);
            Engine.RunFrame();

            // One callback does all of this: the game menu state, time stopped, the menu
            // animator's State set to 1, menu music, and the player's input on the Menu map.
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, menu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(MusicPlayer.Type.Menu, MusicPlayer.CurrentType);
            Assert.Equal("Menu", player.playerInput.currentActionMap.name);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ElementsOfAnotherPlatformAreHidden()
        {
            // The build targets Steam, so only elements whose platform field is Steam stay active.
            BuildSettings.AchievementsPlatform = AchievementsBuildPlatform.Steam;
            DynamicPlatformElement steam = null, gog = null;
            Engine.Build(() =>
            {
                steam = SceneData.Set(SceneData.Add<DynamicPlatformElement>("SteamLink"), "platform", Platform.Steam);
                gog = SceneData.Set(SceneData.Add<DynamicPlatformElement>("GogLink"), "platform", Platform.GOG);
            });

            // One frame lets each element compare its platform with the build's and hide itself if
            // they differ.
            Engine.RunFrame();

            Assert.True(steam.gameObject.activeSelf);
            Assert.False(gog.gameObject.activeSelf);
        }

        // ------------------------------------------------------------------------ editions

        [Theory]
        [InlineData("Full", "Level01", 0)]
        [InlineData("Demo", "Level01", 150)]
        [InlineData("Prologue", "Prologue01", 250)]
        public void EachEditionPicksItsLevelsMainMenuAndMap(string edition, string scene, int levelIndex)
        {
            // The game starts in a level scene: the edition's level set gives its config.
            SetEdition(edition);
            // The first scene is a level; FirstScene.BuildManagers creates the managers when it
            // boots. Example: "Prologue" boots Prologue01, and the asserts below expect level
            // index 250.
            SceneManager.RegisterScene(scene, FirstScene.BuildManagers);
            Engine.Boot(scene);
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            GameData.CreateProfile(0);
            MenuMap map = null;
            Engine.Build(() =>
            {
                var mainMenu = SceneData.Add<DynamicMainMenu>("DynamicMainMenu");
                // Each edition's prefab goes into its field by lowercased name; for "Demo" that is
                // _demoMenuPrefab, holding an object named DemoMenu.
                foreach (var e in new[] { "Full", "Demo", "Prologue" })
                    SceneData.Set(mainMenu, "_" + e.ToLower() + "MenuPrefab", new GameObject(e + "Menu"));
                map = MenuMapRig();
            });

            // The edition alone selects the level config: Full gives index 0, Demo 150 and
            // Prologue 250, for the scene that was booted.
            Assert.Equal(levelIndex, GameManager.currentLevelConfig.levelIndex);
            Assert.Equal(scene, GameManager.currentLevelConfig.sceneName);
            Assert.NotNull(GameObject.Find(edition + "Menu(Clone)"));
            // Exactly one object ending in "Menu(Clone)" exists, so the main menu instantiated
            // only the current edition's prefab.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.EndsWith("Menu(Clone)"));
            // Of the three world maps that MenuMapRig builds, only the one named after the edition
            // may be active.
            Assert.Equal(new[] { edition + "Map" }, new[] { "Full", "Demo", "Prologue" }
                .Select(e => map.transform.Find(e + "Map")).Where(m => m.gameObject.activeSelf).Select(m => m.name));
            // FullCanvas is active only in the Full edition; the Demo canvas is not checked here.
            Assert.Equal(edition == "Full", map.transform.Find("FullCanvas").gameObject.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------------ audio

        [Fact]
        public void SoundsPlayOnPooledSourcesThatAreReleasedWhenDone()
        {
            var sfx = new AudioMixerGroup();
            // A clip a quarter of a second long, so the half second run below is enough for every
            // pooled source to finish.
            var clip = new AudioClip { length = 0.25f };
            Engine.Build(() => AudioManagerRig(sfx, clip));
            MultiplayerButton button = null;
            Engine.Build(() =>
            {
                button = SceneData.Add<MultiplayerButton>("Button");
                SceneData.Add<Transform>("Normal", button.transform);
                SceneData.Add<Transform>("Selected", button.transform);
            });
            // A source the test owns, standing in for a walking character's feet; PlayStepClip
            // plays on it instead of on a pooled source.
            var feet = SceneData.Add<AudioSource>("Feet");
            bool clicked = false;
            // Initialize takes the action that InvokeAction runs, which is what sets clicked.
            button.Initialize(() => clicked = true);

            button.SetHighlight(true);
            button.InvokeAction();
            AudioManager.PlayCharacterClip(CharacterType.Female, CharacterClipType.Confirm, new Vector3(5, 0, 0));
            AudioManager.PlayMonsterClip(MonsterClipType.Death, new Vector3(0, 0, 5));
            AudioManager.PlayStepClip(feet);

            Assert.True(clicked);
            var playing = AudioSourceHolder.all.Select(h => h.audioSource).ToArray();
            // Five sources: the walker's own plus four pooled ones for the button's highlight and
            // confirm and the two AudioManager calls.
            Assert.Equal(5, playing.Length);
            // Every source plays the single rig clip through the SFX group, since AudioManagerRig
            // puts that clip in every clip list.
            Assert.All(playing, s => Assert.True(s.isPlaying && s.clip == clip && s.outputAudioMixerGroup == sfx));
            // The step pitch only has to lie within 0.9 to 1.1, so any value in that range passes.
            Assert.InRange(feet.pitch, 0.9f, 1.1f);

            // Twice the clip length, so each pooled source has finished and been released.
            Engine.RunSeconds(0.5f);

            // The pooled sources are gone; the walker's own source stays.
            Assert.Equal(new[] { feet }, AudioSourceHolder.all.Select(h => h.audioSource));
            // Only the feet's holder is left, so the released pooled objects are gone from the
            // scene and not just from the list.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSourceHolder>());
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void MusicFollowsTheSceneAndKeepsPlayingWhenTheSameTypeIsAskedAgain()
        {
            Rigs.Managers();
            // The music player's sources in hierarchy order; the volume arrays below are indexed
            // in this order.
            var music = UnityEngine.Object.FindObjectOfType<MusicPlayer>().GetComponentsInChildren<AudioSource>();
            SceneManager.RegisterScene("MenuMap", () => { });

            SceneManager.LoadScene("MenuMap");
            // Four seconds is enough for the crossfade to settle; volumes are rounded to two
            // places so small fade remainders still match.
            Engine.RunSeconds(4f);
            Assert.Equal(MusicPlayer.Type.Menu, MusicPlayer.CurrentType);
            Assert.Equal(new[] { 1f, 0f, 0f }, music.Select(s => (float)Math.Round(s.volume, 2)));

            // The level's wave loop asks for gameplay music at each wave break.
            MusicPlayer.PlayMusic(MusicPlayer.Type.Gameplay);
            Engine.RunSeconds(4f);
            // Asking again for the type that is already playing must not restart the fade: one
            // frame later the second source is still at full volume.
            MusicPlayer.PlayMusic(MusicPlayer.Type.Gameplay);
            Engine.RunFrame();

            Assert.Equal(new[] { 0f, 1f, 0f }, music.Select(s => (float)Math.Round(s.volume, 2)));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void VolumesFromTheOptionsReachTheMixerAndBackUndoesThem()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            GameOptions options = null;
            Engine.Build(() => options = OptionsRig());
            var mixer = new AudioMixer();
            // Swaps in a fresh mixer after OptionsRig, so the test reads the very mixer the
            // options write to.
            SceneData.Set(options, "_masterMixer", mixer);
            // The options must be open before the slider changes, so Close can undo them.
            GameOptions.OpenOptions();

            ((Slider)SceneData.Get<object>(options, "_musicVolumeSlider")).value = 0.5f;
            mixer.GetFloat("MusicVolume", out float music);
            // -6.02 is 20·log10(0.5): a slider at 0.5 is written to the mixer in decibels.
            Assert.Equal(-6.02f, music, 2);

            // Closing without apply puts the mixer back at 0 dB and leaves the saved music volume
            // at 1.
            GameOptions.CloseOptions();
            mixer.GetFloat("MusicVolume", out music);
            Assert.Equal(0f, music);
            Assert.Equal(1f, Settings.current.volumeMusic);
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------------ cameras

        [Fact]
        public void TheLevelCameraFollowsItsTargetWithinTheLevelBoundaries()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            var target = new GameObject("Player").transform;
            target.position = new Vector3(5, 0, 5);
            StrategyCamera camera = null;
            Engine.Build(() => camera = LevelCameraRig());
            Engine.RunFrame();

            // Assigning a target snaps the camera to it at once, with no smoothing frame in
            // between.
            StrategyCamera.AssignTarget(target);
            Assert.Equal(new Vector3(5, 0, 5), camera.transform.position);

            // Outside the boundary on x (35 > 20) but inside on z: after three seconds x is held
            // at the edge, 20, while z reaches -8.
            target.position = new Vector3(35, 0, -8);
            Engine.RunSeconds(3f);

            // The default boundaries span -20..20 on x and z.
            Assert.Equal(20f, camera.transform.position.x, 3);
            Assert.Equal(-8f, camera.transform.position.z, 2);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheLevelCameraZoomsInStepsFromTheMouseWheelAndStepsBackFromTheFarthest()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            var player = Rigs.KeyboardPlayer();
            player.SwitchInputActionMap();
            GameManager.currentGameState = GameState.Play;
            StrategyCamera camera = null;
            Engine.Build(() => camera = LevelCameraRig());
            Engine.RunFrame();
            var holder = camera.transform.Find("Rig/Holder");
            var config = Resources.Load<CameraConfig>("Configs/CameraConfig");
            // The camera starts at the middle of the three zoom steps in CameraConfig; the
            // holder's local z is the negated cameraZPosition of that step.
            Assert.Equal(-config.cameraZooms[1].cameraZPosition, holder.localPosition.z, 2);

            // Two turns toward the screen: the first reaches the nearest step, the second stays at the limit.
            for (int i = 0; i < 2; i++)
            {
                // Each wheel notch is set and given two frames to be read; positive y zooms toward
                // the screen.
                InputSystem.SetValue(Mouse.current.scroll, new Vector2(0, 120));
                Engine.RunFrames(2);
            }
            // isZoomUpdate stays true while the holder moves between steps and goes false once it
            // arrives.
            Assert.True(camera.isZoomUpdate);
            Engine.RunSeconds(1f);
            Assert.False(camera.isZoomUpdate);
            Assert.Equal(-config.cameraZooms[0].cameraZPosition, holder.localPosition.z, 2);
            // Each zoom step also sets the rig's tilt, read here as the Rig transform's local x
            // angle.
            Assert.Equal(config.cameraZooms[0].rigXRotation, holder.parent.localEulerAngles.x, 1);

            // Out to the farthest step, which goes back one step by itself after two seconds.
            for (int i = 0; i < 2; i++)
            {
                // Two notches outward: step 0 to 1, then 1 to 2, the farthest.
                InputSystem.SetValue(Mouse.current.scroll, new Vector2(0, -120));
                Engine.RunFrames(2);
            }
            Engine.RunSeconds(1f);
            Assert.Equal(-config.cameraZooms[2].cameraZPosition, holder.localPosition.z, 2);
            Engine.RunSeconds(2f);
            // Two seconds after settling at step 2, the camera has returned to step 1 without any
            // input.
            Assert.Equal(-config.cameraZooms[1].cameraZPosition, holder.localPosition.z, 2);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheLevelCameraShakesOnNearbyHitsOnlyWithTheCameraShakeOption()
        {
            Rigs.Managers();
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            GameOptions options = null;
            StrategyCamera camera = null;
            Engine.Build(() =>
            {
                options = OptionsRig();
                camera = LevelCameraRig();
            });
            Engine.RunFrame();
            var lens = camera.transform.Find("Rig/Holder/WorldCamera");

            // A hit 40 units away does not move the lens, while one 3 units away does, so the
            // cutoff lies somewhere between those distances.
            StrategyCamera.ShakeCamera(1f, new Vector3(40, 0, 0));
            Engine.RunFrames(5);
            Assert.Equal(Vector3.zero, lens.localPosition);

            StrategyCamera.ShakeCamera(1f, new Vector3(3, 0, 0));
            Engine.RunFrames(5);
            Assert.NotEqual(Vector3.zero, lens.localPosition);
            // The shake dies out and the lens returns exactly to zero within two seconds.
            Engine.RunSeconds(2f);
            Assert.Equal(Vector3.zero, lens.localPosition);

            // The toggle only takes effect through the apply button, which is why both steps are
            // done inside open options.
            GameOptions.OpenOptions();
            ((Toggle)SceneData.Get<object>(options, "_cameraShakeToggle")).isOn = false;
            ((Button)SceneData.Get<object>(options, "_applyButton")).onClick.Invoke();
            // Called with no position; with the option off, the lens must stay still.
            StrategyCamera.ShakeCamera(1f);
            Engine.RunFrames(5);

            Assert.Equal(Vector3.zero, lens.localPosition);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheMainMenuCameraDriftsAndTheParallaxLayersMoveAgainstIt()
        {
            MainMenuCamera camera = null;
            MainMenuParallax far = null, still = null;
            Engine.Build(() =>
            {
                camera = SceneData.Add<MainMenuCamera>("MainMenuCamera");
                far = SceneData.Add<MainMenuParallax>("Mountains");
                far.transform.position = new Vector3(0, 2, 10);
                far._parallaxScale = 0.5f;
                still = SceneData.Add<MainMenuParallax>("Sky");
                still.transform.position = new Vector3(0, 5, 20);
            });

            Engine.RunSeconds(3f);

            var drift = camera.transform.position;
            Assert.NotEqual(Vector3.zero, drift);
            // The drift after three seconds is nonzero but stays within 1.5 units of the origin.
            Assert.InRange(drift.magnitude, 0f, 1.5f);
            // A layer moves against the camera by drift times its scale. Example: a drift of (0.4,
            // 0.2, 0) puts Mountains at (-0.2, 1.9, 10).
            Assert.Equal(new Vector3(0, 2, 10) - drift * 0.5f, far.transform.position);
            // Sky keeps its default _parallaxScale and has not moved.
            Assert.Equal(new Vector3(0, 5, 20), still.transform.position);
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------------ scene objects

        /// <summary>A child object with a T, referenced by the owner's serialized field.</summary>
        private static T Add<T>(Component owner, string field, string name = null) where T : Component
        {
            // The child's name defaults to the field name, so lookups by path and the asserts in
            // the tests can use either.
            var part = SceneData.Add<T>(name ?? field, owner.transform);
            SceneData.Set(owner, field, part);
            return part;
        }

        /// <summary>The level rig's strategy camera (root follows, Rig tilts, Holder zooms, WorldCamera shakes) and the level's boundaries.</summary>
        private static StrategyCamera LevelCameraRig()
        {
            // Tagged so the camera can find the boundaries; without explicit values they give the
            // -20..20 limits the follow test relies on.
            var boundaries = SceneData.Add<LevelBoundaries>("StrategyBoundaries");
            boundaries.tag = "StrategyBoundaries";
            var camera = SceneData.Add<StrategyCamera>("StrategyCamera");
            // Hierarchy StrategyCamera/Rig/Holder/WorldCamera; the tests find "Rig/Holder" and
            // "Rig/Holder/WorldCamera" by these exact names.
            var rig = Add<Transform>(camera, "_cameraRig", "Rig");
            var holder = SceneData.Add<Transform>("Holder", rig);
            SceneData.Set(camera, "_cameraHolder", holder);
            // The same lens fills two fields: _worldCamera gets its transform, which is the part
            // that shakes, and _camera gets the Camera component.
            var lens = SceneData.Add<Camera>("WorldCamera", holder);
            SceneData.Set(camera, "_worldCamera", lens.transform);
            SceneData.Set(camera, "_camera", lens);
            // The shipped camera config, which the zoom test loads again to compare against its
            // steps.
            SceneData.Set(camera, "_cameraConfig", Resources.Load<CameraConfig>("Configs/CameraConfig"));
            return camera;
        }

        /// <summary>
        /// The single-player pause menu with its six buttons and device text; it carries an
        /// Animator so the overlay test can read its State parameter.
        /// </summary>
        private static SinglePlayerGameMenu PauseMenu()
        {
            var menu = SceneData.Add<SinglePlayerGameMenu>("GameMenu");
            menu.gameObject.AddComponent<Animator>();
            foreach (var b in new[] { "_resumeButton", "_restartButton", "_optionsButton", "_loadCheckpointButton", "_giveUpButton", "_exitButton" })
                Add<Button>(menu, b);
            Add<TextMeshProUGUI>(menu, "_deviceText");
            return menu;
        }

        /// <summary>
        /// The options panel with every button, text, toggle and slider wired by field name; the
        /// mixer set here can be swapped out by a test afterwards.
        /// </summary>
        private static GameOptions OptionsRig()
        {
            var options = SceneData.Add<GameOptions>("Options");
            options.gameObject.AddComponent<Animator>();
            foreach (var b in new[] { "_applyButton", "_cancelButton", "_leftResolutionButton", "_rightResolutionButton", "_leftLanguageButton", "_rightLanguageButton", "_controlsButton" })
                Add<Button>(options, b);
            Add<TextMeshProUGUI>(options, "_resolutionText");
            Add<TextMeshProUGUI>(options, "_languageText");
            Add<Toggle>(options, "_fullScreenToggle");
            Add<Toggle>(options, "_cameraShakeToggle");
            foreach (var s in new[] { "_masterVolumeSlider", "_musicVolumeSlider", "_SFXVolumeSlider" })
                Add<Slider>(options, s);
            SceneData.Set(options, "_masterMixer", new AudioMixer());
            return options;
        }

        private static void AudioManagerRig(AudioMixerGroup sfx, AudioClip clip)
        {
            var audio = SceneData.Add<AudioManager>("AudioManager");
            // A linear curve falling from 1 at 0 to 0 at 30.
            SceneData.Set(audio, "_soundCurve", AnimationCurve.Linear(0, 1, 30, 0));
            SceneData.Set(audio, "_SFXMixerGroup", sfx);
            SceneData.Set(audio, "_musicMixerGroup", new AudioMixerGroup());
            Add<AudioSource>(audio, "_genericSource").spatialBlend = 1f;
            // Every clip list holds the one test clip, so whichever entry is picked, the source
            // plays that clip.
            foreach (var clips in new[] { "_UISelectClips", "_UIConfirmClips", "_stepClips", "_femaleConfirm", "_monstersDeath" })
                SceneData.Set(audio, clips, new[] { clip });
        }

        /// <summary>The map scene's MenuMap with the three editions' world maps (each with its map and market cameras) and both canvases.</summary>
        private static MenuMap MenuMapRig()
        {
            var map = SceneData.Add<MenuMap>("MenuMap");
            foreach (var e in new[] { "Full", "Demo", "Prologue" })
            {
                // For "Demo" this sets _demoWorldMap to a child named DemoMap, which the edition
                // test then finds by that name; each map gets a MapCamera and a MarketCamera
                // carrying matching tags.
                var world = Add<Transform>(map, "_" + e.ToLower() + "WorldMap", e + "Map");
                foreach (var tag in new[] { "MapCamera", "MarketCamera" })
                    SceneData.Add<Camera>(tag, world).tag = tag;
            }
            // Only Full and Demo have canvases; Prologue gets none.
            foreach (var e in new[] { "Full", "Demo" })
            {
                var canvas = Add<MenuMapCanvas>(map, "_" + e.ToLower() + "MapCanvas", e + "Canvas");
                // Every public field of MenuMapCanvas gets a child with a component of that
                // field's type, so each field's type must be a Component for AddComponent to work.
                foreach (var f in typeof(MenuMapCanvas).GetFields())
                    f.SetValue(canvas, SceneData.Add<Transform>(f.Name, canvas.transform).gameObject.AddComponent(f.FieldType));
            }
            Add<Canvas>(map, "_worldCanvas");
            Add<Button>(map, "_mapModeButton");
            Add<Button>(map, "_marketModeButton");
            return map;
        }
    }
}
