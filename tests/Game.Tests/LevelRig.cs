/*
 * Builds a test level from code and drives it in time. Build seeds the random generator, sets up
 * the managers, input devices and profile 0, then Register makes the prefab templates, points the
 * level config's waves at them and registers BuildScene under the scene name; setup runs next, the
 * profile is saved, and Load loads the scene and runs one frame. BuildScene runs on each load of
 * that name, builds the managers, bases, paths, resources and UI rig (reusing the UI rig once
 * built), then calls extraScene. RunUntil advances frames and after each one fires through
 * PlayClips the animation events the game waits on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// A small single-player level as the editor holds it: the level scene (LevelManager, LevelInitializer with its
    /// level rig of cameras, HUD and menus, the player base on its route, a monster base with one path, two resources
    /// and a default tower) and the prefabs it spawns, kept as templates under an inactive holder and set on
    /// GameManager, the libraries and the level config as the inspector would. Build loads the level and runs its first
    /// frame; the scene is registered under the config's scene name, so the game's own loads rebuild it.
    /// </summary>
    public sealed class LevelRig
    {
        /// <summary>
        /// Seconds per frame: at 1/20 s, RunUntil spends 20 frames for each second, so 3 seconds is
        /// 60 frames.
        /// </summary>
        public const float Frame = 1f / 20f;

        public LevelConfig config;
        public Transform prefabs;
        public GameObject playerPrefab, minionPrefab, monsterPrefab, bossPrefab, towerPrefab, popupPrefab, levelUiRig;
        /// <summary>
        /// Filled in BuildPrefabs with one item template per resource type, each holding a package
        /// of 1.
        /// </summary>
        public readonly Dictionary<ResourceType, GameObject> itemPrefabs = new Dictionary<ResourceType, GameObject>();
        /// <summary>Scene objects that a test adds to the level, built with the rest of the scene.</summary>
        public Action<LevelRig> extraScene;
        /// <summary>The multiplayer level rig's own parts (split screen, pause and lose menus), built by a multiplayer test.</summary>
        public Action<Transform> multiplayerRig;

        /// <summary>
        /// Null until a level with a player has loaded.
        /// </summary>
        public static PawnPlayer player => PawnPlayer.all.FirstOrDefault();
        public static PlayerBase playerBase => PlayerBase.instance;
        public static List<PawnMonster> monsters => PawnMonster.all;
        /// <summary>
        /// Finds a resource by its Serializator guid, which Resource sets to the lowercased name
        /// plus "-guid", so "Wood" is found by "wood-guid".
        /// </summary>
        public static IngameResource Resource(string guid) => IngameResource.all.Find(r => r.GetComponent<Serializator>().guid == guid);

        /// <summary>
        /// The first scene's managers, a new profile 0, the prefabs and the level of levelIndex, loaded. setup runs
        /// before the load: it may change the profile (GameData.profileData), the config or extraScene.
        /// </summary>
        public static LevelRig Build(int levelIndex = 0, Action<LevelRig> setup = null)
        {
            // A fixed seed: each run of a level plays the same.
            UnityEngine.Random.InitState(9);
            // Managers come before Register, as BuildPrefabs writes to GameManager.instance.
            Rigs.Managers();
            InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
            // The profile exists before setup so setup can change it, and it is saved after so the
            // load reads those changes.
            GameData.CreateProfile(0);
            var rig = Register(levelIndex);
            setup?.Invoke(rig);
            GameData.SaveCurrentProfile();
            rig.Load();
            return rig;
        }

        /// <summary>The prefabs and the level of levelIndex, registered for the game's own loads to build (as a lobby's start does).</summary>
        public static LevelRig Register(int levelIndex, Action<LevelRig> extraScene = null)
        {
            var rig = new LevelRig { extraScene = extraScene };
            rig.BuildPrefabs();
            GameManager.SetCurrentLevelConfig(levelIndex);
            rig.config = GameManager.currentLevelConfig;
            // Boss waves get the boss template and every other wave the monster template.
            foreach (var wave in rig.config.enemyWaves)
                wave.enemy.prefab = wave.boss ? rig.bossPrefab : rig.monsterPrefab;
            // BuildScene is registered rather than run, so it builds the scene each time the game
            // loads that name.
            SceneManager.RegisterScene(rig.config.sceneName, rig.BuildScene);
            return rig;
        }

        /// <summary>Loads the level scene at once, as a direct scene load does, and runs its first frame.</summary>
        public void Load()
        {
            SceneManager.LoadScene(config.sceneName);
            Engine.RunFrame(Frame);
        }

        /// <summary>Runs frames, playing the clips the code starts, until the condition holds; false when time ran out.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 300f)
        {
            // The condition is checked before each frame and once more after the last; with
            // seconds at 0 no frame runs and only that last check decides.
            for (float t = 0f; t < seconds; t += Frame)
            {
                if (condition())
                    return true;
                Engine.RunFrame(Frame);
                PlayClips();
            }
            return condition();
        }

        /// <summary>
        /// The condition never holds, so every frame of the time runs; the false result is dropped.
        /// </summary>
        public static void RunSeconds(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Holds a key down for the given time, then lets it go, as a player does.</summary>
        public static void Press(Key key, float seconds = 0.1f)
        {
            // Unlike a single frame's press, the key stays down while RunSeconds plays the clips.
            InputSystem.PressKey(key);
            RunSeconds(seconds);
            InputSystem.ReleaseKey(key);
            Engine.RunFrame(Frame);
        }

        /// <summary>
        /// The animation events of the clips the code has started: a monster's attack clip (its hit, then the end of
        /// its frozen movement) and a knocked-out pawn's rise.
        /// </summary>
        public static void PlayClips()
        {
            // The monsters are copied first so that the events, which may remove monsters, cannot
            // change the list being walked.
            foreach (var monster in PawnMonster.all.ToArray())
            {
                var animator = monster.GetComponent<Animator>();
                // Only monsters whose Attack trigger is set; resetting it makes each attack fire
                // its events once.
                if (!animator.GetTrigger("Attack"))
                    continue;
                animator.ResetTrigger("Attack");
                animator.FireAnimationEvent("ExecuteAttack");
                animator.FireAnimationEvent("SetFrozenMovement", 0);
            }
            foreach (var pawn in PawnPlayer.all.Cast<PawnFriendly>().Concat(PawnMinion.all).ToArray())
            {
                var animator = pawn.GetComponent<Animator>();
                // Only knocked-out pawns (isDestroyed) whose Rise trigger is set get the Rise
                // event.
                if (!pawn.isDestroyed || !animator.GetTrigger("Rise"))
                    continue;
                animator.ResetTrigger("Rise");
                animator.FireAnimationEvent("Rise");
            }
        }

        // ------------------------------------------------------------------------ the scene

        private void BuildScene()
        {
            Rigs.EventSystem();
            // In multiplayer the players come from the lobby, kept across the load.
            if (!GameManager.isMultiplayer)
                Rigs.PlayerInputObject();
            // Built once and kept in levelUiRig under the prefabs holder, so later loads reuse the
            // same rig.
            if (levelUiRig == null)
                levelUiRig = LevelUiRig();
            // LevelInitializer reads the rig from the field that matches the game mode.
            SceneData.Set(SceneData.Add<LevelInitializer>("LevelInitializer"), GameManager.isMultiplayer ? "_multiplayerLevelRig" : "_singlePlayerLevelRig", levelUiRig);
            SceneData.Add<LevelManager>("LevelManager");
            SceneData.Add<GameAchievementsManager>("GameAchievementsManager");
            SceneData.Set(SceneData.Add<DebuffManager>("DebuffManager"), "_detonationEffectPrefab", prefabs.Find("Detonation").gameObject);
            SceneData.Add<LootManager>("LootManager");
            SceneData.Add<WaypointsManager>("WaypointsManager");

            // The player base stands at the origin with four interaction points 3 away; its path
            // runs from (0, 0, -15) to (0, 0, -30).
            var playerBase = Entity<PlayerBase>("PlayerBase", null, false, Vector3.zero);
            playerBase.tag = "PlayerBase";
            playerBase.buildingType = BuildingType.PlayerBase;
            playerBase.maxHealth = 100;
            playerBase.movementSpeed = 4f;
            playerBase.movementFillImage = Child("MovementFill", playerBase.transform).AddComponent<SpriteRenderer>();
            InteractionPoints(playerBase, 3f);
            Path("PlayerBasePath", null, new Vector3(0f, 0f, -15f), new Vector3(0f, 0f, -30f)).tag = "PlayerBasePath";
            // The player point at (0, 0, 4) marks where the player spawns; a test's extraScene may
            // move it.
            Child("PlayerPoint", null, new Vector3(0f, 0f, 4f)).AddComponent<PlayerPoint>();

            // The monster base at (60, 0, 0) is wired without children, and its one path runs from
            // (45, 0, 10) to (25, 0, 10).
            var monsterBase = Wire(Child("MonsterBase", null, new Vector3(60f, 0f, 0f)).AddComponent<Building>(), false);
            monsterBase.tag = "MonsterBase";
            monsterBase.buildingType = BuildingType.MonsterBase;
            InteractionPoints(monsterBase, 1f);
            Path("MonsterPath", monsterBase, new Vector3(45f, 0f, 10f), new Vector3(25f, 0f, 10f));

            foreach (var boundaries in new[] { "StrategyBoundaries", "MinimapBoundaries" })
            {
                var level = Child(boundaries, null).AddComponent<LevelBoundaries>();
                level.tag = boundaries;
                // Both boundaries span the square from (-80, -80) to (80, 80) on the ground.
                level.points = new[] { new Vector3(-80f, 0f, -80f), new Vector3(80f, 0f, 80f) };
            }
            // Wood and stone stand at x = -12, 6 apart on z, each holding a package of 5.
            Resource("Wood", ResourceType.Wood, new Vector3(-12f, 0f, 6f));
            Resource("Stone", ResourceType.Stone, new Vector3(-12f, 0f, -6f));
            // A copy of the rig's Pricker tower, named "Tower", stands at (-20, 0, 20).
            Object.Instantiate(towerPrefab, new Vector3(-20f, 0f, 20f), Quaternion.identity).name = "Tower";
            // extraScene runs last, so it can find and change the objects built above.
            extraScene?.Invoke(this);
        }

        /// <summary>The level rig that LevelInitializer instantiates: cameras, HUD, popups and menus.</summary>
        private GameObject LevelUiRig()
        {
            // The rig is a template under the prefabs holder; multiplayerRig must be set for a
            // multiplayer build, as it is invoked without a null check.
            var rig = Template(GameManager.isMultiplayer ? "MultiplayerLevelRig" : "SinglePlayerLevelRig");
            if (GameManager.isMultiplayer)
                multiplayerRig(rig.transform);
            else
                StrategyCameraRig(rig.transform);

            var minimap = Child("Minimap", rig.transform);
            minimap.AddComponent<Camera>();
            // The minimap is wired without children, and its icons library is set directly.
            SceneData.Set(Wire(minimap.AddComponent<Minimap>(), false), "_minimapIconsLibrary", Resources.Load<MinimapIconsLibrary>("Libraries/MinimapIconsLibrary"));

            var hud = Child("PlayerHUD", rig.transform).AddComponent<PlayerHUD>();
            // The HUD gets its card templates before Wire, so Wire leaves those fields alone.
            SceneData.Set(hud, "_resourceCardPrefab", Card<ResourceCard>());
            SceneData.Set(hud, "_minionCardPrefab", Card<MinionCard>());
            Wire(hud);

            var waveCards = Child("WaveCardsBar", hud.transform).AddComponent<WaveCardsBar>();
            var layout = Child("Layout", waveCards.transform);
            layout.AddComponent<HorizontalLayoutGroup>();
            SceneData.Set(waveCards, "_layout", layout.GetComponent<RectTransform>());
            // The wave card template is wired with children, giving each of its references an
            // object.
            SceneData.Set(waveCards, "_waveCardPrefab", Wire(Template("WaveCard").AddComponent<WaveCard>()).gameObject);
            var frame = Child("Frame", waveCards.transform);
            frame.AddComponent<RectTransform>();
            frame.AddComponent<WaveCardsBarFrame>();
            Wire(Animated<LevelTopUI>("LevelTopUI", hud.transform));

            var option = Template("InteractOption").AddComponent<InteractOption>();
            var container = Template("InteractionsHUBContainer").AddComponent<InteractionsHUBContainer>();
            SceneData.Set(container, "_interactOptionPrefab", Wire(option).gameObject);
            // The hub holds container templates, and each container holds interact option
            // templates.
            SceneData.Set(Child("InteractionsHUB", hud.transform).AddComponent<InteractionsHUB>(), "_containerPrefab", Wire(container).gameObject);

            var popups = Child("GamePopupManager", rig.transform).AddComponent<GamePopupManager>();
            SceneData.Set(popups, "_fullPopupsLibrary", Resources.Load<PopupsLibrary>("Libraries/FullPopupsLibrary"));
            SceneData.Set(popups, "_prologuePopupsLibrary", Resources.Load<PopupsLibrary>("Libraries/ProloguePopupsLibrary"));
            var rebinding = Child("InputRebindingManager", rig.transform).AddComponent<InputRebindingManager>();
            // Both the Xbox and the generic pad sprites come from the same Gamepad library.
            SceneData.Set(rebinding, "_xboxPadSprites", InputSprites("Gamepad"));
            SceneData.Set(rebinding, "_genericPadSprites", InputSprites("Gamepad"));
            SceneData.Set(rebinding, "_keyboardActionsSprites", InputSprites("KeyboardLatin"));
            var options = Animated<GameOptions>("GameOptions", rig.transform);
            SceneData.Set(options, "_latinInputSprites", InputSprites("KeyboardLatin"));
            SceneData.Set(options, "_cyrillicInputSprites", InputSprites("KeyboardCyrillic"));
            SceneData.Set(options, "_chineseInputSprites", InputSprites("KeyboardChinese"));
            SceneData.Set(options, "_masterMixer", new UnityEngine.Audio.AudioMixer());
            Wire(options);
            Wire(Animated<SinglePlayerGameMenu>("SinglePlayerGameMenu", rig.transform));
            if (!GameManager.isMultiplayer)
                Wire(Animated<SinglePlayerLoseMenu>("SinglePlayerLoseMenu", rig.transform));
            return rig;
        }

        /// <summary>
        /// The camera sits under holder, rig and StrategyCamera, and its MainCamera tag makes it
        /// what Camera.main returns.
        /// </summary>
        private static void StrategyCameraRig(Transform rig)
        {
            var strategyCamera = Child("StrategyCamera", rig).AddComponent<StrategyCamera>();
            var cameraRig = Child("Rig", strategyCamera.transform);
            var holder = Child("Holder", cameraRig.transform);
            var camera = Child("Camera", holder.transform).AddComponent<Camera>();
            camera.tag = "MainCamera";
            SceneData.Set(strategyCamera, "_cameraRig", cameraRig.transform);
            SceneData.Set(strategyCamera, "_cameraHolder", holder.transform);
            SceneData.Set(strategyCamera, "_worldCamera", camera.transform);
            SceneData.Set(strategyCamera, "_camera", camera);
            SceneData.Set(strategyCamera, "_cameraConfig", Resources.Load<CameraConfig>("Configs/CameraConfig"));
        }

        // ------------------------------------------------------------------------ the prefabs

        private void BuildPrefabs()
        {
            // The holder is inactive so its templates' scripts do not run, and kept across scene
            // loads; an instance made from a child is active, since the child itself stays active.
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            prefabs = holder.transform;

            playerPrefab = Friendly<PawnPlayer>("Player").gameObject;
            var player = playerPrefab.GetComponent<PawnPlayer>();
            player.detectionDistance = 5f;
            player.attackCooldown = 1f;
            // The shadow point sits 3 in front of the player, along +z.
            player.towerShadowPoint = Child("TowerShadowPoint", playerPrefab.transform, new Vector3(0f, 0f, 3f)).transform;
            var aimRect = Wire(Child("AimRect", playerPrefab.transform).AddComponent<AimRect>());
            Child("Canvas", aimRect.transform).AddComponent<Canvas>();
            Wire(Animated<AmmoPanel>("AmmoPanel", playerPrefab.transform));
            Wire(SceneData.Set(Animated<BuildPanel>("BuildPanel", playerPrefab.transform), "_buildingCostCardPrefab", Card<BuildingCostCard>()));

            minionPrefab = Friendly<PawnMinion>("Minion").gameObject;
            var minion = minionPrefab.GetComponent<PawnMinion>();
            minion.retreatCircle = Child("RetreatCircle", minionPrefab.transform).transform;
            // Four retreat points 2.5 from the centre, at 0, 90, 180 and 270 degrees: (0, 0, 2.5),
            // (2.5, 0, 0), (0, 0, -2.5) and (-2.5, 0, 0).
            for (int i = 0; i < 4; i++)
                Child("Point" + i, minion.retreatCircle, Quaternion.Euler(0f, 90f * i, 0f) * Vector3.forward * 2.5f);
            // Four 1×1 sprites for the minion's UI.
            minion.minionUISprites = Enumerable.Range(0, 4).Select(i => Sprite()).ToArray();

            monsterPrefab = Monster<PawnMonster>("Monster", WaveCardType.Melee).gameObject;
            bossPrefab = Monster<PawnBoss>("Boss", WaveCardType.Boss).gameObject;
            var boss = bossPrefab.GetComponent<PawnBoss>();
            // The boss has 200 health against the monster's 30, and its own start popup.
            boss.maxHealth = 200;
            boss.startPopup = PopupGroupType.Boss_Start00;

            // The rig's own Pricker attacks land targets, with field value 10, and becomes the
            // Pricker config's building prefab.
            var tower = Entity<Tower>("Pricker", prefabs, false, Vector3.zero);
            tower.buildingType = BuildingType.Pricker;
            tower.attackCapabilities = AttackCapabilities.Land;
            tower.maxHealth = 50;
            tower.maxAttackRange = 10f;
            tower.fieldValue = 10f;
            towerPrefab = tower.gameObject;
            Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker").buildingConfig.buildingPrefab = towerPrefab;

            // Each resource type is listed twice, normal and large, both on the same template.
            var items = new List<GameManager.ItemPrefab>();
            foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
            {
                var item = Entity<Item>(type + "Item", prefabs, false, Vector3.zero);
                item.resourcePackage = new ResourcePackage(type, 1);
                itemPrefabs[type] = item.gameObject;
                items.Add(new GameManager.ItemPrefab { type = type, prefab = item.gameObject });
                items.Add(new GameManager.ItemPrefab { type = type, large = true, prefab = item.gameObject });
            }
            foreach (var projectile in Resources.Load<PlayerProjectilesLibrary>("Libraries/PlayerProjectilesLibrary").playerProjectiles)
            {
                // One ammo item per player projectile entry, each with an effect time of 20 and a
                // Detonation child.
                var item = Entity<Item>(projectile.effectType + "Ammo", prefabs, false, Vector3.zero);
                item.projectileEffectType = projectile.effectType;
                item.projectileEffectTime = 20f;
                item.detonationSprite = Child("Detonation", item.transform);
                projectile.itemPrefab = item.gameObject;
            }
            // Every minimap icon entry shares one template.
            var icon = Template("MinimapIcon");
            foreach (var entry in Resources.Load<MinimapIconsLibrary>("Libraries/MinimapIconsLibrary").minimapIcons)
                entry.iconPrefab = icon;

            // The bubble's animator is the one on its own object, where its clip's events land.
            var bubble = Animated<ComicPopupBubble>("ComicPopupBubble", prefabs);
            SceneData.Set(bubble, "_animator", bubble.GetComponent<Animator>());
            SceneData.Set(Resources.Load<ComicPopupsData>("ComicPopupsData"), "_popupPrefab", Wire(bubble).gameObject);
            popupPrefab = Animated<Popup>("Popup", prefabs).gameObject;
            var achievements = Animated<AchievementPopup>("AchievementPopup", prefabs);
            // One tile for each of the three achievement types, each with three difficulty
            // sprites.
            foreach (var type in new[] { GameAchievementType.NoBaseDamage, GameAchievementType.NoPlayerKnockout, GameAchievementType.NoMinionKnockout })
            {
                var tile = Wire(Child(type.ToString(), achievements.transform).AddComponent<AchievementTile>());
                SceneData.Set(tile, "_achievementType", type);
                SceneData.Set(tile, "_difficultySprites", new[] { Sprite(), Sprite(), Sprite() });
            }
            foreach (var library in new[] { "Full", "Prologue" })
            {
                // Each page of each group shows a popup; the achievements page shows one tile per achievement.
                foreach (var group in Resources.Load<PopupsLibrary>("Libraries/" + library + "PopupsLibrary").popupGroups)
                {
                    foreach (var page in group.popups)
                        page.prefab = group.groupType == PopupGroupType.LevelAchievements ? achievements.gameObject : popupPrefab;
                }
            }
            // The Detonation template is what BuildScene later hands to the DebuffManager.
            Template("Detonation");

            var gameManager = GameManager.instance;
            // Two player slots and three minion slots, each filled with the same template.
            SceneData.Set(gameManager, "_playerPrefabs", new[] { playerPrefab, playerPrefab });
            SceneData.Set(gameManager, "_minionPrefabs", new[] { minionPrefab, minionPrefab, minionPrefab });
            SceneData.Set(gameManager, "_itemPrefabs", items.ToArray());
            SceneData.Set(gameManager, "_thornsEffect", Template("Thorns"));
        }

        /// <summary>A further entity template under the prefabs holder, built as the rig's own are (for a test's extra prefabs).</summary>
        public T Prefab<T>(string name, bool pawn = false) where T : EntityBase => Entity<T>(name, prefabs, pawn, Vector3.zero);

        private T Friendly<T>(string name) where T : PawnFriendly
        {
            // Friendly pawns get 100 health, terrain speed 5 and a sprite for what they carry.
            var pawn = Entity<T>(name, prefabs, true, Vector3.zero);
            pawn.maxHealth = 100;
            pawn.terrainSpeed = 5f;
            pawn.carryingSpriteRenderer = Child("Carrying", pawn.transform).AddComponent<SpriteRenderer>();
            return pawn;
        }

        private T Monster<T>(string name, WaveCardType cardType) where T : PawnMonster
        {
            // Monsters get 30 health, patience 5, one attack a second and a single stage: speed 5,
            // alerted at 8, attack range 3, damage 10 and no immunities.
            var monster = Entity<T>(name, prefabs, true, Vector3.zero);
            monster.maxHealth = 30;
            monster.patience = 5f;
            monster.attackCooldown = 1f;
            monster.waveCardType = cardType;
            monster.stages = new[] { new MonsterStage { terrainSpeed = 5f, alertedDistance = 8f, attackRange = 3f, damage = 10, debuffsImmunity = new DebuffImmunity[0] } };
            return monster;
        }

        /// <summary>
        /// An entity with what EntityBase and its subclasses ask for with GetComponent: animator, agent (pawns) or
        /// obstacle, audio source, sprite, interaction collider, the entity UI child, and for pawns the WorldElement.
        /// </summary>
        private static T Entity<T>(string name, Transform parent, bool pawn, Vector3 position) where T : EntityBase
        {
            // The position is local to the parent, or world position when there is none.
            var go = Child(name, parent, position);
            go.AddComponent<Animator>();
            // Pawns get a NavMeshAgent, everything else a NavMeshObstacle.
            if (pawn)
                go.AddComponent<NavMeshAgent>();
            else
                go.AddComponent<NavMeshObstacle>();
            go.AddComponent<AudioSource>();
            var sprite = Child("Sprite", go.transform).AddComponent<SpriteRenderer>();
            Child("Collider", go.transform).AddComponent<BoxCollider>();
            Wire(Child("EntityUI", go.transform).AddComponent<EntityUI>());
            if (pawn)
                go.AddComponent<WorldElement>().spriteHolder = sprite.transform;
            // The entity itself is wired without children, so its unset references stay unset for
            // the caller to fill.
            var entity = Wire(go.AddComponent<T>(), false);
            entity.defaultDirection = 1;
            // Target and fire point start at the entity's own transform; callers may replace them.
            entity.targetPoint = entity.firePoint = go.transform;
            return entity;
        }

        private static void InteractionPoints(EntityBase entity, float distance)
        {
            // Adds four points at the given distance along ±x and ±z.
            entity.hasInteractionPoints = true;
            foreach (var direction in new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
                entity.interactionPoints.Add(Child("InteractionPoint", entity.transform, direction * distance).transform);
        }

        private static IngameResource Resource(string name, ResourceType type, Vector3 position)
        {
            var resource = Entity<IngameResource>(name, null, false, position);
            resource.maxHealth = 20;
            resource.stagesCount = 2;
            // Each resource holds a package of 5 over two stages, with the axe for wood and the
            // pickaxe for everything else.
            resource.resourcePackage = new ResourcePackage(type, 5);
            resource.interactAnimation = type == ResourceType.Wood ? InteractAnimationType.AxeHarvest : InteractAnimationType.PickaxeHarvest;
            InteractionPoints(resource, 1.5f);
            SceneData.Set(resource.gameObject.AddComponent<Serializator>(), "_guid", name.ToLowerInvariant() + "-guid");
            return resource;
        }

        private static GameObject Path(string name, Building monsterBase, params Vector3[] points)
        {
            var path = Child(name, null).AddComponent<WaypointsPath>();
            // The monster base is null for the player base's path.
            SceneData.Set(path, "_monsterBase", monsterBase);
            for (int i = 0; i < points.Length; i++)
                Child("Point" + i, path.transform, points[i]);
            return path.gameObject;
        }

        private static T Animated<T>(string name, Transform parent) where T : Component
        {
            // The Animator goes on the same object as the component, where its clip's events land.
            var go = Child(name, parent);
            go.AddComponent<Animator>();
            return go.AddComponent<T>();
        }

        /// <summary>A HUD card template: its component with an image and a text below it.</summary>
        private GameObject Card<T>() where T : Component
        {
            // The template is named after the component type.
            var card = Template(typeof(T).Name);
            card.AddComponent<T>();
            Child("Image", card.transform).AddComponent<Image>();
            Child("Text", card.transform).AddComponent<TextMeshProUGUI>();
            return card;
        }

        private GameObject Template(string name) => Child(name, prefabs);

        private static InputSpritesLibrary InputSprites(string name) => Resources.Load<InputSpritesLibrary>("Libraries/InputSprites/" + name);

        /// <summary>
        /// A 1×1 sprite with its pivot at the centre.
        /// </summary>
        private static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.one * 0.5f);

        public static GameObject Child(string name, Transform parent, Vector3 position = default)
        {
            var go = new GameObject(name);
            // With worldPositionStays false the local values are kept, so the position set next is
            // relative to the parent.
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// A component's serialized values as the editor holds them: with children, every unset reference to a component
        /// or object gets a child object holding it (the hierarchy the inspector points at); and as Unity's serializer
        /// does, unset strings, arrays, lists and [Serializable] class values get empty or default ones.
        /// </summary>
        private static T Wire<T>(T component, bool children = true) where T : Component
        {
            // Walks from the component's own type up to MonoBehaviour, taking only the fields
            // declared at each level, so each field is visited once; the component must derive
            // from MonoBehaviour for the walk to end.
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var t = field.FieldType;
                    // Skips non-public fields without SerializeField, references that already hold
                    // a live Object (Unity's bool test counts a destroyed one as unset), and set
                    // values of non-Object types; so a null string becomes "", while an existing
                    // list is kept.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.GetValue(component) as Object || field.GetValue(component) != null && !typeof(Object).IsAssignableFrom(t))
                        continue;
                    // Component and GameObject fields get a child named after the field, and only
                    // when children is true; other Object types, such as sprites or assets, are
                    // left null.
                    if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
                    {
                        if (children)
                            field.SetValue(component, t == typeof(GameObject) ? Child(field.Name, component.transform) : Child(field.Name, component.transform).AddComponent(t));
                    }
                    else if (t == typeof(string))
                        field.SetValue(component, string.Empty);
                    else if (t.IsArray)
                        field.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t))
                        field.SetValue(component, t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t));
                }
            }
            return component;
        }
    }
}
