/*
 * Keeps one persistent loader that runs each scene load as a coroutine. It fades to opaque,
 * switches to the Loading scene, then loads the target with activation held while reporting
 * progress. It runs extra-data loading at 0.9, then activates the scene and fades back in. The
 * static Load methods need the surviving instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager instance
    {
        get;
        private set;
    }

    public static event Action onLoadingStarted;

    public static event Action<float> onLoadingProgressUpdate;

    public static event Func<string, IEnumerator> onExtraDataLoading;

    [SerializeField]
    Image _fadeImage;

    const float WaitTime = 0.3f;


    void Awake()
    {
        // DontDestroyOnLoad works only on root objects, so the object is detached first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        
        // A later copy removes itself, keeping the first instance.
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// Loads scene with enum parameter.
    /// </summary>
    public static void Load(SceneName sceneName, bool showLoadScreen = true) => Load(sceneName.ToString(), showLoadScreen);

    /// <summary>
    /// Loads scene with string parameter.
    /// </summary>
    public static void Load(string sceneName, bool showLoadScreen = true) => instance.StartCoroutine(instance.UpdateLoadingProcess(sceneName, showLoadScreen));

    IEnumerator UpdateLoadingProcess(string sceneName, bool showLoadScreen)
    {
        onLoadingStarted?.Invoke();

        yield return FadeOutLayout();
        yield return SceneManager.LoadSceneAsync(SceneName.Loading.ToString());

        if (showLoadScreen)
        {
            yield return FadeInLayout();
        }

        AsyncOperation loadSceneOperation = SceneManager.LoadSceneAsync(sceneName);
        // Holding activation stops progress at 0.9 and keeps the old scene until the flag is set
        // below.
        loadSceneOperation.allowSceneActivation = false;

        while (!loadSceneOperation.isDone)
        {
            onLoadingProgressUpdate?.Invoke(loadSceneOperation.progress);

            // Runs once, because setting allowSceneActivation ends this check on later frames.
            if (!loadSceneOperation.allowSceneActivation && loadSceneOperation.progress >= 0.9f)
            {
                if (showLoadScreen)
                {
                    yield return FadeOutLayout();
                }

                yield return OnExtraDataLoading(sceneName);

                loadSceneOperation.allowSceneActivation = true;
            }

            yield return null;
        }

        // Runs even without the load screen, clearing the image that stayed opaque since the first
        // fade.
        yield return FadeInLayout();
    }

    IEnumerator FadeOutLayout()
    {
        float alpha = 0;
        _fadeImage.enabled = true;

        while (!Mathf.Approximately(alpha, 1))
        {
            // Unscaled time keeps fades running at timeScale 0; at 60 fps each frame adds about
            // 0.056, so a fade lasts about 18 frames.
            alpha += Time.unscaledDeltaTime / WaitTime;
            
            SetFadeImageAlpha(ref alpha);

            yield return null;
        }
    }

    IEnumerator FadeInLayout()
    {
        float alpha = 1;

        while (!Mathf.Approximately(alpha, 0))
        {
            alpha -= Time.unscaledDeltaTime / WaitTime;

            SetFadeImageAlpha(ref alpha);

            yield return null;
        }

        _fadeImage.enabled = false;
    }

    IEnumerator OnExtraDataLoading(string sceneName)
    {
        // With no subscriber this yields null, which waits one frame; with several, only the last
        // handler's enumerator is awaited.
        yield return onExtraDataLoading?.Invoke(sceneName);
    }

    void SetFadeImageAlpha(ref float alpha)
    {
        // Clamping through ref lets both fade loops land exactly on 0 or 1 and stop.
        alpha = Mathf.Clamp01(alpha);

        Color fillColor = _fadeImage.color;
        fillColor.a = alpha;
        _fadeImage.color = fillColor;
    }
}
