/*
 * Switches the linked swarm to chase when a collider on an object named "Camera" enters this
 * trigger.
 */
using UnityEngine;

public class ChaseTrigger : MonoBehaviour
{
    public BoidController aggroSwarm;

    private void OnTriggerEnter(Collider other)
    {
		if(other.gameObject.name == "Camera")
        {
            aggroSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.chase);
        }
    }
}
