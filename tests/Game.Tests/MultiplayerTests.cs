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
        private readonly Sprite[] _playerPortraits = Sprites(6);
        private readonly Sprite[] _minionPortraits = Sprites(6);
        private readonly Sprite[] _difficultySprites = Sprites(3);
        private Button _newCampaign, _loadCampaign, _skirmishButton;
        private Gamepad _pad;
        private Camera _camera;
        private Transform _skinsPoint, _levelPoint;
        private PlayerInputManager _joining;
        private readonly PlayerLobbyUI[] _panels = new PlayerLobbyUI[2];
        private MultiplayerSkirmishUI _skirmish;
        private MultiplayerCampaignUI _campaign;
        private readonly LevelTile[] _tiles = new LevelTile[2];

        public MultiplayerTests()
        {
            GameData.keepMultiplayerSettings = false;
            GameData.isLevelRestart = false;
        }

        public override void Dispose()
        {
            SetEdition("Full");
            base.Dispose();
        }

        [Fact]
        public void PlayersJoinPickSkinsFromTheSharedPoolAndBackAsksBeforeTheMainMenu()
        {
            StartMenu();
            _skirmishButton.onClick.Invoke();
            Assert.True(File.Exists(Path.Combine(dataPath, "MultiplayerSkirmish", "Save.dat")));
            Assert.True(Loads("MultiplayerSkirmishLobby"));
            Assert.Equal(GameMode.MultiplayerSkirmish, GameManager.gameMode);

            Tap(Keyboard.current[Key.J]);
            Assert.False(Field<Image>(_panels[0], "_notJoinedImage").enabled);
            Assert.True(Field<Image>(_panels[1], "_notJoinedImage").enabled);
            _pad = InputSystem.AddDevice<Gamepad>();
            Tap(_pad.leftShoulder);
            Assert.False(_joining);
            Assert.NotNull(InputActionsManager.all[0].GetComponentInChildren<EventSystem>());
            Assert.Null(InputActionsManager.all[1].GetComponentInChildren<EventSystem>());
            Engine.RunSeconds(1);
            Assert.Equal(_skinsPoint.position.x, _camera.transform.position.x, 1);

            PickSkins();

            AssertSkins(_panels[0], 5, 4);
            // Player 1 steps left past the slots player 0 holds.
            AssertSkins(_panels[1], 3, 2);
            Assert.True(_panels.All(p => p.areSkinsSelected));
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Engine.RunSeconds(1);
            Assert.Equal(_levelPoint.position.x, _camera.transform.position.x, 1);

            Tap(Keyboard.current.escapeKey);
            var popup = Object.FindObjectOfType<TimeoutPopup>();
            Assert.Equal("back-menu", Field<TextMeshProUGUI>(popup, "_message").text);
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Engine.RunSeconds(2.1f);
            Assert.Equal(0, popup.GetComponent<Animator>().GetInteger("State"));
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_rightLevelButton"));

            Tap(Keyboard.current.escapeKey);
            Tap(Keyboard.current.escapeKey);

            Assert.True(Loads("MainMenu"));
            Assert.Equal(GameMode.Single, GameManager.gameMode);
            Assert.Empty(PlayerInput.all);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void NewCampaignAsksBeforeOverwritingTheSaveThenLoadsTheCampaignLobby()
        {
            WriteSave("MultiplayerCampaign", new ProfileData { artifactsCount = 5 });
            StartMenu();

            _newCampaign.onClick.Invoke();
            Assert.Equal("override-profile", UIPopup.message01.text);
            PopupButton(false).onClick.Invoke();
            Assert.Equal(GameState.MultiplayerSubmenu, GameManager.currentGameState);
            Assert.Equal(5, GameData.GetProfileDataWithIndex(4).artifactsCount);
            _newCampaign.onClick.Invoke();
            PopupButton(true).onClick.Invoke();

            Assert.Equal(4, GameData.profileIndex);
            Assert.Equal(0, ReadSave("MultiplayerCampaign").artifactsCount);
            Assert.True(Loads("MultiplayerCampaignLobby"));
            Assert.Equal(GameMode.MultiplayerCampaign, GameManager.gameMode);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void CampaignButtonsWarnWithoutASaveAndOutsideTheFullEdition()
        {
            StartMenu();
            _loadCampaign.onClick.Invoke();
            Assert.Equal("no-profiles", UIPopup.message01.text);
            PopupButton(false).onClick.Invoke();

            foreach (var (edition, warning) in new[] { ("Demo", "not-available-in-demo"), ("Prologue", "not-available-in-prologue") })
            {
                SetEdition(edition);
                foreach (var button in new[] { _newCampaign, _loadCampaign })
                {
                    button.onClick.Invoke();
                    Assert.Equal(warning, UIPopup.message01.text);
                    PopupButton(false).onClick.Invoke();
                    Assert.Equal(GameState.MultiplayerSubmenu, GameManager.currentGameState);
                }
            }
            Engine.RunFrames(60);
            Assert.False(GameData.IsProfileExists(4));
            Assert.Equal("Untitled", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.exceptions);
        }

        [Theory]
        [InlineData("Demo", 0, 1, 200)]
        [InlineData("Prologue", 1, 4, 300)]
        public void OutsideTheFullEditionTheSkinsAreGivenAndTheSkirmishesAreTheEditions(string edition, int skin, int minionSkin, int firstLevel)
        {
            SetEdition(edition);
            StartLobby(false);

            Assert.False(Field<MultiplayerButton>(_panels[0], "_leftPlayerSkinButton").gameObject.activeSelf);
            AssertSkins(_panels[0], skin, minionSkin);
            AssertSkins(_panels[1], 2, 3);
            Tap(Keyboard.current.enterKey);
            Tap(_pad.buttonSouth);

            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Assert.Equal(firstLevel, GameManager.currentLevelConfig.levelIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SkirmishPickerSetsTheDifficultyRefusesAFinishedRunAndStartsANewGameWithTheSkins()
        {
            var save = new ProfileData();
            save.levelsData[50].waveIndex = 4;
            WriteSave("MultiplayerSkirmish", save);
            StartLobby(false);
            PickSkins();
            Assert.Same(GameManager.currentLevelConfig.multiplierLobbySprite, Field<Image>(_skirmish, "_levelImage").overrideSprite);
            Assert.Equal("Medium", Field<TextMeshProUGUI>(_skirmish, "_difficultyText").text);

            Tap(_pad.dpad.down);
            Tap(_pad.dpad.down);
            Tap(_pad.dpad.right);
            Tap(_pad.buttonSouth);
            var popup = Object.FindObjectOfType<TimeoutPopup>();
            Assert.Equal("no-saves", Field<TextMeshProUGUI>(popup, "_message").text);
            Tap(_pad.dpad.left);
            Assert.True(Highlighted(_skirmish, "_loadGameButton"));
            Engine.RunSeconds(2.1f);
            popup.GetComponent<Animator>().FireAnimationEvent("DestroyUI");

            Tap(Keyboard.current.wKey);
            Tap(Keyboard.current.enterKey);
            Tap(Keyboard.current.enterKey);
            Assert.Equal("Hard", Field<TextMeshProUGUI>(_skirmish, "_difficultyText").text);
            Assert.Same(_difficultySprites[2], Field<Image>(_skirmish, "_difficultyImage").overrideSprite);
            Assert.Equal(DifficultyType.Hard, ReadSave("MultiplayerSkirmish").difficulty);
            Tap(Keyboard.current.sKey);
            Tap(Keyboard.current.aKey);
            Tap(Keyboard.current.enterKey);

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
            StartLobby(false);
            PickSkins();

            Tap(_pad.dpad.down);
            Tap(_pad.dpad.down);
            Tap(_pad.dpad.right);
            Tap(_pad.buttonSouth);

            Assert.False(GameData.isLevelRestart);
            Assert.True(Loads("Skirmish01"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void CampaignMapShowsTheProfilesTilesSetsTheDifficultyBuysUpgradesAndStartsALevel()
        {
            WriteSave("MultiplayerCampaign", new ProfileData
            {
                artifactsCount = 1,
                unlockedGameAchievements = new[] { new GameAchievement(100, true, GameAchievementType.NoTowerDestroy, DifficultyType.Hard) }
            });
            StartLobby(true);
            PickSkins();
            Engine.RunSeconds(1);

            Assert.True(Field<Canvas>(_campaign, "_uiCanvas").enabled);
            Assert.True(Field<Image>(_campaign, "_universalMarketImage").gameObject.activeSelf);
            Assert.True(Field<SpriteRenderer>(_tiles[0], "_mapSprite").enabled);
            Assert.True(Field<SpriteRenderer>(_tiles[1], "_lockedSprite").enabled);
            Assert.Equal(_tiles[0].transform.position.x, _camera.transform.position.x, 1);
            Assert.Equal("Green Valley", Field<TextMeshProUGUI>(_campaign, "_levelNameText").text);
            var achievement = Object.FindObjectOfType<AchievementTile>();
            Assert.True(Field<GameObject>(achievement, "_finishedObject").activeSelf);
            Assert.Same(_difficultySprites[2], Field<Image>(achievement, "_difficultyImage").overrideSprite);

            Tap(Keyboard.current.dKey);
            Tap(Keyboard.current.enterKey);
            Assert.Equal("level-locked", Field<TextMeshProUGUI>(Object.FindObjectOfType<TimeoutPopup>(), "_message").text);
            Engine.RunSeconds(1.6f);
            Object.FindObjectOfType<TimeoutPopup>().GetComponent<Animator>().FireAnimationEvent("DestroyUI");
            Tap(Keyboard.current.aKey);
            Tap(_pad.dpad.up);
            Assert.Equal("Hard", Field<TextMeshProUGUI>(_campaign, "_difficultyText").text);
            Assert.Equal(DifficultyType.Hard, ReadSave("MultiplayerCampaign").difficulty);

            Tap(_pad.buttonNorth);
            Engine.RunSeconds(1);
            Tap(_pad.dpad.up);
            Assert.True(Field<GameObject>(_campaign, "_buyContainer").activeSelf);
            Assert.Equal("1", Field<TextMeshProUGUI>(_campaign, "_upgradeCostText").text);
            Tap(_pad.buttonSouth);
            Assert.False(Field<GameObject>(_campaign, "_buyContainer").activeSelf);
            Assert.Equal("0", Field<TextMeshProUGUI>(_campaign, "_artifactsCountText").text);
            var saved = ReadSave("MultiplayerCampaign");
            Assert.Equal(0, saved.artifactsCount);
            Assert.Contains(saved.availableUpgrades, u => u.upgradeType == BuildingUpgradeType.Pricker_V2);

            Tap(Keyboard.current.tabKey);
            Engine.RunSeconds(1);
            Tap(Keyboard.current.enterKey);

            Assert.True(GameData.isLevelRestart);
            Assert.True(Loads("Level01"));
            Assert.Equal(2, PlayerInput.all.Count);
            Assert.Equal(3, GameData.GetSkinsData(1).playerSkinIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ACampaignLeftMidWayResumesItsLastLevelWithoutTheMap()
        {
            WriteSave("MultiplayerCampaign", new ProfileData { isMenuMap = false, lastPlayedLevelIndex = 100 });
            StartLobby(true);
            PickSkins();

            Assert.False(ScreenFader.IsActive);
            Assert.False(Field<Canvas>(_campaign, "_uiCanvas").enabled);
            Assert.True(Loads("Level01"));
            Assert.Equal(2, PlayerInput.all.Count);
            Assert.Equal(4, GameData.GetSkinsData(0).minionSkinIndex);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void InTheLevelBothPlayersPlayOnTheSplitScreenAndGivingUpReturnsToTheLobbyWithTheSettingsKept()
        {
            StartLevel();
            var players = PawnPlayer.all.OrderBy(p => p.playerIndex).ToArray();
            Assert.Equal(new[] { "Skin5(Clone)", "Skin3(Clone)" }, players.Select(p => p.name));
            Assert.Equal(new[] { "MinionSkin4(Clone)", "MinionSkin2(Clone)" }, PawnMinion.all.OrderBy(m => m.playerIndex).Select(m => m.name));
            var rigs = new[] { GameObject.FindWithTag("MultiplayerCameraRig0").transform, GameObject.FindWithTag("MultiplayerCameraRig1").transform };
            Assert.Same(rigs[1].GetComponentInChildren<Camera>(), players[1].playerCamera);
            Assert.All(InputActionsManager.all, i => Assert.Equal("Player", i.playerInput.currentActionMap.name));
            InputSystem.SetValue(_pad.leftStick, new Vector2(1, 0));
            LevelRig.RunSeconds(10);
            InputSystem.SetValue(_pad.leftStick, Vector2.zero);
            Assert.True(players[1].transform.position.x > 40);
            // Apart, each view leans from its player toward the other: the screen is split.
            Assert.True(GameObject.Find("Mask").activeSelf);
            Assert.InRange(rigs[0].position.x, players[0].transform.position.x + 1, players[1].transform.position.x / 2);
            Assert.InRange(rigs[1].position.x, players[1].transform.position.x / 2, players[1].transform.position.x - 1);

            var menu = MultiplayerGameMenu.instance;
            Tap(Keyboard.current.escapeKey);
            Assert.Equal(1, menu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(0, Time.timeScale);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Assert.All(InputActionsManager.all, i => Assert.Equal("Menu", i.playerInput.currentActionMap.name));
            Assert.True(Highlighted(menu, "_resumeButton"));
            Tap(_pad.buttonEast);
            Assert.Equal(0, menu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.All(InputActionsManager.all, i => Assert.Equal("Player", i.playerInput.currentActionMap.name));

            InputSystem.RemoveDevice(_pad);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Assert.True(Field<TextMeshProUGUI>(menu, "_deviceText").enabled);
            Assert.False(Highlighted(menu, "_resumeButton"));
            InputSystem.AddDevice(_pad);
            Assert.False(Field<TextMeshProUGUI>(menu, "_deviceText").enabled);
            Assert.True(Highlighted(menu, "_resumeButton"));

            Tap(_pad.dpad.down);
            Tap(_pad.dpad.down);
            Tap(_pad.dpad.down);
            Tap(_pad.buttonSouth);

            Assert.True(GameData.keepMultiplayerSettings);
            Assert.True(GameData.isMenuMap);
            Assert.True(Loads("MultiplayerSkirmishLobby"));
            Assert.False(_joining);
            Assert.Equal(_levelPoint.position.x, _camera.transform.position.x, 1);
            Assert.True(Highlighted(_skirmish, "_leftLevelButton"));
            Tap(_pad.dpad.right);
            Assert.True(Highlighted(_skirmish, "_rightLevelButton"));
            Assert.Equal(1, Time.timeScale);
            Assert.True(Engine.exceptions.Count == 0, string.Join("\n----\n", Engine.exceptions.Take(4)));
        }

        [Fact]
        public void WhenTheBaseFallsTheLoseMenuStopsThePlayAndRestartsTheLevelForBothPlayers()
        {
            StartLevel();

            LevelRig.playerBase.ReceiveDamage(1000, 1000);
            Assert.True(LevelRig.RunUntil(() => GameManager.currentGameState == GameState.LoseMenu, 10));

            var menu = Object.FindObjectOfType<MultiplayerLoseMenu>();
            Assert.Equal(1, menu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(0, Time.timeScale);
            Assert.All(InputActionsManager.all, i => Assert.Equal("Menu", i.playerInput.currentActionMap.name));
            Assert.True(Highlighted(menu, "_restartButton"));
            Tap(_pad.buttonEast);
            Assert.Equal(GameState.LoseMenu, GameManager.currentGameState);
            Tap(Keyboard.current.enterKey);

            Assert.True(GameData.isLevelRestart);
            Assert.True(Engine.RunUntil(() => !menu && GameManager.currentGameState == GameState.Play, 300));
            Assert.Equal(2, PawnPlayer.all.Count);
            Assert.Equal(1, Time.timeScale);
            Assert.True(Engine.exceptions.Count == 0, string.Join("\n----\n", Engine.exceptions.Take(4)));
        }

        // ------------------------------------------------------------------------------------------ driving

        /// <summary>The lobby, skins and a new skirmish, which loads its level (the level rig, in its multiplayer form).</summary>
        private LevelRig StartLevel()
        {
            StartMenu();
            var rig = LevelRig.Register(50, r => SceneData.Set(SceneData.Add<PlayerPoint>("PlayerPoint1"), "_index", 1));
            rig.multiplayerRig = BuildMultiplayerRig;
            var skins = Enumerable.Range(0, 6).Select(i => Object.Instantiate(rig.playerPrefab, rig.prefabs)).ToArray();
            var minions = Enumerable.Range(0, 6).Select(i => Object.Instantiate(rig.minionPrefab, rig.prefabs)).ToArray();
            for (int i = 0; i < 6; i++)
                (skins[i].name, minions[i].name) = ("Skin" + i, "MinionSkin" + i);
            SceneData.Set(GameManager.instance, "_playerPrefabs", skins);
            SceneData.Set(GameManager.instance, "_minionPrefabs", minions);
            OpenLobby(false);
            PickSkins();
            Tap(_pad.dpad.down);
            Tap(_pad.dpad.down);
            Tap(_pad.buttonSouth);
            Assert.True(Loads("Skirmish01"));
            return rig;
        }

        /// <summary>Opens a lobby from the submenu; a player joins on the keyboard and mouse, another on a gamepad.</summary>
        private void StartLobby(bool campaign)
        {
            StartMenu();
            OpenLobby(campaign);
        }

        private void OpenLobby(bool campaign)
        {
            (campaign ? _loadCampaign : _skirmishButton).onClick.Invoke();
            Assert.True(Loads(campaign ? "MultiplayerCampaignLobby" : "MultiplayerSkirmishLobby"));
            _pad = InputSystem.AddDevice<Gamepad>();
            Tap(Keyboard.current[Key.J]);
            Tap(_pad.leftShoulder);
        }

        private void PickSkins()
        {
            Tap(Keyboard.current.enterKey);
            Tap(Keyboard.current.sKey);
            Tap(Keyboard.current.enterKey);
            Tap(Keyboard.current.sKey);
            Tap(Keyboard.current.enterKey);
            Tap(_pad.buttonSouth);
            Tap(_pad.dpad.down);
            Tap(_pad.buttonSouth);
            Tap(_pad.dpad.down);
            Tap(_pad.buttonSouth);
        }

        private void AssertSkins(PlayerLobbyUI panel, int player, int minion)
        {
            Assert.Equal(player, panel.skinsData.playerSkinIndex);
            Assert.Equal(minion, panel.skinsData.minionSkinIndex);
            Assert.Same(_playerPortraits[player], Field<Image>(panel, "_playerPortraitImage").overrideSprite);
            Assert.Same(_minionPortraits[minion], Field<Image>(panel, "_minionPortraitImage").overrideSprite);
        }

        private static Button PopupButton(bool yes)
        {
            return UIPopup.current.transform.Find(yes ? "_yesButton" : "_noButton").GetComponent<Button>();
        }

        private static bool Highlighted(Component owner, string button)
        {
            return Field<MultiplayerButton>(owner, button).transform.GetChild(1).gameObject.activeSelf;
        }

        private static void Tap(InputControl control)
        {
            InputSystem.Press(control);
            Engine.RunFrame();
            InputSystem.Release(control);
            Engine.RunFrame();
        }

        private static bool Loads(string scene)
        {
            return Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene && !LoadingManager.instance.GetComponentInChildren<Image>().enabled, 300);
        }

        private static T Field<T>(object owner, string name)
        {
            for (var t = owner.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private static void SetEdition(string edition)
        {
            var type = typeof(BuildSettings).Assembly.GetType("LORBEVEL.BuildType");
            typeof(BuildSettings).GetProperty("BuildType", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Enum.Parse(type, edition));
        }

        private ProfileData ReadSave(string folder)
        {
            using (var file = File.OpenRead(Path.Combine(dataPath, folder, "Save.dat")))
                return (ProfileData)new BinaryFormatter().Deserialize(file);
        }

        private void WriteSave(string folder, ProfileData profile)
        {
            Directory.CreateDirectory(Path.Combine(dataPath, folder));
            using (var file = File.Create(Path.Combine(dataPath, folder, "Save.dat")))
                new BinaryFormatter().Serialize(file, profile);
        }

        // ------------------------------------------------------------------------------------------ scenes

        /// <summary>The main menu with its multiplayer submenu open, and the lobby scenes registered.</summary>
        private void StartMenu()
        {
            Rigs.Managers();
            Engine.Build(BuildPrefabs);
            Rigs.EventSystem();
            Rigs.KeyboardPlayer();
            Engine.Build(() =>
            {
                var submenu = Screen<MultiplayerSubmenu>("MultiplayerSubmenu");
                _newCampaign = Part<Button>(submenu, "_newCampaignButton");
                _loadCampaign = Part<Button>(submenu, "_loadCampaignButton");
                _skirmishButton = Part<Button>(submenu, "_skirmishButton");
                Part<Button>(submenu, "_backButton");
            });
            SceneManager.RegisterScene("MultiplayerSkirmishLobby", () => BuildLobby(false));
            SceneManager.RegisterScene("MultiplayerCampaignLobby", () => BuildLobby(true));
            // The levels load empty unless the test builds one (an earlier test's builder would use its dead prefabs).
            SceneManager.RegisterScene("Skirmish01", null);
            SceneManager.RegisterScene("Level01", null);
            Engine.RunFrame();
            MultiplayerSubmenu.OpenMultiplayerSubmenu();
        }

        /// <summary>The popup prefabs GameManager hands out: assets, so they outlive the scenes.</summary>
        private static void BuildPrefabs()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Object.DontDestroyOnLoad(prefabs);
            SceneData.Set(GameManager.instance, "_uiPopupNo", Popup(prefabs.transform, "No", "_noButton"));
            SceneData.Set(GameManager.instance, "_uiPopupYesNo", Popup(prefabs.transform, "YesNo", "_yesButton", "_noButton"));
            var timeout = SceneData.Add<TimeoutPopup>("Timeout", prefabs.transform);
            Part<Image>(timeout, "_timeoutImage");
            Part<TextMeshProUGUI>(timeout, "_title");
            Part<TextMeshProUGUI>(timeout, "_message");
            Part<CanvasGroup>(timeout, "_pressToConfirm");
            Part<CanvasGroup>(timeout, "_pressToClose");
            SceneData.Set(GameManager.instance, "_timeoutPopup", timeout.gameObject);
        }

        private static GameObject Popup(Transform holder, string name, params string[] buttons)
        {
            var popup = Screen<UIPopup>(name, holder);
            Part<TextMeshProUGUI>(popup, "_title");
            Part<TextMeshProUGUI>(popup, "_message01");
            foreach (var button in buttons)
                Part<Button>(popup, button);
            return popup.gameObject;
        }

        /// <summary>A lobby scene: its camera and points, the joining manager, the two player panels and the level picker.</summary>
        private void BuildLobby(bool campaign)
        {
            _camera = SceneData.Add<Camera>("Main Camera");
            _camera.gameObject.tag = "MainCamera";
            _camera.transform.position = new Vector3(0, 0, -10);
            Rigs.EventSystem();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);

            var lobby = SceneData.Add<MultiplayerLobby>("MultiplayerLobby");
            SceneData.Set(lobby, "_eventSystemPrefab", SceneData.Add<EventSystem>("EventSystem", prefabs.transform).gameObject);
            SceneData.Set(lobby, "_cameraPointJoin", Point(lobby, "_cameraPointJoin", 0));
            _skinsPoint = Point(lobby, "_cameraPointSkins", 20);
            _levelPoint = Point(lobby, "_cameraPointLevel", 40);
            SceneData.Set(lobby, "_playerPortraits", _playerPortraits);
            SceneData.Set(lobby, "_minionPortraits", _minionPortraits);

            _joining = SceneData.Add<PlayerInputManager>("PlayerInputManager", lobby.transform);
            SceneData.Set(_joining, "m_PlayerPrefab", Rigs.PlayerInputObject(active: false));
            SceneData.Set(_joining, "m_MaxPlayerCount", 2);
            SceneData.Set(_joining, "m_NotificationBehavior", PlayerNotifications.InvokeUnityEvents);
            _joining.playerJoinedEvent.AddPersistentListener(lobby, "OnPlayerJoined");

            for (int i = 0; i < 2; i++)
            {
                var panel = _panels[i] = Screen<PlayerLobbyUI>("Player" + i, lobby.transform);
                SceneData.Set(panel, "_playerIndex", i);
                Part<Image>(panel, "_notJoinedImage");
                Part<Image>(panel, "_joinedImage").enabled = false;
                Part<TextMeshProUGUI>(panel, "_statusText");
                Part<Image>(panel, "_playerPortraitImage");
                Part<Image>(panel, "_minionPortraitImage");
                Buttons(panel, new[] { "_leftPlayerSkinButton", "_rightPlayerSkinButton" }, new[] { "_leftMinionSkinButton", "_rightMinionSkinButton" }, new[] { "_applySkinsButton" });
            }

            if (campaign)
                BuildCampaignMap();
            else
            {
                _skirmish = Screen<MultiplayerSkirmishUI>("MultiplayerSkirmishUI");
                Part<Image>(_skirmish, "_levelImage");
                Part<Image>(_skirmish, "_difficultyImage");
                Part<TextMeshProUGUI>(_skirmish, "_difficultyText");
                SceneData.Set(_skirmish, "_difficultySprites", _difficultySprites);
                Buttons(_skirmish, new[] { "_leftLevelButton", "_rightLevelButton" }, new[] { "_leftDifficultyButton", "_rightDifficultyButton" }, new[] { "_newGameButton", "_loadGameButton" });
            }
        }

        /// <summary>The multiplayer level rig's own parts: the split screen and the pause and lose menus.</summary>
        private static void BuildMultiplayerRig(Transform rig)
        {
            BuildSplitScreen(rig, true);
            var menu = Screen<MultiplayerGameMenu>("MultiplayerGameMenu", rig);
            Part<TextMeshProUGUI>(menu, "_deviceText").enabled = false;
            Buttons(menu, new[] { "_resumeButton" }, new[] { "_restartButton" }, new[] { "_loadCheckpointButton" }, new[] { "_giveUpButton" }, new[] { "_exitButton" });
            var lose = Screen<MultiplayerLoseMenu>("MultiplayerLoseMenu", rig);
            Buttons(lose, new[] { "_restartButton" }, new[] { "_loadCheckpointButton" }, new[] { "_exitButton" });
        }

        /// <summary>
        /// The split screen of the multiplayer level rig: a camera rig and a screen image for each player, found by
        /// their tags, and the canvas with its mask.
        /// </summary>
        private static (Transform[], RawImage[]) BuildSplitScreen(Transform parent, bool dynamicSplit)
        {
            var split = SceneData.Add<SplitCamera>("SplitCamera", parent);
            split.gameObject.AddComponent<Camera>().tag = "MainCamera";
            SceneData.Set(split, "_dynamicSplit", dynamicSplit);
            SceneData.Set(split, "initialDistanceToSplit", 20f);
            SceneData.Set(split, "extraHorizontalDistanceToSplit", 10f);
            var canvas = SceneData.Add<Canvas>("Canvas", split.transform);
            canvas.enabled = false;
            canvas.gameObject.AddComponent<CanvasScaler>();
            var mask = SceneData.Add<RectTransform>("Mask", canvas.transform);
            SceneData.Set(split, "maskOverlay", mask);
            SceneData.Set(split, "textureOverlay", SceneData.Add<RectTransform>("Texture", mask));
            var rigs = new Transform[2];
            var images = new RawImage[2];
            for (int i = 0; i < 2; i++)
            {
                rigs[i] = Child(split, "CameraRig" + i);
                rigs[i].gameObject.tag = "MultiplayerCameraRig" + i;
                SceneData.Add<Camera>("Camera", rigs[i]);
                images[i] = SceneData.Add<RawImage>("Image" + i, i == 0 ? canvas.transform : mask.GetChild(0));
                images[i].gameObject.tag = "MultiplayerImage" + i;
            }
            return (rigs, images);
        }

        /// <summary>The campaign map: two level tiles, the market's cards of each tower and an achievement tile.</summary>
        private void BuildCampaignMap()
        {
            var ui = _campaign = Screen<MultiplayerCampaignUI>("MultiplayerCampaignUI");
            SceneData.Set(ui, "_mapCamera", _camera);
            Part<Camera>(ui, "_marketCamera");
            foreach (var field in new[] { "_difficultyText", "_artifactsCountText", "_levelNameText", "_levelDescriptionText", "_towerNameText", "_towerDescriptionText", "_upgradeCostText" })
                Part<TextMeshProUGUI>(ui, field);
            Part<Canvas>(ui, "_uiCanvas");
            Part<Canvas>(ui, "_worldCanvas");
            foreach (var field in new[] { "_difficultyImage", "_gamepadMapImage", "_gamepadMarketImage", "_gamepadStartImage", "_gamepadBuyImage", "_universalMapImage", "_universalMarketImage", "_universalStartImage", "_universalBuyImage" })
                Part<Image>(ui, field);
            foreach (var field in new[] { "_mapContainer", "_marketContainer", "_buyContainer" })
                SceneData.Set(ui, field, Child(ui, field).gameObject);
            SceneData.Set(ui, "_difficultySprites", _difficultySprites);

            var achievement = SceneData.Add<AchievementTile>("NoTowerDestroy", Child(ui, "_achievementsHolder"));
            SceneData.Set(ui, "_achievementsHolder", achievement.transform.parent);
            SceneData.Set(achievement, "_achievementType", GameAchievementType.NoTowerDestroy);
            SceneData.Set(achievement, "_finishedObject", Child(achievement, "Finished").gameObject);
            SceneData.Set(achievement, "_unfinishedObject", Child(achievement, "Unfinished").gameObject);
            Part<Image>(achievement, "_difficultyImage");
            SceneData.Set(achievement, "_difficultySprites", _difficultySprites);

            var group = Child(ui, "Group");
            for (int i = 0; i < 2; i++)
            {
                var tile = _tiles[i] = SceneData.Add<LevelTile>("Tile" + i, group);
                tile.transform.position = new Vector3(100 + 10 * i, 0, 0);
                SceneData.Set(tile, "_levelIndex", 100 + i);
                foreach (var field in new[] { "_mapSprite", "_wonSprite", "_lockedSprite" })
                    Part<SpriteRenderer>(tile, field);
                var difficulties = Child(tile, "_difficultiesParent");
                SceneData.Set(tile, "_difficultiesParent", difficulties);
                for (int d = 0; d < 3; d++)
                    SceneData.Add<SpriteRenderer>("Difficulty" + d, difficulties);
            }
            var market = Child(ui, "Market");
            foreach (var tower in new[] { "Pricker", "Pricker_V2", "Boomer", "Spitter", "QuakeHammer", "Dragon", "TeslaDome" })
            {
                var card = SceneData.Add<MarketCard>(tower, market);
                SceneData.Set(card, "_buildingConfigObject", Resources.Load<BuildingConfigObject>("BuildingConfigs/" + tower));
                foreach (var field in new[] { "_cardSprite", "_hiddenSprite", "_highlightSprite" })
                    Part<SpriteRenderer>(card, field);
            }
        }

        private static Transform Child(Component owner, string name)
        {
            var child = new GameObject(name).transform;
            child.SetParent(owner.transform, false);
            return child;
        }

        private static Transform Point(Component owner, string field, float x)
        {
            var point = new GameObject(field).transform;
            point.SetParent(owner.transform, false);
            point.position = new Vector3(x, 0, 0);
            SceneData.Set(owner, field, point);
            return point;
        }

        /// <summary>
        /// MultiplayerButtons laid out in rows (a normal and a selected child each), each linked to its neighbours; a
        /// shorter row is reached through its last button.
        /// </summary>
        private static void Buttons(Component owner, params string[][] rows)
        {
            var grid = rows.Select(row => row.Select(field =>
            {
                var button = SceneData.Add<MultiplayerButton>(field, owner.transform);
                new GameObject("Normal").transform.SetParent(button.transform, false);
                new GameObject("Selected").transform.SetParent(button.transform, false);
                SceneData.Set(owner, field, button);
                return button;
            }).ToArray()).ToArray();
            for (int r = 0; r < grid.Length; r++)
            {
                for (int c = 0; c < grid[r].Length; c++)
                {
                    var button = grid[r][c];
                    if (c > 0)
                        SceneData.Set(button, "_leftButton", grid[r][c - 1]);
                    if (c + 1 < grid[r].Length)
                        SceneData.Set(button, "_rightButton", grid[r][c + 1]);
                    if (r > 0)
                        SceneData.Set(button, "_upButton", grid[r - 1][Math.Min(c, grid[r - 1].Length - 1)]);
                    if (r + 1 < grid.Length)
                        SceneData.Set(button, "_downButton", grid[r + 1][Math.Min(c, grid[r + 1].Length - 1)]);
                }
            }
        }

        private static Sprite[] Sprites(int count)
        {
            return Enumerable.Range(0, count).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        }

        private static T Screen<T>(string name, Transform parent = null) where T : Component
        {
            var screen = SceneData.Add<T>(name, parent);
            screen.gameObject.AddComponent<Animator>();
            return screen;
        }

        private static T Part<T>(Component owner, string field) where T : Component
        {
            var part = SceneData.Add<T>(field, owner.transform);
            SceneData.Set(owner, field, part);
            return part;
        }
    }
}
