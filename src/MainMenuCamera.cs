/*
 * Drifts the menu camera around its parent using two Perlin-noise offsets, and exposes its world
 * position statically for parallax layers.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
    [SerializeField] private float _shakeSpeed = 1;
    [SerializeField] private float _shakeScale = 1;
    private float _xShakeTimer;
    private float _yShakeTimer;
    private float _xSpeedModifier;
    private float _ySpeedModifier;

    private static MainMenuCamera _instance;
    /// <summary>
    /// Reads whichever instance ran Awake last, so an instance must exist before this is read.
    /// </summary>
    public static Vector3 position => _instance.transform.position;

    private void Awake()
    {
        _instance = this;
    }
    private void Start()
    {
        _xSpeedModifier = Random.Range(0.9f, 1.1f);
        // The y timer advances about half as fast as the x timer, so vertical drift is slower.
        _ySpeedModifier = Random.Range(0.4f, 0.6f);
    }
    private void Update()
    {
        UpdateCameraMove();
    }

    private void UpdateCameraMove()
    {
        _xShakeTimer += _shakeSpeed * Time.deltaTime * _xSpeedModifier;
        _yShakeTimer += _shakeSpeed * Time.deltaTime * _ySpeedModifier;

        // PerlinNoise returns roughly 0..1, and subtracting 0.5 then doubling maps that to -1..1
        // before scaling; a sample of 0.75 gives 0.5 × _shakeScale. Swapping the arguments gives x
        // and y different samples.
        float x = (Mathf.PerlinNoise(_yShakeTimer, _xShakeTimer) - 0.5f) * 2 * _shakeScale;
        float y = (Mathf.PerlinNoise(_xShakeTimer, _yShakeTimer) - 0.5f) * 2 * _shakeScale;

        transform.localPosition = new Vector3(x, y, 0);
    }
}
