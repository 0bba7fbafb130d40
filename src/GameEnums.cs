/// <summary>
/// Declares the game's enumerations for achievements, UI panels, buildings and upgrades, entities,
/// input, interactions, minions, monsters, popups, resources, scenes, stats and audio. Most members
/// carry explicit numbers, so reordering members keeps their values, while renumbering one changes
/// what any stored or cast integer means. Several enums start with an Unspecified, Undefined, NULL
/// or NONE member at 0, which is also the value of an unassigned field. Where they don't, the
/// default is the first listed member, such as Play for GameState.
/// </summary>
public enum AchievementType
{
    NULL = 0,
    TUTORIAL = 1,
    FIRST_WAVE = 2,
    /// <summary>
    /// Boss kills run 00 to 05 at values 3 to 8, the same 00 to 05 numbering as the Boss_Start and
    /// Boss_EndLevel popups.
    /// </summary>
    KILL_BOSS00 = 3,
    KILL_BOSS01 = 4,
    KILL_BOSS02 = 5,
    KILL_BOSS03 = 6,
    KILL_BOSS04 = 7,
    KILL_BOSS05 = 8,
    BUILD_PRICKER = 9,
    BUILD_BOOMER = 10,
    BUILD_SPITTER = 11,
    BUILD_TESLA = 12,
    BUILD_HAMMER = 13,
    BUILD_DRAGON = 14,
    UPGRADE_TOWER = 15,
    BUY_UPGRADE = 16
}

public enum AmmoPanelState
{
    Off = 0,
    On = 1,
    LastSeconds = 2
}

public enum AttackCapabilities
{
    /// <summary>
    /// Not a flags enum: LandAndAir is its own value 2, and Land | Air evaluates to 1, which is
    /// Air, so a combined capability has to be stored as LandAndAir.
    /// </summary>
    Land = 0,
    Air = 1,
    LandAndAir = 2
}

public enum AttackPhase
{
    /// <summary>
    /// Cancel is 0, so a default AttackPhase is Cancel rather than Charge.
    /// </summary>
    Cancel = 0,
    Charge = 1,
    Execute = 2
}

public enum BarColor
{
    Undefined = 0,
    Armor = 1,
    Health = 2,
    Complexity = 3,
    Resource = 4
}

public enum BuildPanelState
{
    Off = 0,
    InfoOff = 1,
    InfoOn = 2
}

public enum BuildingType
{
    Unspecified = 0,
    PlayerBase = 1,
    BuildingSite = 2,
    Pricker = 3,
    Boomer = 4,
    Dragon = 5,
    TeslaDome = 6,
    QuakeHammer = 7,
    Spitter = 8,
    Storage = 9,
    WaveInvoker = 10,
    MonsterBase = 11
}

public enum BuildingUpgradeType
{
    Unspecified = 0,
    /// <summary>
    /// Pricker, Boomer and Spitter go up to V4, while Dragon, QuakeHammer and Tesla stop at V3.
    /// Values run consecutively across buildings, so Pricker_V2 + 1 is Pricker_V3, but Pricker_V4 +
    /// 1 is Boomer_V2.
    /// </summary>
    Pricker_V2 = 1,
    Pricker_V3 = 2,
    Pricker_V4 = 3,
    Boomer_V2 = 4,
    Boomer_V3 = 5,
    Boomer_V4 = 6,
    Dragon_V2 = 7,
    Dragon_V3 = 8,
    Spitter_V2 = 9,
    Spitter_V3 = 10,
    Spitter_V4 = 11,
    QuakeHammer_V2 = 12,
    QuakeHammer_V3 = 13,
    Tesla_V2 = 14,
    Tesla_V3 = 15
}

public enum CharacterClipType
{
    Command = 0,
    Confirm = 1,
    Panic = 2,
    Death = 3
}

public enum CharacterType
{
    Male = 0,
    Female = 1
}

public enum ConditionType
{
    Armor = 0,
    Health = 1
}

public enum DebuffEffectType
{
    Unspecified = 0,
    Stun = 1,
    Burn = 2,
    Area = 3,
    Freeze = 4,
    Poison = 5,
    Generic = 6
}

public enum DifficultyType
{
    Easy = 0,
    Medium = 1,
    Hard = 2
}

public enum EntityType
{
    PawnPlayer = 0,
    PawnMinion = 1,
    PawnMonster = 2,
    PawnBoss = 3,
    Building = 4,
    IngameResource = 5,
    Item = 6,
    BuildingShadow = 7
}

public enum GameAchievementType
{
    Unspecified = 0,
    NoTowerDestroy = 1,
    NoPlayerKnockout = 2,
    NoBaseDamage = 3,
    NoMinionKnockout = 4
}

public enum GameMode
{
    Single = 0,
    MultiplayerCampaign = 1,
    MultiplayerSkirmish = 2
}

public enum GameState
{
    /// <summary>
    /// Play is 0, the value of an unassigned GameState.
    /// </summary>
    Play = 0,
    MainMenu = 1,
    MenuMap = 2,
    GameMenu = 3,
    LoseMenu = 4,
    Controls = 5,
    Options = 6,
    ProfilesMenu = 7,
    GamePopup = 8,
    InputRebinding = 9,
    UIPopup = 10,
    MultiplayerSubmenu = 11
}

public enum InputSchemeType
{
    Unspecified = 0,
    KeyboardMouse = 1,
    XboxPad = 2,
    GenericPad = 3
}

public enum InputSpritesLibraryType
{
    GamepadActions = 0,
    KeyboardActions = 1,
    KeyboardFullSprites = 2
}

public enum InteractAnimationType
{
    PickUp = 0,
    AxeHarvest = 1,
    PickaxeHarvest = 2
}

public enum InteractOptionType
{
    Unspecified = 0,
    Gather = 1,
    CompleteLevel = 2,
    PickUp = 3,
    SendMinionToRepair = 4,
    SendMinionToBuild = 5,
    SendMinionToGather = 6,
    SendMinionToPickUp = 7,
    InvokeWave = 8,
    DestroyBuilding = 9,
    InteruptMinionTask = 10,
    UpgradeBuilding = 11,
    LeaveTutorial = 12,
    CancelBuilding = 13,
    ApplyBuilding = 14,
    CancelAction = 15,
    DropCarryResources = 16
}

public enum InteractionType
{
    PrimaryAction = 0,
    SecondaryAction = 1,
    CancelAction = 2,
    UpgradeAction = 3
}

public enum MinionCardState
{
    /// <summary>
    /// Free is 0 here but 1 in MinionState and MinionStatus, so these three minion enums cannot be
    /// cast into one another by value.
    /// </summary>
    Free = 0,
    Busy = 1,
    Stunned = 2
}

public enum MinionRunBuildOption
{
    HideMinionBeforeWave = 0,
    MinionRunAwayByDistance = 1,
    MinionRunAwayOnTarget = 2
}

public enum MinionState
{
    Unspecified = 0,
    Free = 1,
    Retreating = 2,
    MovingToResourceOrItem = 3,
    GatheringOrPickingUp = 4,
    ReturningWithResource = 5,
    MovingToBuilding = 6,
    Building = 7,
    FleeingIntoBase = 8,
    Stunned = 9
}

public enum MinionStatus
{
    Unspecified = 0,
    Free = 1,
    Busy = 2,
    NotWorkingWithBuild = 3
}

public enum MonsterClipType
{
    Idle = 0,
    Attack = 1,
    Death = 2,
    Damage = 3
}

public enum MonsterStageType
{
    /// <summary>
    /// Melee, Flying, Berserker and Ranged share names and values 0 to 3 with WaveCardType, which
    /// adds Boss and Timer with no counterpart here.
    /// </summary>
    Melee = 0,
    Flying = 1,
    Berserker = 2,
    Ranged = 3
}

public enum MonsterState
{
    GoingToPlayerBase = 0,
    GoingToWaypoint = 1,
    AttackingPawn = 2,
    DestroyingBuilding = 3,
    ChasingPawn = 4,
    Shooting = 5,
    GoingToBuilding = 6,
    TakingShotPosition = 7,
    CelebratingWin = 8
}

public enum MonsterTarget
{
    Unspecified = 0,
    friendlyPawns = 1,
    Buildings = 2,
    BuildingsAndFriendlyPawns = 3
}

public enum MovementType
{
    Unfrozen = 0,
    Frozen = 1
}

public enum MusicType
{
    NoMusic = 0,
    Menu = 1,
    Combat = 2
}

public enum Platform
{
    NONE = 0,
    Steam = 1,
    GOG = 2,
    Epic = 3
}

public enum PlayerPhase
{
    Unspecified = 0,
    Default = 1,
    Attack = 2,
    BuildPanel = 3,
    Building = 4,
    MoveToInteractable = 5,
    IntaractionWithEntity = 6,
    Stunned = 7,
    HoldingAction = 8,
    Popup = 9,
    CheatingPanel = 10
}

public enum PopupGroupType
{
    /// <summary>
    /// Values 0 to 26 are contiguous, but later entries jump to 99, 100, 101, 200, 300 and 400, so
    /// stepping through this enum by incrementing an integer hits undefined values after 26.
    /// </summary>
    Tutorial_Welcome = 0,
    Tutorial_PickupWood = 1,
    Tutorial_MinionsInfo = 2,
    Tutorial_SendMinionToTree = 3,
    Tutorial_KeepGatheringWood = 4,
    Tutorial_BuildTower = 5,
    Tutorial_MonstersInfo = 6,
    Tutorial_SlingInfo = 7,
    Tutorial_ProjectilesInfo = 8,
    Tutorial_KillMonsters = 9,
    Tutorial_RepairTower = 10,
    Tutorial_Finish = 11,
    Tutorial_GoToBase = 12,
    Boss_EndLevel00 = 13,
    Boss_EndLevel01 = 14,
    Boss_EndLevel02 = 15,
    Boss_EndLevel03 = 16,
    Boss_EndLevel04 = 17,
    Boss_EndLevel05 = 18,
    Boss_Start00 = 19,
    Boss_Start01 = 20,
    Boss_Start02 = 21,
    Boss_Start03 = 22,
    Boss_Start04 = 23,
    Boss_Start05 = 24,
    /// <summary>
    /// Boss_EndLevel0P and Boss_Start0P come after the 00 to 05 entries, so the EndLevel and Start
    /// entries don't each form one block.
    /// </summary>
    Boss_EndLevel0P = 25,
    Boss_Start0P = 26,
    StandardCompletedLevel = 99,
    StandardLostLevel = 100,
    SkirmishCompletedLevel = 101,
    DemoCompleted = 200,
    LevelAchievements = 300,
    PrologueCompleted = 400
}

public enum ProfilesMenuMode
{
    NewGame = 0,
    LoadGame = 1
}

public enum ProjectileType
{
    PrickerArrow = 0,
    BoomerGrenade = 1,
    DragonFireball = 2,
    TeslaLightning = 3,
    SpitterBullet = 4,
    PlayerProjectile = 5,
    MonsterProjectile = 6
}

public enum ResourceIconType
{
    /// <summary>
    /// Each resource has a plain icon and a Pickup icon at consecutive values, so these numbers
    /// differ from ResourceType: Stone is 2 here and 1 there, and Artifact has no icon entry.
    /// </summary>
    Wood = 0,
    WoodPickup = 1,
    Stone = 2,
    StonePickup = 3,
    Slime = 4,
    SlimePickup = 5
}

[System.Serializable]
public enum ResourceType
{
    Wood = 0,
    Stone = 1,
    Slime = 2,
    Artifact = 3
}

public enum SceneName
{
    /// <summary>
    /// Unspecified is the last value, 5, so a default SceneName is MainMenu, not Unspecified.
    /// </summary>
    MainMenu = 0,
    MenuMap = 1,
    Loading = 2,
    MultiplayerSkirmishLobby = 3,
    MultiplayerCampaignLobby = 4,
    Unspecified = 5
}

public enum StatType
{
    NULL = 0,
    KILLED_MONSTERS_STAT = 1,
    BUILT_TOWERS_STAT = 2
}

public enum TopUIState
{
    LevelComplete = 0,
    WaveCardsBar = 1,
    BossBar = 2
}

public enum VisualEffectType
{
    Generic = 0,
    Line = 1,
    FromAnimation = 2
}

public enum VolumeType
{
    MasterVolume = 0,
    MusicVolume = 1,
    SFXVolume = 2
}

[System.Serializable]
public enum WaveCardType
{
    Melee = 0,
    Flying = 1,
    Berserker = 2,
    Ranged = 3,
    Boss = 4,
    Timer = 5
}
