/*
 * Places a screen-space crosshair and a world-space point-of-interest child for one player pawn,
 * and works out the attack direction from either the mouse or the gamepad's secondary stick. Awake
 * finds the canvas among the children and the player among the parents. Update caches the canvas
 * scale factor, which scales every distance threshold that ModifyAttackDependencies uses. Each
 * call to ModifyAttackDependencies moves the crosshair and the poi, fades both images by aim
 * distance, tints the fill with the current projectile's colour and outputs the normalized
 * direction. SetFill, SetEnabled and ResetAimRect control the fill amount and visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimRect : MonoBehaviour
{
    [SerializeField] Image _crosshairImage;
    [SerializeField] Image _fillImage;
    [SerializeField] Transform _poi;

    private Canvas _canvas;
    private PawnPlayer _player;
    private float _canvasScale;

    private const float MaxPoiMagnitude = 8f;
    private const float BaseDistanceToShowAim = 5f;
    private const float MouseBaseAimDistance = 20f;
    private const float ControllerBaseAimDistance = 512f;

    /// <summary>
    /// These base distances are multiplied by the cached canvas scale so they follow the
    /// resolution. At scale 2, for example, the mouse aim fades in between 10 and 40.
    /// </summary>
    private float distanceToShowAim  => BaseDistanceToShowAim * _canvasScale;
    private float maxMouseAimDistance => MouseBaseAimDistance * _canvasScale;
    private float maxControllerAimDistance => ControllerBaseAimDistance * _canvasScale;

    public Transform poi => _poi;

    public Vector3 position 
    {
        get => _crosshairImage.transform.position;
        private set => _crosshairImage.transform.position = value;
    }

    void Awake()
    {
        _canvas = GetComponentInChildren<Canvas>();
        _player = GetComponentInParent<PawnPlayer>();
    }

    void Update() => _canvasScale = _canvas.scaleFactor;

    public void ModifyAttackDependencies(out Vector3 attackDirection)
    {
        Vector3 vectorToMouse;
        var inputDir = _player.inputActionsManager.secondaryAxis;
        bool isGamepad = _player.inputActionsManager.isGamepad;

        if (isGamepad)
            vectorToMouse = new Vector3(inputDir.x, 0, inputDir.y) * maxControllerAimDistance;
        else
            vectorToMouse = _player.aimRectWorldPosition - _player.groundPosition;

        var distanceRange = new Range(distanceToShowAim, isGamepad ? maxControllerAimDistance : maxMouseAimDistance);
        // The aim length is remapped from the show-aim range onto 0..1, and the result becomes the
        // alpha of both images.
        var alphaValue = Vector3.Magnitude(vectorToMouse).Remap(distanceRange, new Range(0, 1));

        // With a gamepad, the crosshair sits at the player's screen position offset by the stick
        // times the scaled controller distance. With a mouse, it follows the cursor.
        position = isGamepad ? _player.screenPosition + inputDir * maxControllerAimDistance : _player.inputActionsManager.cursorPosition;

        if (isGamepad)
            _poi.localPosition = new Vector3(inputDir.x, 0, inputDir.y) * MaxPoiMagnitude;
        else
            _poi.localPosition = Vector3.ClampMagnitude(_player.mouseWorldPosition - _player.groundPosition, MaxPoiMagnitude);

        SetAlpha(_crosshairImage, alphaValue);
        SetAlpha(_fillImage, alphaValue);
        _fillImage.color = _player.playerProjectile.aimRectColor;

        // A centred stick on gamepad gives a zero vector, and Vector3.Normalize returns zero for
        // it, so the direction is zero.
        attackDirection = Vector3.Normalize(vectorToMouse);
    }

    private void SetAlpha(Image image, float value)
    {
        var color = image.color;
        color.a  = value;
        image.color = color;
    }

    public void SetFill(float currentFill, float maxFill)
    {
        _fillImage.fillAmount = currentFill / maxFill;
    }
    
    public void SetEnabled(bool enabled)
    {
        _crosshairImage.enabled = enabled;
        _fillImage.enabled = enabled;
    }

    public void ResetAimRect()
    {
        position = Vector3.zero;
        SetEnabled(false);
    }
}
