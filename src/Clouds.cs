/*
 * Wraps each child transform present at Start in a Cloud built from _maxMoveDistance and _speed,
 * and advances every cloud each frame by the frame time. Sprite renderers get a sorting order from
 * their rounded world y, so y 3.6 gives order 4, and higher orders draw on top. They can
 * optionally also get a shared colour override.
 */
using UnityEngine;

public class Clouds : MonoBehaviour
{
    [SerializeField] Vector3 _maxMoveDistance;
    [SerializeField] Range _speed;
    [SerializeField] bool _overrideColor;
    [SerializeField] Color _colorOverride;

    private Cloud[] _clouds;

    void Start()
    {
        _clouds = new Cloud[this.transform.childCount];

        for(int i = 0; i < _clouds.Length; i++)
        {
            Transform cloudTransform = this.transform.GetChild(i);
            _clouds[i] = new Cloud(cloudTransform, _maxMoveDistance, _speed);

            if(cloudTransform.TryGetComponent(out SpriteRenderer spriteRenderer))
            {
                spriteRenderer.sortingOrder = Mathf.RoundToInt(cloudTransform.position.y);

                if(_overrideColor)
                    spriteRenderer.color = _colorOverride;
            }
        }
    }

    void Update()
    {
        for(int i = 0; i < _clouds.Length; i++)
        {
            _clouds[i].UpdatePosition(Time.deltaTime);
        }
    }
}
