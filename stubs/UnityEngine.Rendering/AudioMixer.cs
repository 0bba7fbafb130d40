// Engine stand-in: UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity's audio mixing assets). Nothing is
// mixed: a mixer keeps the values of its exposed parameters, and a group is a named routing target.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();

        /// <summary>Stand-in only: a blank mixer (in Unity, mixers are assets made in the editor).</summary>
        public AudioMixer()
        {
        }

        /// <summary>Sets an exposed parameter; the stand-in takes any name as exposed.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            _exposed[name] = value;
            return true;
        }

        /// <summary>The value last set for an exposed parameter; false when none was set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && _exposed.TryGetValue(name, out value))
                return true;
            value = 0f;
            return false;
        }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer m_AudioMixer;

        /// <summary>Stand-in only: a blank group (in Unity, groups are parts of mixer assets).</summary>
        public AudioMixerGroup()
        {
        }
    }
}
