/*
 * Holds a headset at its starting local pose until it is first grabbed, then returns it there once
 * it has stayed more than regrabDistance away for regrabTime seconds. The return coroutine makes
 * the rigidbody kinematic, eases the pose back and clears hasBeenGrabbed, after which Update pins
 * the pose again. A deactivated headset is reactivated after reSpawnTime seconds.
 */
using UnityEngine;
using Edelweiss.Coroutine;
using System.Collections;

public class WranglerFlamingos : MonoBehaviour {

    /// <summary>
    /// A squared threshold compared against squared distances; a regrabDistance of 0.5 gives 0.25.
    /// </summary>
    private float sqrRegrab;
    public float regrabDistance = .5f;
    private Transform hTransform;
    public GameObject headsetGO;
    private Rigidbody headsetRB;
    private bool hasBeenGrabbed;
    public float regrabTime = 3.0f;
    public float regrabSpeed = 3f;
    private Vector3 initialHPos;
    private Quaternion initialHRot;
    private bool cachedIsKinematic;
    /// <summary>
    /// Update refreshes this each frame while hasBeenGrabbed is true, and the loop in animateBack
    /// also relies on it.
    /// </summary>
    private float sqrDist;
    private float timer;
    private SafeCoroutine animateBackRoutine;

    private float reSpawnTimer;
    public float reSpawnTime = 6;

    // Use this for initialization
    void Start()
    {
        headsetRB = headsetGO.GetComponent<Rigidbody>();
        sqrRegrab = regrabDistance * regrabDistance;
        CalibrateDesiredPoint();
    }

    /// <summary>
    /// Re-captures the rest pose from the headset's current local position and rotation.
    /// </summary>
    public void CalibrateDesiredPoint()
    {
        hTransform = headsetGO.transform;
        initialHPos = hTransform.localPosition;
        initialHRot = hTransform.localRotation;
    }

    // Update is called once per frame
    void Update()
    {
        if (EagerMaster.instance.leashGrabbed != null)
        {
            if (headsetGO == EagerMaster.instance.leashGrabbed.gameObject)
            {
                hasBeenGrabbed = true;
            }
        }

        if (hasBeenGrabbed)
        {
            sqrDist = Vector3.SqrMagnitude(initialHPos - hTransform.localPosition);
            if (sqrDist > sqrRegrab)
            {
                // The timer only advances while the headset is out of range and not held.
                if (EagerMaster.instance.leashGrabbed == null || !(headsetGO == EagerMaster.instance.leashGrabbed.gameObject))
                {
                    timer += Time.deltaTime;
                    if (timer > regrabTime)
                    {
                        timer = 0;

                        // Any return already running is stopped before a new one starts.
                        if (animateBackRoutine != null && animateBackRoutine.IsRunning)
                        {
                            animateBackRoutine.Stop();
                        }

                        animateBackRoutine = GlobalCoroutineContainer.AddThread(animateBack(), this);
                    }
                }

            }
        }
        else
        {
            // Until its first grab, the headset snaps back to its rest pose every frame.
            hTransform.localPosition = initialHPos;
            hTransform.localRotation = initialHRot;
        }


        if (!headsetGO.activeSelf)
        {
            reSpawnTimer += Time.deltaTime;
            if (reSpawnTimer > reSpawnTime)
            {
                reSpawnTimer = 0;


                headsetGO.SetActive(true);
            }
        }
    }

    IEnumerator animateBack()
    {
        cachedIsKinematic = headsetRB.isKinematic;
        headsetRB.isKinematic = true;


        // Ends when the headset is within about 0.032 units (0.001 squared) or when the player
        // grabs it again.
        while (sqrDist > .001f && (EagerMaster.instance.leashGrabbed == null || !(headsetGO == EagerMaster.instance.leashGrabbed.gameObject)))
        {
            // Each frame closes a deltaTime * regrabSpeed share of the gap; at 60 fps with a speed
            // of 3, that is about 5 percent.
            hTransform.localPosition = Vector3.Lerp(hTransform.localPosition, initialHPos, Time.deltaTime * regrabSpeed);
            hTransform.localRotation = Quaternion.Lerp(hTransform.localRotation, initialHRot, Time.deltaTime * regrabSpeed);
            yield return null;
        }


        animateBackRoutine = null;
        headsetRB.isKinematic = cachedIsKinematic;
        hasBeenGrabbed = false;
    }
}
