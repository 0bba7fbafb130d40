/*
 * Plays sound effects and music through one persistent manager object that the static methods
 * reach via a shared instance field. Awake detaches the object, keeps it across scene loads and
 * destroys any later copy, so the first instance stays registered. One-shot clips get a new
 * AudioSource from AudioSourceHolder, take their mixer group and 3D settings from a template
 * source, and are destroyed when the clip ends; caller-owned sources are reused instead. Each
 * frame the music volume is smoothed toward a goal that SetMusicDamp can lower for a while, and
 * positioned sources are re-scaled by their distance to the nearest player.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : CustomMonoBehaviour
{
    #region Singleton

    /// <summary>
    /// The live manager. The PlayAudioClip overloads and SetSourceParameters return early while it
    /// is unset, but the named Play… helpers read its fields directly.
    /// </summary>
    private static AudioManager _instance;

    #endregion

    #region Serialized Fields

    /// <summary>
    /// Maps the distance, in world units, from a sound to the nearest player onto a volume in
    /// GetSpacialVolume.
    /// </summary>
    [SerializeField]
    private AnimationCurve _soundCurve;

    [SerializeField]
    private AudioMixerGroup _SFXMixerGroup;

    [SerializeField]
    private AudioMixerGroup _musicMixerGroup;

    [SerializeField]
    private AudioMixer _masterMixer;

    /// <summary>
    /// Template source: its spatialBlend, dopplerLevel, spread and maxDistance are copied onto
    /// every sound-effect source.
    /// </summary>
    [SerializeField]
    private AudioSource _genericSource;

    [SerializeField]
    private AudioClip _playerSlingStartClip;

    [SerializeField]
    private AudioClip _playerSlingEndClip;

    [SerializeField]
    private AudioClip _multiplayerJoinClip;

    [SerializeField] 
    private AudioClip[] _repairTowerClips;

    [SerializeField] 
    private AudioClip[] _UISelectClips;

    [SerializeField]
    private AudioClip[] _UIAltSelectClips;

    [SerializeField]
    private AudioClip[] _UIConfirmClips;

    [SerializeField] 
    private AudioClip[] _menuClips;

    [SerializeField] 
    private AudioClip[] _deploymentClips;

    [SerializeField] 
    private AudioClip[] _combatClips;

    [SerializeField] 
    private AudioClip[] _stepClips;

    [Header("Minion and Player")] 
    [SerializeField] 
    private AudioClip[] _maleCommand;
    
    [SerializeField] 
    private AudioClip[] _femaleCommand;

    [SerializeField] 
    private AudioClip[] _maleConfirm;
    
    [SerializeField] 
    private AudioClip[] _femaleConfirm;

    [SerializeField] 
    private AudioClip[] _malePanic;
    
    [SerializeField] 
    private AudioClip[] _femalePanic;

    [SerializeField] 
    private AudioClip[] _maleDeath;
    
    [SerializeField] 
    private AudioClip[] _femaleDeath;

    [Header("Monsters")] 
    [SerializeField] 
    private AudioClip[] _monstersIdle;
    
    [SerializeField] 
    private AudioClip[] _monstersAttack;
    
    [SerializeField] 
    private AudioClip[] _monstersDeath;
    
    [SerializeField] 
    private AudioClip[] _monstersDamage;

    #endregion

    #region Non-Serialized Fields

    private MusicType _currentMusicType;

    private AudioClip[] _currentClips;

    private AudioSource _musicSource;

    private Coroutine _musicCoroutine;

    private GameObject _musicObject;

    private float _initialSFXVolume;

    /// <summary>
    /// Target music volume. Update eases toward it, and it returns to 1 once
    /// _forcedMusicVolumeTimer runs out.
    /// </summary>
    private float _forcedMusicVolumeGoal;

    /// <summary>
    /// SmoothDamp's velocity state; it must persist between frames for the easing to be continuous.
    /// </summary>
    private float _musicVolumeVelocity;

    /// <summary>
    /// Seconds left, in unscaled time, before the forced goal is replaced by full volume.
    /// </summary>
    private float _forcedMusicVolumeTimer;

    private const string AudioSourceName = "AudioSource";

    private const string MusicSourceName = "MusicSource";

    /// <summary>
    /// Smoothing time for the music volume in SmoothDamp.
    /// </summary>
    private const float FadeTime = 0.5f;

    private const float SoundExtraTime = 0.5f;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        // DontDestroyOnLoad only applies to root objects, so the manager is unparented first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        // A copy arriving with a later scene removes itself, so the first manager keeps its music
        // source and state.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        Initialize();
    }

    private void Initialize()
    {
        _instance = this;
        // The music source is a child so it survives scene loads with the manager; spatialBlend 0
        // makes it 2D and dopplerLevel 0 stops pitch shifts.
        _musicObject = new GameObject(MusicSourceName);
        _musicObject.transform.SetParent(transform);
        _musicSource = _musicObject.AddComponent<AudioSource>();
        _musicSource.outputAudioMixerGroup = _musicMixerGroup;
        _musicSource.spatialBlend = 0f;
        _musicSource.dopplerLevel = 0f;
    }

    private void Update()
    {
        UpdateForcedMusicVolume();
        UpdateAudioSourcesVolume();
    }

    private void UpdateForcedMusicVolume()
    {
        // Unscaled delta time keeps the fade running while Time.timeScale is 0, and float.MaxValue
        // removes any speed cap.
        _musicSource.volume = Mathf.SmoothDamp(_musicSource.volume, _forcedMusicVolumeGoal, ref _musicVolumeVelocity,
            FadeTime, float.MaxValue, Time.unscaledDeltaTime);
        // While the hold timer is positive the forced goal stays. After that, SetMusicDamp(0, 1)
        // runs every frame, keeping the goal at 1 until the next call. Example: SetMusicDamp(3)
        // holds 0.2 for about 3 s, then eases back up.
        if (_forcedMusicVolumeTimer > 0)
        {
            _forcedMusicVolumeTimer -= Time.unscaledDeltaTime;
            return;
        }

        SetMusicDamp(0, 1);
    }

    private void UpdateAudioSourcesVolume()
    {
        foreach (AudioSourceHolder audioSourceHolder in AudioSourceHolder.all)
        {
            // A source at the world origin counts as non-positional and keeps its volume, matching
            // the position check in SetSourceParameters.
            if (audioSourceHolder.transform.position == default)
            {
                continue;
            }

            // Recomputed every frame, so volume follows players as they move.
            audioSourceHolder.audioSource.volume = GetSpacialVolume(audioSourceHolder.transform.position);
        }
    }

    #endregion

    #region Static Methods

    public static void PlayMultiplayerJoinClip()
    {
        PlayAudioClip(_instance._multiplayerJoinClip);
    }

    public static void PlayRepairTowerClip(Vector3 position)
    {
        PlayAudioClip(_instance._repairTowerClips, false, 1f, position);
    }

    public static void PlayStartSlingClip()
    {
        PlayAudioClip(_instance._playerSlingStartClip);
    }

    public static void PlayEndSlingClip()
    {
        PlayAudioClip(_instance._playerSlingEndClip);
    }

    public static void PlayUISelectClip()
    {
        PlayAudioClip(_instance._UISelectClips);
    }

    public static void PlayUIAltSelectClip()
    {
        PlayAudioClip(_instance._UIAltSelectClips);
    }

    public static void PlayUIConfirmClip()
    {
        PlayAudioClip(_instance._UIConfirmClips);
    }

    public static void PlayStepClip(AudioSource audioSource)
    {
        PlayAudioClip(_instance._stepClips.RandomElement(), audioSource, true);
    }

    /// <summary>
    /// Picks one clip at random and plays it on a new source. A null or empty array plays nothing
    /// and returns null.
    /// </summary>
    public static AudioSource PlayAudioClip(AudioClip[] audioClips, bool randomPitch = false, float volume = 1, 
        Vector3 position = default)
    {
        if (audioClips is null || audioClips.Length == 0)
        {
            return null;
        }
        return PlayAudioClip(audioClips.RandomElement(), randomPitch, volume, position);
    }

    /// <summary>
    /// Same random pick, played on the caller's source; a null or empty array does nothing.
    /// </summary>
    public static void PlayAudioClip(AudioClip[] audioClips, AudioSource audioSource, bool randomPitch = false, 
        float volume = 1)
    {
        if (audioClips is null || audioClips.Length == 0)
        {
            return;
        }
        PlayAudioClip(audioClips.RandomElement(), audioSource, randomPitch, volume);
    }

    /// <summary>
    /// Creates a registered source, places it, plays the clip and schedules its destruction. The
    /// lifetime is clip length divided by pitch because higher pitch plays faster: a 2 s clip at
    /// pitch 1.1 is destroyed after about 1.82 s. The source is returned so callers can adjust it
    /// before then.
    /// </summary>
    public static AudioSource PlayAudioClip(AudioClip audioClip, bool randomPitch = false, float volume = 1, 
        Vector3 position = default)
    {
        if (!_instance || !audioClip)
        {
            return null;
        }

        AudioSource audioSource = AudioSourceHolder.Initialize();
        audioSource.transform.position = position;
        SetSourceParameters(audioSource, audioClip, randomPitch, volume, position);
        audioSource.Play();
        Destroy(audioSource.gameObject, audioSource.clip.length / audioSource.pitch);
        return audioSource;
    }

    /// <summary>
    /// Plays on a source the caller owns, so it is registered with AudioSourceHolder but not
    /// destroyed. Its volume comes from its own current position.
    /// </summary>
    public static void PlayAudioClip(AudioClip audioClip, AudioSource audioSource, bool randomPitch = false, float volume = 1)
    {
        if (!_instance || !audioClip)
        {
            return;
        }

        AudioSourceHolder.Initialize(audioSource);
        SetSourceParameters(audioSource, audioClip, randomPitch, volume, audioSource.transform.position);
        audioSource.Play();
    }

    /// <summary>
    /// Instance method: holds the music goal at volume for time seconds. The default of 0.2 ducks
    /// the music under other sounds.
    /// </summary>
    public void SetMusicDamp(float time, float volume = .2f)
    {
        _forcedMusicVolumeTimer = time;
        _forcedMusicVolumeGoal = volume;
    }

    /// <summary>
    /// Copies only routing and 3D settings; clip, pitch and volume stay as they are.
    /// </summary>
    public static void SetSourceParameters(AudioSource audioSource)
    {
        if (!_instance)
        {
            return;
        }

        audioSource.outputAudioMixerGroup = _instance._SFXMixerGroup;
        audioSource.spatialBlend = _instance._genericSource.spatialBlend;
        audioSource.dopplerLevel = _instance._genericSource.dopplerLevel;
        audioSource.spread = _instance._genericSource.spread;
        audioSource.maxDistance = _instance._genericSource.maxDistance;
    }

    public static void SetSourceParameters(AudioSource audioSource, AudioClip audioClip, bool randomPitch, float volume, 
        Vector3 position)
    {
        if (!_instance)
        {
            return;
        }

        audioSource.outputAudioMixerGroup = _instance._SFXMixerGroup;
        audioSource.clip = audioClip;
        // Random pitch stays within 0.9–1.1.
        audioSource.pitch = randomPitch ? UnityEngine.Random.Range(0.9f, 1.1f) : 1;
        // A non-origin position overrides the volume argument with the distance-based value.
        audioSource.volume = position != default ? _instance.GetSpacialVolume(position) : volume;
        audioSource.spatialBlend = _instance._genericSource.spatialBlend;
        audioSource.dopplerLevel = _instance._genericSource.dopplerLevel;
        audioSource.spread = _instance._genericSource.spread;
        audioSource.maxDistance = _instance._genericSource.maxDistance;
    }

    /// <summary>
    /// Returns 1 when no players exist. Otherwise it takes the smallest distance to any player's
    /// groundPosition and reads the curve there; for players 4 and 10 units away, the result is
    /// curve(4).
    /// </summary>
    private float GetSpacialVolume(Vector3 position)
    {
        if (PawnPlayer.all.Count == 0)
        {
            return 1;
        }

        float distance = float.MaxValue;
        foreach (PawnPlayer player in PawnPlayer.all)
        {
            float newDistance = Vector3.Distance(position, player.groundPosition);
            if (newDistance < distance)
            {
                distance = newDistance;
            }
        }

        return _soundCurve.Evaluate(distance);
    }

    /// <summary>
    /// Acts on every source registered in AudioSourceHolder.all, both temporary and caller-owned.
    /// </summary>
    public static void PauseAudioSources()
    {
        AudioSourceHolder.all.ForEach(a => a.audioSource.Pause());
    }
    
    public static void UnpauseAudioSources()
    {
        AudioSourceHolder.all.ForEach(a => a.audioSource.UnPause());
    }

    /// <summary>
    /// The clip is chosen and played only after the optional delay in milliseconds. Character or
    /// clip values with no case play nothing.
    /// </summary>
    public static async void PlayCharacterClip(CharacterType character, CharacterClipType clip, Vector3 position, 
        int milisecondsDelay = 0)
    {
        if (milisecondsDelay > 0)
        {
            await Task.Delay(milisecondsDelay);
        }
        switch (character)
        {
            case CharacterType.Male:
                switch (clip)
                {
                    case CharacterClipType.Command:
                        PlayAudioClip(_instance._maleCommand, false, 1, position);
                        break;
                    case CharacterClipType.Confirm:
                        PlayAudioClip(_instance._maleConfirm, false, 1, position);
                        break;
                    case CharacterClipType.Panic:
                        PlayAudioClip(_instance._malePanic, false, 1, position);
                        break;
                    case CharacterClipType.Death:
                        PlayAudioClip(_instance._maleDeath, false, 1, position);
                        break;
                }
                break;
            case CharacterType.Female:
                switch (clip)
                {
                    case CharacterClipType.Command:
                        PlayAudioClip(_instance._femaleCommand, false, 1, position);
                        break;
                    case CharacterClipType.Confirm:
                        PlayAudioClip(_instance._femaleConfirm, false, 1, position);
                        break;
                    case CharacterClipType.Panic:
                        PlayAudioClip(_instance._femalePanic, false, 1, position);
                        break;
                    case CharacterClipType.Death:
                        PlayAudioClip(_instance._femaleDeath, false, 1, position);
                        break;
                }
                break;
        }
        await Task.Yield();
    }

    /// <summary>
    /// All monsters share these clip pools; each sound is placed at the given position, so its
    /// volume is distance-based.
    /// </summary>
    public static void PlayMonsterClip(MonsterClipType clipType, Vector3 position)
    {
        switch (clipType)
        {
            case MonsterClipType.Idle:
                PlayAudioClip(_instance._monstersIdle, false, 1f, position);
                break;
            case MonsterClipType.Attack:
                PlayAudioClip(_instance._monstersAttack, false, 1f, position);
                break;
            case MonsterClipType.Death:
                PlayAudioClip(_instance._monstersDeath, false, 1f, position);
                break;
            case MonsterClipType.Damage:
                PlayAudioClip(_instance._monstersDamage, false, 1f, position);
                break;
        }
    }
    
    #endregion
}
