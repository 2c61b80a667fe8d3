using UnityEngine;

/// <summary>
/// Measures how loud audioSource is right now (RMS of the clip's samples around the play
/// position, times the source volume) and keeps an eased value that talking mouths follow.
/// </summary>
public class AudioSourceLoudness : MonoBehaviour
{
	public GvrAudioSource audioSource;

	/// <summary>
	/// Sample frames measured per reading (about 23 ms at 44.1 kHz).
	/// </summary>
	public int windowSize = 1024;
	/// <summary>
	/// How fast lerpLoudness follows the measured loudness, per second.
	/// </summary>
	public float lerpSpeed = 15f;
	/// <summary>
	/// GetFilteredLoudness ignores loudness below this and scales the rest by filterGain into 0..1.
	/// </summary>
	public float filterThreshold = 0.01f;
	public float filterGain = 4f;

	public float lerpLoudness { get; private set; }

	private float[] samples = new float[0];

	private void Awake()
	{
		if (audioSource == null)
		{
			audioSource = GetComponent<GvrAudioSource>();
		}
		if (audioSource == null)
		{
			audioSource = GetComponentInChildren<GvrAudioSource>();
		}
	}

	private void Update()
	{
		lerpLoudness = Mathf.Lerp(lerpLoudness, measureLoudness(), Mathf.Clamp01(lerpSpeed * Time.deltaTime));
		// Snaps to silence so checks like lerpLoudness > 0 go false once the sound stops.
		if (lerpLoudness < 0.0001f)
		{
			lerpLoudness = 0f;
		}
	}

	/// <summary>
	/// Loudness right now: RMS of windowSize sample frames from the play position, times volume.
	/// </summary>
	private float measureLoudness()
	{
		if (audioSource == null || !audioSource.isPlaying || audioSource.clip == null)
		{
			return 0f;
		}
		AudioClip clip = audioSource.clip;
		int channels = Mathf.Max(1, clip.channels);
		int frames = Mathf.Min(windowSize, clip.samples);
		if (frames <= 0)
		{
			return 0f;
		}
		if (samples.Length != frames * channels)
		{
			samples = new float[frames * channels];
		}
		int offset = Mathf.Clamp(audioSource.timeSamples, 0, clip.samples - frames);
		if (!clip.GetData(samples, offset))
		{
			return 0f;
		}
		float sum = 0f;
		for (int i = 0; i < samples.Length; i++)
		{
			sum += samples[i] * samples[i];
		}
		return Mathf.Sqrt(sum / samples.Length) * audioSource.volume;
	}

	/// <summary>
	/// lerpLoudness with quiet noise cut off, scaled to 0..1.
	/// </summary>
	public float GetFilteredLoudness()
	{
		if (lerpLoudness < filterThreshold)
		{
			return 0f;
		}
		return Mathf.Clamp01((lerpLoudness - filterThreshold) * filterGain);
	}
}
