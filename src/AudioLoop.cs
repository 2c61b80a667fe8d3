using UnityEngine;

/// <summary>
/// A looping sound (music, ambience, hums). Plays through spatializedSource when one is set or
/// found on this object, otherwise through flatSource.
/// </summary>
public class AudioLoop : MonoBehaviour
{
	public AudioClipSettings loop = new AudioClipSettings();

	public GvrAudioSource spatializedSource;
	public AudioSource flatSource;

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
	/// Starts the loop at its set volume; a loop already playing its clip keeps its place.
	/// </summary>
	public void Play()
	{
		if (loop == null || loop.clip == null)
		{
			return;
		}
		if (spatializedSource != null)
		{
			spatializedSource.volume = loop.volume;
			if (!spatializedSource.isPlaying || spatializedSource.clip != loop.clip)
			{
				spatializedSource.clip = loop.clip;
				spatializedSource.loop = true;
				spatializedSource.Play();
			}
			return;
		}
		if (flatSource == null)
		{
			flatSource = gameObject.AddComponent<AudioSource>();
		}
		flatSource.volume = loop.volume;
		if (!flatSource.isPlaying || flatSource.clip != loop.clip)
		{
			flatSource.clip = loop.clip;
			flatSource.loop = true;
			flatSource.Play();
		}
	}

	public void Stop()
	{
		if (spatializedSource != null)
		{
			spatializedSource.Stop();
		}
		if (flatSource != null)
		{
			flatSource.Stop();
		}
	}

	/// <summary>
	/// Sets the sources' volume directly (not scaled by loop.volume).
	/// </summary>
	public void SetSourceVolume(float volume)
	{
		if (spatializedSource != null)
		{
			spatializedSource.volume = volume;
		}
		if (flatSource != null)
		{
			flatSource.volume = volume;
		}
	}

	public void SetSourcePitch(float pitch)
	{
		if (spatializedSource != null)
		{
			spatializedSource.pitch = pitch;
		}
		if (flatSource != null)
		{
			flatSource.pitch = pitch;
		}
	}
}
