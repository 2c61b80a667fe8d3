/*
 * Plays a danger sound while the leash holds an HRAICore that is still connected. Once the leash
 * no longer holds a connected core, and the last core held is disconnected and is not Chaz, it
 * plays a single flatline sound at that core.
 */
using UnityEngine;

public class HRFlatline : MonoBehaviour
{
    public GvrAudioSource flatline;
    public GvrAudioSource danger;
    private HRAICore lastCoreGrabbed;

    void Update()
    {
        if (EagerMaster.instance.leashGrabbed != null &&
            EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>() &&
            !EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().isDisconnected)
        {
            lastCoreGrabbed = EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>();
            if (danger.isPlaying == false)
            {
                // The danger sound is moved only when it starts, so it stays put while the core
                // moves.
                danger.transform.position = lastCoreGrabbed.transform.position; 
                danger.Play();
            }
        }
        else
        {
            if (lastCoreGrabbed != null && 
                 (lastCoreGrabbed.isDisconnected && lastCoreGrabbed.isChaz == false))
            {
                flatline.transform.position = lastCoreGrabbed.transform.position;
                flatline.Play();
                // Clearing the core keeps the flatline from replaying on later frames.
                lastCoreGrabbed = null;
            }
            danger.Stop(); 
        }
    }
}
