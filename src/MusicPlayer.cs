/*
 * A persistent single instance that crossfades music sources. PlayMusic sets the chosen source's
 * volume goal to its max and every other goal to zero. Update eases each volume toward its goal
 * with SmoothDamp on unscaled time, so fades keep running when timeScale is 0. Composite order
 * must match the Type enum: index 0 menu, 1 gameplay, 2 combat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicPlayer : MonoBehaviour
{
    [SerializeField] MusicComposite[] _musicComposites;

    private static MusicPlayer _instance;
    private Type _currentType;

    public static Type CurrentType { get => _instance._currentType; }

    private void Awake()
    {
        // A copy arriving with a later scene destroys itself before subscribing, so only the first
        // instance handles sceneLoaded.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        SceneManager.sceneLoaded += SceneLoaded;

        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        for (int i = 0; i < _musicComposites.Length; i++)
        {
            // Fading out uses a 0.5 s smooth time and fading in 1 s, so the old track drops faster
            // than the new one rises.
            float smoothTime = _musicComposites[i].volumeGoal == 0f ? 0.5f : 1f;
            _musicComposites[i].source.volume = Mathf.SmoothDamp(_musicComposites[i].source.volume, _musicComposites[i].volumeGoal, ref _musicComposites[i].volumeVel, smoothTime, float.MaxValue, Time.unscaledDeltaTime);
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        SceneName sceneName = scene.name.ToSceneName();

        // Only these scenes switch to menu music automatically. Scenes SceneName does not name,
        // such as levels, read as Unspecified; a level's wave loop then requests its own music.
        // Other scenes keep whatever was last requested.
        if (sceneName == SceneName.Unspecified
            || sceneName == SceneName.MenuMap
            || sceneName == SceneName.MultiplayerSkirmishLobby
            || sceneName == SceneName.MultiplayerCampaignLobby)
        {
            PlayMusic(Type.Menu);
        }
    }

    public static void PlayMusic(Type type)
    {
        _instance._currentType = type;

        for (int i = 0; i < _instance._musicComposites.Length; i++)
        {
            // Matches by array index against the enum value; a type with no matching index
            // silences every source.
            if (i == (int)type)
            {
                _instance._musicComposites[i].volumeGoal = _instance._musicComposites[i].maxVolume;
            }
            else
            {
                _instance._musicComposites[i].volumeGoal = 0;
            }
        }
    }

    public enum Type
    {
        Menu,
        Gameplay,
        Combat
    }
}

[System.Serializable]
public class MusicComposite
{
    public AudioSource source;
    public float maxVolume;
    /// <summary>
    /// Runtime state for SmoothDamp, hidden from the inspector and rewritten every frame.
    /// </summary>
    [HideInInspector]
    public float volumeVel;
    [HideInInspector]
    public float volumeGoal;
}
