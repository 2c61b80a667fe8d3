/*
 * Exposes each hub phone sound through its own play method. Every method checks its reference
 * first, so any unassigned sound is skipped without error.
 */
using UnityEngine;

public class HubPhone : MonoBehaviour
{
    public AudioLoop ring;
    public AudioLoop message;
    public AudioEvent morph;
    public AudioEvent glitch;
    public AudioEvent pickUp;
    public AudioEvent putDown;

    public void Ring()
    {
        if (ring != null)
        {
            ring.Play();
        }
    }

    public void Message()
    {
        if (message != null)
        {
            message.Play();
        }
    }

    public void Morph()
    {
        if (morph != null)
        {
            morph.Play();
        }
    }

    public void Glitch()
    {
        if (glitch != null)
        {
            glitch.Play();
        }
    }

    public void PickUp()
    {
        if (pickUp != null)
        {
            pickUp.Play();
        }
    }

    public void PutDown()
    {
        if (putDown != null)
        {
            putDown.Play();
        }
    }

    /// <summary>
    /// Only the two looping sounds are stopped here; the one-shot events are not stopped by this
    /// method.
    /// </summary>
    public void Stop()
    {
        if (ring != null)
        {
            ring.Stop();
        }
        if (message != null)
        {
            message.Stop();
        }
    }
}
