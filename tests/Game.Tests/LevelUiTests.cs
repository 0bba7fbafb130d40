/*
 * Drives a built level rig the way a player would: taps keys, clicks menu buttons by child name,
 * runs frames or seconds, and checks game state, time scale, the active input action map and the
 * UI that results. The rig, the game's static managers (GameManager, LevelManager,
 * GamePopupManager, GameData) and Engine's exception list are shared state, so each test builds
 * the rig first and ends by asserting that Engine recorded no exceptions. The helpers at the
 * bottom do the repeated steps: reloading the level, killing monsters until a condition holds,
 * building tutorial steps and a shadow prefab, tapping keys and clicking buttons.
 */
using System.Linq;
using Example;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The in-level menus, popups, tutorial, comic bubbles, HUD and debug tools on the level rig.
    /// </summary>
    public class LevelUiTests : GameTest
    {
        /// <summary>
        /// Debug.isDebugBuild is static and one test sets it to true, so it is reset here before
        /// base cleanup, or later tests would run as a development build.
        /// </summary>
        public override void Dispose()
        {
            Debug.isDebugBuild = false;
            base.Dispose();
        }

        [Fact]
        public void ThePauseMenuOpensOnPauseAndOnFocusLossAndStopsTimeUntilResumed()
        {
            LevelRig.Build();
            var menu = SinglePlayerGameMenu.instance;

            // One Escape tap opens the pause menu: state GameMenu, time scale 0, Animator "State"
            // 1 and the "Menu" action map.
            Tap(Key.Escape);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, menu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal("Menu", Input().currentActionMap.name);
            // Time.time staying the same across a second of frames shows that play time is truly
            // frozen.
            float time = Time.time;
            LevelRig.RunSeconds(1f);
            Assert.Equal(time, Time.time);

            // Resuming restores Play, time scale 1 and the "Player" action map.
            Click(menu, "_resumeButton");
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("Player", Input().currentActionMap.name);

            // Losing application focus opens the same menu, and Escape then closes it again, which
            // sets the Animator "State" back to 0.
            Application.SetFocus(false);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);
            Tap(Key.Escape);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.Equal(0, menu.GetComponent<Animator>().GetInteger("State"));
            NoExceptions();
        }

        [Fact]
        public void LoadCheckpointResumesAtTheLastAutosaveAndRestartStartsTheLevelAnewBehindTheLoadingScreen()
        {
            LevelRig.Build();
            TextMeshProUGUI progress = null;
            // The Loading scene builder adds a progress text and wires it into LoadingLayout's
            // _progressText field, so the test can read what the loading screen shows.
            SceneManager.RegisterScene("Loading", () =>
            {
                progress = SceneData.Add<TextMeshProUGUI>("Progress");
                SceneData.Set(SceneData.Add<LoadingLayout>("LoadingLayout"), "_progressText", progress);
            });
            // The checkpoint to come back to is the autosave at the second wave, wave index 1.
            ReachSecondWaveAutosave();

            Tap(Key.Escape);
            Click(SinglePlayerGameMenu.instance, "_loadCheckpointButton");
            // The watch uses Unity's object truth test, so a destroyed text reads as null and
            // Reload keeps the last text it saw, here "100%".
            string shown = Reload(() => progress ? progress.text : null);
            Assert.Equal("100%", shown);
            Assert.Equal(1, LevelManager.currentWaveIndex);

            Tap(Key.Escape);
            Click(SinglePlayerGameMenu.instance, "_restartButton");
            // Restart loads the level anew: the wave index goes back to 0 and
            // GameData.isLevelRestart is clear once play resumes.
            Reload(() => null);
            Assert.Equal(0, LevelManager.currentWaveIndex);
            Assert.False(GameData.isLevelRestart);
            NoExceptions();
        }

        [Fact]
        public void ThePauseMenuOpensTheOptionsExitsToTheMainMenuAndGivesUpToTheMapWithTheLevelProgressCleared()
        {
            var rig = LevelRig.Build();
            // One second of play before exiting gives the playTime > 0.9 that is checked after
            // leaving to the main menu.
            LevelRig.RunSeconds(1f);
            Tap(Key.Escape);
            // The options menu opens from the pause menu, and Escape returns to GameMenu rather
            // than to Play.
            Click(SinglePlayerGameMenu.instance, "_optionsButton");
            Assert.Equal(GameState.Options, GameManager.currentGameState);
            Tap(Key.Escape);
            Assert.Equal(GameState.GameMenu, GameManager.currentGameState);

            Click(SinglePlayerGameMenu.instance, "_exitButton");
            Assert.True(LevelRig.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10f));
            Assert.True(GameData.playTime > 0.9);

            // Loading the level again creates a player entry in this level's data, which giving up
            // must then remove.
            rig.Load();
            LevelRig.RunSeconds(1f);
            Assert.Single(GameData.profileData.levelsData[GameData.levelIndex].playersData);
            Tap(Key.Escape);
            Click(SinglePlayerGameMenu.instance, "_giveUpButton");
            Assert.True(LevelRig.RunUntil(() => SceneManager.GetActiveScene().name == "MenuMap", 10f));
            // Profile 0 is read again so that isMenuMap and the emptied playersData are checked on
            // the profile data after it is read back.
            GameData.ReadProfile(0);
            Assert.True(GameData.isMenuMap);
            Assert.Empty(GameData.profileData.levelsData[GameData.levelIndex].playersData);
            NoExceptions();
        }

        [Fact]
        public void TheLoseMenuIgnoresBackRestartsTheLevelFromItsStartAndExitsToTheMap()
        {
            LevelRig.Build();
            ReachSecondWaveAutosave();
            // 1000 damage takes the player base down, and the lose menu must open within ten
            // seconds of frames.
            LevelRig.playerBase.ReceiveDamage(1000);
            var menu = Object.FindObjectOfType<SinglePlayerLoseMenu>();
            Assert.True(LevelRig.RunUntil(() => GameManager.currentGameState == GameState.LoseMenu, 10f));
            Assert.Equal(0f, Time.timeScale);
            // Escape has no effect while the lose menu shows; the state stays LoseMenu.
            Tap(Key.Escape);
            Assert.Equal(GameState.LoseMenu, GameManager.currentGameState);

            // Restarting from the lose menu goes back to wave index 0, not to the second-wave
            // autosave.
            Click(menu, "_restartButton");
            Reload(() => null);
            Assert.Equal(0, LevelManager.currentWaveIndex);

            LevelRig.playerBase.ReceiveDamage(1000);
            Assert.True(LevelRig.RunUntil(() => GameManager.currentGameState == GameState.LoseMenu, 10f));
            // The lose menu is looked up again because the reload replaced the one found before
            // it.
            Click(Object.FindObjectOfType<SinglePlayerLoseMenu>(), "_exitButton");
            Assert.True(LevelRig.RunUntil(() => SceneManager.GetActiveScene().name == "MenuMap", 10f));
            NoExceptions();
        }

        [Fact]
        public void APopupGroupShowsItsPagesOnTheSwitchInputWhilePlayWaitsAndIsNotShownAgainOncePassed()
        {
            var rig = LevelRig.Build();
            var group = Group(PopupGroupType.Boss_Start00);
            // Two pages: the first is marked skipInMultiplayer and uses rig.popupPrefab, the
            // second is a copy named "Page". In single player both are shown in order.
            group.popups = new[] { new PopupPrefab { skipInMultiplayer = true, prefab = rig.popupPrefab }, new PopupPrefab { prefab = Page(rig) } };
            bool ended = false;
            // Showing the group pauses play: state GamePopup, time scale 0 and the "Menu" action
            // map.
            GamePopupManager.ShowInteractivePopup(PopupGroupType.Boss_Start00, () => ended = true);
            var first = GamePopupManager.currentPopup;
            Assert.Equal(GameState.GamePopup, GameManager.currentGameState);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("Menu", Input().currentActionMap.name);

            // The first Escape passes the first page: its Animator "State" goes to 0 and the
            // "Page(Clone)" copy becomes current, but the callback has not run yet.
            Tap(Key.Escape);
            Assert.Equal(0, first.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal("Page(Clone)", GamePopupManager.currentPopup.name);
            Assert.False(ended);
            // The second Escape passes the last page, so the callback runs and play, time scale
            // and the "Player" map come back.
            Tap(Key.Escape);
            Assert.True(ended);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("Player", Input().currentActionMap.name);

            // Asking again for a group that was already passed shows nothing: the current popup
            // stays the same object and the state stays Play.
            var last = GamePopupManager.currentPopup;
            GamePopupManager.ShowInteractivePopup(PopupGroupType.Boss_Start00);
            Assert.Same(last, GamePopupManager.currentPopup);
            Assert.Equal(GameState.Play, GameManager.currentGameState);

            // The won level's achievements: a persistent group, its page an AchievementPopup with a tile per achievement.
            LevelManager.SetLevelAsWon();
            // Winning shows the achievement page. All three tiles have their _finishedObject
            // active, and closing it goes to MenuMap and deletes the "LevelAchievements"
            // PlayerPrefs key.
            var tiles = GamePopupManager.currentPopup.GetComponentsInChildren<AchievementTile>();
            Assert.Equal(3, tiles.Length);
            Assert.All(tiles, t => Assert.True(t.transform.Find("_finishedObject").gameObject.activeSelf));
            Tap(Key.Escape);
            Assert.True(LevelRig.RunUntil(() => SceneManager.GetActiveScene().name == "MenuMap", 10f));
            Assert.False(PlayerPrefs.HasKey("LevelAchievements"));
            NoExceptions();
        }

        [Fact]
        public void InMultiplayerThePagesMarkedToSkipAreLeftOut()
        {
            var rig = LevelRig.Build();
            // In MultiplayerCampaign mode the page marked skipInMultiplayer is left out, so
            // "Page(Clone)" shows first and one Escape ends the group.
            GameManager.gameMode = GameMode.MultiplayerCampaign;
            Group(PopupGroupType.Boss_Start00).popups = new[] { new PopupPrefab { skipInMultiplayer = true, prefab = rig.popupPrefab }, new PopupPrefab { prefab = Page(rig) } };
            GamePopupManager.ShowInteractivePopup(PopupGroupType.Boss_Start00);
            Assert.Equal("Page(Clone)", GamePopupManager.currentPopup.name);
            Tap(Key.Escape);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            NoExceptions();
        }

        [Fact]
        public void TheTutorialStepsShowTheirPopupsAllowOnlyTheirEntitiesAndAdvanceAsThePlayerDoesWhatTheyAsk()
        {
            GameObject arrow = null;
            // The extraScene callback builds the tutorial objects into the level and keeps the
            // arrow that the second step turns on.
            var rig = LevelRig.Build(250, r => r.extraScene = _ => arrow = TutorialScene());
            var wood = LevelRig.Resource("wood-guid");
            var stone = LevelRig.Resource("stone-guid");
            // Two frames let the welcome step start, and its popup pauses the game.
            Engine.RunFrames(2, LevelRig.Frame);
            Assert.Equal(GameState.GamePopup, GameManager.currentGameState);
            // During the welcome step wood and the player base, named by later steps, are refused,
            // while stone, named by no step, is accepted. The refused wood is also not found as an
            // interactable near the player.
            Assert.False(TutorialManager.IsValidSceneEntity(wood, InteractOptionType.Gather));
            Assert.True(TutorialManager.IsValidSceneEntity(stone, InteractOptionType.Gather));
            Assert.False(TutorialManager.IsValidSceneEntity(LevelRig.playerBase, InteractOptionType.InvokeWave));
            Assert.False(LevelManager.TryGetInteractableNearPlayer(out _, wood.transform.position, 1f, 0));

            // Passing the welcome popup starts the minions step: its arrow turns on and its own
            // popup shows.
            Tap(Key.Escape);
            Assert.True(arrow.activeSelf);
            Assert.Equal(GameState.GamePopup, GameManager.currentGameState);
            // Once that popup is passed, the player base must move to z < -12 within twenty
            // seconds. Then the arrow turns off, the TUTORIAL Steam achievement is set and the
            // wood step's popup shows.
            Tap(Key.Escape);
            Assert.True(LevelRig.RunUntil(() => GameManager.currentGameState == GameState.GamePopup, 20f));
            Assert.True(LevelRig.playerBase.transform.position.z < -12f);
            Assert.False(arrow.activeSelf);
            Assert.True(SteamUserStats.GetAchievement("TUTORIAL", out bool achieved) && achieved);
            // In the wood step, wood accepts Gather and CancelAction but not SendMinionToGather.
            Tap(Key.Escape);
            Assert.True(TutorialManager.IsValidSceneEntity(wood, InteractOptionType.Gather));
            Assert.True(TutorialManager.IsValidSceneEntity(wood, InteractOptionType.CancelAction));
            Assert.False(TutorialManager.IsValidSceneEntity(wood, InteractOptionType.SendMinionToGather));
            // Warping the player two units from the wood makes it the highlighted interactable
            // within half a second, with Gather as its only option shown.
            LevelRig.player.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(wood.transform.position + Vector3.right * 2f);
            LevelRig.RunSeconds(0.5f);
            Assert.Same(wood, LevelRig.player.highlightedInteractable);
            Assert.Equal(new[] { InteractOptionType.Gather }, Object.FindObjectsOfType<InteractOption>().Select(o => o.interactOptionType));

            // Played again, the steps whose popups were passed go on without them.
            rig.Load();
            Engine.RunFrame(LevelRig.Frame);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.True(arrow.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void NowAndThenAMinionNearItsPlayerSaysATranslatedLineThatGoesAwayAfterItsTime()
        {
            LevelRig.Build();
            ComicPopupBubble bubble = null;
            // The predicate assigns the bubble as it checks, so the loop ends on the first frame a
            // ComicPopupBubble exists, within 120 seconds.
            Assert.True(LevelRig.RunUntil(() => bubble = Object.FindObjectOfType<ComicPopupBubble>(), 120f));
            var minion = PawnMinion.all[0];
            // The bubble shows one of three translated minion lines.
            Assert.Contains(bubble.GetComponentInChildren<TextMeshProUGUI>().text, new[] { "Nice and quiet today.", "More wood, more towers!", "I could use a nap." });
            LevelRig.RunSeconds(0.5f);
            // After half a second the bubble sits at the minion's position.
            Assert.Equal(minion.transform.position, bubble.transform.position);

            var animator = bubble.GetComponent<Animator>();
            // Within three seconds the bubble's Animator gets the "Kill" trigger. Firing the
            // A_KillBubble event then destroys it, which shows after one more frame.
            Assert.True(LevelRig.RunUntil(() => animator.GetTrigger("Kill"), 3f));
            animator.FireAnimationEvent("A_KillBubble");
            Engine.RunFrame(LevelRig.Frame);
            Assert.False(bubble);
            NoExceptions();
        }

        [Fact]
        public void TheComicLinesComeBackWhenTheMinionsDoAfterATimeWithoutAny()
        {
            LevelRig.Build();
            var minions = PawnMinion.all.ToArray();
            // All minions are switched off for 31 seconds, then switched on again with the player
            // warped beside the first, and a bubble must come back within 120 seconds.
            minions.ForEach(m => m.gameObject.SetActive(false));
            LevelRig.RunSeconds(31f);
            minions.ForEach(m => m.gameObject.SetActive(true));
            LevelRig.player.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(minions[0].transform.position + Vector3.right);
            Assert.True(LevelRig.RunUntil(() => Object.FindObjectOfType<ComicPopupBubble>(), 120f));
            NoExceptions();
        }

        [Fact]
        public void ASiteWithoutAComplexityColourKeepsItsBarTintAsItIsWorked()
        {
            var rig = LevelRig.Build();
            // The Pricker site prefab is made a plain BuildingSite with maxComplexity 10 before it
            // is instantiated and given the Pricker config.
            var prefab = rig.Prefab<BuildingSite>("PrickerSite");
            prefab.buildingType = BuildingType.BuildingSite;
            prefab.maxComplexity = 10;
            var site = Object.Instantiate(prefab.gameObject).GetComponent<BuildingSite>();
            site.Initialize(Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker").buildingConfig);
            var bar = site.GetComponentInChildren<EntityUI>().transform.Find("_armorBar").GetComponent<Image>();
            var tint = bar.color;
            // Completing 4 of 10 complexity fills the armor bar to 4 / 10 = 0.4, and its colour
            // stays the tint it started with.
            site.TryCompleteInteraction(4);
            Assert.Equal(tint, bar.color);
            Assert.Equal(0.4f, bar.fillAmount);
            NoExceptions();
        }

        [Fact]
        public void TheResourceCardsFollowTheInventoryAndTheMinionCardItsMinionsState()
        {
            LevelRig.Build();
            var resources = PlayerHUD.instance.transform.Find("_resourceCardsLayout");
            // The resource layout starts empty.
            Assert.Equal(0, resources.childCount);
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Stone, 2));
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Wood, 5));
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Wood, 3));
            LevelManager.RemoveResourceFromInventory(new ResourcePackage(ResourceType.Stone, 1));
            // Stone 2, Wood 5 and Wood 3 added, then Stone 1 removed, gives two cards in the order
            // Wood 8, Stone 1.
            Assert.Equal(new[] { "Wood 8", "Stone 1" }, Enumerable.Range(0, resources.childCount).Select(i => resources.GetChild(i))
                .Select(c => c.GetComponent<ResourceCard>().type + " " + c.GetComponentInChildren<TextMeshProUGUI>().text));
            // An artifact goes to the separate _artifactsLayout, not to the resource cards.
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Artifact, 1));
            Assert.Equal(1, PlayerHUD.instance.transform.Find("_artifactsLayout").childCount);

            var minion = PawnMinion.all[0];
            var card = PlayerHUD.instance.transform.Find("_minionsLayout").GetComponentInChildren<MinionCard>().GetComponentInChildren<Image>();
            // The minion card's sprite is indexed by MinionCardState: Free at first, Stunned after
            // 1000 damage.
            Assert.Same(minion.minionUISprites[(int)MinionCardState.Free], card.sprite);
            minion.ReceiveDamage(1000);
            Assert.Same(minion.minionUISprites[(int)MinionCardState.Stunned], card.sprite);
            NoExceptions();
        }

        [Fact]
        public void TheTopBarAndTheWaveCardsFollowTheWavesTheirTimerAndTheMonstersLeft()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(1f);
            // After one second the top UI's Animator "State" is the WaveCardsBar value.
            Assert.Equal((int)TopUIState.WaveCardsBar, Object.FindObjectOfType<LevelTopUI>().GetComponent<Animator>().GetInteger("State"));
            var cards = Object.FindObjectsOfType<WaveCard>();
            // The cards whose timer fill is off show monster counts, here "3" and "9".
            Assert.Equal(new[] { "3", "9" }, cards.Where(c => !c.timerFill.enabled).Select(c => c.GetComponentInChildren<TextMeshProUGUI>().text));
            // In one more second the first card's timer fill drops by at least 0.01 and stays at
            // 0.5 or above.
            float fill = cards[0].timerFill.fillAmount;
            LevelRig.RunSeconds(1f);
            Assert.InRange(cards[0].timerFill.fillAmount, 0.5f, fill - 0.01f);
            var danger = PlayerHUD.instance.transform.Find("_dangerFrame").GetComponent<Image>();
            Assert.False(danger.enabled);

            // Calling the wave in turns the danger frame on once monsters exist, and empties the
            // first card's timer fill.
            LevelManager.isWaveInvoked = true;
            Assert.True(LevelRig.RunUntil(() => LevelRig.monsters.Count > 0, 10f));
            Assert.True(danger.enabled);
            Assert.Equal(0f, cards[0].timerFill.fillAmount);
            // One monster killed brings the count on cards[1] from 3 to 2.
            LevelRig.monsters[0].ReceiveDamage(1000);
            LevelRig.RunSeconds(1f);
            Assert.Equal("2", cards[1].GetComponentInChildren<TextMeshProUGUI>().text);
            // Once wave index 1 is reached, that card shows the "MeleeGray" override sprite and
            // the danger frame is off.
            KillMonstersUntil(() => GameData.waveIndex == 1);
            Assert.Equal("MeleeGray", cards[1].transform.Find("_cardImage").GetComponent<Image>().overrideSprite.name);
            Assert.False(danger.enabled);
            NoExceptions();
        }

        [Fact]
        public void WithSpacedCardsTheNextWavesTimerCardComesToTheAnchor()
        {
            var rig = LevelRig.Build();
            // The spacing is set on the rig before Load, so the loaded level's wave cards bar is
            // laid out with it.
            rig.levelUiRig.GetComponentInChildren<HorizontalLayoutGroup>(true).spacing = 10f;
            rig.Load();
            ReachSecondWaveAutosave();
            LevelRig.RunSeconds(2f);
            // The layout puts card i at i * (width + spacing); the second composite's timer card is the third card.
            var layout = Object.FindObjectOfType<WaveCardsBar>().GetComponentInChildren<HorizontalLayoutGroup>().GetComponent<RectTransform>();
            // With card width w and spacing 10 the expected x is -(2·(w + 10) + w / 2); for w =
            // 100 that is -(220 + 50) = -270, checked to one decimal.
            Assert.Equal(-(2 * (WaveCardsBar.cardWidth + 10f) + WaveCardsBar.cardWidth / 2), layout.anchoredPosition.x, 1);
            NoExceptions();
        }

        [Fact]
        public void APopupAskedForWhileAnotherShowsEndsWithBothCallbacksAndPlayResumes()
        {
            LevelRig.Build();
            bool firstEnded = false, secondEnded = false;
            // The second group is asked for while the first still shows, and one Escape ends both
            // with their callbacks and restores Play and time scale 1.
            GamePopupManager.ShowInteractivePopup(PopupGroupType.Boss_Start00, () => firstEnded = true);
            GamePopupManager.ShowInteractivePopup(PopupGroupType.Boss_Start01, () => secondEnded = true);
            Tap(Key.Escape);
            Assert.True(firstEnded && secondEnded);
            Assert.Equal(GameState.Play, GameManager.currentGameState);
            Assert.Equal(1f, Time.timeScale);
            NoExceptions();
        }

        [Fact]
        public void TheMinimapFollowsThePlayerEntitiesShowIconsAndBarsAndTheBuildingShadowShowsTheTowersRange()
        {
            // The extraScene callback adds the Pricker shadow prefab and sets the tower's maxArmor
            // to 20.
            LevelRig.Build(0, r => r.extraScene = rig =>
            {
                ShadowPrefab(rig);
                Object.FindObjectOfType<Tower>().maxArmor = 20;
            });
            LevelRig.RunSeconds(2f);
            var player = LevelRig.player.transform.position;
            // The minimap sits over the player's x and z at height 10, within 0.1.
            Assert.True(Vector3.Distance(new Vector3(player.x, 10f, player.z), Object.FindObjectOfType<Minimap>().transform.position) < 0.1f);
            var tower = Object.FindObjectOfType<Tower>();
            // The tower's minimap icon is placed at local (0, 2, 0).
            Assert.Equal(new Vector3(0f, 2f, 0f), tower.transform.Find("MinimapIcon(Clone)").localPosition);

            var bars = tower.GetComponentInChildren<EntityUI>().transform;
            var armor = bars.Find("_armorBar").GetComponent<Image>();
            var health = bars.Find("_healthBar").GetComponent<Image>();
            // At full armor and health both bars are hidden. 10 damage shows them both, with armor
            // filled to armor / maxArmor and health still 1.
            Assert.False(armor.gameObject.activeSelf || health.gameObject.activeSelf);
            tower.ReceiveDamage(10);
            Assert.True(armor.gameObject.activeSelf && health.gameObject.activeSelf);
            Assert.Equal(new[] { (float)tower.armor / tower.maxArmor, 1f }, new[] { armor.fillAmount, health.fillAmount });
            // 30 more damage reaches health, whose bar fill matches health / maxHealth to four
            // places and lies between 0.1 and 0.9.
            tower.ReceiveDamage(30);
            Assert.Equal((float)tower.health / tower.maxHealth, health.fillAmount, 4);
            Assert.InRange(health.fillAmount, 0.1f, 0.9f);

            // With three wood in stock, Tab then E bring up a placement shadow whose RangeCircle
            // is checked.
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Wood, 3));
            Tap(Key.Tab);
            Tap(Key.E);
            var circle = Object.FindObjectOfType<RangeCircle>();
            var line = circle.transform.Find("Max").GetComponent<LineRenderer>();
            // The max-range line has 80 points and the circle mesh one vertex more, 81. The first
            // point lies 10 units along z.
            Assert.Equal(80, line.positionCount);
            Assert.Equal(81, circle.GetComponent<MeshFilter>().mesh.vertexCount);
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, 10f), line.GetPosition(0)) < 1e-4f);
            NoExceptions();
        }

        [Fact]
        public void InADevelopmentBuildTheConsoleRunsItsHacksAndTheScreenDebugKeepsItsEntries()
        {
            // The debug flag is set before Boot; Dispose turns it off again.
            Debug.isDebugBuild = true;
            Engine.Boot("Boot");
            TextMeshProUGUI waveInfo = null;
            // The _waveInfo text is wired into LevelManager, and for the first wave it reads "Wave
            // 01".
            LevelRig.Build(0, r => r.extraScene = _ => SceneData.Set(Object.FindObjectOfType<LevelManager>(), "_waveInfo", waveInfo = SceneData.Add<TextMeshProUGUI>("WaveInfo")));
            Assert.Equal("Wave 01", waveInfo.text);

            var tower = Object.FindObjectOfType<Tower>();
            // Two WorldLog calls under the same key "hp" share one entry: 40 replaces 50 on the
            // tower's TextMesh, though the second call passes no transform.
            ScreenDebug.Log("wave", 1);
            ScreenDebug.WorldLog("hp", 50, Vector3.up, tower.transform);
            ScreenDebug.WorldLog("hp", 40, Vector3.zero);
            var worldText = tower.GetComponentInChildren<TextMesh>();
            Assert.Equal("40", worldText.text);
            // After Tab the world text takes the main camera's rotation, and the screen log "wave:
            // 1" is not drawn.
            Tap(Key.Tab);
            Assert.Equal(Camera.main.transform.rotation, worldText.transform.rotation);
            Assert.DoesNotContain("wave: 1", GUI.drawnTexts);

            // Backquote opens the console, which sets time scale to 0. Clicking AddResources and
            // running a frame restores time scale 1 and gives 100 Slime.
            Tap(Key.Backquote);
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("AddResources", GUI.drawnTexts);
            GUI.ClickButton("AddResources");
            Engine.RunFrame(LevelRig.Frame);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(100, LevelManager.GetPlayerResource(ResourceType.Slime).count);

            // F9 turns off the entity UI's _topCanvas.
            Tap(Key.F9);
            Assert.False(tower.GetComponentInChildren<EntityUI>().transform.Find("_topCanvas").GetComponent<Canvas>().enabled);

            // The console's LoseLevel button sends the game to the lose menu within one frame.
            Tap(Key.Backquote);
            GUI.ClickButton("LoseLevel");
            Engine.RunFrame(LevelRig.Frame);
            Assert.Equal(GameState.LoseMenu, GameManager.currentGameState);
            NoExceptions();
        }

        // ------------------------------------------------------------------------ helpers

        /// <summary>Runs frames until the level scene has loaded again and plays; returns what watch last saw on the way.</summary>
        private static string Reload(System.Func<string> watch)
        {
            // The old LevelManager is kept so the wait ends only on a different instance, a
            // freshly loaded level, once GameManager reports play, within 30 seconds.
            var level = LevelManager.instance;
            string seen = null;
            Assert.True(LevelRig.RunUntil(() =>
            {
                // A null from watch keeps the earlier value, so a text read before the loading
                // screen goes away is still returned.
                seen = watch() ?? seen;
                return LevelManager.instance && LevelManager.instance != level && GameManager.isPlay;
            }, 30f));
            return seen;
        }

        /// <summary>The first wave called in early and its monsters killed as they come, up to the autosave at the second wave.</summary>
        private static void ReachSecondWaveAutosave()
        {
            // A second of play, then the first wave is called in and its monsters killed each
            // frame until the game reaches wave index 1.
            LevelRig.RunSeconds(1f);
            LevelManager.isWaveInvoked = true;
            KillMonstersUntil(() => GameData.waveIndex == 1);
        }

        private static void KillMonstersUntil(System.Func<bool> condition) => Assert.True(LevelRig.RunUntil(() =>
        {
            // A snapshot of LevelRig.monsters gets the damage, so the loop does not walk the live
            // list while damage is dealt. The check then runs on that frame.
            LevelRig.monsters.ToArray().ForEach(m => m.ReceiveDamage(1000));
            return condition();
        }));

        /// <summary>
        /// The tutorial level's own objects: its manager and three steps, a welcome, the player base's move to its next
        /// waypoint with an arrow shown, and gathering wood. Returns the arrow.
        /// </summary>
        private static GameObject TutorialScene()
        {
            // The arrow starts inactive so that the minions step can be seen to turn it on.
            var arrow = new GameObject("Arrow");
            arrow.SetActive(false);
            var wood = Object.FindObjectsOfType<IngameResource>().First(r => r.name == "Wood");
            // Three steps in order: the welcome with no entities, the minions step naming the
            // player base and showing the arrow, and the wood step naming wood with Gather.
            SceneData.Set(SceneData.Add<TutorialManager>("TutorialManager"), "_tutorialEvents", new[]
            {
                Step(PopupGroupType.Tutorial_Welcome, null),
                Step(PopupGroupType.Tutorial_MinionsInfo, arrow, new EventEntity { entity = Object.FindObjectOfType<PlayerBase>() }),
                Step(PopupGroupType.Tutorial_PickupWood, null, new EventEntity { entity = wood, interactOptionType = InteractOptionType.Gather })
            });
            return arrow;
        }

        private static TutorialEvent Step(PopupGroupType popup, GameObject activeObject, params EventEntity[] entities)
        {
            // Each step is named after its popup type, and its private fields are filled by name
            // through SceneData.Set.
            var step = SceneData.Add<TutorialEvent>(popup.ToString());
            SceneData.Set(step, "_popupGroup", popup);
            SceneData.Set(step, "_eventEntities", entities.ToList());
            SceneData.Set(step, "_objectActiveOnThisEvent", activeObject);
            return step;
        }

        /// <summary>The Pricker's placement shadow prefab: its clear and blocked looks, its range circle and collider.</summary>
        private static void ShadowPrefab(LevelRig rig)
        {
            var shadow = new GameObject("PrickerShadow");
            // The shadow is parented under rig.prefabs, and the Pricker config's shadowPrefab is
            // pointed at it at the end.
            shadow.transform.SetParent(rig.prefabs, false);
            var circle = SceneData.Add<RangeCircle>("RangeCircle", shadow.transform);
            // The MeshFilter gives the range circle a mesh, whose vertex count the minimap test
            // reads.
            circle.gameObject.AddComponent<MeshFilter>();
            SceneData.Set(circle, "_minRangeLine", SceneData.Add<LineRenderer>("Min", circle.transform));
            SceneData.Set(circle, "_maxRangeLine", SceneData.Add<LineRenderer>("Max", circle.transform));
            SceneData.Add<BoxCollider>("Collider", shadow.transform).isTrigger = true;
            var building = shadow.AddComponent<BuildingShadow>();
            building.clearShadow = new GameObject("Clear");
            building.obstructedShadow = new GameObject("Obstructed");
            building.clearShadow.transform.SetParent(shadow.transform, false);
            building.obstructedShadow.transform.SetParent(shadow.transform, false);
            Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker").buildingConfig.shadowPrefab = shadow;
        }

        /// <summary>
        /// First throws InvalidOperationException if the library has no group of that type.
        /// </summary>
        private static PopupGroup Group(PopupGroupType type) => Resources.Load<PopupsLibrary>("Libraries/FullPopupsLibrary").popupGroups.First(g => g.groupType == type);

        /// <summary>Another popup page prefab, as a group with several pages holds them.</summary>
        private static GameObject Page(LevelRig rig)
        {
            // The copy is renamed "Page", so the instances shown read "Page(Clone)".
            var page = Object.Instantiate(rig.popupPrefab, rig.prefabs);
            page.name = "Page";
            return page;
        }

        private static PlayerInput Input() => PlayerInput.all[0];

        /// <summary>
        /// The press and the release each get a frame of their own, so input read on a press and
        /// input read on a release both see the tap.
        /// </summary>
        private static void Tap(Key key)
        {
            InputSystem.PressKey(key);
            Engine.RunFrame(LevelRig.Frame);
            InputSystem.ReleaseKey(key);
            Engine.RunFrame(LevelRig.Frame);
        }

        /// <summary>
        /// The button is found by its child name and its onClick is invoked directly, with no
        /// pointer input involved.
        /// </summary>
        private static void Click(Component menu, string button) => menu.transform.Find(button).GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// The failure message joins at most the first four recorded exceptions, with a separator
        /// line between them.
        /// </summary>
        private static void NoExceptions() => Assert.True(Engine.exceptions.Count == 0, string.Join("\n----\n", Engine.exceptions.Take(4)));
    }
}
