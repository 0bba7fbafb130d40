/*
 * Keeps a static registry of enabled holders, each wrapping one AudioSource, and raises onRemove
 * with that source when a holder is disabled. One Initialize overload attaches a holder to an
 * existing source, skipping objects that already have one. The other creates a new tagged object
 * with both components and returns its source.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class AudioSourceHolder : MonoBehaviour
{
    public AudioSource audioSource => _audioSource;
    public static IEnumerable<AudioSourceHolder> all => _all;
    public static event Action<AudioSource> onRemove;

    private bool _initalized;
    private AudioSource _audioSource;
    private static List<AudioSourceHolder> _all = new List<AudioSourceHolder>();

    private const string InitializedTag = "InitializedSourceHolder";

    private void OnEnable()
    {
        _all.Add(this);
    }

    private void OnDisable()
    {
        _all.Remove(this);
        onRemove?.Invoke(_audioSource);
    }

    private void Awake()
    {
        // Awake runs inside AddComponent, before Initialize assigns the field. The tag, set in the
        // object initializer beforehand, is what makes objects created by the parameterless
        // Initialize skip the parameter setup.
        if(CompareTag(InitializedTag))
            return;

        if(TryGetComponent(out _audioSource))
        {
            AudioManager.SetSourceParameters(_audioSource);
        }
    }

    public static void Initialize(AudioSource audioSource)
    {
        if(audioSource.TryGetComponent<AudioSourceHolder>(out _))
            return;

        var instance = audioSource.gameObject.AddComponent<AudioSourceHolder>();
        instance._audioSource = audioSource;
    }

    public static AudioSource Initialize()
    {
        var audioSourceParent = new GameObject("AudioSourceHolder")
        {
            tag = InitializedTag
        };

        var instance = audioSourceParent.AddComponent<AudioSourceHolder>();
        var source = audioSourceParent.AddComponent<AudioSource>();

        instance._audioSource = source;

        return source;
    }
}
