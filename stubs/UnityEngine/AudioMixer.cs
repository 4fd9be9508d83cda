// Stand-in for UnityEngine.Audio.AudioMixer (not Unity): exposed parameters as stored values.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);
    }
}
