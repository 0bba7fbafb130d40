/*
 * Tests the campaign map and its market by building the scene by hand, saving a prepared profile
 * and pressing keys. OpenMap creates profile 0, lets the test change it, saves it, sets English
 * and supplies a timeout popup prefab. It then loads MenuMap and builds the map objects with
 * BuildMap once a keyboard player and an event system exist. The tests read tile and card children
 * by name through the Look helpers and read the saved file back with Saved. They match difficulty
 * images against the _badges sprites made in the constructor, whose order follows DifficultyType.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using TMPro;
using Translatrone;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The campaign map scene (MenuMap with its map canvases, level tiles, map groups, market cards and achievement
    /// tiles) on a keyboard player and a profile prepared through GameData, in the full edition.
    /// </summary>
    public class MapTests : GameTest
    {
        /// <summary>
        /// Set by BuildMap; _canvas is the full-edition canvas the tests read, and _demoCanvas must
        /// stay hidden.
        /// </summary>
        private MenuMap _map;
        private MenuMapCanvas _canvas;
        private MenuMapCanvas _demoCanvas;
        private LevelTile[] _tiles;
        private GameObject _fullWorld;
        private GameObject _demoWorld;
        private GameObject _prologueWorld;
        private GameObject _secondRegion;
        private AchievementTile _noBaseDamage;
        private AchievementTile _noMinionKnockout;
        private TextMeshProUGUI _artifactsText;
        private Button _marketModeButton;

        public MapTests()
        {
            // One distinct 1x1 sprite per DifficultyType in enum order, so an image's sprite can
            // be turned back into a difficulty by its index in this array.
            _badges = Enum.GetValues<DifficultyType>()
                .Select(d => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        }

        [Fact]
        public void TheMapShowsTheWonLevelsAndLoadsTheChosenLevelOnTheChosenDifficulty()
        {
            OpenMap(p =>
            {
                // Level 0 is won on Hard, level 1 on Easy, and level 1 is the last played, so
                // level 2 is open but not won.
                Win(p, 0, DifficultyType.Hard);
                Win(p, 1, DifficultyType.Easy);
                p.lastPlayedLevelIndex = 1;
            });

            Assert.True(_fullWorld.activeSelf && _canvas.gameObject.activeSelf);
            Assert.False(_demoWorld.activeSelf || _prologueWorld.activeSelf || _demoCanvas.gameObject.activeSelf);
            // Look reports the lock, the won state and the enabled difficulty marks; Region2 is
            // active because level 0, its _wonLevelToActivate, is won.
            Assert.Equal(new[] { "Won Hard", "Won Easy", "Unlocked" }, _tiles.Select(Look));
            Assert.True(_secondRegion.activeSelf);
            // Only the tile of level 1, the last played level, has its map sprite enabled.
            Assert.Equal(new[] { false, true, false }, _tiles.Select(t => MapSprite(t).enabled));
            Assert.Equal("Stone Pass", _canvas.levelNameText.text);
            Assert.Equal("Medium", _canvas.difficultyText.text);

            // D moves to level 2; raising the difficulty shows Hard with its badge and is written
            // to the saved profile at once.
            Press(Key.D);
            _canvas.upDifficultyButton.onClick.Invoke();

            Assert.Equal("Dark Forest", _canvas.levelNameText.text);
            Assert.Equal(2, GameManager.currentLevelConfig.levelIndex);
            Assert.Equal("Hard", _canvas.difficultyText.text);
            Assert.Same(Badge(DifficultyType.Hard), _canvas.difficultyImage.overrideSprite);
            Assert.Equal(DifficultyType.Hard, Saved().difficulty);

            // Enter loads the selected level, Level03 for index 2, and GameData keeps the chosen
            // difficulty.
            Press(Key.Enter);

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Level03", 600));
            Assert.Equal(DifficultyType.Hard, GameData.difficulty);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ALockedTileGivesTheLockedContentPopupAndDoesNotLoad()
        {
            // Only level 0 is won, on Medium, so level 2 is locked.
            OpenMap(p => Win(p, 0, DifficultyType.Medium));

            Press(Key.D);
            Press(Key.D);
            Assert.Equal("Locked", Look(_tiles[2]));
            Assert.Equal("Dark Forest", _canvas.levelNameText.text);

            // Enter on the locked tile brings up the timeout popup with the lock message and keeps
            // MenuMap loaded.
            Press(Key.Enter);
            Engine.RunSeconds(1f);

            Assert.Equal("This level is locked. Complete the previous levels first.", PopupMessage());
            Assert.Equal("MenuMap", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void OnAFreshProfileTheNextRegionIsHiddenAndBackAsksToReturnToTheMainMenu()
        {
            // With no level won, Region2 stays inactive.
            OpenMap(p => { });
            Assert.False(_secondRegion.activeSelf);

            // The first Escape asks; the second Escape confirms and returns to MainMenu.
            Press(Key.Escape);
            Assert.Equal("Return to the main menu?", PopupMessage());
            Press(Key.Escape);

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 600));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void BuyingAnUpgradeTakesTheArtifactsSavesAndTheNextLevelHasIt()
        {
            // Three artifacts; the market button switches modes and W then selects the card shown
            // as Pricker II, costing 1.
            OpenMap(p => p.artifactsCount = 3);

            _marketModeButton.onClick.Invoke();
            // Switching to the market runs a fade, and the container alphas are checked only after
            // it ends.
            Assert.True(Engine.RunUntil(() => !ScreenFader.IsActive, 120));
            Assert.Equal(1f, _canvas.marketContainerGroup.alpha);
            Assert.Equal(0f, _canvas.mapContainerGroup.alpha);
            Press(Key.W);

            Assert.Equal("Pricker II", _canvas.towerNameText.text);
            Assert.Equal("Pricker upgraded to level 2. It hits harder and lasts longer.", _canvas.towerDescriptionText.text);
            Assert.Equal("1", _canvas.upgradeCostText.text);
            Assert.Equal(1f, _canvas.buyContainerGroup.alpha);

            _canvas.buyButton.onClick.Invoke();

            // Cost 1 from 3 leaves 2, both shown and saved; the buy panel hides once the upgrade
            // is owned.
            Assert.Equal("2", _artifactsText.text);
            Assert.Equal(0f, _canvas.buyContainerGroup.alpha);
            ProfileData saved = Saved();
            Assert.Equal(2, saved.artifactsCount);
            // The saved upgrade carries the Pricker building type and the upgrade type from the
            // Pricker_V2 config.
            Assert.Contains(saved.availableUpgrades, u => u.buildingType == BuildingType.Pricker && u.upgradeType == Config("Pricker_V2").buildingConfig.upgradeType);
            // Configs built as a level would build them: the V2 upgrade is available and V3 is
            // not.
            BuildingConfig[] nextLevel = null;
            GameManager.InitializeBuildingConfigs(ref nextLevel);
            Assert.True(GameManager.GetBuildingConfigOfType(nextLevel, Config("Pricker_V2")).available);
            Assert.False(GameManager.GetBuildingConfigOfType(nextLevel, Config("Pricker_V3")).available);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void WithoutEnoughArtifactsOrForAHiddenCardTheMarketWarnsAndSellsNothing()
        {
            // A card not yet discovered: its config asks for a level that the profile has not won.
            Config("Boomer_V2").buildingConfig.levelCompletedRequirement = "Level02";
            OpenMap(p => p.artifactsCount = 1);
            // Tab opens the market as the market button does.
            Press(Key.Tab);
            Assert.True(Engine.RunUntil(() => !ScreenFader.IsActive, 120));

            // Two W presses reach a card costing 2 while only 1 artifact is held, so Enter gives
            // the not-enough warning.
            Press(Key.W);
            Press(Key.W);
            Assert.Equal("2", _canvas.upgradeCostText.text);
            Press(Key.Enter);
            Assert.Equal("You cannot buy this upgrade. Not enough artifacts.", PopupMessage());
            // 1.6 s lets the warning's timer run out, and firing DestroyUI removes that closed
            // popup before the next checks.
            Engine.RunSeconds(1.6f);
            UnityEngine.Object.FindObjectOfType<TimeoutPopup>().GetComponent<Animator>().FireAnimationEvent("DestroyUI");

            // D reaches Boomer_V2, hidden because Level02 is not won: its name is ?, its text is
            // the undiscovered line and no buy panel shows.
            Press(Key.D);
            Assert.Equal("?", _canvas.towerNameText.text);
            Assert.Equal("This tower has not been discovered yet.", _canvas.towerDescriptionText.text);
            Assert.Equal(0f, _canvas.buyContainerGroup.alpha);
            // The next tower has no cards here: the move is refused.
            Press(Key.D);
            Assert.Equal("?", _canvas.towerNameText.text);
            // Enter on the hidden card also gives the not-enough warning instead of a purchase.
            Press(Key.Enter);
            Assert.Equal("You cannot buy this upgrade. Not enough artifacts.", PopupMessage());

            // Neither attempt spent artifacts or made any upgrade config available.
            Assert.Equal(1, Saved().artifactsCount);
            Assert.DoesNotContain(MenuMap.allBuildingConfigs, c => c.isUpgrade && c.available);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheSelectedLevelsAchievementsShowTheHighestDifficultyTheyWereWonOn()
        {
            OpenMap(p =>
            {
                p.difficulty = DifficultyType.Hard;
                // Newest first, as a level's end saves them: a later win on a lower difficulty.
                p.unlockedGameAchievements = new[]
                {
                    new GameAchievement(0, true, GameAchievementType.NoBaseDamage, DifficultyType.Easy),
                    new GameAchievement(0, true, GameAchievementType.NoBaseDamage, DifficultyType.Medium),
                    new GameAchievement(1, true, GameAchievementType.NoMinionKnockout, DifficultyType.Easy)
                };
            });

            // With level 0 selected, NoBaseDamage shows Medium, the higher of its Easy and Medium
            // records; NoMinionKnockout has only a level 1 record, so it shows unfinished.
            Assert.Equal(1f, _canvas.achievementsGroup.alpha);
            Assert.Equal("Finished Medium", Look(_noBaseDamage));
            Assert.Equal("Unfinished", Look(_noMinionKnockout));

            // Moving to level 1 swaps which tile is finished.
            Press(Key.D);

            Assert.Equal("Unfinished", Look(_noBaseDamage));
            Assert.Equal("Finished Easy", Look(_noMinionKnockout));
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------ driving and reading

        private static void Press(Key key)
        {
            // Press and release on separate frames, so each call is one full key press.
            InputSystem.PressKey(key);
            Engine.RunFrame();
            InputSystem.ReleaseKey(key);
            Engine.RunFrame();
        }

        private static void Win(ProfileData profile, int levelIndex, DifficultyType difficulty)
        {
            // Marks the level won and sets its highest difficulty; the rest of the entry stays as
            // CreateProfile left it.
            profile.levelsData[levelIndex].isLevelWon = true;
            profile.levelsData[levelIndex].highestDifficultyWon = difficulty;
        }

        private ProfileData Saved()
        {
            // Reads Profile1/Save.dat, where profile index 0 is stored, so asserts see what was
            // written to disk, not only the copy held in GameData.
            using (var file = File.OpenRead(Path.Combine(dataPath, "Profile1", "Save.dat")))
                return (ProfileData)new BinaryFormatter().Deserialize(file);
        }

        /// <summary>
        /// Loads the shared BuildingConfigObject asset; a change made to it, as in the hidden-card
        /// test, is seen by the cards built from it.
        /// </summary>
        private static BuildingConfigObject Config(string name) => Resources.Load<BuildingConfigObject>("BuildingConfigs/" + name);

        private readonly Sprite[] _badges;

        /// <summary>
        /// Indexes by the enum's number, which matches the constructor's array only while
        /// DifficultyType values run 0, 1, 2 and so on in order.
        /// </summary>
        private Sprite Badge(DifficultyType difficulty) => _badges[(int)difficulty];

        /// <summary>The message of the timeout popup that is shown (its animator's State is On), or null.</summary>
        private static string PopupMessage()
        {
            // Several timeout popups may exist at once, so only the one whose animator State is 1
            // is read, and its text comes from the child named Message.
            var popup = UnityEngine.Object.FindObjectsOfType<TimeoutPopup>().FirstOrDefault(p => p.GetComponent<Animator>().GetInteger("State") == 1);
            return popup ? popup.transform.Find("Message").GetComponent<TextMeshProUGUI>().text : null;
        }

        private static SpriteRenderer MapSprite(LevelTile tile) => tile.transform.Find("Map").GetComponent<SpriteRenderer>();

        private static string Look(LevelTile tile)
        {
            // Locked takes precedence; a won tile lists the names of its enabled difficulty marks,
            // which Tile names after DifficultyType values, so a Hard win reads Won Hard.
            if (tile.transform.Find("Locked").GetComponent<SpriteRenderer>().enabled)
                return "Locked";
            if (!tile.transform.Find("Won").GetComponent<SpriteRenderer>().enabled)
                return "Unlocked";
            var marks = tile.transform.Find("Difficulties").GetComponentsInChildren<SpriteRenderer>().Where(s => s.enabled);
            return "Won " + string.Join(" ", marks.Select(s => s.name));
        }

        private string Look(AchievementTile tile)
        {
            bool finished = tile.transform.Find("Finished").gameObject.activeSelf;
            // Exactly one of Finished and Unfinished must be active, or the test fails here.
            Assert.NotEqual(finished, tile.transform.Find("Unfinished").gameObject.activeSelf);
            var image = tile.transform.Find("Difficulty").GetComponent<Image>();
            if (!finished)
                return image.enabled ? "Unfinished with a badge" : "Unfinished";
            // The badge's index in _badges is cast back to DifficultyType, so Medium's sprite
            // gives Finished Medium.
            return "Finished " + (DifficultyType)Array.IndexOf(_badges, image.overrideSprite);
        }

        // ------------------------------------------------------------------ the map scene

        private void OpenMap(Action<ProfileData> prepare)
        {
            // The profile is created, changed and saved before MenuMap loads, so the map starts
            // from that saved state.
            Rigs.Managers();
            GameData.CreateProfile(0);
            prepare(GameData.profileData);
            GameData.SaveCurrentProfile();
            // English so the texts compared in the tests match.
            TranslationsManager.SetLanguage(Language.English);
            SceneData.Set(GameManager.instance, "_timeoutPopup", TimeoutPopupPrefab());
            // The scene is loaded and a frame is run before the player and the objects are built,
            // so they are created in MenuMap.
            SceneManager.LoadScene("MenuMap");
            Engine.RunFrame();
            InputActionsManager player = Rigs.KeyboardPlayer();
            Engine.Build(() =>
            {
                var eventSystem = Rigs.EventSystem();
                // The player's UI input module is the one added to this event system, so key
                // presses reach the map UI.
                player.playerInput.uiInputModule = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
                BuildMap();
            });
            Engine.RunFrame();
        }

        private void BuildMap()
        {
            // Builds MenuMap with both canvases, three world maps, two regions holding three level
            // tiles, four market cards and two achievement tiles, then stores them in MenuMap's
            // fields.
            _map = SceneData.Add<MenuMap>("MenuMap");
            Transform root = _map.transform;
            _canvas = MapCanvas("FullCanvas", root);
            _demoCanvas = MapCanvas("DemoCanvas", root);
            _noBaseDamage = Achievement(GameAchievementType.NoBaseDamage, _canvas.achievementsGroup.transform);
            _noMinionKnockout = Achievement(GameAchievementType.NoMinionKnockout, _canvas.achievementsGroup.transform);

            _fullWorld = World("FullWorldMap", root);
            _demoWorld = World("DemoWorldMap", root);
            _prologueWorld = World("PrologueWorldMap", root);
            Transform firstRegion = new GameObject("Region1").transform;
            firstRegion.SetParent(_fullWorld.transform, false);
            var group = SceneData.Add<MenuMapGroup>("Region2", _fullWorld.transform);
            // Region2 appears only once level 0 is won, and it holds level 2's tile.
            SceneData.Set(group, "_wonLevelToActivate", 0);
            _secondRegion = group.gameObject;
            _tiles = new[] { Tile(0, firstRegion), Tile(1, firstRegion), Tile(2, group.transform) };
            Transform market = new GameObject("Market").transform;
            market.SetParent(_fullWorld.transform, false);
            // Three Pricker cards and one Boomer card; in the market tests W moves between a
            // tower's cards and D to another tower.
            foreach (string card in new[] { "Pricker", "Pricker_V2", "Pricker_V3", "Boomer_V2" })
                Card(card, market);

            _artifactsText = SceneData.Add<TextMeshProUGUI>("Artifacts", root);
            _marketModeButton = SceneData.Add<Button>("MarketMode", root);
            SceneData.Set(_map, "_fullMapCanvas", _canvas);
            SceneData.Set(_map, "_demoMapCanvas", _demoCanvas);
            SceneData.Set(_map, "_artifactsCountText", _artifactsText);
            SceneData.Set(_map, "_mapModeButton", SceneData.Add<Button>("MapMode", root));
            SceneData.Set(_map, "_marketModeButton", _marketModeButton);
            SceneData.Set(_map, "_fullWorldMap", _fullWorld.transform);
            SceneData.Set(_map, "_demoWorldMap", _demoWorld.transform);
            SceneData.Set(_map, "_prologueWorldMap", _prologueWorld.transform);
            SceneData.Set(_map, "_worldCanvas", SceneData.Add<Canvas>("WorldCanvas", root));
            foreach (string hint in new[] { "_gamepadMapImage", "_gamepadMarketImage", "_keyboardMapImage", "_keyboardMarketImage" })
                SceneData.Set(_map, hint, SceneData.Add<Image>(hint, root));
            // DifficultySprite is a non-public nested type, so its array is made by reflection:
            // three entries for difficulties 0 to 2, each with the matching badge.
            Type entry = typeof(MenuMap).GetNestedType("DifficultySprite", BindingFlags.NonPublic);
            Array sprites = Array.CreateInstance(entry, 3);
            for (int i = 0; i < 3; i++)
            {
                object e = Activator.CreateInstance(entry);
                entry.GetField("type").SetValue(e, (DifficultyType)i);
                entry.GetField("sprite").SetValue(e, Badge((DifficultyType)i));
                sprites.SetValue(e, i);
            }
            SceneData.Set(_map, "_difficultySprites", sprites);
        }

        private static MenuMapCanvas MapCanvas(string name, Transform parent)
        {
            var canvas = SceneData.Add<MenuMapCanvas>(name, parent);
            // Fills every public field of MenuMapCanvas with a new child named after the field,
            // carrying a component of the field's type.
            foreach (FieldInfo field in typeof(MenuMapCanvas).GetFields())
            {
                var go = new GameObject(field.Name);
                go.transform.SetParent(canvas.transform, false);
                field.SetValue(canvas, go.AddComponent(field.FieldType));
            }
            return canvas;
        }

        private static GameObject World(string name, Transform parent)
        {
            var world = new GameObject(name);
            world.transform.SetParent(parent, false);
            // Each world gets one camera tagged MapCamera and one tagged MarketCamera.
            SceneData.Add<Camera>("MapCamera", world.transform).gameObject.tag = "MapCamera";
            SceneData.Add<Camera>("MarketCamera", world.transform).gameObject.tag = "MarketCamera";
            return world;
        }

        private static LevelTile Tile(int levelIndex, Transform region)
        {
            var tile = SceneData.Add<LevelTile>("Tile" + levelIndex, region);
            // Tiles are placed 4 units apart along x by level index.
            tile.transform.localPosition = new Vector3(levelIndex * 4f, 0f, 0f);
            SceneData.Set(tile, "_levelIndex", levelIndex);
            SceneData.Set(tile, "_mapSprite", SceneData.Add<SpriteRenderer>("Map", tile.transform));
            SceneData.Set(tile, "_wonSprite", SceneData.Add<SpriteRenderer>("Won", tile.transform));
            SceneData.Set(tile, "_lockedSprite", SceneData.Add<SpriteRenderer>("Locked", tile.transform));
            var marks = new GameObject("Difficulties").transform;
            marks.SetParent(tile.transform, false);
            // One mark per difficulty, named after the value so that Look(LevelTile) can read the
            // names back.
            foreach (DifficultyType d in Enum.GetValues<DifficultyType>())
                SceneData.Add<SpriteRenderer>(d.ToString(), marks);
            SceneData.Set(tile, "_difficultiesParent", marks);
            return tile;
        }

        private static MarketCard Card(string config, Transform market)
        {
            var card = SceneData.Add<MarketCard>(config, market);
            SceneData.Set(card, "_buildingConfigObject", Config(config));
            SceneData.Set(card, "_cardSprite", SceneData.Add<SpriteRenderer>("Card", card.transform));
            SceneData.Set(card, "_hiddenSprite", SceneData.Add<SpriteRenderer>("Hidden", card.transform));
            SceneData.Set(card, "_highlightSprite", SceneData.Add<SpriteRenderer>("Highlight", card.transform));
            return card;
        }

        private AchievementTile Achievement(GameAchievementType type, Transform parent)
        {
            var tile = SceneData.Add<AchievementTile>(type.ToString(), parent);
            SceneData.Set(tile, "_achievementType", type);
            SceneData.Set(tile, "_finishedObject", SceneData.Add<Image>("Finished", tile.transform).gameObject);
            SceneData.Set(tile, "_unfinishedObject", SceneData.Add<Image>("Unfinished", tile.transform).gameObject);
            SceneData.Set(tile, "_difficultyImage", SceneData.Add<Image>("Difficulty", tile.transform));
            // The sprites are the _badges in enum order, the same ones that Look(AchievementTile)
            // maps back.
            SceneData.Set(tile, "_difficultySprites", Enum.GetValues<DifficultyType>().Select(Badge).ToArray());
            return tile;
        }

        /// <summary>The timeout popup prefab: an asset outside the scene, so it lives under an inactive holder.</summary>
        private static GameObject TimeoutPopupPrefab()
        {
            GameObject prefab = null;
            // The popup is captured into prefab inside the Engine.Build callback and returned
            // afterwards.
            Engine.Build(() =>
            {
                var holder = new GameObject("Prefabs");
                holder.SetActive(false);
                // DontDestroyOnLoad keeps the holder when MenuMap loads, because the prefab is
                // built before that scene load.
                UnityEngine.Object.DontDestroyOnLoad(holder);
                var popup = SceneData.Add<TimeoutPopup>("TimeoutPopup", holder.transform);
                SceneData.Set(popup, "_timeoutImage", SceneData.Add<Image>("Timeout", popup.transform));
                SceneData.Set(popup, "_title", SceneData.Add<TextMeshProUGUI>("Title", popup.transform));
                SceneData.Set(popup, "_message", SceneData.Add<TextMeshProUGUI>("Message", popup.transform));
                SceneData.Set(popup, "_pressToConfirm", SceneData.Add<CanvasGroup>("PressToConfirm", popup.transform));
                SceneData.Set(popup, "_pressToClose", SceneData.Add<CanvasGroup>("PressToClose", popup.transform));
                prefab = popup.gameObject;
            });
            return prefab;
        }
    }
}
