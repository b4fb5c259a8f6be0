// Stand-in for the engine (UnityEngine), not its code: sound clips that keep their samples,
// and a sound source that keeps its settings. Nothing is heard.
using System;

namespace UnityEngine
{
    public enum AudioVelocityUpdateMode
    {
        Dynamic = 2,
    }

    public enum AudioRolloffMode
    {
        Linear = 1,
    }

    public sealed class AudioClip : Object
    {
        private float[] m_data;

        public string name;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
            clip.m_data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>Writes data from sample offsetSamples on, as far as the clip goes.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, m_data, start, Math.Min(data.Length, m_data.Length - start));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(m_data, start, data, 0, Math.Min(data.Length, m_data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        /// <summary>
        /// This stub keeps volume exactly as set, with no clamping, unlike Unity, which clamps it
        /// to the range 0 to 1.
        /// </summary>
        public float volume = 1f;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public AudioVelocityUpdateMode velocityUpdateMode;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Play only sets isPlaying, and this stub never acts on playOnAwake.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
