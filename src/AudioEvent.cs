using UnityEngine;

/// <summary>
/// A one-shot sound: every clip in alwaysPlay plus one random clip from randomPlay, layered.
/// Plays through spatializedSource when one is set (pooled emitters inject theirs before Play),
/// otherwise through this object's own source.
/// </summary>
public class AudioEvent : MonoBehaviour
{
	public AudioClipSettings[] alwaysPlay = new AudioClipSettings[0];
	public AudioClipSettings[] randomPlay = new AudioClipSettings[0];

	/// <summary>
	/// Volume factor for the next plays; callers set it from the strength of what made the sound.
	/// </summary>
	public float randVolume = 1f;

	public GvrAudioSource spatializedSource;
	public AudioSource flatSource;

	private int lastRandomIndex = -1;

	private void Awake()
	{
		if (spatializedSource == null && flatSource == null)
		{
			spatializedSource = GetComponent<GvrAudioSource>();
			if (spatializedSource == null)
			{
				flatSource = GetComponent<AudioSource>();
			}
		}
	}

	/// <summary>
	/// Returns the playing time of the longest clip started, 0 when nothing played.
	/// </summary>
	public float Play()
	{
		float length = 0f;
		if (alwaysPlay != null)
		{
			for (int i = 0; i < alwaysPlay.Length; i++)
			{
				length = Mathf.Max(length, playClip(alwaysPlay[i]));
			}
		}
		if (randomPlay != null && randomPlay.Length > 0)
		{
			// The same clip is not picked twice in a row when there is a choice.
			int index = Random.Range(0, randomPlay.Length);
			if (randomPlay.Length > 1 && index == lastRandomIndex)
			{
				index = (index + 1) % randomPlay.Length;
			}
			lastRandomIndex = index;
			length = Mathf.Max(length, playClip(randomPlay[index]));
		}
		return length;
	}

	private float playClip(AudioClipSettings settings)
	{
		if (settings == null || settings.clip == null)
		{
			return 0f;
		}
		float volume = settings.volume * randVolume;
		float pitch;
		if (spatializedSource != null)
		{
			spatializedSource.PlayOneShot(settings.clip, volume);
			pitch = spatializedSource.pitch;
		}
		else
		{
			if (flatSource == null)
			{
				flatSource = gameObject.AddComponent<AudioSource>();
			}
			flatSource.volume = volume;
			flatSource.PlayOneShot(settings.clip);
			pitch = flatSource.pitch;
		}
		pitch = Mathf.Abs(pitch);
		return pitch > 0f ? settings.clip.length / pitch : settings.clip.length;
	}
}
