/*
 * Tracks whether the main camera is inside this trigger and, when myShell.isGrabbed is true, turns
 * the shell's audio fade on at entry and off at exit.
 */
using UnityEngine;

public class SeaShellTrigger : MonoBehaviour
{
    [HideInInspector]
    public bool playerInRange;
    private SeaShell myShell;

    public void SetShell(SeaShell newShell)
    {
        myShell = newShell;
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.tag == "MainCamera")
        {
            // The playerInRange guard ignores repeated enter events, so a fade starts only on a
            // real change; SeaShell also reads this flag on grab.
            if (!playerInRange)
            {
                if(myShell.isGrabbed)
                {
                    myShell.SetShellFadeState(true);
                }
                playerInRange = true;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "MainCamera")
        {
            if (playerInRange)
            {
                if (myShell.isGrabbed)
                {
                    myShell.SetShellFadeState(false);
                }
                playerInRange = false;
            }
        }
    }
}
