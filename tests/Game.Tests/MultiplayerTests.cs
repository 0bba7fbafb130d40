/*
 * Drives the multiplayer flow end to end with simulated keyboard and gamepad input: the main
 * menu's multiplayer submenu, the skirmish and campaign lobbies, skin picking, the level pickers,
 * and a multiplayer level with its split screen and menus. StartMenu builds the menu and registers
 * builders for the lobby scenes. Loading a lobby scene runs BuildLobby, which fills the shared
 * fields (_panels, _skirmish, _campaign, _tiles, _camera and the camera points) that later asserts
 * read. Input goes through Tap, which presses and releases each control across frames, and Loads
 * waits for a named scene with its loading image switched off. Saves are written with
 * BinaryFormatter under dataPath before the menu starts, and Saved reads them back from disk to
 * check what the game stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using LORBEVEL;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class MultiplayerTests : GameTest
    {
        /// <summary>
        /// Every sprite is its own object, so Assert.Same on a UI image tells which index it shows:
        /// six player portraits, six minion portraits and three difficulty sprites.
        /// </summary>
        private readonly Sprite[] _playerPortraits = Sprites(6), _minionPortraits = Sprites(6), _difficulties = Sprites(3);
        /// <summary>
        /// Filled inside StartMenu's build and replaced each time StartMenu runs.
        /// </summary>
        private Button _newCampaign, _loadCampaign, _skirmishButton;
        /// <summary>
        /// The second player's gamepad, added once a lobby is open; one test removes it and adds it
        /// back.
        /// </summary>
        private Gamepad _pad;
        private Camera _camera;
        /// <summary>
        /// Set by BuildLobby at x 20 and 40, so comparing the camera's x with them tells which
        /// lobby stage is in view.
        /// </summary>
        private Transform _skinsPoint, _levelPoint;
        /// <summary>
        /// After two players join, Unity's bool conversion of this field is false, which the tests
        /// use to show the manager was destroyed.
        /// </summary>
        private PlayerInputManager _joining;
        /// <summary>
        /// Indexed by player index and refilled each time a lobby scene is built.
        /// </summary>
        private readonly PlayerLobbyUI[] _panels = new PlayerLobbyUI[2];
        private MultiplayerSkirmishUI _skirmish;
        private MultiplayerCampaignUI _campaign;
        /// <summary>
        /// Placed at x 100 and 110 with level indices 100 and 101 by BuildCampaignMap.
        /// </summary>
        private readonly LevelTile[] _tiles = new LevelTile[2];

        /// <summary>
        /// Read at each use rather than stored, so it follows whichever keyboard is current.
        /// </summary>
        private static Keyboard Keys => Keyboard.current;

        public MultiplayerTests()
        {
            // The flag is static, and the give-up test leaves it set, so each new test instance
            // clears it.
            GameData.keepMultiplayerSettings = false;
        }

        public override void Dispose()
        {
            // BuildType is a static property set through reflection, so it would carry into later
            // tests unless it is reset here.
            SetEdition("Full");
            base.Dispose();
        }

        [Fact]
        public void NewCampaignAsksBeforeOverwritingTheSaveThenLoadsTheCampaignLobby()
        {
            // An existing campaign save with 5 artifacts lets the test tell a kept profile (5)
            // from an overwritten one (0).
            WriteSave("MultiplayerCampaign", new ProfileData { artifactsCount = 5 });
            StartMenu();

            _newCampaign.onClick.Invoke();
            Assert.Equal("override-profile", UIPopup.message01.text);
            // Declining must leave the submenu open and the stored profile unchanged.
            PopupButton("_noButton").onClick.Invoke();
            Assert.Equal(GameState.MultiplayerSubmenu, GameManager.currentGameState);
            Assert.Equal(5, GameData.GetProfileDataWithIndex(4).artifactsCount);
            _newCampaign.onClick.Invoke();
            PopupButton("_yesButton").onClick.Invoke();

            // The multiplayer campaign uses profile index 4.
            Assert.Equal(4, GameData.profileIndex);
            // Saved reads from disk, so 0 shows that the file itself was replaced.
            Assert.Equal(0, Saved(4).artifactsCount);
            Assert.True(Loads("MultiplayerCampaignLobby"));
            Assert.Equal(GameMode.MultiplayerCampaign, GameManager.gameMode);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void CampaignButtonsWarnWithoutASaveAndOutsideTheFullEdition()
        {
            StartMenu();
            // No campaign save exists yet, so Load warns instead of opening a lobby.
            _loadCampaign.onClick.Invoke();
            Assert.Equal("no-profiles", UIPopup.message01.text);
            PopupButton("_noButton").onClick.Invoke();

            // Demo and Prologue each block both campaign buttons; the message key lower-cases the
            // edition, for example "not-available-in-demo".
            foreach (var edition in new[] { "Demo", "Prologue" })
            {
                SetEdition(edition);
                foreach (var button in new[] { _newCampaign, _loadCampaign })
                {
                    button.onClick.Invoke();
                    Assert.Equal("not-available-in-" + edition.ToLowerInvariant(), UIPopup.message01.text);
                    PopupButton("_noButton").onClick.Invoke();
                    Assert.Equal(GameState.MultiplayerSubmenu, GameManager.currentGameState);
                }
            }
            // Sixty frames give any delayed load time to start; an unchanged "Untitled" scene and
            // no profile 4 show that none did.
            Engine.RunFrames(60);
            Assert.False(GameData.IsProfileExists(4));
            Assert.Equal("Untitled", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void PlayersJoinPickSkinsFromTheSharedPoolAndBackAsksBeforeTheMainMenu()
        {
            StartMenu();
            _skirmishButton.onClick.Invoke();
            // The skirmish save file exists as soon as the button is pressed.
            Assert.True(File.Exists(Path.Combine(dataPath, "MultiplayerSkirmish", "Save.dat")));
            Assert.True(Loads("MultiplayerSkirmishLobby"));
            Assert.Equal(GameMode.MultiplayerSkirmish, GameManager.gameMode);

            // J joins player 0 from the keyboard: panel 0 hides its not-joined image and panel 1
            // still shows its own.
            Tap(Keys[Key.J]);
            Assert.False(SceneData.Get<Image>(_panels[0], "_notJoinedImage").enabled);
            Assert.True(SceneData.Get<Image>(_panels[1], "_notJoinedImage").enabled);
            _pad = InputSystem.AddDevice<Gamepad>();
            // The gamepad's left shoulder joins player 1; with the maximum of two players the
            // joining manager is gone.
            Tap(_pad.leftShoulder);
            Assert.False(_joining);
            // Only the first player's InputActionsManager carries an EventSystem child.
            Assert.Equal(new[] { true, false }, InputActionsManager.all.Select(m => m.GetComponentInChildren<EventSystem>() != null));
            Engine.RunSeconds(1);
            // The precision argument compares to one decimal place; after a second the camera has
            // moved to the skins point.
            Assert.Equal(_skinsPoint.position.x, _camera.transform.position.x, 1);

            PickSkins();

            // Each pair is checked twice: in the panel's skinsData and by the identity of the
            // portrait sprites.
            AssertSkins(_panels[0], 5, 4);
            // Player 1 steps left past the slots player 0 holds.
            AssertSkins(_panels[1], 3, 2);
            // Once both players apply, the selection moves to the level picker's left button.
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Engine.RunSeconds(1);
            Assert.Equal(_levelPoint.position.x, _camera.transform.position.x, 1);

            // Escape in the level stage opens a timeout popup instead of leaving straight away.
            Tap(Keys.escapeKey);
            var popup = Object.FindObjectOfType<TimeoutPopup>();
            Assert.Equal("back-menu", Text(popup, "_message"));
            // While the popup is up, gamepad navigation does not move the selection.
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            // After 2.1 seconds the popup's animator State is 0, and the test fires the DestroyUI
            // event itself to remove it.
            Engine.RunSeconds(2.1f);
            Assert.Equal(0, State(popup));
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            // With the popup gone, right now moves from the left level button to the right one.
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_rightLevelButton"));
            // The first escape opens the popup again and the second confirms going back.
            Tap(Keys.escapeKey, Keys.escapeKey);

            Assert.True(Loads("MainMenu"));
            Assert.Equal(GameMode.Single, GameManager.gameMode);
            // Leaving the lobby removes every PlayerInput and sets the mode back to Single.
            Assert.Empty(PlayerInput.all);
            Assert.Empty(Engine.exceptions);
        }

        [Theory]
        [InlineData("Demo", 0, 1, 200)]
        [InlineData("Prologue", 1, 4, 300)]
        public void OutsideTheFullEditionTheSkinsAreGivenAndTheSkirmishesAreTheEditions(string edition, int skin, int minionSkin, int firstLevel)
        {
            // The edition must be set before the lobby builds, because the lobby reads it when it
            // gives out skins.
            SetEdition(edition);
            StartLobby(false);

            // The player-skin arrow is hidden outside the full edition, and each edition gives its
            // own skins: Demo 0 and 1, Prologue 1 and 4 for player 0, and 2 and 3 for player 1 in
            // both.
            Assert.False(SceneData.Get<MultiplayerButton>(_panels[0], "_leftPlayerSkinButton").gameObject.activeSelf);
            AssertSkins(_panels[0], skin, minionSkin);
            AssertSkins(_panels[1], 2, 3);
            // Applying on both devices goes straight to the level picker, whose first level is 200
            // for Demo and 300 for Prologue.
            Tap(Keys.enterKey, _pad.buttonSouth);

            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Assert.Equal(firstLevel, GameManager.currentLevelConfig.levelIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SkirmishPickerSetsTheDifficultyRefusesAFinishedRunAndStartsANewGameWithTheSkins()
        {
            var save = new ProfileData();
            // Wave index 4 on level slot 50 is a state that Load refuses, as the no-saves popup
            // shows; the next test uses wave 2, which loads.
            save.levelsData[50].waveIndex = 4;
            WriteSave("MultiplayerSkirmish", save);
            StartLobby(false);
            PickSkins();
            // The level image shows the current level config's lobby sprite, and the difficulty
            // starts at Medium.
            Assert.Same(GameManager.currentLevelConfig.multiplierLobbySprite, SceneData.Get<Image>(_skirmish, "_levelImage").overrideSprite);
            Assert.Equal("Medium", Text(_skirmish, "_difficultyText"));

            // In the picker grid (level row, difficulty row, new and load row), down and down
            // reach New Game, right moves to Load, and south presses it.
            Tap(_pad.dpad.down, _pad.dpad.down, _pad.dpad.right, _pad.buttonSouth);
            var popup = Object.FindObjectOfType<TimeoutPopup>();
            Assert.Equal("no-saves", Text(popup, "_message"));
            // Left does nothing while the popup is up, so the selection stays on Load.
            Tap(_pad.dpad.left);
            Assert.True(Highlighted(_skirmish, "_loadGameButton"));
            Engine.RunSeconds(2.1f);
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            // The static warning flag is cleared only once the popup's DestroyUI event has run.
            Assert.False(MultiplayerSkirmishUI.isLoadWarningPopup);

            // W goes up from Load to the right difficulty arrow; two presses end on Hard, and the
            // choice is written to profile 5 at once.
            Tap(Keys.wKey, Keys.enterKey, Keys.enterKey);
            Assert.Equal("Hard", Text(_skirmish, "_difficultyText"));
            Assert.Equal(DifficultyType.Hard, Saved(5).difficulty);
            // S returns to Load, A moves to New Game, and Enter starts a new game.
            Tap(Keys.sKey, Keys.aKey, Keys.enterKey);

            // A new game sets the restart flag; level 50 loads the "Skirmish01" scene and keeps
            // both players and their chosen skins.
            Assert.True(GameData.isLevelRestart);
            Assert.True(Loads("Skirmish01"));
            Assert.Equal(2, PlayerInput.all.Count);
            Assert.Equal(5, GameData.GetSkinsData(0).playerSkinIndex);
            Assert.Equal(2, GameData.GetSkinsData(1).minionSkinIndex);
            Assert.Equal(DifficultyType.Hard, GameData.difficulty);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void LoadResumesASkirmishLeftMidWay()
        {
            var save = new ProfileData();
            save.levelsData[50].waveIndex = 2;
            WriteSave("MultiplayerSkirmish", save);
            // The flag is set beforehand, so seeing it false afterwards shows that Load cleared
            // it.
            GameData.isLevelRestart = true;
            StartLobby(false);
            PickSkins();

            Tap(_pad.dpad.down, _pad.dpad.down, _pad.dpad.right, _pad.buttonSouth);

            Assert.False(GameData.isLevelRestart);
            Assert.True(Loads("Skirmish01"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void CampaignMapShowsTheProfilesTilesSetsTheDifficultyBuysUpgradesAndStartsALevel()
        {
            // The save holds one artifact and a Hard NoTowerDestroy achievement unlocked on level
            // 100.
            var achievement = new GameAchievement(100, true, GameAchievementType.NoTowerDestroy, DifficultyType.Hard);
            WriteSave("MultiplayerCampaign", new ProfileData { artifactsCount = 1, unlockedGameAchievements = new[] { achievement } });
            StartLobby(true);
            PickSkins();
            // Gives the camera a second to move to the map.
            Engine.RunSeconds(1);

            // Level 100 is open and shows its map sprite, level 101 is locked, and the camera
            // stands on tile 0 at x 100.
            Assert.True(SceneData.Get<Canvas>(_campaign, "_uiCanvas").enabled);
            Assert.True(SceneData.Get<Image>(_campaign, "_universalMarketImage").gameObject.activeSelf);
            Assert.True(SceneData.Get<SpriteRenderer>(_tiles[0], "_mapSprite").enabled);
            Assert.True(SceneData.Get<SpriteRenderer>(_tiles[1], "_lockedSprite").enabled);
            Assert.Equal(_tiles[0].transform.position.x, _camera.transform.position.x, 1);
            Assert.Equal("Green Valley", Text(_campaign, "_levelNameText"));
            var tile = Object.FindObjectOfType<AchievementTile>();
            Assert.True(SceneData.Get<GameObject>(tile, "_finishedObject").activeSelf);
            // The achievement tile shows the Hard sprite, index 2 of the difficulty sprites.
            Assert.Same(_difficulties[2], SceneData.Get<Image>(tile, "_difficultyImage").overrideSprite);

            // D moves to the locked tile 101, and Enter brings up the level-locked popup instead
            // of starting it.
            Tap(Keys.dKey, Keys.enterKey);
            Assert.Equal("level-locked", Text(Object.FindObjectOfType<TimeoutPopup>(), "_message"));
            Engine.RunSeconds(1.6f);
            Object.FindObjectOfType<TimeoutPopup>().GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            // A goes back to tile 0, and two pad ups raise the difficulty to Hard, which is stored
            // in profile 4.
            Tap(Keys.aKey, _pad.dpad.up, _pad.dpad.up);
            Assert.Equal("Hard", Text(_campaign, "_difficultyText"));
            Assert.Equal(DifficultyType.Hard, Saved(4).difficulty);

            // North opens the market; after a second, up selects a card and shows its buy panel
            // with a cost of 1.
            Tap(_pad.buttonNorth);
            Engine.RunSeconds(1);
            Tap(_pad.dpad.up);
            Assert.True(SceneData.Get<GameObject>(_campaign, "_buyContainer").activeSelf);
            Assert.Equal("1", Text(_campaign, "_upgradeCostText"));
            // Buying spends the single artifact, both on screen and on disk, and records
            // Pricker_V2 as available.
            Tap(_pad.buttonSouth);
            Assert.False(SceneData.Get<GameObject>(_campaign, "_buyContainer").activeSelf);
            Assert.Equal("0", Text(_campaign, "_artifactsCountText"));
            var saved = Saved(4);
            Assert.Equal(0, saved.artifactsCount);
            Assert.Contains(saved.availableUpgrades, u => u.upgradeType == BuildingUpgradeType.Pricker_V2);

            // Tab returns to the map, and Enter starts level 100, whose scene is "Level01".
            Tap(Keys.tabKey);
            Engine.RunSeconds(1);
            Tap(Keys.enterKey);

            Assert.True(GameData.isLevelRestart);
            Assert.True(Loads("Level01"));
            Assert.Equal(2, PlayerInput.all.Count);
            Assert.Equal(3, GameData.GetSkinsData(1).playerSkinIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ACampaignLeftMidWayResumesItsLastLevelWithoutTheMap()
        {
            // With isMenuMap false and last level 100, picking skins skips the map: no fader, no
            // map canvas, and Level01 loads directly.
            WriteSave("MultiplayerCampaign", new ProfileData { isMenuMap = false, lastPlayedLevelIndex = 100 });
            StartLobby(true);
            PickSkins();

            Assert.False(ScreenFader.IsActive);
            Assert.False(SceneData.Get<Canvas>(_campaign, "_uiCanvas").enabled);
            Assert.True(Loads("Level01"));
            Assert.Equal(2, PlayerInput.all.Count);
            Assert.Equal(4, GameData.GetSkinsData(0).minionSkinIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void InTheLevelBothPlayersPlayOnTheSplitScreenAndGivingUpReturnsToTheLobbyWithTheSettingsKept()
        {
            StartLevel();
            // StartLevel names each skin clone by its index, so the names show the skins: player 0
            // has 5 and 4, player 1 has 3 and 2.
            var players = PawnPlayer.all.OrderBy(p => p.playerIndex).ToArray();
            Assert.Equal(new[] { "Skin5(Clone)", "Skin3(Clone)" }, players.Select(p => p.name));
            Assert.Equal(new[] { "MinionSkin4(Clone)", "MinionSkin2(Clone)" }, PawnMinion.all.OrderBy(m => m.playerIndex).Select(m => m.name));
            // The camera rigs are found by the tags BuildMultiplayerRig gives them; player 1 must
            // be using rig 1's camera.
            var rigs = Enumerable.Range(0, 2).Select(i => GameObject.FindWithTag("MultiplayerCameraRig" + i).transform).ToArray();
            Assert.Same(rigs[1].GetComponentInChildren<Camera>(), players[1].playerCamera);
            AssertMaps("Player");
            // Holding the stick right for ten seconds moves player 1 away along x, and then the
            // stick is released.
            InputSystem.SetValue(_pad.leftStick, new Vector2(1, 0));
            LevelRig.RunSeconds(10);
            InputSystem.SetValue(_pad.leftStick, Vector2.zero);
            float apart = players[1].transform.position.x;
            // Apart, the screen splits and each view leans from its player toward the other.
            Assert.True(SceneData.Get<RectTransform>(Object.FindObjectOfType<SplitCamera>(), "maskOverlay").gameObject.activeSelf);
            // Rig 0 sits between player 0 and the midpoint, and rig 1 sits between the midpoint
            // and player 1, each kept at least one unit from both ends.
            Assert.InRange(rigs[0].position.x, players[0].transform.position.x + 1, apart / 2 - 1);
            Assert.InRange(rigs[1].position.x, apart / 2 + 1, apart - 1);

            var menu = MultiplayerGameMenu.instance;
            Tap(Keys.escapeKey);
            // The tuples check the menu's animator State, the paused time scale and the game state
            // together, and every player switches to the "Menu" action map.
            Assert.Equal((1, 0f, GameState.GameMenu), (State(menu), Time.timeScale, GameManager.currentGameState));
            AssertMaps("Menu");
            Assert.True(Highlighted(menu, "_resumeButton"));
            // East resumes: State goes back to 0, time runs again, and the players return to the
            // "Player" map.
            Tap(_pad.buttonEast);
            Assert.Equal((0, 1f, GameState.Play), (State(menu), Time.timeScale, GameManager.currentGameState));
            AssertMaps("Player");

            // Losing the gamepad opens the game menu by itself, shows the device text and drops
            // the highlight until the pad returns.
            InputSystem.RemoveDevice(_pad);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Assert.True(SceneData.Get<TextMeshProUGUI>(menu, "_deviceText").enabled);
            Assert.False(Highlighted(menu, "_resumeButton"));
            InputSystem.AddDevice(_pad);
            Assert.False(SceneData.Get<TextMeshProUGUI>(menu, "_deviceText").enabled);
            Assert.True(Highlighted(menu, "_resumeButton"));
            // Three downs go from Resume past Restart and Load Checkpoint to Give Up, and south
            // presses it.
            Tap(_pad.dpad.down, _pad.dpad.down, _pad.dpad.down, _pad.buttonSouth);

            // Giving up keeps the multiplayer settings and the map flag, and returns to the
            // skirmish lobby with both players already joined.
            Assert.True(GameData.keepMultiplayerSettings);
            Assert.True(GameData.isMenuMap);
            Assert.True(Loads("MultiplayerSkirmishLobby"));
            Assert.False(_joining);
            // The camera stands at the level point right after the load, with no joining or skins
            // stage in between.
            Assert.Equal(_levelPoint.position.x, _camera.transform.position.x, 1);
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_rightLevelButton"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void WhenTheBaseFallsTheLoseMenuStopsThePlayAndRestartsTheLevelForBothPlayers()
        {
            StartLevel();

            // Enough damage to destroy the base, followed by a wait for the lose menu.
            LevelRig.playerBase.ReceiveDamage(1000, 1000);
            Assert.True(LevelRig.RunUntil(() => GameManager.currentGameState == GameState.LoseMenu, 10));

            var menu = Object.FindObjectOfType<MultiplayerLoseMenu>();
            // The lose menu opens with State 1 and pauses time, all players switch to "Menu", and
            // Restart is preselected.
            Assert.Equal((1, 0f), (State(menu), Time.timeScale));
            AssertMaps("Menu");
            Assert.True(Highlighted(menu, "_restartButton"));
            Tap(Keys.enterKey);

            Assert.True(GameData.isLevelRestart);
            // Unity's null check on the destroyed menu, together with Play, shows the restart
            // finished within 300 frames, with both players rebuilt and time running.
            Assert.True(Engine.RunUntil(() => !menu && GameManager.currentGameState == GameState.Play, 300));
            Assert.Equal(2, PawnPlayer.all.Count);
            Assert.Equal(1, Time.timeScale);
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------------------------------ driving

        private void StartLobby(bool campaign)
        {
            // StartMenu must come first, because it sets the buttons and registers the lobby
            // scenes that OpenLobby uses.
            StartMenu();
            OpenLobby(campaign);
        }

        /// <summary>Opens a lobby from the submenu; a player joins on the keyboard and mouse, another on a gamepad.</summary>
        private void OpenLobby(bool campaign)
        {
            (campaign ? _loadCampaign : _skirmishButton).onClick.Invoke();
            Assert.True(Loads(campaign ? "MultiplayerCampaignLobby" : "MultiplayerSkirmishLobby"));
            _pad = InputSystem.AddDevice<Gamepad>();
            Tap(Keys[Key.J], _pad.leftShoulder);
        }

        /// <summary>The lobby, skins and a new skirmish, which loads its level: the level rig in its multiplayer form.</summary>
        private void StartLevel()
        {
            StartMenu();
            // Registers level 50 with a second spawn point of index 1, and hands the rig the
            // multiplayer parts built below.
            var rig = LevelRig.Register(50, r => SceneData.Set(SceneData.Add<PlayerPoint>("PlayerPoint1"), "_index", 1));
            rig.multiplayerRig = BuildMultiplayerRig;
            // Twelve clones under the rig's prefabs: the first six from the player prefab and the
            // rest from the minion prefab.
            var skins = Enumerable.Range(0, 12).Select(i => Object.Instantiate(i < 6 ? rig.playerPrefab : rig.minionPrefab, rig.prefabs)).ToArray();
            for (int i = 0; i < 12; i++)
                skins[i].name = (i < 6 ? "Skin" : "MinionSkin") + i % 6;
            SceneData.Set(GameManager.instance, "_playerPrefabs", skins.Take(6).ToArray());
            SceneData.Set(GameManager.instance, "_minionPrefabs", skins.Skip(6).ToArray());
            OpenLobby(false);
            PickSkins();
            // From the left level button, down and down reach New Game, and south starts level 50.
            Tap(_pad.dpad.down, _pad.dpad.down, _pad.buttonSouth);
            Assert.True(Loads("Skirmish01"));
        }

        /// <summary>Player 0 takes the left arrows' skins, then player 1 does, both applying.</summary>
        private void PickSkins()
        {
            // Each player uses the grid that Buttons links: Enter on the left player-skin arrow,
            // down to the left minion arrow, Enter, down to Apply, which is the single button in
            // its row, then Enter.
            Tap(Keys.enterKey, Keys.sKey, Keys.enterKey, Keys.sKey, Keys.enterKey);
            Tap(_pad.buttonSouth, _pad.dpad.down, _pad.buttonSouth, _pad.dpad.down, _pad.buttonSouth);
        }

        private void AssertSkins(PlayerLobbyUI panel, int player, int minion)
        {
            // Tuple equality checks both indices in one assert.
            Assert.Equal((player, minion), (panel.skinsData.playerSkinIndex, panel.skinsData.minionSkinIndex));
            Assert.Same(_playerPortraits[player], SceneData.Get<Image>(panel, "_playerPortraitImage").overrideSprite);
            Assert.Same(_minionPortraits[minion], SceneData.Get<Image>(panel, "_minionPortraitImage").overrideSprite);
        }

        /// <summary>
        /// Every InputActionsManager must be on the named action map.
        /// </summary>
        private static void AssertMaps(string map) => Assert.All(InputActionsManager.all, i => Assert.Equal(map, i.playerInput.currentActionMap.name));

        /// <summary>
        /// Finds a button in the popup that is open now by its child's name.
        /// </summary>
        private static Button PopupButton(string name) => UIPopup.current.transform.Find(name).GetComponent<Button>();

        /// <summary>
        /// Child 1 is the "Selected" child that Buttons creates after "Normal", so its active state
        /// means the button is highlighted.
        /// </summary>
        private static bool Highlighted(Component owner, string button) => SceneData.Get<MultiplayerButton>(owner, button).transform.GetChild(1).gameObject.activeSelf;

        /// <summary>
        /// Reads the animator's integer State, for example 1 while a menu is open and 0 once it is
        /// closed.
        /// </summary>
        private static int State(Component ui) => ui.GetComponent<Animator>().GetInteger("State");

        private static string Text(object owner, string field) => SceneData.Get<TextMeshProUGUI>(owner, field).text;

        /// <summary>Each control pressed for a frame, then released for a frame.</summary>
        private static void Tap(params InputControl[] controls)
        {
            // Each control gets a frame pressed and a frame released before the next one, so the
            // game sees each tap on its own.
            foreach (var control in controls)
            {
                InputSystem.Press(control);
                Engine.RunFrame();
                InputSystem.Release(control);
                Engine.RunFrame();
            }
        }

        private static bool Loads(string scene)
        {
            // Waits up to 300 frames for the scene to become active and the loading image to turn
            // off, and returns false on timeout.
            return Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene && !LoadingManager.instance.GetComponentInChildren<Image>().enabled, 300);
        }

        /// <summary>The edition, as the build's data gives it.</summary>
        private static void SetEdition(string edition) => typeof(BuildSettings).GetProperty("BuildType", BindingFlags.Static | BindingFlags.NonPublic)
            .SetValue(null, Enum.Parse(typeof(BuildSettings).Assembly.GetType("LORBEVEL.BuildType"), edition));

        /// <summary>The profile as its save file holds it.</summary>
        private static ProfileData Saved(int profile)
        {
            // Reloads the profile from its file first, so the result shows what was saved rather
            // than what is in memory.
            GameData.ReadProfile(profile);
            return GameData.GetProfileDataWithIndex(profile);
        }

        private void WriteSave(string folder, ProfileData profile)
        {
            // Writes Save.dat under the mode's folder, the file the skirmish test checks for and
            // Saved reads back.
            Directory.CreateDirectory(Path.Combine(dataPath, folder));
            using (var file = File.Create(Path.Combine(dataPath, folder, "Save.dat")))
                new BinaryFormatter().Serialize(file, profile);
        }

        // ------------------------------------------------------------------------------------------ scenes

        /// <summary>The main menu's player and multiplayer submenu, open; the popup prefabs; the lobby scenes registered.</summary>
        private void StartMenu()
        {
            Rigs.Managers();
            Rigs.KeyboardPlayer();
            Engine.Build(() =>
            {
                // An inactive container kept across loads, so the popup templates stored on
                // GameManager never run and outlive scene changes.
                var prefabs = Child(null, "Prefabs");
                prefabs.gameObject.SetActive(false);
                Object.DontDestroyOnLoad(prefabs);
                // Popup templates, one with only No and one with Yes and No, each with the
                // serialized parts it needs.
                SceneData.Set(GameManager.instance, "_uiPopupNo", Parts(Screen<UIPopup>("No", prefabs), "_title", "_message01", "_noButton").gameObject);
                SceneData.Set(GameManager.instance, "_uiPopupYesNo", Parts(Screen<UIPopup>("YesNo", prefabs), "_title", "_message01", "_yesButton", "_noButton").gameObject);
                var timeout = Parts(SceneData.Add<TimeoutPopup>("Timeout", prefabs), "_timeoutImage", "_title", "_message", "_pressToConfirm", "_pressToClose");
                SceneData.Set(GameManager.instance, "_timeoutPopup", timeout.gameObject);
                Rigs.EventSystem();
                var submenu = Parts(Screen<MultiplayerSubmenu>("MultiplayerSubmenu"), "_newCampaignButton", "_loadCampaignButton", "_skirmishButton", "_backButton");
                (_newCampaign, _loadCampaign, _skirmishButton) = (SceneData.Get<Button>(submenu, "_newCampaignButton"), SceneData.Get<Button>(submenu, "_loadCampaignButton"), SceneData.Get<Button>(submenu, "_skirmishButton"));
            });
            // The builders run when the game loads these scenes, which is how the lobby fields get
            // filled.
            SceneManager.RegisterScene("MultiplayerSkirmishLobby", () => BuildLobby(false));
            SceneManager.RegisterScene("MultiplayerCampaignLobby", () => BuildLobby(true));
            // The levels load empty unless the test builds one (an earlier test's builder would use its dead prefabs).
            SceneManager.RegisterScene("Skirmish01", null);
            SceneManager.RegisterScene("Level01", null);
            // One frame lets the managers start before the submenu opens.
            Engine.RunFrame();
            MultiplayerSubmenu.OpenMultiplayerSubmenu();
        }

        /// <summary>A lobby scene: its camera and points, the joining manager, the two player panels and the level picker.</summary>
        private void BuildLobby(bool campaign)
        {
            _camera = SceneData.Add<Camera>("Main Camera");
            _camera.gameObject.tag = "MainCamera";
            // Placed at z −10 so the camera looks at the lobby points on the z = 0 plane.
            _camera.transform.position = new Vector3(0, 0, -10);
            Rigs.EventSystem();
            var prefabs = Child(null, "Prefabs");
            prefabs.gameObject.SetActive(false);

            var lobby = SceneData.Add<MultiplayerLobby>("MultiplayerLobby");
            // The lobby gets an EventSystem template from the inactive prefabs.
            SceneData.Set(lobby, "_eventSystemPrefab", SceneData.Add<EventSystem>("EventSystem", prefabs).gameObject);
            // Camera points at x 0, 20 and 40 for the joining, skins and level stages.
            Point(lobby, "_cameraPointJoin", 0);
            _skinsPoint = Point(lobby, "_cameraPointSkins", 20);
            _levelPoint = Point(lobby, "_cameraPointLevel", 40);
            SceneData.Set(lobby, "_playerPortraits", _playerPortraits);
            SceneData.Set(lobby, "_minionPortraits", _minionPortraits);

            _joining = SceneData.Add<PlayerInputManager>("PlayerInputManager", lobby.transform);
            // Serialized fields are set by name: an inactive player template, at most two players,
            // and joins reported through Unity events.
            SceneData.Set(_joining, "m_PlayerPrefab", Rigs.PlayerInputObject(active: false));
            SceneData.Set(_joining, "m_MaxPlayerCount", 2);
            SceneData.Set(_joining, "m_NotificationBehavior", PlayerNotifications.InvokeUnityEvents);
            // A persistent listener routes each join to the lobby's OnPlayerJoined.
            _joining.playerJoinedEvent.AddPersistentListener(lobby, "OnPlayerJoined");

            for (int i = 0; i < 2; i++)
            {
                var panel = _panels[i] = Parts(Screen<PlayerLobbyUI>("Player" + i, lobby.transform), "_notJoinedImage", "_joinedImage", "_statusText", "_playerPortraitImage", "_minionPortraitImage");
                SceneData.Set(panel, "_playerIndex", i);
                // Starts with the joined image off, so only the lobby's join handling changes it.
                SceneData.Get<Image>(panel, "_joinedImage").enabled = false;
                // Three rows: player-skin arrows, minion-skin arrows, and Apply.
                Buttons(panel, new[] { "_leftPlayerSkinButton", "_rightPlayerSkinButton" }, new[] { "_leftMinionSkinButton", "_rightMinionSkinButton" }, new[] { "_applySkinsButton" });
            }
            if (campaign)
            {
                // The campaign lobby builds the map instead of the skirmish picker.
                BuildCampaignMap();
                return;
            }
            _skirmish = Parts(Screen<MultiplayerSkirmishUI>("MultiplayerSkirmishUI"), "_levelImage", "_difficultyImage", "_difficultyText");
            SceneData.Set(_skirmish, "_difficultySprites", _difficulties);
            // Three rows: level arrows, difficulty arrows, and New Game and Load.
            Buttons(_skirmish, new[] { "_leftLevelButton", "_rightLevelButton" }, new[] { "_leftDifficultyButton", "_rightDifficultyButton" }, new[] { "_newGameButton", "_loadGameButton" });
        }

        /// <summary>The campaign map: two level tiles, the market's cards (each tower and an upgrade) and an achievement tile.</summary>
        private void BuildCampaignMap()
        {
            var ui = _campaign = Parts(Screen<MultiplayerCampaignUI>("MultiplayerCampaignUI"), "_marketCamera", "_difficultyText", "_artifactsCountText",
                "_levelNameText", "_levelDescriptionText", "_towerNameText", "_towerDescriptionText", "_upgradeCostText", "_uiCanvas", "_worldCanvas",
                "_difficultyImage", "_gamepadMapImage", "_gamepadMarketImage", "_gamepadStartImage", "_gamepadBuyImage", "_universalMapImage",
                "_universalMarketImage", "_universalStartImage", "_universalBuyImage", "_mapContainer", "_marketContainer", "_buyContainer", "_achievementsHolder");
            // The map uses the lobby's main camera.
            SceneData.Set(ui, "_mapCamera", _camera);
            SceneData.Set(ui, "_difficultySprites", _difficulties);
            // The achievement tile sits under the UI's achievements holder and shares the
            // difficulty sprites.
            var achievement = Parts(SceneData.Add<AchievementTile>("NoTowerDestroy", SceneData.Get<Transform>(ui, "_achievementsHolder")), "_finishedObject", "_unfinishedObject", "_difficultyImage");
            SceneData.Set(achievement, "_achievementType", GameAchievementType.NoTowerDestroy);
            SceneData.Set(achievement, "_difficultySprites", _difficulties);

            var group = Child(ui.transform, "Group");
            for (int i = 0; i < 2; i++)
            {
                var tile = _tiles[i] = Parts(SceneData.Add<LevelTile>("Tile" + i, group), "_mapSprite", "_wonSprite", "_lockedSprite", "_difficultiesParent");
                // Tiles at x 100 and 110 for levels 100 and 101; the camera is compared with tile
                // 0's x.
                tile.transform.position = new Vector3(100 + 10 * i, 0, 0);
                SceneData.Set(tile, "_levelIndex", 100 + i);
                for (int d = 0; d < 3; d++)
                    SceneData.Add<SpriteRenderer>("Difficulty" + d, SceneData.Get<Transform>(tile, "_difficultiesParent"));
            }
            foreach (var tower in new[] { "Pricker", "Pricker_V2", "Boomer" })
            {
                var card = Parts(SceneData.Add<MarketCard>(tower, ui.transform), "_cardSprite", "_hiddenSprite", "_highlightSprite");
                // Each card uses the tower's config from Resources under "BuildingConfigs/".
                SceneData.Set(card, "_buildingConfigObject", Resources.Load<BuildingConfigObject>("BuildingConfigs/" + tower));
            }
        }

        /// <summary>The multiplayer level rig's own parts: the split screen (tagged camera rigs and images) and the pause and lose menus.</summary>
        private static void BuildMultiplayerRig(Transform rig)
        {
            var split = SceneData.Add<SplitCamera>("SplitCamera", rig);
            // The split camera is also the main camera.
            split.gameObject.AddComponent<Camera>().tag = "MainCamera";
            // Dynamic splitting with distances 20 and 10, which the level test goes beyond by
            // moving a player.
            SceneData.Set(split, "_dynamicSplit", true);
            SceneData.Set(split, "initialDistanceToSplit", 20f);
            SceneData.Set(split, "extraHorizontalDistanceToSplit", 10f);
            var canvas = SceneData.Add<Canvas>("Canvas", split.transform);
            canvas.enabled = false;
            canvas.gameObject.AddComponent<CanvasScaler>();
            var mask = SceneData.Add<RectTransform>("Mask", canvas.transform);
            SceneData.Set(split, "maskOverlay", mask);
            SceneData.Set(split, "textureOverlay", SceneData.Add<RectTransform>("Texture", mask));
            for (int i = 0; i < 2; i++)
            {
                Child(split.transform, "CameraRig" + i).gameObject.tag = "MultiplayerCameraRig" + i;
                SceneData.Add<Camera>("Camera", split.transform.Find("CameraRig" + i));
                // Image 0 goes on the canvas and image 1 under the mask's first child, the Texture
                // transform, each tagged by index like the camera rigs.
                SceneData.Add<RawImage>("Image" + i, i == 0 ? canvas.transform : mask.GetChild(0)).gameObject.tag = "MultiplayerImage" + i;
            }
            var menu = Parts(Screen<MultiplayerGameMenu>("MultiplayerGameMenu", rig), "_deviceText");
            SceneData.Get<TextMeshProUGUI>(menu, "_deviceText").enabled = false;
            // One button per row, so up and down move through Resume, Restart, Load Checkpoint,
            // Give Up and Exit.
            Buttons(menu, new[] { "_resumeButton" }, new[] { "_restartButton" }, new[] { "_loadCheckpointButton" }, new[] { "_giveUpButton" }, new[] { "_exitButton" });
            Buttons(Screen<MultiplayerLoseMenu>("MultiplayerLoseMenu", rig), new[] { "_restartButton" }, new[] { "_loadCheckpointButton" }, new[] { "_exitButton" });
        }

        private static Transform Point(Component owner, string field, float x)
        {
            // Creates the child point, moves it to x, and stores it in the owner's field.
            var point = Child(owner.transform, field);
            point.position = new Vector3(x, 0, 0);
            SceneData.Set(owner, field, point);
            return point;
        }

        /// <summary>MultiplayerButtons (a normal and a selected child) in rows, linked to their neighbours; a shorter row through its last.</summary>
        private static void Buttons(Component owner, params string[][] rows)
        {
            // Each field gets a child carrying a MultiplayerButton through Parts, which is then
            // read back into the grid.
            var grid = rows.Select(row => row.Select(field => SceneData.Get<MultiplayerButton>(Parts(owner, field), field)).ToArray()).ToArray();
            for (int r = 0; r < grid.Length; r++)
            {
                for (int c = 0; c < grid[r].Length; c++)
                {
                    var button = grid[r][c];
                    Child(button.transform, "Normal");
                    Child(button.transform, "Selected");
                    // Left and right stay inside the row, with null at its ends.
                    SceneData.Set(button, "_leftButton", c > 0 ? grid[r][c - 1] : null);
                    SceneData.Set(button, "_rightButton", c + 1 < grid[r].Length ? grid[r][c + 1] : null);
                    // Up and down clamp the column to the neighbouring row's last index: with rows
                    // [L, R] and [A], R's down is A and A's up is L.
                    SceneData.Set(button, "_upButton", r > 0 ? grid[r - 1][Math.Min(c, grid[r - 1].Length - 1)] : null);
                    SceneData.Set(button, "_downButton", r + 1 < grid.Length ? grid[r + 1][Math.Min(c, grid[r + 1].Length - 1)] : null);
                }
            }
        }

        /// <summary>A child holding each named serialized field, of the field's type (a GameObject field gets the child itself).</summary>
        private static T Parts<T>(T owner, params string[] fields) where T : Component
        {
            foreach (var field in fields)
            {
                var type = SceneData.Field(owner, field).FieldType;
                var child = Child(owner.transform, field);
                // A GameObject field gets the child object, a Transform field gets the child
                // transform, and any other field gets a new component of the field's type on the
                // child.
                SceneData.Set(owner, field, type == typeof(GameObject) ? child.gameObject : type == typeof(Transform) ? child : (object)child.gameObject.AddComponent(type));
            }
            return owner;
        }

        private static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name).transform;
            // With worldPositionStays false the child keeps its local defaults; a null parent
            // leaves it at the scene root.
            child.SetParent(parent, false);
            return child;
        }

        private static T Screen<T>(string name, Transform parent = null) where T : Component
        {
            var screen = SceneData.Add<T>(name, parent);
            // Every screen gets an Animator, which State and the tests' animation events rely on.
            screen.gameObject.AddComponent<Animator>();
            return screen;
        }

        private static Sprite[] Sprites(int count)
        {
            // Each sprite has its own 1×1 texture, so no two are the same object.
            return Enumerable.Range(0, count).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        }
    }
}
