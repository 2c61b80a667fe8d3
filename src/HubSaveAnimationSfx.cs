/*
 * Plays checkSound once, through the GvrAudioSource fetched at Start, each time CheckFillSound is
 * called.
 */
using UnityEngine;

public class HubSaveAnimationSfx : MonoBehaviour
{

    [SerializeField]
    AudioClip checkSound;

    GvrAudioSource mAudioSource;

    void Start()
    {
        mAudioSource = GetComponent<GvrAudioSource>();
    }

    public void CheckFillSound()
    {
        mAudioSource.PlayOneShot(checkSound);
    }
}
