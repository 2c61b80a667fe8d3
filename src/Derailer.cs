/*
 * When a collider named "Flat" enters, its parent Rigidbody is handed to physics with a random
 * upward force and torque. Its ConveyorLink is marked broken, so ConveyorLooper stops placing it.
 */
using UnityEngine;

public class Derailer : MonoBehaviour {

    public float forceBackMin = 300f;
    public float forceBackMax = 800f;
    public float torquer = 50f;

    void OnTriggerEnter(Collider c)
    {
        if (c.gameObject.name == "Flat")
        {
            Rigidbody rb = c.GetComponentInParent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.AddForce(Vector3.up * UnityEngine.Random.Range(forceBackMin, forceBackMax));
            rb.AddTorque(new Vector3(UnityEngine.Random.Range(-torquer, torquer), UnityEngine.Random.Range(-torquer, torquer), UnityEngine.Random.Range(-torquer, torquer))); //throw randomly
            c.gameObject.GetComponentInParent<ConveyorLink>().broken = true;
        }
    }
}
