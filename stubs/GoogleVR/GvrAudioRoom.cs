// Stand-in for the Google VR SDK's GvrAudioRoom: room acoustics settings, kept as state.
using UnityEngine;

public class GvrAudioRoom : MonoBehaviour
{
    public float reverbTime = 1f;
}
