// Engine stand-in: UnityEngine.AudioSource and the AudioClip members the game calls (Unity's sound playback).
// Nothing is heard: a source keeps its settings and its play state, and its playback advances with real
// (unscaled) time times its pitch, once per frame before the scripts' Update, so a source that is not looping stops
// when its clip's length has played. A clip's length is 1 s unless a host or test sets it (stand-in only).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class AudioClip
    {
        [NonSerialized] private float _length = 1f;

        /// <summary>Seconds of sound. Settable in the stand-in only, so hosts and tests can give clips their real lengths.</summary>
        public float length
        {
            get { return _length; }
            set { _length = Mathf.Max(0f, value); }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> _all = new List<AudioSource>();

        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_DopplerLevel = 1f;
        [SerializeField] private float m_Spread;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;

        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _time;
        [NonSerialized] private List<float> _oneShots = new List<float>();

        static AudioSource()
        {
            Engine.beforeUpdate += StepAll;
        }

        public AudioSource()
        {
            _all.Add(this);
        }

        // ------------------------------------------------------------------------ settings

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (ReferenceEquals(m_Clip, value))
                    return;
                m_Clip = value;
                // Changing the clip stops what was playing, as in Unity.
                _playing = false;
                _paused = false;
                _time = 0f;
            }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_OutputAudioMixerGroup; }
            set { m_OutputAudioMixerGroup = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public float dopplerLevel
        {
            get { return m_DopplerLevel; }
            set { m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        }

        public float spread
        {
            get { return m_Spread; }
            set { m_Spread = Mathf.Clamp(value, 0f, 360f); }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = Mathf.Max(0f, value); }
        }

        // ------------------------------------------------------------------------ playback

        /// <summary>True while the clip (or a one-shot) is playing and not paused.</summary>
        public bool isPlaying
        {
            get { return !_paused && (_playing || _oneShots.Count > 0); }
        }

        /// <summary>Plays the clip from its start; a source without a clip, or not active and enabled, plays nothing.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _paused = false;
            if (!Object.IsAlive(m_Clip))
                return;
            _playing = true;
            _time = 0f;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
            _oneShots.Clear();
        }

        public void Pause()
        {
            if (_playing || _oneShots.Count > 0)
                _paused = true;
        }

        public void UnPause()
        {
            _paused = false;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && Object.IsAlive(m_Clip))
                Play();
        }

        private void OnDisable()
        {
            Stop();
        }

        private static void StepAll()
        {
            _all.RemoveAll(s => s._destroyed);
            float dt = Time.unscaledDeltaTime;
            foreach (var source in _all.ToArray())
            {
                if (source._gameObject != null && source.isActiveAndEnabled && !source._paused)
                    source.Advance(dt * Mathf.Abs(source.m_Pitch));
            }
        }

        private void Advance(float dt)
        {
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                _oneShots[i] -= dt;
                if (_oneShots[i] <= 0f)
                    _oneShots.RemoveAt(i);
            }
            if (!_playing)
                return;
            if (!Object.IsAlive(m_Clip))
            {
                Stop();
                return;
            }
            float length = m_Clip.length;
            _time += dt;
            if (_time < length)
                return;
            if (m_Loop && length > 0f)
            {
                _time %= length;
                return;
            }
            _playing = false;
            _time = 0f;
        }
    }
}
