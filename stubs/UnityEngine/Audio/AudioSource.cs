// Stand-in for the engine's AudioSource: plays its clip for the clip's length in game time, without sound.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioSource : Behaviour
    {
        AudioPlayback state = new AudioPlayback();
        AudioPlayback playback { get { return state.Of(this); } }

        public AudioClip clip { get { return playback.clip; } set { playback.SetClip(value); } }
        public bool isPlaying { get { return playback.isPlaying; } }
        public float time { get { return playback.time; } set { playback.time = value; } }
        public int timeSamples { get { return playback.timeSamples; } set { playback.timeSamples = value; } }
        public float volume { get { return playback.volume; } set { playback.volume = Mathf.Clamp01(value); } }
        public float pitch { get { return playback.pitch; } set { playback.pitch = value; } }
        public bool loop { get { return playback.loop; } set { playback.loop = value; } }
        public bool mute { get { return playback.mute; } set { playback.mute = value; } }
        public bool playOnAwake { get { return playback.playOnAwake; } set { playback.playOnAwake = value; } }

        bool CanPlay { get { return !destroyed && isActiveAndEnabled; } }
        public void Play() { if (CanPlay) playback.Play(0f); }
        public void PlayDelayed(float delay) { if (CanPlay) playback.Play(delay); }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// The volumeScale argument is ignored in this stub, and the one-shot only lengthens the
        /// time isPlaying reports true; Unity scales that one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (CanPlay) playback.PlayOneShot(clip); }
        public void Stop() { playback.Stop(); }
        public void Pause() { playback.Pause(); }
        public void UnPause() { playback.UnPause(); }

        // Plays the clip on a temporary object at the position, destroyed once the clip has played.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.Play();
            Destroy(go, clip.length);
        }

        internal override void EngineEnable() { if (playback.playOnAwake && playback.clip != null) Play(); }
        internal override void EngineDisable() { playback.Stop(); }
    }
}
