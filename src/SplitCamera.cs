/*
 * Each Update first eases both goal positions toward their points of interest. In dynamic mode it
 * then measures their distance and midpoint and turns the mask, and finally it places the rigs.
 * FixedUpdate hides or updates world elements by whether either camera's frustum can see them.
 * Both cameras render into RenderTextures shown on RawImages, and RefreshTexturesAndCanvas
 * rebuilds those textures. Start, Update and OnDisable read both MultiplayerCamera entries, so
 * Initialize must have created both by then.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Drives the two player cameras. With _dynamicSplit both rigs share the players' midpoint until
/// they drift apart, then split along a rotating mask; otherwise each camera sits offset to its own
/// side for a static split.
/// </summary>
// Starts after LevelManager, whose Start registers both players' cameras through Initialize.
[DefaultExecutionOrder(1)]
public class SplitCamera : MonoBehaviour
{
    // Fields ==================================================================================
    private static SplitCamera _instance;
    // Configured in editor ----------------
    [SerializeField] private bool _dynamicSplit;
    /// <summary>
    /// Base distance between goal positions at which the view splits.
    /// </summary>
    [SerializeField, Range(10, 40)] private float initialDistanceToSplit;
    /// <summary>
    /// Extra split distance, scaled by how sideways the players are apart and by the screen aspect.
    /// </summary>
    [SerializeField, Range(1, 20)] private float extraHorizontalDistanceToSplit;
    [SerializeField] private RectTransform maskOverlay;
    [SerializeField] private RectTransform textureOverlay;
    /// <summary>
    /// Screen width over height, set by RefreshTexturesAndCanvas and used to scale the static
    /// camera offset.
    /// </summary>
    private float _aspect;
    // Parameters --------------------------
    private bool _isSplit;
    private float _distanceBetweenPois;
    private float _distanceToSplit;
    private float _maxAspectModifier;
    private float _aspectPositionModifier;
    private Vector3 _poisMidpoint;
    // Components  -------------------------
    private UnityEngine.UI.CanvasScaler _canvasScaler;
    private MultiplayerCamera _multiplayerCamera0;
    private MultiplayerCamera _multiplayerCamera1;
    private RenderTexture renderTexture0;
    private RenderTexture renderTexture1;
    /// <summary>
    /// Frustum planes are refilled each FixedUpdate and then replaced by what TranslatePlanes
    /// returns.
    /// </summary>
    private Plane[] _cameraPlanes0 = new Plane[6];
    private Plane[] _cameraPlanes1 = new Plane[6];
    // Camera Constants --------------------
    private const float CameraSmoothTime = 0.1f;
    /// <summary>
    /// In static mode player 0's rig shifts by +CamerasOffset·aspect on x and player 1's by the
    /// negative; at 16:9 that is about 17.8 units.
    /// </summary>
    private const float CamerasOffset = 10;
    
    // MonoBehaviour ===========================================================================
    private void Awake()
    {
        _instance = this;
        // GetComponentInChildren with true also finds an inactive canvas, and enabling it here
        // makes it show even if it was disabled in the scene.
        GetComponentInChildren<Canvas>(true).enabled = true;
        _canvasScaler = GetComponentInChildren<UnityEngine.UI.CanvasScaler>();
    }

    private void Start()
    {
        RefreshTexturesAndCanvas(Screen.width, Screen.height);
        SetStartPosition();
    }

    private void Update()
    {
        // Goals move first so the distance, midpoint and rig positions below use this frame's
        // values.
        SetCameraTargetPosition(_multiplayerCamera0);
        SetCameraTargetPosition(_multiplayerCamera1);
        if (_dynamicSplit)
        {
            // RotateMask must run before MoveRigs, which reads the _aspectPositionModifier it
            // sets.
            CalculateParameters();
            RotateMask();
        }
        MoveRigs();
    }
    
    private void FixedUpdate()
    {
        SwitchWorldElementRenderers();
    }

    private void OnDisable()
    {
        // Detaches the render textures from both RawImages.
        _multiplayerCamera0.rawImage.texture = null;
        _multiplayerCamera1.rawImage.texture = null;
    }

    // Methods =================================================================================
    public static void Initialize(Transform player, int playerIndex, out Camera playerCamera)
    {
        // Camera.main is the result when no SplitCamera exists.
        playerCamera = Camera.main;
        if (!_instance) { return; }
        // Any index other than 0 is treated as player 1.
        if (playerIndex == 0)
        {
            _instance._multiplayerCamera0 = new MultiplayerCamera(player, playerIndex);
            playerCamera = _instance._multiplayerCamera0.camera;
        }
        else
        {
            _instance._multiplayerCamera1 = new MultiplayerCamera(player, playerIndex);
            playerCamera = _instance._multiplayerCamera1.camera;
        }
    }
    
    private void SetStartPosition()
    {
        // Dynamic mode skips this; its rigs are placed by the first MoveRigs.
        if (_dynamicSplit) { return; }
        _multiplayerCamera0.cameraRig.position = _multiplayerCamera0.poiGoalPosition + new Vector3(CamerasOffset * _aspect, 0);
        _multiplayerCamera1.cameraRig.position = _multiplayerCamera1.poiGoalPosition + new Vector3(-CamerasOffset * _aspect, 0);
    }

    public static void SetPoiDynamically(Transform poi, int playerIndex)
    {
        // Only the point of interest is replaced; the goal position then eases toward it instead
        // of jumping.
        if (!_instance) { return; }
        (playerIndex == 0 ? _instance._multiplayerCamera0 : _instance._multiplayerCamera1).poi = poi;
    }
    
    /// <summary>
    /// The width and height arguments size only the dynamic textures; everything else uses the
    /// current screen size.
    /// </summary>
    public static void RefreshTexturesAndCanvas(int width, int height)
    {
        if (!_instance) { return; }
        var screenSize = new Vector2(Screen.width, Screen.height);
        if (_instance._dynamicSplit)
        {
            _instance.SetCameraTexture(width, height, screenSize, _instance._multiplayerCamera0, ref _instance.renderTexture0);
            _instance.SetCameraTexture(width, height, screenSize, _instance._multiplayerCamera1, ref _instance.renderTexture1);
            _instance._canvasScaler.referenceResolution = screenSize;
            // The mask's side is the screen diagonal, so it covers the screen at any rotation:
            // 1920×1080 gives about 2203.
            var maskSide = Mathf.Sqrt(Mathf.Pow(screenSize.x, 2) + Mathf.Pow(screenSize.y, 2));
            _instance.maskOverlay.sizeDelta = new Vector2(maskSide, maskSide);
            // Equals the aspect, about 1.78 at 16:9, and widens the split distance for sideways
            // separation.
            _instance._maxAspectModifier = screenSize.x / screenSize.y;
        }
        else
        {
            _instance.SetCameraTextureStatic(screenSize, _instance._multiplayerCamera0, ref _instance.renderTexture0);
            _instance.SetCameraTextureStatic(screenSize, _instance._multiplayerCamera1, ref _instance.renderTexture1);
        }
        _instance._aspect = screenSize.x / screenSize.y;
    }

    private void SetCameraTexture(int width, int height, Vector2 screenSize, MultiplayerCamera multiplayerCamera, ref RenderTexture renderTexture)
    {
        // The previous texture is destroyed before a new one with a 32-bit depth buffer replaces
        // it.
        Destroy(renderTexture);
        renderTexture = new RenderTexture(width, height, 32);
        renderTexture.Create();
        multiplayerCamera.rawImage.texture = renderTexture;
        multiplayerCamera.camera.targetTexture = renderTexture;
        // The dynamic image is sized to the full screen.
        multiplayerCamera.rawImage.rectTransform.sizeDelta = screenSize;
    }

    private void SetCameraTextureStatic(Vector2 screenSize, MultiplayerCamera multiplayerCamera, ref RenderTexture renderTexture)
    {
        Destroy(renderTexture);
        var size = Vector2Int.RoundToInt(new Vector2(screenSize.x, screenSize.y));
        renderTexture = new RenderTexture(size.x, size.y, 32);
        renderTexture.Create();
        multiplayerCamera.rawImage.texture = renderTexture;
        multiplayerCamera.camera.targetTexture = renderTexture;
        // The static image stretches to fill its parent with a centred pivot.
        multiplayerCamera.rawImage.rectTransform.anchorMin = new Vector2(0, 0);
        multiplayerCamera.rawImage.rectTransform.anchorMax = new Vector2(1, 1);
        multiplayerCamera.rawImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);
    }

    private void SetCameraTargetPosition(MultiplayerCamera camera)
    {
        // Eases the goal toward the point of interest with a 0.1 s smooth time, keeping per-camera
        // velocity between frames.
        camera.poiGoalPosition = Vector3.SmoothDamp(camera.poiGoalPosition, camera.poi.position,
            ref camera.poiVelocity, CameraSmoothTime);
    }

    private void CalculateParameters()
    {
        _distanceBetweenPois = Vector3.Distance(_multiplayerCamera0.poiGoalPosition, _multiplayerCamera1.poiGoalPosition);
        _poisMidpoint = (_multiplayerCamera0.poiGoalPosition + _multiplayerCamera1.poiGoalPosition) / 2;
    }

    private void MoveRigsToMidpoint()
    {
        _multiplayerCamera0.cameraRig.transform.position = _poisMidpoint;
        _multiplayerCamera1.cameraRig.transform.position = _poisMidpoint;
    }

    /// <summary>
    /// Places this rig at its own goal, moved toward the other goal by at most half the split
    /// distance. With split distance 20 and goals 20 apart, both rigs land on the midpoint,
    /// matching the unsplit case, so nothing jumps when the split starts; at 30 apart each rig sits
    /// 10 toward the other.
    /// </summary>
    private void MoveRig(MultiplayerCamera mainCamera)
    {
        var secondaryCamera = mainCamera.playerIndex == 0 ? _multiplayerCamera1 : _multiplayerCamera0;
        var direction = secondaryCamera.poiGoalPosition - mainCamera.poiGoalPosition;
        var directionClamped = Vector3.ClampMagnitude(direction, _distanceToSplit / 2);
        mainCamera.cameraRig.transform.position = mainCamera.poiGoalPosition + directionClamped;
    }

    private void RotateMask()
    {
        // Unit vector from player 1's goal to player 0's.
        var normal = Vector3.Normalize(_multiplayerCamera0.poiGoalPosition - _multiplayerCamera1.poiGoalPosition);
        // Directly along +x gives atan2 0 and an angle of 180.
        var angle = 180 - Mathf.Atan2(normal.z, normal.x) * Mathf.Rad2Deg;
        maskOverlay.localRotation = Quaternion.Euler(0, 0, -angle);
        // The texture turns opposite to the mask, so the image behind the rotated mask stays
        // upright.
        textureOverlay.localRotation = Quaternion.Euler(0, 0, angle);
        // 1 when the players are apart along x, 0 when apart along z.
        _aspectPositionModifier = 1 - Mathf.Abs(Vector3.Dot(normal, Vector3.forward));
    }


    private void MoveRigs()
    {
        if (_dynamicSplit)
        {
            // With 20 base, 10 extra and 16:9 aspect, sideways separation splits at 20 + 10·1·1.78
            // ≈ 37.8 and depth-wise separation at 20.
            _distanceToSplit = initialDistanceToSplit + extraHorizontalDistanceToSplit * _aspectPositionModifier * _maxAspectModifier;
            _isSplit = _distanceBetweenPois > _distanceToSplit;
            if (_isSplit)
            {
                MoveRig(_multiplayerCamera0);
                MoveRig(_multiplayerCamera1);
            }
            else
            {
                MoveRigsToMidpoint();
            }
            // The mask shows only while split.
            maskOverlay.gameObject.SetActive(_isSplit);
        }
        else
        {
            // Static mode reapplies the fixed side offsets every frame.
            _multiplayerCamera0.cameraRig.position = _multiplayerCamera0.poiGoalPosition + new Vector3(CamerasOffset * _aspect, 0);
            _multiplayerCamera1.cameraRig.position = _multiplayerCamera1.poiGoalPosition + new Vector3(-CamerasOffset * _aspect, 0);
        }
    }

    private void SwitchWorldElementRenderers()
    {
        GeometryUtility.CalculateFrustumPlanes(_multiplayerCamera0.camera, _cameraPlanes0);
        GeometryUtility.CalculateFrustumPlanes(_multiplayerCamera1.camera, _cameraPlanes1);
        _cameraPlanes0 = _cameraPlanes0.TranslatePlanes();
        _cameraPlanes1 = _cameraPlanes1.TranslatePlanes();

        foreach (var element in WorldElement.all)
        {
            // An element is updated if either camera can see it.
            if (WorldElement.IsAnyRenderVisible(element, _cameraPlanes0, _cameraPlanes1))
            {
                WorldElement.UpdateWorldElement(element);
            }
        }
    }
}
