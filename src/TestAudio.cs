/*
 * Serializable settings for one test sound: a label, a clip, an optional delay, and volume and
 * spatial values limited to 0 to 1.
 */
using UnityEngine;

[System.Serializable]
public class TestAudio {
	public string label;
	public AudioClip clip;
	public bool delaySwitch;
	public float delay;
	[Range(0.0f, 1.0f)]
	public float volume = 1.0f;
	[Range(0.0f, 1.0f)]
	public float spatial = 1.0f;
}
