/*
 * Moves a menu layer against the camera's drift: its position is its Awake position minus
 * _parallaxScale times the camera's world position, so a scale of 0.5 and a camera x of 1 shifts
 * the layer by -0.5.
 */
using UnityEngine;

public class MainMenuParallax : MonoBehaviour
{
    [SerializeField] public float _parallaxScale;
    private Vector3 _initialPosition;

    private void Awake()
    {
        _initialPosition = transform.position;
    }
    private void Update()
    {
        transform.position = _initialPosition + (MainMenuCamera.position * -_parallaxScale);
    }
}
