// Stand-in for the engine's AudioClip: a length and, where given, sample data; no sound is decoded or played.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;
        float lengthSeconds;
        int sampleCount, channelCount = 1, sampleRate = 44100;

        // Host-facing: a blank placeholder clip (missing art) of the given length in seconds, with no sample data.
        public AudioClip(string name, float length, int frequency = 44100, int channels = 1)
        {
            this.name = name;
            sampleRate = Math.Max(1, frequency);
            channelCount = Math.Max(1, channels);
            lengthSeconds = Math.Max(0f, length);
            sampleCount = (int)Math.Round(lengthSeconds * sampleRate);
        }
        AudioClip() { }

        public float length { get { return lengthSeconds; } }
        public int samples { get { return sampleCount; } }
        public int channels { get { return channelCount; } }
        public int frequency { get { return sampleRate; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip(name, 0f, frequency, channels);
            c.sampleCount = Math.Max(0, lengthSamples);
            c.lengthSeconds = (float)c.sampleCount / c.sampleRate;
            c.data = new float[c.sampleCount * c.channelCount];
            return c;
        }

        // Fills data (interleaved channels) from the sample frame offsetSamples on; zeros where the clip has no data.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channelCount;
            for (int i = 0; i < data.Length; i++)
            {
                int j = start + i;
                data[i] = this.data != null && j < this.data.Length ? this.data[j] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            if (this.data == null) this.data = new float[sampleCount * channelCount];
            int start = offsetSamples * channelCount;
            for (int i = 0; i < data.Length && start + i < this.data.Length; i++) this.data[start + i] = data[i];
            return true;
        }
    }
}
