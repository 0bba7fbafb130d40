/*
 * Drives the single strategy-view camera, with four transforms each taking one job. This transform
 * follows the target inside the level boundaries. _cameraRig tilts and _cameraHolder pulls back
 * for the current CameraZoom step. _worldCamera carries the shake. Update runs shake, then zoom
 * easing, then reports whether the zoom is still moving. LateUpdate follows the target, and
 * FixedUpdate hides or updates world elements by frustum visibility. Reaching the outermost zoom
 * level schedules a step back after two seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class StrategyCamera : MonoBehaviour
{
    /// <summary>
    /// Raised only when the zoom-moving state flips, with the new state.
    /// </summary>
    public static event Action<bool> onZoomUpdateChanged;
    private static StrategyCamera _instance;

    [SerializeField] private Transform _cameraRig;
    [SerializeField] private Camera _camera;
    [SerializeField] private Transform _cameraHolder;
    [SerializeField] private Transform _worldCamera;
    [SerializeField] private CameraConfig _cameraConfig;

    /// <summary>
    /// Index into _cameraConfig.cameraZooms, kept within its bounds.
    /// </summary>
    private int _zoomSetupIndex;
    private bool _isZoomUpdate;
    private Transform _target;
    private Vector3 _cameraVelocity;
    private Vector3 _followVelocity;
    private Vector3 _newCameraPosition;
    private Vector3 _zoomPosition;
    private Quaternion _zoomQuaternion;
    private Coroutine _zoomCoroutine;
    private LevelBoundryValues _levelBoundryValues;
    /// <summary>
    /// Shake state, reset by every ShakeCamera call and cleared when the shake ends.
    /// </summary>
    private bool _isCameraShaking;
    private float _currentCameraShake;
    private float _shakeScale;
    private float _shakeLength;
    private float _xShakeTimer;
    private float _shakeRotationScale;
    private float _yShakeTimer;
    private float _rotationShakeTimer;
    private float _xSpeedModifier;
    private int _xShakeDirection;
    private float _ySpeedModifier;
    private int _yShakeDirection;
    private float _rotationSpeedModifier;
    private int _rotationShakeDirection;
    private Plane[] _cameraPlanes = new Plane[6];
    
    private const float ShakeSpeed = 10f;
    private const float MaxShakeScale = 4f;
    private const float MaxShakeRotationScale = 12f;
    private const float MaxShakeLength = 1.5f;
    /// <summary>
    /// A shake source this far away or farther produces no shake.
    /// </summary>
    private const float ShakeFallofDistance = 30f;
    
    private const float MaxZoomRecallTime = 2f;
    /// <summary>
    /// Holder speed above which the zoom counts as still moving.
    /// </summary>
    private const float CameraVelocityTreshold = 0.001f;
    private const float CameraSlerpFactor = 10f;
    private const float CameraHolderSmoothTime = 0.1f;
    private const float CameraFollowTime = 0.2f;

    /// <summary>
    /// Random speed factor between 0.5 and 1.
    /// </summary>
    private static float randomModifier => Random.Range(0.5f, 1f);
    /// <summary>
    /// Random.Range(0, 2) gives 0 or 1: 1 maps to +1 and 0 to -1.
    /// </summary>
    private static int randomDirection => !Equals(Random.Range(0, 2), 0) ? 1 : -1;

    public static Camera mainCamera => _instance._camera;
    /// <summary>
    /// Reads the static instance, and is true while the holder's SmoothDamp velocity exceeds the
    /// threshold.
    /// </summary>
    public bool isZoomUpdate => _instance && _instance._cameraVelocity.magnitude > CameraVelocityTreshold;

    #region MonoBehaviour

    public void Awake()
    {
        _instance = this;
    }

    private void OnEnable()
    {
        // InputActionsManager.instance must already exist when this component is enabled.
        InputActionsManager.instance.onZoom += AdjustZoom;
    }

    private void OnDisable()
    {
        InputActionsManager.instance.onZoom -= AdjustZoom;
    }

    private void Start()
    {
        var startZoomLevel = _cameraConfig.initialZoomLevel;
        // The configured start level is clamped into the zoom list.
        startZoomLevel = Mathf.Clamp(startZoomLevel, 0, _cameraConfig.cameraZooms.Length - 1);
        _zoomSetupIndex = startZoomLevel;
        _camera.transparencySortMode = TransparencySortMode.Orthographic;
        _camera.transparencySortAxis = new Vector3(0, -1, -1);
        // May find no boundaries, in which case positions are never clamped.
        _levelBoundryValues = LevelBoundaries.GetWithTag("StrategyBoundaries");
        SetStartZoom();
    }

    private void Update()
    {
        UpdateCameraShake();
        UpdateZoom();
        UpdateZoomStatus();
    }

    private void FixedUpdate()
    {
        SwitchWorldElementRenderers();
    }

    private void LateUpdate()
    {
        FollowTarget();
    }

    #endregion
    /// <summary>
    /// UpdateZoom computes the targets, then rig and holder snap to them. Zeroing the velocity
    /// keeps the first frame from reporting a moving zoom.
    /// </summary>
    private void SetStartZoom()
    {
        UpdateZoom();
        _cameraRig.localRotation = _zoomQuaternion;
        _cameraHolder.localPosition = _zoomPosition;
        _cameraVelocity = Vector3.zero;
    }

    /// <summary>
    /// Only the first target, with no previous one, makes the camera jump straight to its clamped
    /// position; later targets are reached by FollowTarget's easing.
    /// </summary>
    public static void AssignTarget(Transform newTarget)
    {
        if (!_instance) { return; }
        var previousTarget = _instance._target;
        _instance._target = newTarget;
        if (previousTarget) { return; }
        _instance._newCameraPosition = _instance._target.position;
        _instance.ClampCameraPosition();
        _instance.transform.position = _instance._newCameraPosition;
    }

    private void UpdateZoomStatus()
    {
        var newIsZoomUpdate = isZoomUpdate;
        if (newIsZoomUpdate == _isZoomUpdate) { return; }
        _isZoomUpdate = newIsZoomUpdate;
        onZoomUpdateChanged?.Invoke(_isZoomUpdate);
    }

    /// <summary>
    /// The level is clamped, so steps past either end do nothing. Arriving at the last level
    /// schedules RecallZoom. With three levels, going from 1 to 2 starts a recall that returns to 1
    /// two seconds later.
    /// </summary>
    private void AdjustZoom(int direction)
    {
        var newZoomLevel = _zoomSetupIndex;
        newZoomLevel += direction;
        newZoomLevel = Mathf.Clamp(newZoomLevel, 0, _cameraConfig.cameraZooms.Length - 1);
        if (newZoomLevel == _zoomSetupIndex) { return; }
        this.KillCoroutine(ref _zoomCoroutine);
        if (newZoomLevel == _cameraConfig.cameraZooms.Length - 1)
        {
            _zoomCoroutine = StartCoroutine(RecallZoom());
        }
        _zoomSetupIndex = newZoomLevel;
    }
    
    private void FollowTarget()
    {
        if (!_target) { return; }
        // Eases toward the target with a 0.2 s smooth time, then clamps x and z before applying.
        _newCameraPosition = Vector3.SmoothDamp(this.transform.position, _target.position, ref _followVelocity, CameraFollowTime);
        ClampCameraPosition();
        this.transform.position = _newCameraPosition;
    }
    
    private IEnumerator RecallZoom()
    {
        yield return new WaitForSeconds(MaxZoomRecallTime);
        AdjustZoom(-1);
    }

    /// <summary>
    /// Targets come from the current zoom step: tilt about x and a pull-back along -z by
    /// cameraZPosition. The tilt closes 10·deltaTime of the gap per frame (about a sixth at 60
    /// fps), and the distance follows a 0.1 s SmoothDamp.
    /// </summary>
    private void UpdateZoom()
    {
        var zoomSetup = _cameraConfig.cameraZooms[_zoomSetupIndex];
        _zoomQuaternion = Quaternion.Euler(new Vector3(zoomSetup.rigXRotation, 0, 0));
        _zoomPosition = new Vector3(0, 0, -zoomSetup.cameraZPosition);
        _cameraRig.localRotation = Quaternion.Slerp(_cameraRig.localRotation, _zoomQuaternion, CameraSlerpFactor * Time.deltaTime);
        _cameraHolder.localPosition = Vector3.SmoothDamp(_cameraHolder.localPosition, _zoomPosition, ref _cameraVelocity, CameraHolderSmoothTime);
    }

    private void SwitchWorldElementRenderers()
    {
        GeometryUtility.CalculateFrustumPlanes(_camera, _cameraPlanes);
        _cameraPlanes = _cameraPlanes.TranslatePlanes();

        foreach (var element in WorldElement.all)
        {
            if (WorldElement.IsAnyRenderVisible(element, _cameraPlanes, null))
            {
                WorldElement.UpdateWorldElement(element);
            }
        }
    }

    /// <summary>
    /// Runs the same path as a gameplay shake, for testing from an instance reference.
    /// </summary>
    public void RunCameraShakeTest(float amount)
    {
        ShakeCamera(amount);
    }

    /// <summary>
    /// The shake fades linearly with distance from the camera: 15 units away halves it. Past 30
    /// units the call returns early, and at exactly 30 the zero amount is dropped by the overload.
    /// </summary>
    public static void ShakeCamera(float amount, Vector3 position)
    {
        if (!_instance) { return; }
        var distanceFromTarget = Vector3.Distance(_instance.transform.position, position);
        var multiplier = 1 - distanceFromTarget / ShakeFallofDistance;
        if (multiplier < 0) { return; }
        multiplier = Mathf.Clamp01(multiplier);
        ShakeCamera(amount * multiplier);
    }

    /// <summary>
    /// Returns early when shake is off in settings or the amount is about zero. The arguments map
    /// 0–1 onto 0.4–1, and that multiplier scales length, offset and tilt. A new call restarts any
    /// running shake.
    /// </summary>
    public static void ShakeCamera(float amount)
    {
        if (!_instance) { return; }
        if (!Settings.current.cameraShake) { return; }
        if (Mathf.Approximately(amount, 0)) { return;}
        var multiplier = amount.Remap(new Range(0f, 1f), new Range(0.4f, 1f));
        _instance._isCameraShaking = true;
        _instance._currentCameraShake = Mathf.Clamp01(multiplier);
        _instance._xSpeedModifier = randomModifier;
        _instance._xShakeDirection = randomDirection;
        _instance._ySpeedModifier = randomModifier;
        _instance._yShakeDirection = randomDirection;
        _instance._rotationSpeedModifier = randomModifier;
        _instance._rotationShakeDirection = randomDirection;
        _instance._shakeLength = MaxShakeLength * multiplier;
        _instance._shakeScale = MaxShakeScale * multiplier;
        _instance._shakeRotationScale = MaxShakeRotationScale * multiplier;
    }
    
    /// <summary>
    /// Intensity falls by deltaTime/_shakeLength each frame, so a multiplier m starting at m lasts
    /// about 1.5·m² s: 1.5 s at 1, 0.24 s at 0.4.
    /// </summary>
    private void UpdateCameraShake()
    {
        if (!_isCameraShaking) { return; }
        // Once intensity drops below zero, the camera is restored and all timers are cleared.
        if (_currentCameraShake < 0)
        {
            _worldCamera.localPosition = Vector3.zero;
            _worldCamera.localRotation = Quaternion.identity;
            _xShakeTimer = 0;
            _yShakeTimer = 0;
            _rotationShakeTimer = 0;
            _currentCameraShake = 0;
            _isCameraShaking = false;
            return;
        }
        // Noise timers advance faster for stronger shakes and by each axis's random factor, so the
        // axes drift apart.
        _xShakeTimer += Time.deltaTime * ShakeSpeed * _xSpeedModifier * _currentCameraShake;
        _yShakeTimer += Time.deltaTime * ShakeSpeed * _ySpeedModifier * _currentCameraShake;
        _rotationShakeTimer += Time.deltaTime * ShakeSpeed * _rotationSpeedModifier * _currentCameraShake;
        // Perlin output is centred to about -1..1, then scaled by the shake size and the decaying
        // intensity.
        var xShake = (Mathf.PerlinNoise(_yShakeTimer, _xShakeTimer) - 0.5f) * 2 * _shakeScale * _currentCameraShake;
        var yShake = (Mathf.PerlinNoise(_xShakeTimer, _yShakeTimer) - 0.5f) * 2 * _shakeScale * _currentCameraShake;
        _worldCamera.localPosition = new Vector3(xShake * _xShakeDirection, yShake * _yShakeDirection, 0);
        var rotation = _worldCamera.localEulerAngles;
        // Tilt is not centred, so it stays on one side, chosen by _rotationShakeDirection.
        rotation.z = Mathf.PerlinNoise(_rotationShakeTimer, _rotationShakeTimer) * _shakeRotationScale *
                         _currentCameraShake;
        rotation.z *= _rotationShakeDirection;
        _worldCamera.localRotation = Quaternion.Euler(rotation);
        _currentCameraShake -= Time.deltaTime / _shakeLength;
    }
    /// <summary>
    /// Works on _newCameraPosition, so callers set it first and apply it afterwards. Only x and z
    /// are clamped, and nothing happens without boundaries.
    /// </summary>
    private void ClampCameraPosition()
    {
        if (_levelBoundryValues == null) { return; }
        _newCameraPosition.x = Mathf.Clamp(_newCameraPosition.x, _levelBoundryValues.minX, _levelBoundryValues.maxX);
        _newCameraPosition.z = Mathf.Clamp(_newCameraPosition.z, _levelBoundryValues.minZ, _levelBoundryValues.maxZ);
    }
}
