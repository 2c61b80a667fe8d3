/*
 * Runs a campfire scene: an object kept in the fire for over a second morphs into a headset, and
 * putting the fire out with water spawns the laser headset. Update polls the water and fire
 * triggers and starts coroutines on the global container, and the thread fields guard against
 * starting a routine twice. Extinguishing fades the fire light, switches to the night environment,
 * then flies the laser headset to endTransform and waits until it is grabbed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine.Audio;

public class VVR_STAMPER_25 : MonoBehaviour {

    [Header("Campfire")]
    public ObjectWater waterTrigger;
    [HideInInspector]
    public SafeCoroutine extinguishThread;
    public ParticleSystem fire;
    public MultiObjectTrigger fireTrigger;
    [HideInInspector]
    public SafeCoroutine burnThread;
    public FireFlicker point;
    /// <summary>
    /// Seconds an object has stayed in the fire trigger; it resets to 0 whenever the trigger is
    /// empty.
    /// </summary>
    private float crispy;

    public AudioEvent burnSound;

    [Header("Objects")]
    public List<ObjectMorphToHeadset> morphers;

    [Header("Headsets")]
    public Transform endTransform;
    public Headset laser;
    private GameObject grabbedObj;
    [HideInInspector]
    public SafeCoroutine spawnThread;

    [Header("Environments")]
    public ElevatorEnvironments environmentController;
    public ElizaEnvironmentProperties dayEnvironment;
    public ElizaEnvironmentProperties nightEnvironment;

    public float animateTime = 3f;
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    void Start ()
    {
        laser.gameObject.SetActive(false);

        // Registers every morpher with the fire trigger so any of them can set it off;
        // burnCoroutine removes a burned one again.
        for (int i = 0; i < morphers.Count; i++)
        {
            fireTrigger.objectChecks.Add(morphers[i].gameObject);
        }
	}
	
	void Update ()
    {
        if (waterTrigger.isSatisfied)
        {
            // extinguishThread is never cleared, so the fire can be put out only once.
            if (extinguishThread == null)
            {
                extinguishThread = GlobalCoroutineContainer.AddThread(extinguishCoroutine(), this);
            }

        }

        if(EagerMaster.instance.leashGrabbed != null)
        {
            grabbedObj = EagerMaster.instance.leashGrabbed.gameObject;

            if(grabbedObj.GetComponent<ObjectMorphToHeadset>() != null)
            {
                if (morphers.Contains(grabbedObj.GetComponent<ObjectMorphToHeadset>()))
                {
                    if(grabbedObj.GetComponent<SpringJoint>() != null)
                    {
                        // A grabbed morpher gets a breakForce of 5 on its SpringJoint, so the
                        // joint breaks under a small pull.
                        grabbedObj.GetComponent<SpringJoint>().breakForce = 5f;
                    }
                }
            }
        }

        if (fireTrigger.hasObjectInside)
        {
            crispy += Time.deltaTime;

            // Burning needs more than one second inside, and a second object waits until
            // burnThread is cleared three seconds after the last burn.
            if (crispy > 1)
            {
                if(burnThread == null)
                    burnThread = GlobalCoroutineContainer.AddThread(burnCoroutine(fireTrigger.ObjectInside.GetComponent<ObjectMorphToHeadset>()), this);
            }
        }
        else
        {
            crispy = 0;
        }
	}

    IEnumerator extinguishCoroutine()
    {
        fire.Stop();
        environmentController.MatchEnvironment(2f, nightEnvironment, true);

        while (point.baseIntensity > 0)
        {
            // Intensity drops by 0.01 per frame, so a base of 1 fades over about 100 frames,
            // whatever the frame rate.
            point.baseIntensity -= .01f;
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(.25f, this);
        fire.gameObject.SetActive(false);

        spawnThread = GlobalCoroutineContainer.AddThread(headsetSpawnCoroutine(laser), this);
    }

    IEnumerator burnCoroutine(ObjectMorphToHeadset morpher)
    {

        // Removing the object from the checks and clearing hasObjectInside keep the same object
        // from burning again.
        fireTrigger.objectChecks.Remove(morpher.gameObject);
        fireTrigger.hasObjectInside = false;
        burnSound.Play();
        morpher.MorphIntoHeadset(false);
    
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);

        burnThread = null;
    }

    IEnumerator headsetSpawnCoroutine(Headset headset)
    {

        // The collider stays off during the flight, so nothing collides with the headset
        // mid-animation.
        headset.GetComponent<Collider>().enabled = false;

        headset.gameObject.SetActive(true);
        float t = 0;
        Vector3 initPos = headset.transform.position;
        Quaternion initRot = headset.transform.rotation;
        while (t <= animateTime)
        {
            // Position and rotation both follow the curve at t / animateTime; with animateTime 3
            // and t = 1.5, the curve is sampled at 0.5.
            headset.transform.position = Vector3.Lerp(initPos, endTransform.position, curve.Evaluate( t / animateTime));
            headset.transform.rotation = Quaternion.Slerp(initRot, endTransform.rotation, curve.Evaluate(t / animateTime));
            t += Time.deltaTime;
            yield return null;
        }

        headset.GetComponent<Collider>().enabled = true;

        while (!headset.GetComponent<ObjectBase>().isGrabbed)
        {
            yield return null;
        }

        // Physics and the headset's activation start only once the player grabs it.
        headset.GetComponent<Rigidbody>().isKinematic = false;
        headset.isActivated = true;
        yield return null;
    }
}
