/*
 * Fires inspector-assigned Unity events when a collider tagged MainCamera enters or leaves this
 * object's trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerCollisionTrigger : MonoBehaviour {

    public UnityEvent OnPlayerCollisionEnterEvent;
    public UnityEvent OnPlayerCollisionExitEvent;

    void OnTriggerEnter (Collider other)
    {
        // Other tags are ignored, and the null check skips an event that was never assigned.
        if (other.tag == "MainCamera" && OnPlayerCollisionEnterEvent != null)
        {
            OnPlayerCollisionEnterEvent.Invoke();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "MainCamera" && OnPlayerCollisionExitEvent != null)
        {
            OnPlayerCollisionExitEvent.Invoke();
        }
    }
}
