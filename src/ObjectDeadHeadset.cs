/*
 * Makes a headset flop around by itself. HeadsetFlop loops forever: it waits a random time, then
 * pushes the Rigidbody for a random duration in a random direction that leans backward and upward.
 * Every frame, Update eases the facing toward the opposite of the velocity and makes the eye
 * brighter with speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectDeadHeadset : ObjectBase {

    public float minLaunchTime;
    public float maxLaunchTime;
    public float minLaunchForce;
    public float maxLaunchForce;

    public float minLaunchDuration;
    public float maxLaunchDuration;
    
    private float launchForce;
    private float launchDuration;

    Vector3 direction;
    Rigidbody r;
    Quaternion oldRot;
    public Renderer eyeRenderer;


    protected override void Start ()
    {
        r = GetComponent<Rigidbody>();
        StartCoroutine(HeadsetFlop());
	}

    IEnumerator HeadsetFlop()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(minLaunchTime, maxLaunchTime));
            launchForce = UnityEngine.Random.Range(minLaunchForce, maxLaunchForce);
            launchDuration = UnityEngine.Random.Range(minLaunchDuration, maxLaunchDuration);
            // A random unit vector, minus half of forward, plus a quarter of up, normalized.
            direction = (UnityEngine.Random.onUnitSphere - transform.forward* 0.5f + Vector3.up * 0.25f).normalized; 

            while (launchDuration > 0)
            {
                launchDuration -= Time.deltaTime;
                // Scaling by deltaTime spreads launchForce over each second of the burst.
                r.AddForce(direction * launchForce * Time.deltaTime);
                yield return null;
            }
        }
    }

    private void Update()
    {
        oldRot = transform.rotation;
        transform.LookAt(transform.position - r.velocity);
        // A 2×deltaTime lerp eases the turn instead of snapping to it.
        transform.rotation = Quaternion.Lerp(oldRot, transform.rotation, 2 * Time.deltaTime);
        // Brightness is speed × 5 with random flicker, so a speed of 0.2 gives about white.
        eyeRenderer.material.color = Color.white*r.velocity.magnitude*5f * UnityEngine.Random.Range(0.25f, 1f);
    }

}
