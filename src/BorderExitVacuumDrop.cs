/*
 * When a collider named nearbyTrigger exits, calls Manipulator.instance.Drop(false) and
 * deactivates that collider's parent.
 */
using UnityEngine;

public class BorderExitVacuumDrop : MonoBehaviour
{
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name == "nearbyTrigger")
        {
            Manipulator.instance.Drop(false);
            other.transform.parent.gameObject.SetActive(false);
        }
    }
}
