// Engine stand-in: UnityEngine.ParticleSystem (Unity's particle effects). No particles are simulated or drawn:
// the system keeps its play state and playback time. A system that plays on awake starts when its object is
// active at the start of a frame (and again after each reactivation); a non-looping system ends after its
// duration, and a looping one that has looping turned off ends at the end of its current cycle.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> _all = new List<ParticleSystem>();

        [SerializeField] private bool m_Looping = true;
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SimulationSpeed = 1f;

        private bool _playing;
        private bool _paused;
        private bool _emitting;
        private float _time;
        private bool _wasActive;

        static ParticleSystem()
        {
            Engine.beforeUpdate += StepAll;
        }

        public ParticleSystem()
        {
            _all.Add(this);
        }

        /// <summary>The main module: a view onto this system's settings, as in Unity (setting through a copy changes the system).</summary>
        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isStopped
        {
            get { return !_playing && !_paused; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
                ps.BeginPlaying();
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (ps._playing)
                    ps._paused = true;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>Removes live particles; the stand-in simulates none, so there is nothing to remove.</summary>
        public void Clear(bool withChildren)
        {
        }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || _gameObject == null)
                return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        private void BeginPlaying()
        {
            if (_paused)
            {
                _paused = false;
                return;
            }
            if (_playing && _emitting)
                return;
            _playing = true;
            _emitting = true;
            _time = 0f;
        }

        private void Halt()
        {
            _playing = false;
            _paused = false;
            _emitting = false;
            _time = 0f;
        }

        private static void StepAll()
        {
            _all.RemoveAll(ps => ps._destroyed);
            foreach (var ps in _all.ToArray())
            {
                if (ps._gameObject == null)
                    continue;
                bool active = ps._gameObject.activeInHierarchy;
                if (active && !ps._wasActive && ps.m_PlayOnAwake)
                    ps.BeginPlaying();
                else if (!active && ps._wasActive)
                    ps.Halt();
                ps._wasActive = active;
                if (active && ps._playing && !ps._paused)
                    ps.Advance(Time.deltaTime * ps.m_SimulationSpeed);
            }
        }

        private void Advance(float dt)
        {
            _time += dt;
            if (m_Duration <= 0f || _time < m_Duration)
                return;
            if (m_Looping)
            {
                _time %= m_Duration;
                return;
            }
            Halt();
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop
            {
                get { return _system.m_Looping; }
                set { _system.m_Looping = value; }
            }

            public float duration
            {
                get { return _system.m_Duration; }
                set { _system.m_Duration = value; }
            }
        }
    }
}
