/*
 * Rings a stapler prop like a phone. After an optional delay it plays a ring and shakes the
 * stapler until the player grabs it. It then plays pickup audio and a message clip, and once the
 * message ends it records progress for the given location. RingStapler hands the coroutine to
 * GlobalCoroutineContainer, and dropping stays disabled from pickup until the message finishes.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class UnionStapler : MonoBehaviour
{
    public enum StaplerLocation
    {
        Stamper,
        InfoDesk,
        Backstage,
        Vacuum,
        Archive,
    }

    public ObjectBase stapler;
    public TransformShaker shaker;
    public AudioLoop phoneRing;
    public AudioEvent phonePickup;
    public GvrAudioSource phoneMessage;
    public AudioSourceLoudness sourceMeter;
    public bool ring = true;

    /// <summary>
    /// wait delays the ring by that many seconds; the default 0 starts it at once.
    /// </summary>
    public void RingStapler(AudioClip message, StaplerLocation loc, float wait = 0f)
    {
        GlobalCoroutineContainer.AddThread(RingStaplerCoroutine(message, loc, wait), this);
    }

    IEnumerator RingStaplerCoroutine(AudioClip message, StaplerLocation loc, float wait)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(wait, this);
        if(ring)
            phoneRing.Play();

        // Pointing the meter at the ring source lets the loop below shake the stapler only while
        // the ring is audible.
        sourceMeter.audioSource = phoneRing.spatializedSource;

        TransformShaker stapleShake = stapler.GetComponent<TransformShaker>();
        stapleShake.enabled = true;
        stapleShake.useRotation = true;
        stapleShake.rotation.amount = 15f;
        float baseFreq = 10f;
        stapleShake.rotation.frequency = 0f;

        // Runs until the stapler is the grabbed object. Frequency is 10 while the smoothed
        // loudness exceeds 0.01 and 0 otherwise, so shaking tracks the sound.
        while ( EagerMaster.instance.leashGrabbed != stapler )
        {
            if(sourceMeter.lerpLoudness > 0.01f)
            {
                stapleShake.rotation.frequency = baseFreq;
            }
            else
            {
                stapleShake.rotation.frequency = 0f;
            }
            yield return null;
        }
        // Dropping is blocked until after the message plays and progress is recorded, so the
        // stapler stays held throughout.
        Manipulator.SetCanDrop(false);

        stapleShake.useRotation = false;
        stapleShake.enabled = false;

        phoneRing.Stop();
        phonePickup.Play();
        phoneMessage.clip = message;
        phonePickup.Play();
        // A 2.1-second pause separates the pickup sound from the message.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.1f, this);
        phoneMessage.Play();
        while(phoneMessage.isPlaying)
        {
            yield return null;
        }
        
        // Each location marks its own message as heard, except Backstage.
        switch(loc)
        {
            case  StaplerLocation.InfoDesk:
                PersistentDataManager.MarkInfoMessageHeard();
                break;
            case  StaplerLocation.Stamper:
                PersistentDataManager.MarkStamperMessageHeard();
                break;
            case  StaplerLocation.Backstage:
                // The Backstage message is not recorded as heard. After Hernandez it is the union
                // three call, and hearing it out completes union three.
                if (VVR_HUB.instance != null && VVR_HUB.instance.postHernandez)
                    PersistentDataManager.MarkUnion3Completed();
                break;
            case StaplerLocation.Vacuum:
                PersistentDataManager.MarkVacuumMessageHeard();
                break;
            case StaplerLocation.Archive:
                PersistentDataManager.MarkArchiveMessageHeard();
                break;
        }
        
        Manipulator.SetCanDrop(true);
    }
}
