/*
 * Plays a one-shot fade through black over the whole screen. A static Initialize call builds an
 * overlay canvas with a black image, raises its alpha to 1, lowers it back to 0, and then destroys
 * itself. The three optional callbacks fire when the fade starts, when the screen is fully black,
 * and after it has cleared. Only one fade runs at a time, and IsActive reports whether one is
 * running. A call made during a fade is ignored without invoking any callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class ScreenFader : MonoBehaviour
{
    public static bool IsActive => _instance;

    private static ScreenFader _instance;

    private float _fadingTime;
    private Image _fadeImage;

    private const int DefaultSortingOrder = 999;
    private const float DefaultFadingTime = 0.3f;

    public static void Initialize(Action onFadingStarted = null, Action onFullFade = null, Action onFadingEnded = null)
    {
        Initialize(onFadingStarted, onFullFade, onFadingEnded, DefaultFadingTime, DefaultSortingOrder);
    }

    public static void Initialize(Action onFadingStarted, Action onFullFade, Action onFadingEnded, float fadingTime, int sortingOrder)
    {
        if (_instance) return;

        _instance = new GameObject(nameof(ScreenFader)).AddComponent<ScreenFader>();

        Canvas canvas = _instance.gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;

        _instance._fadeImage = _instance.gameObject.AddComponent<Image>();
        _instance._fadeImage.color = Color.black;

        _instance._fadingTime = fadingTime;
        _instance._fadeImage.raycastTarget = true;

        _instance.StartCoroutine(_instance.OnFadingProccess(onFadingStarted, onFullFade, onFadingEnded));
    }

    private IEnumerator OnFadingProccess(Action onFadingStarted, Action onFullFade, Action onFadingEnded)
    {
        onFadingStarted?.Invoke();

        yield return OnFadeOut();
        onFullFade?.Invoke();

        yield return OnFadeIn();
        onFadingEnded?.Invoke();

        Destroy(gameObject);
    }

    private IEnumerator OnFadeOut()
    {
        float alpha = 0f;

        _fadeImage.enabled = true;
        while (!Mathf.Approximately(alpha, 1f))
        {
            // Unscaled time keeps the fade moving even when timeScale is 0. With the default 0.3 s
            // at 60 fps, alpha changes by about 0.056 per frame, so each half takes about 18
            // frames.
            alpha += Time.unscaledDeltaTime / _fadingTime;

            // Clamping through ref writes exactly 1 (or 0) back into alpha, which is what lets the
            // Approximately check end the loop.
            SetFadeImageAlpha(ref alpha);

            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator OnFadeIn()
    {
        float alpha = 1f;

        while (!Mathf.Approximately(alpha, 0f))
        {
            alpha -= Time.unscaledDeltaTime / _fadingTime;

            SetFadeImageAlpha(ref alpha);

            yield return new WaitForEndOfFrame();
        }

        _fadeImage.enabled = false;
    }

    private void SetFadeImageAlpha(ref float alpha)
    {
        alpha = Mathf.Clamp01(alpha);

        _fadeImage.color = new Color(_fadeImage.color.r, _fadeImage.color.g, _fadeImage.color.b, alpha);
    }
}
