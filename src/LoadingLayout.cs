/*
 * Shows scene-load progress as a percentage by subscribing to LoadingManager's progress event
 * while enabled.
 */
using TMPro;
using UnityEngine;

public class LoadingLayout : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI _progressText;


    void OnEnable() => LoadingManager.onLoadingProgressUpdate += UpdateLoadingProgressText;

    void OnDisable() => LoadingManager.onLoadingProgressUpdate -= UpdateLoadingProgressText;

    void UpdateLoadingProgressText(float value)
    {
        // Load progress holds at 0.9 until activation, so 0.9 reads as 100%; for example, 0.45
        // shows 50%.
        value = Mathf.Clamp01(value / 0.9f);
        _progressText.text = (Mathf.RoundToInt(value * 100f)).ToString() + "%";
    }
}
