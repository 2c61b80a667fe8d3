/*
 * Serializable settings for one shell clip: its audio and skip rules.
 */
using UnityEngine;

[System.Serializable]
public class ElizaShellData
{
    public bool canBeSkipped;
    public AudioClip shellAudio;
    public float allowSkipPercent = 0.5f;
}
