/*
 * Plays whole levels through a rig and checks the result. Each test builds a level, optionally
 * with a level index and a setup callback run against the profile data. It then advances simulated
 * time, presses keys and reads the static registries of pawns, items, towers and managers. Many
 * waits pair RunUntil with KillUnless, so the wave flow moves on by clearing monsters until the
 * wanted state shows up. Saves are checked by reading the profile file back, or by loading a
 * checkpoint or restarting from the lose menu. Every test ends by requiring that the engine
 * recorded no exceptions.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The save test reads its file under dataPath, which comes from GameTest.
    /// </summary>
    public class LevelTests : GameTest
    {
        /// <summary>
        /// The second monster of Level01's first wave must come within 2.1 units of this point
        /// before it takes a target.
        /// </summary>
        private static readonly Vector3 MonsterPathEnd = new Vector3(25f, 0f, 10f);

        [Fact]
        public void TheLevelStartsWithItsPlayerMinionsArtifactsAndFirstWaveAndTheCameraFollowsThePlayer()
        {
            // The callback sets the profile's artifact count to 4 before the level loads, so both
            // the artifact resource and its resource card start at 4.
            LevelRig.Build(1, rig => GameData.profileData.artifactsCount = 4);

            var player = Assert.Single(PawnPlayer.all);
            Assert.Equal("Player(Clone)", player.name);
            Assert.Equal(new[] { "Minion(Clone)", "Minion(Clone)" }, PawnMinion.all.Select(m => m.name));
            Assert.Equal(4, LevelManager.GetPlayerResource(ResourceType.Artifact).count);
            Assert.Equal("4", Object.FindObjectOfType<ResourceCard>().GetComponentInChildren<TextMeshProUGUI>().text);
            // Card 1 shows how many monsters the current wave has left (the next test sees it drop
            // on a kill), so Level02's first wave has four.
            Assert.Equal("4", CardText(WaveCards()[1]));
            Assert.Equal(GameState.Play, GameManager.currentGameState);

            // Level02's first break is 40 s on Medium: after 10 s its timer card shows three quarters left.
            LevelRig.RunSeconds(10f);
            Assert.Empty(PawnMonster.all);
            // 10 of 40 seconds gone leaves a fill of 0.75; the 0.02 margin absorbs frame-step
            // rounding.
            Assert.InRange(WaveCards()[0].timerFill.fillAmount, 0.73f, 0.77f);
            // Holding D for a second moves the player along +x. The extra second after release
            // lets the camera settle within 0.2 of the player's x.
            InputSystem.PressKey(Key.D);
            LevelRig.RunSeconds(1f);
            InputSystem.ReleaseKey(Key.D);
            LevelRig.RunSeconds(1f);
            var camera = Object.FindObjectOfType<StrategyCamera>().transform.position;
            Assert.True(player.transform.position.x > 2f);
            Assert.Equal(player.transform.position.x, camera.x, 0.2f);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AWaveWaitsItsBreakSpawnsItsMonstersOnTheirPathAndEndsWhenTheyAreKilled()
        {
            LevelRig.Build();

            // Level01's first wave: three monsters after 45 s, about 3 s apart. The first falls before the next comes.
            LevelRig.RunSeconds(44f);
            Assert.Empty(PawnMonster.all);
            // The first monster must appear between 44 and 49 seconds.
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 5f));
            Assert.Equal("3", CardText(WaveCards()[1]));
            PawnMonster.all[0].ReceiveDamage(1000);
            // The count drops from 3 to 2 on the kill itself, before any frame runs.
            Assert.Equal("2", CardText(WaveCards()[1]));
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 4f));
            var second = PawnMonster.all[0];
            // The third monster must not come within 2 seconds of the check but must come within
            // the next 2. This pins the spacing of about 3 seconds.
            Assert.False(LevelRig.RunUntil(() => PawnMonster.all.Count == 2, 2f));
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 2, 2f));
            // With all three out, the level's wave index is already 1, while the saved index
            // checked below stays 0 until they die.
            Assert.Equal(1, LevelManager.currentWaveIndex);

            Assert.True(LevelRig.RunUntil(() => Vector3.Distance(second.transform.position, MonsterPathEnd) < 2.1f, 20f));
            Assert.True(LevelRig.RunUntil(() => second.target, 8f));

            // The next break starts only once the whole wave is killed; it saves the level on its way.
            Assert.Equal(0, GameData.waveIndex);
            // With false, KillUnless always kills every monster on the field.
            KillUnless(false);
            // The save must follow within a second. The next break then keeps the field empty for
            // 25 seconds, and the first monster comes within 10 more.
            Assert.True(LevelRig.RunUntil(() => GameData.waveIndex == 1, 1f));
            LevelRig.RunSeconds(25f);
            Assert.Empty(PawnMonster.all);
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 10f));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AWaveInvokedEarlyAtThePlayerBaseStartsAtOnceWithItsPrize()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(1f);

            // Holding the cancel action at the base calls the wave in.
            LevelRig.Press(Key.Q, 1f);

            // One second of holding Q is enough to invoke the wave. Its prize is a single Slime
            // item dropped on the field.
            Assert.True(LevelManager.isWaveInvoked);
            Assert.Equal(new[] { ResourceType.Slime }, Item.all.Select(i => i.resourcePackage.type));
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 4f));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ASilentWaveFollowsWithoutABreakAndTheBossWaveShowsItsBossBarAndPopup()
        {
            LevelRig.Build(1);

            // Level02's third wave is silent: it spawns behind the second, whose monsters still stand, with no save.
            Assert.True(LevelRig.RunUntil(() => KillUnless(LevelManager.currentWaveIndex == 2), 200f));
            int standing = PawnMonster.all.Count;
            Assert.True(standing > 0);
            // More monsters join those still standing within 3 seconds. The saved index staying 1
            // shows that this wave made no save.
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count > standing, 3f));
            Assert.Equal(1, GameData.waveIndex);

            Assert.True(LevelRig.RunUntil(() => KillUnless(PawnMonster.all.Any(m => m is PawnBoss)), 200f));
            // Two tenths of a second let the top UI animator switch to the boss bar.
            LevelRig.RunSeconds(0.2f);
            Assert.Equal((int)TopUIState.BossBar, Object.FindObjectOfType<LevelTopUI>().GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(PopupGroupType.Boss_Start00, GamePopupManager.currentPopup.popupGroup.groupType);
            // The boss popup stops time.
            Assert.Equal(0f, Time.timeScale);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ACsvReplacesTheWavesReadingAPointAsDecimalAndSkippingAnUnreadableWaitTime()
        {
            var config = new LevelConfig(Resources.Load<LevelConfigObject>("LevelConfigsSPCampaign/Level01").levelConfig, "");
            // The header row is skipped. Each row reads name, wait time, then time between spawns.
            // "0.5" must read as a half whatever the culture, and "soon" cannot be parsed, so that
            // wave waits 0.
            config.OverrideLevelConfig("Name,Wait\nWave 01,5,0.5,3,0,0,false,false,false,Slime,Unspecified,0,0,0,0\nWave 02,soon,1.5,2,0,0,false,false,false,Slime,Unspecified,0,0,0,0");
            // Exactly two waits come back, so the CSV replaces Level01's waves rather than adding
            // to them.
            Assert.Equal(new[] { 5f, 0f }, config.enemyWaves.Select(w => w.waitTime));
            Assert.Equal(new[] { 0.5f, 1.5f }, config.enemyWaves.Select(w => w.timeBetweenSpawns));
        }

        [Fact]
        public void ThePlayerBaseMovesAlongItsRouteOnAWaveThatSaysSo()
        {
            // The shipped first level moves the base on its second wave, once the first wave is cleared.
            LevelRig.Build();
            LevelRig.RunSeconds(0.5f);
            // Invoking the wave at once skips the first break.
            LevelManager.isWaveInvoked = true;
            Assert.True(LevelRig.RunUntil(() => KillUnless(PlayerBase.instance.isInMotion), 60f));
            Assert.Equal(1, LevelManager.currentWaveIndex);
            Assert.True(LevelRig.RunUntil(() => !PlayerBase.instance.isInMotion, 10f));
            // After the move the base rests at its first waypoint, near (0, 0, -15).
            Assert.Equal(1, PlayerBase.instance.waypointIndex);
            Assert.True(Vector3.Distance(PlayerBase.instance.transform.position, new Vector3(0f, 0f, -15f)) < 2f);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void MonstersHitThePlayerBaseAndItsFallLosesTheLevelToTheLoseMenu()
        {
            LevelRig.Build();

            // With no kills, monsters reach the base within 90 seconds, and any damage to it keeps
            // the no-damage achievement locked.
            Assert.True(LevelRig.RunUntil(() => PlayerBase.instance.health < 100, 90f));
            Assert.False(GameAchievementsManager.currentLevelAchievements.Single(a => a.type == GameAchievementType.NoBaseDamage).unlocked);
            Assert.True(LevelRig.RunUntil(() => PlayerBase.instance.isDestroyed, 20f));
            Assert.Equal(PopupGroupType.StandardLostLevel, GamePopupManager.currentPopup.popupGroup.groupType);

            // 3.1 seconds after the fall, the monsters celebrate, the lose menu is on and time is
            // stopped.
            LevelRig.RunSeconds(3.1f);
            Assert.True(PawnMonster.all.All(m => m.GetComponent<Animator>().GetTrigger("Celebrating")));
            var loseMenu = Object.FindObjectOfType<SinglePlayerLoseMenu>();
            Assert.Equal((int)UIBase.State.On, loseMenu.GetComponent<Animator>().GetInteger("State"));
            Assert.Equal(GameState.LoseMenu, GameManager.currentGameState);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GameData.playTime > 60);

            // The exit button is a private field read through SceneData.
            SceneData.Get<Button>(loseMenu, "_exitButton").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MenuMap", 600));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void CompletingTheLevelAtTheBaseShowsItsNewAchievementsSavesTheWinAndLoadsTheMap()
        {
            // One upgrade is given to the profile so the win's save can be checked to carry it.
            var upgrade = new BuildingConfigData(new BuildingConfig { buildingType = BuildingType.Pricker, upgradeType = BuildingUpgradeType.Pricker_V2 });
            LevelRig.Build(0, rig =>
            {
                // Difficulty 2 is recorded below as Hard.
                GameData.SetDifficulty(2);
                GameData.profileData.availableUpgrades = new[] { upgrade };
            });
            Assert.True(LevelRig.RunUntil(() => KillUnless(LevelManager.isLevelCompleted), 300f));
            // The base has moved on along its route: the player goes after it.
            LevelRig.player.navMeshAgent.Warp(PlayerBase.instance.transform.position + new Vector3(0f, 0f, 4f));
            LevelRig.RunSeconds(1f);
            // The saved play time must match this moment within a second.
            float played = Time.time;

            LevelRig.Press(Key.E);
            var popup = Assert.IsType<AchievementPopup>(GamePopupManager.currentPopup);
            // Every tile on the popup shows its finished object.
            Assert.All(popup.GetComponentsInChildren<AchievementTile>(), t => Assert.True(SceneData.Get<GameObject>(t, "_finishedObject").activeSelf));
            Assert.Equal(0f, Time.timeScale);

            // Escape closes the popup, which writes the save read below.
            LevelRig.Press(Key.Escape);
            ProfileData saved;
            using (var file = File.OpenRead(Path.Combine(dataPath, "Profile1", "Save.dat")))
                saved = (ProfileData)new BinaryFormatter().Deserialize(file);
            Assert.True(saved.levelsData[0].isLevelWon);
            Assert.True(saved.isMenuMap);
            Assert.Equal(DifficultyType.Hard, saved.levelsData[0].highestDifficultyWon);
            // The artifact that the last wave dropped and nobody picked up is counted.
            Assert.Equal(1, saved.artifactsCount);
            Assert.Equal(BuildingUpgradeType.Pricker_V2, Assert.Single(saved.availableUpgrades).upgradeType);
            // Three achievements are recorded for level 0 on Hard.
            Assert.Equal(3, saved.unlockedGameAchievements.Count(a => a.difficulty == DifficultyType.Hard && a.levelIndex == 0));
            Assert.InRange(saved.playTime, played - 1f, played + 1f);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MenuMap", 600));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheAutosaveAtAWavesEndIsRestoredWhenTheCheckpointIsLoaded()
        {
            LevelRig.Build();
            // These changes must all come back from the checkpoint: the base at 70, the stone
            // removed by two interactions of 20, the wood reduced to 15, the tower's damage, and 7
            // wood in the inventory.
            PlayerBase.instance.ReceiveDamage(30);
            var stone = LevelRig.Resource("stone-guid");
            stone.TryCompleteInteraction(20);
            stone.TryCompleteInteraction(20);
            LevelRig.Resource("wood-guid").TryCompleteInteraction(5);
            var tower = Tower.all.Single();
            tower.ReceiveDamage(20);
            LevelManager.AddResourceToInventory(new ResourcePackage(ResourceType.Wood, 7));
            // Keep killing until the wave's end saves index 1. The items dropped by then are
            // recorded in x order for comparison after the load.
            Assert.True(LevelRig.RunUntil(() => KillUnless(GameData.waveIndex == 1), 90f));
            var items = Item.all.Select(i => (i.resourcePackage.type, i.transform.position.x)).OrderBy(i => i.x).ToArray();
            Assert.NotEmpty(items);
            int towerHealth = tower.health;

            // The base falls; the lose menu's checkpoint loads the level again from the save.
            PlayerBase.instance.ReceiveDamage(1000);
            LevelRig.RunSeconds(3.1f);
            var loseMenu = Object.FindObjectOfType<SinglePlayerLoseMenu>();
            SceneData.Get<Button>(loseMenu, "_loadCheckpointButton").onClick.Invoke();
            // The old lose menu is destroyed by the reload, so the wait ends once it is gone and
            // play has resumed.
            Assert.True(Engine.RunUntil(() => !loseMenu && GameManager.isPlay, 600));

            Assert.Equal(1, LevelManager.currentWaveIndex);
            Assert.Equal(70, PlayerBase.instance.health);
            Assert.False(GameAchievementsManager.currentLevelAchievements.Single(a => a.type == GameAchievementType.NoBaseDamage).unlocked);
            // Only the wood resource is restored; the stone taken before the save does not return.
            Assert.Equal(new[] { "wood-guid" }, IngameResource.all.Select(r => r.GetComponent<Serializator>().guid));
            Assert.Equal(15, LevelRig.Resource("wood-guid").health);
            Assert.Equal(items, Item.all.Select(i => (i.resourcePackage.type, i.transform.position.x)).OrderBy(i => i.x));
            Assert.Equal(towerHealth, Tower.all.Single().health);
            Assert.Equal(7, LevelManager.GetPlayerResource(ResourceType.Wood).count);
            Assert.Empty(PawnMonster.all);
            // The restored level begins wave 1's break with an empty field, and its first monster
            // comes within 35 seconds.
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 35f));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ASaveOfTheFirstWaveAndARestartStartTheLevelClean()
        {
            // The profile claims 40 health for the base, yet the level starts at 100: a save at
            // wave 0 is not applied.
            LevelRig.Build(0, rig => GameData.profileData.levelsData[0].playerBaseData.health = 40);
            Assert.Equal(100, PlayerBase.instance.health);

            var stone = LevelRig.Resource("stone-guid");
            stone.TryCompleteInteraction(20);
            stone.TryCompleteInteraction(20);
            Assert.True(LevelRig.RunUntil(() => KillUnless(GameData.waveIndex == 1), 90f));
            PlayerBase.instance.ReceiveDamage(1000);
            LevelRig.RunSeconds(3.1f);
            var loseMenu = Object.FindObjectOfType<SinglePlayerLoseMenu>();
            // Restart starts the level clean despite the autosave at wave 1. The stone is back,
            // the base is at 100 and the restart flag is cleared.
            SceneData.Get<Button>(loseMenu, "_restartButton").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => !loseMenu && GameManager.isPlay, 600));

            Assert.Equal(0, LevelManager.currentWaveIndex);
            Assert.Equal(100, PlayerBase.instance.health);
            Assert.NotNull(LevelRig.Resource("stone-guid"));
            Assert.False(GameData.isLevelRestart);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void HealthFollowsTheDifficultyAndDamageFollowsTheTowersOnTheField()
        {
            var rig = LevelRig.Build(0, r => GameData.SetDifficulty(2));

            // Hard's health factor is 1.5: monsters get more, the player base and default towers less.
            Assert.Equal(67, PlayerBase.instance.maxHealth);
            var tower = Tower.all.Single();
            Assert.Equal(33, tower.maxHealth);
            Assert.True(LevelRig.RunUntil(() => PawnMonster.all.Count == 1, 40f));
            var monster = PawnMonster.all[0];
            Assert.Equal(45, monster.maxHealth);

            // One tower of field value 10: monsters take 1.2 times the damage, towers 0.8 times.
            monster.ReceiveDamage(10);
            tower.ReceiveDamage(10);
            // 45 - 10 × 1.2 = 33, and the tower has 33 - 10 × 0.8 = 25.
            Assert.Equal(33, monster.health);
            Assert.Equal(25, tower.health);

            // Eight of them (80) turn it round: 0.4 and 1.2.
            for (int i = 0; i < 7; i++)
                Object.Instantiate(rig.towerPrefab, new Vector3(-30f - 3f * i, 0f, 30f), Quaternion.identity).GetComponent<Tower>().Initialize();
            // The wait lets the game take the new towers into account before the next hits.
            LevelRig.RunSeconds(1.1f);
            monster.ReceiveDamage(10);
            tower.ReceiveDamage(10);
            // 33 - 10 × 0.4 = 29, and the tower has 25 - 10 × 1.2 = 13.
            Assert.Equal(29, monster.health);
            Assert.Equal(13, tower.health);
            Assert.Empty(Engine.exceptions);
        }

        /// <summary>Kills every monster on the field unless the state waited for is reached: a wait's condition.</summary>
        private static bool KillUnless(bool reached)
        {
            if (!reached)
            {
                // The registry is copied first, so monsters dying during the loop do not change
                // the list being walked.
                foreach (var monster in PawnMonster.all.ToArray())
                    monster.ReceiveDamage(1000);
            }
            // Returning the state lets RunUntil stop as soon as it is reached, after clearing the
            // field on each check before that.
            return reached;
        }

        /// <summary>
        /// Cards come in child order: card 0 carries the break timer and card 1 the monster count.
        /// </summary>
        private static WaveCard[] WaveCards() => Object.FindObjectOfType<WaveCardsBar>().GetComponentsInChildren<WaveCard>();

        /// <summary>
        /// Reads the card's private monster-count text through SceneData.
        /// </summary>
        private static string CardText(WaveCard card) => SceneData.Get<TextMeshProUGUI>(card, "_monstersText").text;
    }
}
