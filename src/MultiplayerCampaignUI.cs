/*
 * Drives the multiplayer campaign screen, which has a map mode for picking a level and difficulty
 * and a market mode for buying tower upgrades from a card grid, each shown through its own camera.
 * Awake hides the UI and reads the saved level and difficulty, and Start sets tile states and
 * texts. Initialize, reached through InitializeStatic, binds input managers, shows the canvas,
 * builds the market grid and snaps both cameras, after which Update eases them each frame. Input
 * handlers branch on _isMarketMode, and mode switches happen inside a screen fade with input
 * unsubscribed.
 */
using System.Linq;
using TMPro;
using Translatrone;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerCampaignUI : MultiplayerUIBase
{
    #region PROPERTIES

    #region STATIC PROPERTIES

    /// <summary>
    /// Assigned in Awake; the static entry points go through it, and those that check it return
    /// quietly when no screen exists.
    /// </summary>
    private static MultiplayerCampaignUI _instance;

    #endregion

    #region PRIVATE SERIALIZED AND NON SERIALIZED FIELDS

    [SerializeField]
    private Camera _mapCamera;
    [SerializeField]
    private Camera _marketCamera;
    [SerializeField]
    private TextMeshProUGUI _difficultyText;
    [SerializeField]
    private TextMeshProUGUI _artifactsCountText;
    [SerializeField]
    private TextMeshProUGUI _levelNameText;
    [SerializeField]
    private TextMeshProUGUI _levelDescriptionText;
    [SerializeField]
    private TextMeshProUGUI _towerNameText;
    [SerializeField]
    private TextMeshProUGUI _towerDescriptionText;
    [SerializeField]
    private TextMeshProUGUI _upgradeCostText;
    [SerializeField]
    private Canvas _uiCanvas;
    [SerializeField]
    private Canvas _worldCanvas;
    [SerializeField]
    private Image _difficultyImage;
    [SerializeField]
    private Image _gamepadMapImage;
    [SerializeField]
    private Image _gamepadMarketImage;
    [SerializeField]
    private Image _gamepadStartImage;
    [SerializeField]
    private Image _gamepadBuyImage;
    [SerializeField]
    private Image _universalMapImage;
    [SerializeField]
    private Image _universalMarketImage;
    [SerializeField]
    private Image _universalStartImage;
    [SerializeField]
    private Image _universalBuyImage;
    [SerializeField]
    private GameObject _mapContainer;
    [SerializeField]
    private GameObject _marketContainer;
    [SerializeField]
    private GameObject _buyContainer;
    [SerializeField]
    private Transform _achievementsHolder;
    [SerializeField]
    private Sprite[] _difficultySprites;

    /// <summary>
    /// Set by Initialize; until then Update skips both camera-smoothing steps.
    /// </summary>
    private bool _isInitialized;
    private bool _isMarketMode;
    /// <summary>
    /// Position in the sorted _levelTiles array, not a level number; currentLevelTile reads through
    /// it.
    /// </summary>
    private int _levelTileIndex;
    private int _difficultyIndex;
    private float _mapOrthoVelocity;
    private float _mapCameraOrthoSizeGoal;
    /// <summary>
    /// x selects the column (one building type) and y the row (upgrade order) in _marketCards.
    /// </summary>
    private Vector2Int _marketCardVector;
    private Vector3 _marketCameraGoalPosition;
    private Vector3 _marketCameraVelocity;
    private AchievementTile[] _achievementTiles;
    private LevelTile[] _levelTiles;
    /// <summary>
    /// Built in Initialize, so currentMarketCard can't be read before Initialize runs.
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.List<MarketCard>> _marketCards;
    private BuildingConfig[] _allBuildingConfigs;

    #endregion

    #endregion

    #region METHODS

    #region PROPERTY METHODS

    public LevelTile currentLevelTile => _levelTiles[_levelTileIndex];
    public MarketCard currentMarketCard => _marketCards[_marketCardVector.x][_marketCardVector.y];
    public static BuildingConfig[] allBuildingConfigs => _instance._allBuildingConfigs;

    #endregion

    #region UNITY BEHAVIOUR METHODS

    /// <summary>
    /// The screen opens in map mode with the canvas hidden until Initialize. Tiles are sorted by
    /// levelIndex, so array position follows campaign order.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _instance = this;
        _uiCanvas.enabled = false;
        _worldCanvas.worldCamera = _mapCamera;
        _mapCamera.enabled = true;
        _marketCamera.enabled = false;

        _mapContainer.SetActive(false);
        _marketContainer.SetActive(false);

        _levelTiles = GetComponentsInChildren<LevelTile>().OrderBy(t => t.levelIndex).ToArray();
        _achievementTiles = _achievementsHolder.GetComponentsInChildren<AchievementTile>();

        GameManager.InitializeBuildingConfigs(ref _allBuildingConfigs);

        // The profile index is set before lastPlayedLevelIndex and difficulty are read below;
        // SetInitialTileIndex needs _levelTiles already gathered.
        GameData.profileIndex = GameData.MultiplayerCampaignProfile;
        SetInitialTileIndex(GameData.lastPlayedLevelIndex);
        _difficultyIndex = (int)GameData.difficulty;
    }

    /// <summary>
    /// Unsubscribes from every input manager so a disabled screen receives no input.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        SetInputEventsActive(false);
    }

    /// <summary>
    /// Tile states are set before SetLevelTileDependencies fills the level texts and achievements
    /// for the current tile.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _mapContainer.SetActive(true);
        _marketContainer.SetActive(false);
        UpdateArtifactsCountText();
        SetBuyContainerActive(false);

        InitializeLevelTiles();
        SetDifficultyLevel();
        SetLevelTileDependencies();
        MenuMapGroup.Initalize();
    }

    protected override void Update()
    {
        base.Update();

        UpdateMapCameraOrthoSize();
        UpdateMarketCameraPosition();
    }

    #endregion

    /// <summary>
    /// Entry point for the lobby; does nothing when no campaign screen exists.
    /// </summary>
    public static void InitializeStatic(params InputActionsManager[] inputActionsManagers)
    {
        if(_instance)
        {
            _instance.Initialize(inputActionsManagers);
        }
    }

    public static void SetInputActionsActive(bool active)
    {
        if (_instance)
        {
            _instance.SetInputEventsActive(active);
        }
    }

    /// <summary>
    /// Mouse input in multiplayer shows only the universal hint images, otherwise only the gamepad
    /// ones. Within each set the market hint is enabled and the map hint disabled, matching the map
    /// mode the screen opens in.
    /// </summary>
    public override void Initialize(params InputActionsManager[] inputActionsManagers)
    {
        base.Initialize(inputActionsManagers);

        _isInitialized = true;
        _uiCanvas.enabled = true;
        bool isMouseInMultiplayer = InputActionsManager.isMouseInMultiplayer;
        _universalMapImage.gameObject.SetActive(isMouseInMultiplayer);
        _universalMarketImage.gameObject.SetActive(isMouseInMultiplayer);
        _universalBuyImage.gameObject.SetActive(isMouseInMultiplayer);
        _universalStartImage.gameObject.SetActive(isMouseInMultiplayer);
        _gamepadMapImage.gameObject.SetActive(!isMouseInMultiplayer);
        _gamepadMarketImage.gameObject.SetActive(!isMouseInMultiplayer);
        _gamepadBuyImage.gameObject.SetActive(!isMouseInMultiplayer);
        _gamepadStartImage.gameObject.SetActive(!isMouseInMultiplayer);
        _gamepadMarketImage.enabled = true;
        _universalMarketImage.enabled = true;
        _gamepadMapImage.enabled = false;
        _universalMapImage.enabled = false;

        // The grid is built before currentMarketCard is first read. Both cameras are then placed
        // directly at their goals instead of eased, so the screen opens already framed.
        currentLevelTile.SetMapEnabled(true);
        PrepareMarketCardsGrid();
        SetMarketCameraTarget(currentMarketCard.cameraTarget);
        SetMarketCardDependencies();

        MultiplayerLobby.SetCameraTarget(currentLevelTile.cameraTarget);
        _mapCameraOrthoSizeGoal = currentLevelTile.cameraOrtho;
        _mapCamera.orthographicSize = _mapCameraOrthoSizeGoal;
        _mapCamera.transform.position = MultiplayerLobby.cameraGoalPosition;
        _marketCamera.transform.position = _marketCameraGoalPosition;
    }

    /// <summary>
    /// Adds or removes the same three handlers on each manager; with no managers yet, only the base
    /// handling runs.
    /// </summary>
    public override void SetInputEventsActive(bool active)
    {
        base.SetInputEventsActive(active);

        if (inputActionsManagers == null)
        {
            return;
        }

        foreach (var inputManager in inputActionsManagers)
        {
            if (active)
            {
                inputManager.onMapApply += ApplyOperation;
                inputManager.onMapNavigation += OnUINavigation;
                inputManager.onMapModeToggle += InvokeMapModeTransition;
            }
            else
            {
                inputManager.onMapApply -= ApplyOperation;
                inputManager.onMapNavigation -= OnUINavigation;
                inputManager.onMapModeToggle -= InvokeMapModeTransition;
            }
        }
    }

    /// <summary>
    /// Tile i maps to save slot i + MultiplayerCampaignFirstLevel. Won slots show Won, the first
    /// tile is always at least Unlocked, and any other tile unlocks when the slot before it is won.
    /// Example: with first level 10, tile 2 checks slot 12, then slot 11.
    /// </summary>
    private void InitializeLevelTiles()
    {
        bool[] areLevelsWon = GameData.areLevelsWon;
        for (int i = 0; i < _levelTiles.Length; i++)
        {
            if (areLevelsWon[i + GameData.MultiplayerCampaignFirstLevel])
            {
                _levelTiles[i].InitalizeTile(LevelTile.State.Won);
            }
            else if (i == 0)
            {
                _levelTiles[i].InitalizeTile(LevelTile.State.Unlocked);
            }
            else if (areLevelsWon[i + GameData.MultiplayerCampaignFirstLevel - 1])
            {
                _levelTiles[i].InitalizeTile(LevelTile.State.Unlocked);
            }
            else
            {
                _levelTiles[i].InitalizeTile(LevelTile.State.Locked);
            }
        }
    }

    /// <summary>
    /// Falls back to the first tile when the last played level isn't one of these tiles.
    /// </summary>
    private void SetInitialTileIndex(int levelIndex)
    {
        _levelTileIndex = 0;

        for(int i = 0; i < _levelTiles.Length; i++)
        {
            if(_levelTiles[i].levelIndex == levelIndex)
            {
                _levelTileIndex = i;
                return;
            }
        }
    }

    /// <summary>
    /// Columns follow this fixed order of six building types; cards of any other type are left out
    /// of the grid.
    /// </summary>
    private void PrepareMarketCardsGrid()
    {
        _marketCards = new System.Collections.Generic.List<System.Collections.Generic.List<MarketCard>>();

        MarketCard[] cards = GetComponentsInChildren<MarketCard>();

        InitalizeMarketCardsColumn(cards, BuildingType.Pricker);
        InitalizeMarketCardsColumn(cards, BuildingType.Boomer);
        InitalizeMarketCardsColumn(cards, BuildingType.Spitter);
        InitalizeMarketCardsColumn(cards, BuildingType.QuakeHammer);
        InitalizeMarketCardsColumn(cards, BuildingType.Dragon);
        InitalizeMarketCardsColumn(cards, BuildingType.TeslaDome);
    }

    private void InitalizeMarketCardsColumn(MarketCard[] marketCards, BuildingType buildingType)
    {
        var columnCards = marketCards.Where(c => c.buildingConfig.buildingType == buildingType);
        // Rows within a column are sorted by upgradeType, so y increases with upgrade order.
        _marketCards.Add(new System.Collections.Generic.List<MarketCard>(columnCards.OrderBy(c => c.buildingConfig.upgradeType)));
    }

    private void UpdateMarketCameraPosition()
    {
        if (!_isInitialized)
        {
            return;
        }

        Vector3 currentPos = _marketCamera.transform.position;
        // Both cameras ease over the lobby's shared smooth time.
        _marketCamera.transform.position = Vector3.SmoothDamp(currentPos, _marketCameraGoalPosition, ref _marketCameraVelocity, MultiplayerLobby.cameraSmoothTime);
    }

    private void UpdateMapCameraOrthoSize()
    {
        if (!_isInitialized)
        {
            return;
        }

        _mapCamera.orthographicSize = Mathf.SmoothDamp(_mapCamera.orthographicSize, _mapCameraOrthoSizeGoal, ref _mapOrthoVelocity, MultiplayerLobby.cameraSmoothTime);
    }

    private void SetMarketCameraTarget(Transform point)
    {
        // Keeps the target's x and y but takes depth from the lobby's fixed z offset.
        _marketCameraGoalPosition = new Vector3(point.position.x, point.position.y, MultiplayerLobby.cameraOffsetZ);
    }

    private void ApplyOperation()
    {
        if (_isMarketMode)
        {
            BuyUpgrade();
        }
        else
        {
            ActivateLevel();
        }
    }

    /// <summary>
    /// In map mode the same direction goes to both handlers, and each ignores the axis it doesn't
    /// use: left/right changes level, up/down changes difficulty.
    /// </summary>
    private void OnUINavigation(Vector2Int direction)
    {
        if (_isMarketMode)
        {
            SwitchMarketCard(direction);
        }
        else
        {
            SwitchLevelTile(direction);
            SwitchDifficultyLevel(direction);
        }
    }

    /// <summary>
    /// Input stays unsubscribed from the prepare callback until the end callback, and the mode
    /// toggle runs in the middle callback, so no navigation arrives while the screen is fading.
    /// </summary>
    private void InvokeMapModeTransition()
    {
        void PrepareScreen()
        {
            SetInputEventsActive(false);
            AudioManager.PlayUIConfirmClip();
        }

        void MidAction()
        {
            ToggleMapMode();
        }

        void EndAction()
        {
            SetInputEventsActive(true);
        }

        ScreenFader.Initialize(PrepareScreen, MidAction, EndAction);
    }

    /// <summary>
    /// Flips the mode and swaps the active camera, the camera the world canvas renders with, the
    /// tile or card highlight and the visible container.
    /// </summary>
    private void ToggleMapMode()
    {
        _isMarketMode = !_isMarketMode;
        _mapCamera.enabled = !_isMarketMode;
        _marketCamera.enabled = _isMarketMode;

        _worldCanvas.worldCamera = _isMarketMode ? _marketCamera : _mapCamera;
        currentLevelTile.SetMapEnabled(!_isMarketMode);
        currentMarketCard.SetHighlightEnabled(_isMarketMode);
        // The hint images always point to the other mode: the market hint shows in map mode and
        // the map hint in market mode.
        _gamepadMarketImage.enabled = !_isMarketMode;
        _universalMarketImage.enabled = !_isMarketMode;
        _gamepadMapImage.enabled = _isMarketMode;
        _universalMapImage.enabled = _isMarketMode;

        _mapContainer.SetActive(!_isMarketMode);
        _marketContainer.SetActive(_isMarketMode);
    }

    private void SwitchLevelTile(Vector2Int direction)
    {
        if (_isMarketMode)
        {
            return;
        }

        // Purely vertical input belongs to the difficulty switch, so it is ignored here.
        if(direction == Vector2Int.up)
        {
            return;
        }

        if (direction == Vector2Int.down)
        {
            return;
        }

        // Steps by direction.x and clamps to the tile range: at index 0, left gives -1, which
        // clamps to 0, so nothing changes.
        int goalLevelIndex = _levelTileIndex + direction.x;
        goalLevelIndex = Mathf.Clamp(goalLevelIndex, 0, _levelTiles.Length - 1);

        // Moves only to a different tile whose parent object is active. The select sound plays
        // even when the move is refused.
        if (_levelTileIndex != goalLevelIndex && _levelTiles[goalLevelIndex].parent.activeSelf)
        {
            _levelTiles[_levelTileIndex].SetMapEnabled(false);
            _levelTileIndex = goalLevelIndex;
            currentLevelTile.SetMapEnabled(true);
            MultiplayerLobby.SetCameraTarget(currentLevelTile.cameraTarget);
            _mapCameraOrthoSizeGoal = currentLevelTile.cameraOrtho;

            SetLevelTileDependencies();
        }

        AudioManager.PlayUISelectClip();
    }

    private void SwitchMarketCard(Vector2Int direction)
    {
        if(_isMarketMode == false)
        {
            return;
        }

        // Moves off the grid's edges are dropped. Example: row 3 of a four-card column moving
        // right into a two-card column passes the row check and then clamps to row 1.
        Vector2Int goalPosition = _marketCardVector + direction;

        if (goalPosition.x < 0)
        {
            return;
        }

        if(goalPosition.y < 0)
        {
            return;
        }

        if(goalPosition.x >= _marketCards.Count)
        {
            return;
        }

        // The row is first checked against the current column's length, and below it is clamped to
        // the target column's last card.
        if(goalPosition.y >= _marketCards[_marketCardVector.x].Count)
        {
            return;
        }

        int maxRowCount = _marketCards[goalPosition.x].Count;

        if(goalPosition.y >= maxRowCount)
        {
            goalPosition.y = maxRowCount - 1;
        }

        currentMarketCard.SetHighlightEnabled(false);
        _marketCardVector = goalPosition;
        currentMarketCard.SetHighlightEnabled(true);
        SetMarketCameraTarget(currentMarketCard.cameraTarget);
        SetMarketCardDependencies();
        // The buy panel shows only for a card whose upgrade isn't yet available and isn't hidden.
        SetBuyContainerActive(!currentMarketCard.buildingConfig.available && !currentMarketCard.isHidden);

        AudioManager.PlayUISelectClip();
    }

    /// <summary>
    /// Hidden cards show a placeholder name. Otherwise translation index 0 is the name and index 1
    /// the description, and without a translation the config's own texts are used.
    /// </summary>
    private void SetMarketCardDependencies()
    {
        if (currentMarketCard.isHidden)
        {
            _towerNameText.text = "?";
            _towerDescriptionText.text = "tower-hidden".Translate();
        }
        else if (TranslationsManager.TryGetTranslation(currentMarketCard.buildingConfig.translationKey, out string[] translations))
        {
            _towerNameText.text = translations[0];
            _towerDescriptionText.text = translations[1];
        }
        else
        {
            _towerNameText.text = currentMarketCard.buildingConfig.cardName;
            _towerDescriptionText.text = currentMarketCard.buildingConfig.cardDescription;
        }

        _upgradeCostText.text = currentMarketCard.buildingConfig.artifactsCost.ToString();
    }

    private void SetLevelTileDependencies()
    {
        // The current level config must be set first, because everything below reads
        // GameManager.currentLevelConfig.
        GameManager.SetCurrentLevelConfig(currentLevelTile.levelIndex);

        if (TranslationsManager.TryGetTranslation(GameManager.currentLevelConfig.translationKey, out string[] translations))
        {
            _levelNameText.text = translations[0];
            _levelDescriptionText.text = translations[1];
        }
        else
        {
            // An empty level name falls back to the scene name.
            string goalName = string.IsNullOrEmpty(GameManager.currentLevelConfig.levelName) ? GameManager.currentLevelConfig.sceneName : GameManager.currentLevelConfig.levelName;
            _levelNameText.text = goalName;
            _levelDescriptionText.text = GameManager.currentLevelConfig.description;
        }

        UpdateAchievements();
    }

    public static void SetBuyContainerActive(bool active)
    {
        _instance._buyContainer.SetActive(active);
    }

    /// <summary>
    /// Purely horizontal input belongs to the level switch. Up raises the index by 1 and down
    /// lowers it, clamped to the defined difficulty levels; the profile is saved only when the
    /// index changes.
    /// </summary>
    private void SwitchDifficultyLevel(Vector2Int direction)
    {
        if (_isMarketMode)
        {
            return;
        }

        if (direction == Vector2Int.left)
        {
            return;
        }

        if (direction == Vector2Int.right)
        {
            return;
        }

        int currentIndex = _difficultyIndex;
        _difficultyIndex += direction.y;
        _difficultyIndex = Mathf.Clamp(_difficultyIndex, 0, GameManager.difficultyLevels.Length - 1);

        if (_difficultyIndex != currentIndex)
        {
            GameData.SetDifficulty(_difficultyIndex);
            SetDifficultyLevel();
            GameData.SaveCurrentProfile();
        }

        AudioManager.PlayUIAltSelectClip();
    }

    private void UpdateAchievements()
    {
        _achievementTiles.ForEach(a => a.UpdateAchievementStatus(currentLevelTile.levelIndex));
    }

    /// <summary>
    /// Locked tiles do nothing. Lobby settings are applied before the level starts, and input is
    /// then cut so no further presses reach this screen.
    /// </summary>
    private void ActivateLevel()
    {
        if (!currentLevelTile.IsTileEnabled())
        {
            return;
        }

        MultiplayerLobby.ApplySettingsBeforeStart();
        currentLevelTile.ActivateMultiplayerLevel();
        SetInputEventsActive(false);
        AudioManager.PlayUIConfirmClip();
    }

    private void BuyUpgrade()
    {
        currentMarketCard.BuyUpgrade();
        AudioManager.PlayUIConfirmClip();
    }

    /// <summary>
    /// The sprite array is indexed by the difficulty index, so it needs at least as many entries as
    /// difficultyLevels. This method also stores and saves the difficulty.
    /// </summary>
    private void SetDifficultyLevel()
    {
        _difficultyImage.overrideSprite = _difficultySprites[_difficultyIndex];
        _difficultyText.text = GameManager.difficultyLevels[_difficultyIndex].difficultyType.ToString().Translate();
        GameData.SetDifficulty(_difficultyIndex);
        GameData.SaveCurrentProfile();
    }

    /// <summary>
    /// The popup's three callbacks keep the lobby popup flag and this screen's input in step: input
    /// goes off when the popup starts and comes back when its button is pressed or it ends.
    /// </summary>
    public static void InvokeLockedContentPopup(string translationKey)
    {
        if (!_instance)
        {
            return;
        }

        void startAction()
        {
            MultiplayerLobby.isAlreadyPopup = true;
            SetInputActionsActive(false);
            AudioManager.PlayUIConfirmClip();
        }

        void buttonAction()
        {
            MultiplayerLobby.isAlreadyPopup = false;
            SetInputActionsActive(true);
            AudioManager.PlayUIConfirmClip();
        }

        void endAction()
        {
            MultiplayerLobby.isAlreadyPopup = false;
            SetInputActionsActive(true);
        }

        TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, startAction, buttonAction, endAction, "warning".Translate(), translationKey.Translate(), TimeoutPopup.LockedContentPopupTimeout, true);
    }

    /// <summary>
    /// Returns false when no screen exists or tiles haven't been gathered yet, and also when no
    /// tile has that level index.
    /// </summary>
    public static bool IsTileWon(int levelIndex)
    {
        if (!_instance || _instance._levelTiles == null)
        {
            return false;
        }

        LevelTile levelTile = _instance._levelTiles.Find(l => l.levelIndex == levelIndex);
        return levelTile && levelTile.state == LevelTile.State.Won;
    }

    /// <summary>
    /// Static but reads _instance directly, so it needs a live campaign screen.
    /// </summary>
    public static void UpdateArtifactsCountText()
    {
        _instance._artifactsCountText.text = GameData.artifactsCount.ToString();
    }

    #endregion
}
