// Stand-in for the Google VR SDK's GvrAudioSource: a spatialized audio source; plays its clip for the clip's
// length in game time, without sound.
using UnityEngine;

public class GvrAudioSource : MonoBehaviour
{
    AudioPlayback state = new AudioPlayback();
    AudioPlayback playback { get { return state.Of(this); } }

    public bool bypassRoomEffects;
    public float directivityAlpha;
    public float directivitySharpness = 1f;
    public float listenerDirectivityAlpha;
    public float listenerDirectivitySharpness = 1f;
    public float gainDb;
    public float dopplerLevel = 1f;
    public float spread;
    public int priority = 128;
    public float minDistance = 1f;
    public float maxDistance = 500f;
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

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
    /// This stub ignores the volume argument and plays the one-shot just as the single-argument
    /// overload does, unlike the Google VR SDK, where volume scales that one-shot clip.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volume) { if (CanPlay) playback.PlayOneShot(clip); }
    public void Stop() { playback.Stop(); }
    public void Pause() { playback.Pause(); }
    public void UnPause() { playback.UnPause(); }

    void OnEnable() { if (playback.playOnAwake && playback.clip != null) Play(); }
    void OnDisable() { playback.Stop(); }
}
