/*
 * Eases a UI frame's width toward a target set through SetWidth, adding a margin on each side, and
 * can snap to it immediately.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WaveCardsBarFrame : MonoBehaviour
{
    #region Variables

    [SerializeField] private float _horizontalMargins;

    private RectTransform _rectTransform;
    private Vector2 _goalSize;
    private Vector2 _sizeVelocity;
    private const float SmoothTime = 0.2f;

    #endregion

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // The goal starts at the authored size, so nothing animates before the first SetWidth and
        // the height stays fixed.
        _goalSize = _rectTransform.sizeDelta;
    }

    private void Update()
    {
        _rectTransform.sizeDelta = Vector2.SmoothDamp(_rectTransform.sizeDelta, _goalSize, ref _sizeVelocity, SmoothTime);
    }

    public void SetWidth(float width, bool instant)
    {
        // Example: a width of 220 with 15 margins gives 250.
        _goalSize.x = width + _horizontalMargins * 2;

        if (instant)
            _rectTransform.sizeDelta = _goalSize;
    }
}
