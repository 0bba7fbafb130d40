/*
 * Runs the world-map menu, which shares one screen between a level map and a market of tower
 * upgrade cards. On the map, left/right picks a level tile and up/down picks difficulty; in the
 * market, the player moves through a card grid and buys upgrades. VirtualAwake picks the world
 * map, its two tagged cameras and the canvas from the game type, then wires the buttons.
 * VirtualStart restores saved state and snaps the cameras, after which each camera is damped
 * toward a goal every frame. _isMarketMode decides which handlers act, and map input events are
 * unsubscribed while a fade or popup is open.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using Translatrone;

public class MenuMap : UIBase
{
    /// <summary>
    /// Inspector pairing of a difficulty with the sprite shown for it; SetDifficultyDependencies
    /// looks up an entry by its type.
    /// </summary>
    [Serializable]
    private class DifficultySprite
    {
        public DifficultyType type;
        public Sprite sprite;
    }

    [SerializeField]
    private MenuMapCanvas _fullMapCanvas;
    [SerializeField]
    private MenuMapCanvas _demoMapCanvas;
    [SerializeField]
    private TextMeshProUGUI _artifactsCountText;
    [SerializeField]
    private Button _mapModeButton;
    [SerializeField]
    private Button _marketModeButton;
    [SerializeField]
    private Transform _fullWorldMap;
    [SerializeField]
    private Transform _demoWorldMap;
    [SerializeField]
    private Transform _prologueWorldMap;
    [SerializeField]
    private Canvas _worldCanvas;
    [SerializeField]
    private Image _gamepadMapImage;
    [SerializeField]
    private Image _gamepadMarketImage;
    [SerializeField]
    private Image _keyboardMapImage;
    [SerializeField]
    private Image _keyboardMarketImage;
    /// <summary>
    /// Z given to both camera goal positions, because SetCameraTarget keeps only the x and y of a
    /// target.
    /// </summary>
    [SerializeField]
    private float _cameraOffsetZ = -10f;
    /// <summary>
    /// Smooth time passed to SmoothDamp for both camera position and map zoom; the inspector range
    /// keeps it between 0.2 and 0.5.
    /// </summary>
    [SerializeField, Range(0.2f, 0.5f)]
    private float _cameraSmoothTime = 0.2f;
    [SerializeField]
    private DifficultySprite[] _difficultySprites;

    /// <summary>
    /// Set in VirtualAwake. Most static helpers return early without it, but
    /// UpdateArtifactsCountText and allBuildingConfigs read through it directly, so they need a
    /// live menu.
    /// </summary>
    public static MenuMap instance { get; private set; }

    /// <summary>
    /// False means level-map mode. Only ToggleMapMode flips it, and the navigation and apply
    /// handlers check it before acting.
    /// </summary>
    private bool _isMarketMode = false;
    /// <summary>
    /// True while a back or locked-content popup is open, so Escape or the gamepad east button
    /// cannot open a second back popup.
    /// </summary>
    private bool _isAlreadyPopup = false;
    /// <summary>
    /// Index into GameManager.difficultyLevels, seeded from the saved difficulty and clamped to
    /// that array's bounds whenever it changes.
    /// </summary>
    private int _difficultyIndex = 0;
    /// <summary>
    /// Position in _levelTiles, which is ordered by levelIndex, not a level index itself;
    /// currentLevelTile reads through it.
    /// </summary>
    private int _levelTileIndex = 0;
    /// <summary>
    /// Either the full or the demo canvas, chosen in InitializeGameTypeSettings. Every
    /// expression-bodied UI property below reads from it, so none works before that call.
    /// </summary>
    private MenuMapCanvas _menuMapCanvas;
    private TextMeshProUGUI levelNameText => _menuMapCanvas.levelNameText;
    private TextMeshProUGUI levelDescriptionText => _menuMapCanvas.levelDescriptionText;
    private TextMeshProUGUI difficultyText => _menuMapCanvas.difficultyText;
    private TextMeshProUGUI towerNameText => _menuMapCanvas.towerNameText;
    private TextMeshProUGUI towerDescriptionText => _menuMapCanvas.towerDescriptionText;
    private TextMeshProUGUI upgradeCostText => _menuMapCanvas.upgradeCostText;
    private Button startButton => _menuMapCanvas.startButton;
    private Button buyButton => _menuMapCanvas.buyButton;
    private Button leftTileButton => _menuMapCanvas.leftTileButton;
    private Button rightTileButton => _menuMapCanvas.rightTileButton;
    private Button upDifficultyButton => _menuMapCanvas.upDifficultyButton;
    private Button downDifficultyButton => _menuMapCanvas.downDifficultyButton;
    private Image difficultyImage => _menuMapCanvas.difficultyImage;
    private CanvasGroup mapContainerGroup => _menuMapCanvas.mapContainerGroup;
    private CanvasGroup marketContainerGroup => _menuMapCanvas.marketContainerGroup;
    private CanvasGroup buyContainerGroup => _menuMapCanvas.buyContainerGroup;
    private CanvasGroup achievementsGroup => _menuMapCanvas.achievementsGroup;
    private Camera _mapCamera;
    private Camera _marketCamera;
    private Transform _targetMap;
    /// <summary>
    /// x selects a column, one building type in the order PrepareMarketCardsGrid adds them; y
    /// selects a card within that column, ordered by upgrade type.
    /// </summary>
    private Vector2Int _marketCardVector = Vector2Int.zero;
    /// <summary>
    /// Goals that UpdateCameraPosition damps each camera toward; set through SetCameraTarget.
    /// </summary>
    private Vector3 _mapCameraGoalPosition = Vector3.zero;
    private Vector3 _marketCameraGoalPosition = Vector3.zero;
    /// <summary>
    /// SmoothDamp velocity state, kept per camera across frames so each camera's motion stays
    /// continuous.
    /// </summary>
    private Vector3 _mapCameraVelocity = Vector3.zero;
    private Vector3 _marketCameraVelocity = Vector3.zero;
    private LevelTile[] _levelTiles;
    private AchievementTile[] _achievementTiles;
    /// <summary>
    /// Jagged grid with six columns, one per building type. Columns can differ in length or be
    /// empty.
    /// </summary>
    private List<List<MarketCard>> _marketCards;
    private BuildingConfig[] _allBuildingConfigs;
    /// <summary>
    /// Orthographic size the map camera eases toward, taken from the selected tile's cameraOrtho;
    /// the market camera's size is not animated.
    /// </summary>
    private float _mapCameraOrthoSizeGoal;
    private float _mapOrthoVelocity;
    
    public LevelTile currentLevelTile => _levelTiles[_levelTileIndex];
    /// <summary>
    /// Indexes the grid without bounds checks, so an empty grid or column throws when this is read.
    /// </summary>
    public MarketCard currentMarketCard => _marketCards[_marketCardVector.x][_marketCardVector.y];

    /// <summary>
    /// False when no keyboard is connected. Otherwise it is true only in the frame Escape went
    /// down, so holding the key does not repeat the back request.
    /// </summary>
    private bool wasKeyboardBackButtonPressed
    {
        get
        {
            if (Keyboard.current == null)
            {
                return false;
            }

            return Keyboard.current.escapeKey.wasPressedThisFrame;
        }
    }
    /// <summary>
    /// Same rule as the keyboard check, for the gamepad east face button.
    /// </summary>
    private bool wasGamepadBackButtonPressed
    {
        get
        {
            if (Gamepad.current == null)
            {
                return false;
            }

            return Gamepad.current.buttonEast.wasPressedThisFrame;
        }
    }
    /// <summary>
    /// Filled by GameManager.InitializeBuildingConfigs during VirtualAwake.
    /// </summary>
    public static BuildingConfig[] allBuildingConfigs => instance._allBuildingConfigs;

    /// <summary>
    /// Order matters here: InitializeGameTypeSettings must run first, because it assigns both
    /// cameras and _menuMapCanvas, which the following lines and every button property use. Both
    /// mode buttons call the same transition, which toggles the mode rather than setting it.
    /// </summary>
    protected override void VirtualAwake()
    {
        base.VirtualAwake();

        instance = this;

        InitializeGameTypeSettings();

        GameManager.InitializeBuildingConfigs(ref _allBuildingConfigs);

        // Start in map mode: only the map camera renders, and the world-space canvas uses it as
        // its camera.
        _mapCamera.enabled = true;
        _marketCamera.enabled = false;
        _worldCanvas.worldCamera = _mapCamera;
        _levelTiles = GetComponentsInChildren<LevelTile>().OrderBy(t => t.levelIndex).ToArray();
        _achievementTiles = GetComponentsInChildren<AchievementTile>();

        startButton.onClick.AddListener(() =>
        {
            ActivateLevel();
        });
        buyButton.onClick.AddListener(() =>
        {
            BuyUpgrade();
        });
        _mapModeButton.onClick.AddListener(() =>
        {
            InvokeMapModeTransition();
        });
        _marketModeButton.onClick.AddListener(() =>
        {
            InvokeMapModeTransition();
        });
        leftTileButton.onClick.AddListener(() =>
        {
            SwitchLevelTile(Vector2Int.left);
        });
        rightTileButton.onClick.AddListener(() =>
        {
            SwitchLevelTile(Vector2Int.right);
        });
        upDifficultyButton.onClick.AddListener(() =>
        {
            SwitchDifficultyLevel(Vector2Int.up);
        });
        downDifficultyButton.onClick.AddListener(() =>
        {
            SwitchDifficultyLevel(Vector2Int.down);
        });
    }

    /// <summary>
    /// Map input subscriptions follow the enabled state, so a disabled menu ignores map input.
    /// </summary>
    protected override void VirtualOnEnable()
    {
        base.VirtualOnEnable();

        SubscribeMapInputEvents();
    }
    protected override void VirtualOnDisable()
    {
        base.VirtualOnDisable();

        UnsubscribeMapInputEvents();
    }
    /// <summary>
    /// Each subscribe has to be paired with one unsubscribe. A second += would attach a handler
    /// twice, so fades and popups remove the handlers when they open and add them back when they
    /// close.
    /// </summary>
    private void SubscribeMapInputEvents()
    {
        InputActionsManager.instance.onMapApply += ApplyOperation;
        InputActionsManager.instance.onMapNavigation += OnMapNavigation;
        InputActionsManager.instance.onMapModeToggle += InvokeMapModeTransition;
    }
    private void UnsubscribeMapInputEvents()
    {
        InputActionsManager.instance.onMapApply -= ApplyOperation;
        InputActionsManager.instance.onMapNavigation -= OnMapNavigation;
        InputActionsManager.instance.onMapModeToggle -= InvokeMapModeTransition;
    }
    /// <summary>
    /// Rebuilds the menu from GameData. The tile index must be set before any currentLevelTile use,
    /// and the card grid must exist before SetMarketCardDependencies or currentMarketCard.
    /// </summary>
    protected override void VirtualStart()
    {
        base.VirtualStart();

        // Makes the menu run at normal speed whatever timeScale was set before.
        Time.timeScale = 1f;

        GameManager.currentGameState = GameState.MenuMap;

        UIManager.SetCurrentUI(instance);

        SetInitialTileIndex(GameData.lastPlayedLevelIndex);

        // Uses the saved difficulty's integer value directly as an index into
        // GameManager.difficultyLevels.
        _difficultyIndex = (int)GameData.difficulty;

        PrepareMarketCardsGrid();

        UpdateArtifactsCountText();

        SetDifficultyDependencies(GameManager.difficultyLevels[_difficultyIndex].difficultyType);

        InitializeLevelTiles();

        SetLevelTileDependencies();

        SetMarketCardDependencies();

        SetBuyContainerActive(false);

        UpdateAchievements();

        // Only the selected tile shows its map; SwitchLevelTile moves this flag from tile to tile.
        currentLevelTile.SetMapEnabled(true);

        SetCameraTarget(_mapCamera, currentLevelTile.cameraTarget);

        SetCameraTarget(_marketCamera, currentMarketCard.cameraTarget);
        _mapCameraOrthoSizeGoal = currentLevelTile.cameraOrtho;
        // Cameras jump straight to their goals so the scene opens without a pan. The map camera's
        // orthographic size is not snapped, so it eases from its scene value to the tile's.
        _mapCamera.transform.position = _mapCameraGoalPosition;
        _marketCamera.transform.position = _marketCameraGoalPosition;

        // The market-named prompt images show and the map-named ones hide; ToggleMapMode inverts
        // all four.
        _gamepadMarketImage.enabled = true;
        _keyboardMarketImage.enabled = true;
        _gamepadMapImage.enabled = false;
        _keyboardMapImage.enabled = false;

        mapContainerGroup.SetActive(true);
        SetMarketContainerGroupActive(false);

        MenuMapGroup.Initalize();
    }
    /// <summary>
    /// Both cameras are damped every frame, including the disabled one, so its position has already
    /// settled when the mode switches.
    /// </summary>
    protected override void VirtualUpdate()
    {
        base.VirtualUpdate();

        UpdateCameraPosition(_mapCamera, _mapCameraGoalPosition, ref _mapCameraVelocity);
        UpdateCameraPosition(_marketCamera, _marketCameraGoalPosition, ref _marketCameraVelocity);
        UpdateMapCameraOrthoSize();

        // InvokeBackTimoutPopup ignores this request while a popup or a screen fade is active.
        if (wasGamepadBackButtonPressed || wasKeyboardBackButtonPressed)
        {
            InvokeBackTimoutPopup();
        }
    }

    /// <summary>
    /// Later checks override earlier ones: full map by default, demo if isDemo, prologue if
    /// isPrologue, so prologue wins when both flags are set. Cameras are matched by tag among the
    /// chosen map's children, and if several share a tag the last one found is kept.
    /// </summary>
    private void InitializeGameTypeSettings()
    {
        _targetMap = _fullWorldMap;

        if (GameManager.isDemo)
        {
            _targetMap = _demoWorldMap;
        }
        if (GameManager.isPrologue)
        {
            _targetMap = _prologueWorldMap;
        }

        Camera[] cameras = _targetMap.GetComponentsInChildren<Camera>();
        foreach (Camera c in cameras)
        {
            if (c.CompareTag("MapCamera"))
            {
                _mapCamera = c;
            }

            if (c.CompareTag("MarketCamera"))
            {
                _marketCamera = c;
            }
        }

        // Every non-full build uses the demo canvas, prologue included.
        _menuMapCanvas = GameManager.isFull ? _fullMapCanvas : _demoMapCanvas;

        _levelTiles = _targetMap.GetComponentsInChildren<LevelTile>().OrderBy(t => t.levelIndex).ToArray();

        // Only the chosen map and canvas stay active, and achievements are shown only in full
        // builds.
        _fullWorldMap.gameObject.SetActive(GameManager.isFull);
        _demoWorldMap.gameObject.SetActive(GameManager.isDemo);
        _prologueWorldMap.gameObject.SetActive(GameManager.isPrologue);
        _fullMapCanvas.gameObject.SetActive(GameManager.isFull);
        _demoMapCanvas.gameObject.SetActive(!GameManager.isFull);

        achievementsGroup.SetActive(GameManager.isFull);
    }
    /// <summary>
    /// Columns are added in a fixed building-type order, which fixes what each x of
    /// _marketCardVector means. Cards of any other building type stay out of the grid.
    /// </summary>
    private void PrepareMarketCardsGrid()
    {
        _marketCards = new List<List<MarketCard>>();

        MarketCard[] cards = _targetMap.GetComponentsInChildren<MarketCard>();

        InitalizeMarketCardsColumn(cards, BuildingType.Pricker);
        InitalizeMarketCardsColumn(cards, BuildingType.Boomer);
        InitalizeMarketCardsColumn(cards, BuildingType.Spitter);
        InitalizeMarketCardsColumn(cards, BuildingType.QuakeHammer);
        InitalizeMarketCardsColumn(cards, BuildingType.Dragon);
        InitalizeMarketCardsColumn(cards, BuildingType.TeslaDome);
    }
    private void InitalizeMarketCardsColumn(MarketCard[] marketCards, BuildingType buildingType)
    {
        // Filtering by building type and then sorting by upgradeType puts the lowest upgradeType
        // value at y = 0 in each column.
        IEnumerable<MarketCard> column = marketCards.Where(c => c.buildingConfig.buildingType == buildingType);
        _marketCards.Add(new List<MarketCard>(column.OrderBy(c => c.buildingConfig.upgradeType)));
    }
    /// <summary>
    /// Any camera other than _mapCamera is treated as the market camera. The target's z is
    /// replaced: for example, a target at (4, 2, 0) gives a goal of (4, 2, -10) with the default
    /// offset.
    /// </summary>
    private void SetCameraTarget(Camera camera, Transform point)
    {
        if (camera == _mapCamera)
        {
            _mapCameraGoalPosition = new Vector3(point.position.x, point.position.y, _cameraOffsetZ);
        }
        else
        {
            _marketCameraGoalPosition = new Vector3(point.position.x, point.position.y, _cameraOffsetZ);
        }
    }
    /// <summary>
    /// cameraVelocity is read and written by SmoothDamp, so callers must pass the velocity field
    /// that belongs to the same camera.
    /// </summary>
    private void UpdateCameraPosition(Camera camera, Vector3 targetPosition, ref Vector3 cameraVelocity)
    {
        camera.transform.position = Vector3.SmoothDamp(
            camera.transform.position,
            targetPosition,
            ref cameraVelocity,
            _cameraSmoothTime
        );
    }
    private void UpdateMapCameraOrthoSize()
    {
        _mapCamera.orthographicSize = Mathf.SmoothDamp(
            _mapCamera.orthographicSize,
            _mapCameraOrthoSizeGoal,
            ref _mapOrthoVelocity,
            _cameraSmoothTime
        );
    }

    /// <summary>
    /// Confirm input buys the selected upgrade in market mode and starts the selected level
    /// otherwise.
    /// </summary>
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
    /// Market navigation is ignored outside full builds. In map mode the same direction goes to
    /// both switches, and each ignores the axis it does not use, so only one of them acts and plays
    /// its sound.
    /// </summary>
    private void OnMapNavigation(Vector2Int direction)
    {
        if (_isMarketMode)
        {
            if (GameManager.isFull)
            {
                SwitchMarketCard(direction);
            }
        }
        else
        {
            SwitchLevelTile(direction);
            SwitchDifficultyLevel(direction);
        }
    }

    private void SwitchLevelTile(Vector2Int direction)
    {
        if (_isMarketMode)
        {
            return;
        }

        if (direction == Vector2Int.up)
        {
            return;
        }
        if (direction == Vector2Int.down)
        {
            return;
        }

        // Steps by direction.x and clamps to the tile range. For example, index 0 with left gives
        // -1, which clamps back to 0, so nothing changes.
        int newValue = _levelTileIndex + direction.x;
        newValue = Mathf.Clamp(newValue, 0, _levelTiles.Length - 1);

        // The selection moves only when the index changed and the target tile's parent object is
        // active; otherwise it stays, but the select sound still plays.
        if (_levelTileIndex != newValue && _levelTiles[newValue].parent.activeSelf)
        {
            // The old tile's map is disabled before switching so only one tile shows it. The
            // camera's position and zoom then retarget, and the texts and achievements refresh.
            _levelTiles[_levelTileIndex].SetMapEnabled(false);
            _levelTileIndex = newValue;
            currentLevelTile.SetMapEnabled(true);

            SetCameraTarget(_mapCamera, currentLevelTile.cameraTarget);
            _mapCameraOrthoSizeGoal = currentLevelTile.cameraOrtho;
            SetLevelTileDependencies();
        }

        AudioManager.PlayUISelectClip();
    }
    private void SwitchMarketCard(Vector2Int direction)
    {
        if (!_isMarketMode)
        {
            return;
        }

        // Moves past the grid edges are rejected. The y bound uses the current column's length, so
        // a vertical move stays inside the current column.
        Vector2Int newVector = _marketCardVector + direction;

        if (newVector.x < 0)
        {
            return;
        }
        if (newVector.y < 0)
        {
            return;
        }
        if (newVector.x >= _marketCards.Count)
        {
            return;
        }
        if (newVector.y >= _marketCards[_marketCardVector.x].Count)
        {
            return;
        }

        // A sideways move into a shorter column clamps y. For example, leaving y = 3 for a column
        // of 2 cards lands on y = 1. A column with no cards is rejected.
        int newXCount = _marketCards[newVector.x].Count;
        if (newXCount == 0)
        {
            return;
        }
        if (newVector.y >= newXCount)
        {
            newVector.y = newXCount - 1;
        }

        // The highlight moves from the old card to the new one, then the camera and texts follow.
        // The buy panel shows only when the card's building is not yet available and the card is
        // not hidden.
        currentMarketCard.SetHighlightEnabled(false);
        _marketCardVector = newVector;
        currentMarketCard.SetHighlightEnabled(true);
        SetCameraTarget(_marketCamera, currentMarketCard.cameraTarget);

        SetMarketCardDependencies();

        SetBuyContainerActive(!currentMarketCard.buildingConfig.available && !currentMarketCard.isHidden);

        AudioManager.PlayUISelectClip();
    }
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

        // cache keeps the old index so saving and the UI refresh happen only on a real change. For
        // example, at the last difficulty, up adds 1, the clamp undoes it, and nothing is saved.
        int cache = _difficultyIndex;
        _difficultyIndex += direction.y;
        _difficultyIndex = Mathf.Clamp(_difficultyIndex, 0, GameManager.difficultyLevels.Length - 1);

        if (_difficultyIndex != cache)
        {
            // Saves the profile straight away, so the choice outlasts this menu.
            GameData.SetDifficulty(_difficultyIndex);
            SetDifficultyDependencies(GameManager.difficultyLevels[_difficultyIndex].difficultyType);
            GameData.SaveCurrentProfile();
        }

        AudioManager.PlayUIAltSelectClip();
    }
    
    /// <summary>
    /// Hidden cards show a question mark and a generic translated text. For other cards, a found
    /// translation gives the name at [0] and the description at [1]; without one, the config's own
    /// card texts are used. The cost is shown even for hidden cards.
    /// </summary>
    private void SetMarketCardDependencies()
    {
        if (currentMarketCard.isHidden)
        {
            towerNameText.text = "?";
            towerDescriptionText.text = "tower-hidden".Translate();
        }
        else
        {
            if (TranslationsManager.TryGetTranslation(currentMarketCard.buildingConfig.translationKey, out string[] translations))
            {
                towerNameText.text = translations[0];
                towerDescriptionText.text = translations[1];
            }
            else
            {
                towerNameText.text = currentMarketCard.buildingConfig.cardName;
                towerDescriptionText.text = currentMarketCard.buildingConfig.cardDescription;
            }
        }

        upgradeCostText.text = currentMarketCard.buildingConfig.artifactsCost.ToString();
    }
    /// <summary>
    /// The global current level config is set first, because the texts below read from
    /// GameManager.currentLevelConfig. Without a translation, the name falls back to sceneName when
    /// levelName is null or empty.
    /// </summary>
    private void SetLevelTileDependencies()
    {
        GameManager.SetCurrentLevelConfig(currentLevelTile.levelIndex);

        if (TranslationsManager.TryGetTranslation(GameManager.currentLevelConfig.translationKey, out string[] translations))
        {
            levelNameText.text = translations[0];
            levelDescriptionText.text = translations[1];
        }
        else
        {
            string name = string.IsNullOrEmpty(GameManager.currentLevelConfig.levelName) ? GameManager.currentLevelConfig.sceneName : GameManager.currentLevelConfig.levelName;
            levelNameText.text = name;
            levelDescriptionText.text = GameManager.currentLevelConfig.description;
        }

        UpdateAchievements();
    }
    private void SetDifficultyDependencies(DifficultyType difficultyType)
    {
        // The difficulty's enum name doubles as its translation key.
        difficultyText.text = difficultyType.ToString().Translate();
        DifficultySprite difficultySprite = _difficultySprites.Find(s => s.type == difficultyType);
        difficultyImage.overrideSprite = difficultySprite.sprite;
    }
    /// <summary>
    /// Each achievement tile re-evaluates against the selected tile's levelIndex, so this has to
    /// run after any tile change.
    /// </summary>
    private void UpdateAchievements()
    {
        _achievementTiles.ForEach(a =>
        {
            a.UpdateAchievementStatus(currentLevelTile.levelIndex);
        });
    }
    /// <summary>
    /// Static so other components can toggle the buy panel; it does nothing when no menu instance
    /// exists.
    /// </summary>
    public static void SetBuyContainerActive(bool active)
    {
        if (!instance)
        {
            return;
        }
        
        instance.buyContainerGroup.SetActive(active);
    }
    /// <summary>
    /// Win flags are read at an offset by game type: 0 for full, 150 for demo and 250 for prologue,
    /// with prologue taking precedence. A tile is Won if its flag is set. Tiles 0 and 1 are
    /// otherwise Unlocked, and any later tile is Unlocked only if the slot before it is won. For
    /// example, demo tile 3 reads slot 153 and, if that is not won, checks slot 152.
    /// </summary>
    private void InitializeLevelTiles()
    {
        bool[] winLevels = GameData.areLevelsWon;

        int index = 0;

        if (GameManager.isDemo)
        {
            index = 150;
        }
        if (GameManager.isPrologue)
        {
            index = 250;
        }

        for (int i = 0; i < _levelTiles.Length; i++)
        {
            if (winLevels[i + index])
            {
                _levelTiles[i].InitalizeTile(LevelTile.State.Won);
            }
            else
            {
                if (i == 0 || i == 1)
                {
                    _levelTiles[i].InitalizeTile(LevelTile.State.Unlocked);
                }
                else
                {
                    if (winLevels[i + index - 1])
                    {
                        _levelTiles[i].InitalizeTile(LevelTile.State.Unlocked);
                    }
                    else
                    {
                        _levelTiles[i].InitalizeTile(LevelTile.State.Locked);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Maps a saved level index to a position in _levelTiles; if no tile has that level index, the
    /// first tile is selected.
    /// </summary>
    private void SetInitialTileIndex(int levelIndex)
    {
        _levelTileIndex = 0;

        for (int i = 0; i < _levelTiles.Length; i++)
        {
            if (_levelTiles[i].levelIndex == levelIndex)
            {
                _levelTileIndex = i;
                break;
            }
        }
    }
    /// <summary>
    /// Static so purchases elsewhere can refresh the counter.
    /// </summary>
    public static void UpdateArtifactsCountText()
    {
        instance._artifactsCountText.text = GameData.artifactsCount.ToString();
    }
    
    /// <summary>
    /// ToggleMapMode is passed as the fader's mid-fade action. UI input and map events are cut when
    /// the fade starts and restored when it ends, so no navigation or repeated toggle lands during
    /// the fade.
    /// </summary>
    private void InvokeMapModeTransition()
    {
        Action showAction = () =>
        {
            InputActionsManager.SetUIModuleActive(false);
            UnsubscribeMapInputEvents();
            AudioManager.PlayUIConfirmClip();
        };
        Action onMidFadeAction = ToggleMapMode;
        Action hideAction = () =>
        {
            InputActionsManager.SetUIModuleActive(true);
            SubscribeMapInputEvents();
        };
        
        ScreenFader.Initialize(showAction, onMidFadeAction, hideAction);
    }
    /// <summary>
    /// Flips the mode once and sets every dependent piece from the new value rather than toggling
    /// each one. Cameras, canvas camera, highlights, prompts and panels therefore always match.
    /// </summary>
    private void ToggleMapMode()
    {
        _isMarketMode = !_isMarketMode;

        _mapCamera.enabled = !_isMarketMode;
        _marketCamera.enabled = _isMarketMode;
        _worldCanvas.worldCamera = _isMarketMode ? _marketCamera : _mapCamera;

        currentLevelTile.SetMapEnabled(!_isMarketMode);
        currentMarketCard.SetHighlightEnabled(_isMarketMode);

        _gamepadMarketImage.enabled = !_isMarketMode;
        _keyboardMarketImage.enabled = !_isMarketMode;
        _gamepadMapImage.enabled = _isMarketMode;
        _keyboardMapImage.enabled = _isMarketMode;

        mapContainerGroup.SetActive(!_isMarketMode);
        SetMarketContainerGroupActive(_isMarketMode);
    }
    /// <summary>
    /// Showing the market panel is skipped outside full builds, while hiding it always goes
    /// through.
    /// </summary>
    private void SetMarketContainerGroupActive(bool active)
    {
        if (active)
        {
            if (!GameManager.isFull)
            {
                return;
            }
        }
        marketContainerGroup.SetActive(active);
    }
    private void ActivateLevel()
    {
        currentLevelTile.ActivateSinglePlayerLevel();
        AudioManager.PlayUIConfirmClip();
    }
    /// <summary>
    /// In builds that are not full, this returns before either the purchase or the sound.
    /// </summary>
    private void BuyUpgrade()
    {
        if (!GameManager.isFull)
        {
            return;
        }
        currentMarketCard.BuyUpgrade();
        AudioManager.PlayUIConfirmClip();
    }
    /// <summary>
    /// Returns false when there is no menu, no tile list or no tile with that levelIndex, so a
    /// false result does not tell "not won" apart from "not found".
    /// </summary>
    public static bool IsTileWon(int levelIndex)
    {
        if (!instance)
        {
            return false;
        }

        if (instance._levelTiles == null)
        {
            return false;
        }

        LevelTile tile = instance._levelTiles.Find(l => l.levelIndex == levelIndex);

        if (!tile)
        {
            return false;
        }

        return tile.state == LevelTile.State.Won;
    }

    /// <summary>
    /// Static entry that shows a warning with a translated message. While it is open, UI input and
    /// map events are off and _isAlreadyPopup blocks the back popup. Both ok and cancel restore
    /// them, and only ok plays the confirm sound.
    /// </summary>
    public static void InvokeLockedContentPopup(string translationKey)
    {
        if (!instance)
        {
            return;
        }

        Action showAction = () =>
        {
            instance._isAlreadyPopup = true;
            InputActionsManager.SetUIModuleActive(false);
            instance.UnsubscribeMapInputEvents();
        };
        Action onOkAction = () =>
        {
            instance._isAlreadyPopup = false;
            InputActionsManager.SetUIModuleActive(true);
            instance.SubscribeMapInputEvents();
            AudioManager.PlayUIConfirmClip();
        };
        Action onCancelAction = () =>
        {
            instance._isAlreadyPopup = false;
            InputActionsManager.SetUIModuleActive(true);
            instance.SubscribeMapInputEvents();
        };

        TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, showAction, onOkAction, onCancelAction,
                               "warning".Translate(), translationKey.Translate(), TimeoutPopup.LockedContentPopupTimeout, true);
    }

    /// <summary>
    /// Returns while another popup or a screen fade is open. Otherwise its cancel would subscribe
    /// map events that the fade or popup subscribes again. Ok loads the main menu without restoring
    /// input; cancel restores UI input and map events. It passes 0 as the timeout.
    /// </summary>
    private void InvokeBackTimoutPopup()
    {
        if (_isAlreadyPopup)
        {
            return;
        }

        if (ScreenFader.IsActive)
        {
            return;
        }

        Action showAction = () =>
        {
            _isAlreadyPopup = true;
            InputActionsManager.SetUIModuleActive(false);
            UnsubscribeMapInputEvents();
            AudioManager.PlayUIConfirmClip();
        };
        Action onOkAction = () =>
        {
            _isAlreadyPopup = false;
            LoadingManager.Load(SceneName.MainMenu, false);
            AudioManager.PlayUIConfirmClip();
        };
        Action onCancelAction = () =>
        {
            _isAlreadyPopup = false;
            InputActionsManager.SetUIModuleActive(true);
            SubscribeMapInputEvents();
        };

        TimeoutPopup.ShowPopup(GameManager.timeoutPopupPrefab, showAction, onOkAction, onCancelAction,
                               "warning".Translate(), "back-menu".Translate(), 0f, true);
    }
}
