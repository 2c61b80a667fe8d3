using UnityEngine;

/// <summary>
/// A clip with the volume it is played at, as listed by AudioEvent and AudioLoop.
/// </summary>
[System.Serializable]
public class AudioClipSettings
{
	public AudioClip clip;
	[Range(0f, 1f)]
	public float volume = 1f;
}
