/*
 * Animates a key through two coroutine sequences that share one thread slot. A call made while a
 * sequence runs is ignored. One sequence glides the key onto the elevator dock and then enables
 * its animator. The other plays the unlock animation, fades music out while the open clip plays,
 * and then swings the locked safe open with the key parented to it. The animator stays disabled
 * from Start until one of these sequences needs it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class ElevatorKey : MonoBehaviour {
    public Transform elevatorDock;
    public Transform keyHole;
    public Transform keyWaitPos;
    Animator keyAnimator;
    public string animatorTrigger = "Unlock";
    public AnimationClip unlockClip;
    public AudioSource angelicMusic;
    public GameObject dockedGlowCard;
    SafeCoroutine animationThread;
    // Use this for initialization
    void Start () {
        keyAnimator = GetComponent<Animator>();
        keyAnimator.enabled = false;
	}
	
	void OnEnable () {
		
	}
	
	public void animateToElevator()
    {
        if(animationThread == null || !animationThread.IsRunning)
        {
            animationThread = GlobalCoroutineContainer.AddThread(animateToElevatorThread(), this);
        }
    }

    IEnumerator animateToElevatorThread()
    {
        transform.SetParent(elevatorDock, true);

        // Each frame covers a deltaTime fraction of the remaining gap, so motion slows as it nears
        // the dock. It stops within 0.1 units (squared 0.01) and 0.01 degrees.
        while (Vector3.SqrMagnitude(transform.position - elevatorDock.position) > 0.01f || Quaternion.Angle(transform.rotation, elevatorDock.rotation) > .01f) {
            transform.position = Vector3.Lerp(transform.position, elevatorDock.position, 1.0f * Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, elevatorDock.rotation, 1.0f * Time.deltaTime);
            yield return null;
        }
        keyAnimator.enabled = true;
        yield return null;
    }

    public void animateUnlock(GameObject lockedSafe)
    {
        if(animationThread == null || !animationThread.IsRunning)
        {
            animationThread = GlobalCoroutineContainer.AddThread(animateUnlockThread(lockedSafe), this);
        }
    }

    IEnumerator animateUnlockThread(GameObject lockedSafe)
    {
        if (!keyAnimator.enabled)
        {
            keyAnimator.enabled = true;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        keyAnimator.SetTrigger(animatorTrigger);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

		// Layer 0 must have a current clip. Music fades each frame while the clip named
		// ElevatorKeyOpen plays, capped at 0.99.
		while(keyAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "ElevatorKeyOpen")
        {
            angelicMusic.volume = Mathf.Clamp(Mathf.Lerp(angelicMusic.volume, 0f, 1.2f * Time.deltaTime), 0f, 0.99f);
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
        keyAnimator.enabled = false;

        float lerpCount = 0f;
        float lerpTime = 1.0f;
        Quaternion startRot = lockedSafe.transform.localRotation;
        // Parenting the key to the safe makes it swing with the door.
        transform.parent = lockedSafe.transform;
        while (lerpCount < lerpTime)
        {
            lerpCount += Time.deltaTime;

            float lerp = lerpCount / lerpTime;
            // A smoothstep curve, 3t² - 2t³: t of 0.25 gives about 0.156 and t of 0.5 gives 0.5.
            lerp = Mathf.Clamp01(lerp * lerp * (3f - 2 * lerp));

            // The rotation is set absolutely, from 0 to -180 degrees about local y, whatever the
            // safe's starting rotation.
            lockedSafe.transform.localRotation = Quaternion.Euler(0f, lerp * -180f, 0f);
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
    }


}
