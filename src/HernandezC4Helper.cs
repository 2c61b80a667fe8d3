/*
 * Runs a helper character through a scripted visit using one-shot proximity triggers. Each frame,
 * Update decides whether the body may move, then manageStateLogic tests every trigger against the
 * helper's position. A fired trigger starts a dialogue or grab coroutine, sets the office
 * curtains, switches the body's path or calls the arrival callback. HeadToHernandez must be called
 * to arm the door, arrival and looping triggers, and ForcePostHernandezPath disarms them all. The
 * flags addressingPlayer and dismissedFromHernandez, together with the arrival trigger's fired
 * state, decide when the body holds still.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Behaviour class called "HernandezC4Helper"
public class HernandezC4Helper : MonoBehaviour
{
	[SerializeField] HernandezTweakablesScriptableObject tweakables;

	[SerializeField] OfficeCurtainController officeCurtains;
	[SerializeField] float curtainOpenness = 0.35f;

	[System.Serializable]
	public class C4Trigger
	{
		public bool fired { get; private set; }
		public Transform transform;
		public bool armed = true;
		public float radius = 0.5f;
		public bool CheckTrigger(Vector3 testPos)
		{
			if(armed && !fired)
			{
				if(Vector3.Distance(testPos, transform.position) < radius)
				{
					fired = true;
					return true;
				}
			}
			return false;
		}
	}
	
	[SerializeField] C4Trigger addressPlayerTrigger;
	[SerializeField] C4Trigger grabSupplementTrigger;
	[SerializeField] C4Trigger openDoorEntranceTrigger;
	[SerializeField] C4Trigger reachedHernandezTrigger;
	[SerializeField] C4Trigger openDoorExitTrigger;
	[SerializeField] C4Trigger closeDoorExitTrigger;
	[SerializeField] C4Trigger postHernandezLoopingTrigger;

	[SerializeField] public VVRDialogueSource mDialogueSource;
	[SerializeField] Transform[] walkToPlayerPath;
	[SerializeField] Transform[] walkToHernandezPath;
	[SerializeField] Transform[] postPlayerWarningPath;
	[SerializeField] Transform[] postHernandezLoopingPath;

	[SerializeField] ObjectBase supplementObject;
	[SerializeField] FixedJoint grabHand;

	[SerializeField] HernandezHelperEyes mEyes;
	HernandezHelperBody mBody;

	bool addressingPlayer = false;
	bool moveTohernandez = false;
	bool dismissedFromHernandez = false;
	bool hernandezIsDead = false;

	/// <summary>
	/// Stored by HeadToHernandez and invoked when reachedHernandezTrigger fires. That trigger fires
	/// only once, so the callback runs at most once.
	/// </summary>
	VVR_Hernandez.C4ArrivesCallback hernandezArrivalCallback = null;

	void OnDrawGizmos()
	{
		DrawTrigger(grabSupplementTrigger);
		DrawTrigger(openDoorEntranceTrigger);
		DrawTrigger(reachedHernandezTrigger);
		DrawTrigger(openDoorExitTrigger);
		DrawTrigger(closeDoorExitTrigger);
		DrawTrigger(addressPlayerTrigger);
		DrawTrigger(postHernandezLoopingTrigger);

		if(mBody == null)
		{
			mBody = GetComponent<HernandezHelperBody>();
		}

		if(walkToPlayerPath != null)
		{
			HernandezHelperBody.DrawPath(walkToPlayerPath, false, mBody);
		}
		if(postPlayerWarningPath != null)
		{
			HernandezHelperBody.DrawPath(postPlayerWarningPath, true, mBody);
		}
		if(walkToHernandezPath != null)
		{
			HernandezHelperBody.DrawPath(walkToHernandezPath, false, mBody);
		}
		if(postHernandezLoopingPath != null)
		{
			HernandezHelperBody.DrawPath(postHernandezLoopingPath, mBody, null);
		}
	}

	public void DrawTrigger(C4Trigger trigger)
	{
		if(trigger.transform != null)
		{
			// Orange marks a trigger that has fired and green one that has not.
			Gizmos.color = trigger.fired ? new Color(0.8f, 0.4f, 0.2f) : new Color(0.4f, 0.8f, 0.2f);
			Gizmos.DrawWireSphere(trigger.transform.position, trigger.radius);
		}
	}

	void Awake ()
	{
		mBody = GetComponent<HernandezHelperBody>();
	}
	
	void Start ()
	{
		// Append camera transform to the 'walkToPlayerPath' array.
		addressPlayerTrigger.transform = Camera.main.transform;
		// The walk path ends at the camera itself, so the helper heads straight for the player.
		List<Transform> tC4Path = walkToPlayerPath.ToList();
		tC4Path.Add(Camera.main.transform);
		walkToPlayerPath = tC4Path.ToArray();
		
		if(addressPlayerTrigger.armed)
		{
			// The walk to the player does not loop. If the trigger was disarmed in the inspector,
			// the body keeps its own path.
			mBody.OverridePath(walkToPlayerPath, false);
		}
	}

	public void HeadToHernandez(VVR_Hernandez.C4ArrivesCallback callback)
	{
		moveTohernandez = true;
		hernandezArrivalCallback = callback;
		// Disarming here stops a late proximity to the player from restarting the warning dialogue
		// mid-trip.
		addressPlayerTrigger.armed = false;

		mBody.OverridePath(walkToHernandezPath, false);
		
		openDoorEntranceTrigger.armed = true;
		reachedHernandezTrigger.armed = true;
		openDoorExitTrigger.armed = true;
		closeDoorExitTrigger.armed = true;
		postHernandezLoopingTrigger.armed = true;
	}

	public void DismissFromHernandez()
	{
		dismissedFromHernandez = true;
	}

	public void ForcePostHernandezPath()
	{
		// Setting the default as well means a later RevertToDefaultPath on the body also returns
		// to the looping route.
		mBody.SetDefaultPath(postHernandezLoopingPath);
		mBody.OverridePath(postHernandezLoopingPath, true);

		addressPlayerTrigger.armed = false;
		openDoorEntranceTrigger.armed = false;
		reachedHernandezTrigger.armed = false;
		openDoorExitTrigger.armed = false;
		closeDoorExitTrigger.armed = false;
		postHernandezLoopingTrigger.armed = false;
	}

	public void SetHernandezDeadState()
	{
		hernandezIsDead = true;
	}

	void Update()
	{
		// Hold still while addressing the player or while waiting at Hernandez.
		mBody.shouldMove = (!addressingPlayer && !(reachedHernandezTrigger.fired && !dismissedFromHernandez));

		// Handle trigger-driven states.
		manageStateLogic();
	}
	
	void manageStateLogic()
	{
		// The triggers are tested in this fixed order, so several can fire in the same frame. Any
		// curtain setting made later in the sequence overrides an earlier one.
		if(addressPlayerTrigger.CheckTrigger(transform.position))
		{
			// Address the player IF Hernandez IS alive.
			if(!hernandezIsDead)
			{
				GlobalCoroutineContainer.AddThread(addressPlayerWarning(), this);
			}
			// Address the player if Hernandez is NOT alive.
			else
			{
				GlobalCoroutineContainer.AddThread(addressPlayerHernandezDead(), this);
			}
		}
		if(grabSupplementTrigger.CheckTrigger(transform.position))
		{
			GlobalCoroutineContainer.AddThread(grabSequence(), this);
		}
		if(openDoorEntranceTrigger.CheckTrigger(transform.position))
		{
			officeCurtains.SetTargetCurtainOpenness(curtainOpenness);
		}
		if(openDoorExitTrigger.CheckTrigger(transform.position))
		{
			officeCurtains.SetTargetCurtainOpenness(curtainOpenness);
		}
		if(closeDoorExitTrigger.CheckTrigger(transform.position))
		{
			officeCurtains.SetTargetCurtainOpenness(0f);
		}
		// Arriving closes the curtains fully and clears moveTohernandez. The callback is tested
		// for null because HeadToHernandez may have been given none.
		if(reachedHernandezTrigger.CheckTrigger(transform.position))
		{
			officeCurtains.SetTargetCurtainOpenness(0f);
			moveTohernandez = false;

			if(hernandezArrivalCallback != null)
			{
				hernandezArrivalCallback();
			}
		}
		if(postHernandezLoopingTrigger.CheckTrigger(transform.position))
		{
			mBody.SetDefaultPath(postHernandezLoopingPath);
			mBody.OverridePath(postHernandezLoopingPath, true);

			// grabHand is the FixedJoint component, so destroying it releases the supplement from
			// the helper's hand.
			Destroy(grabHand);
		}
	}

	IEnumerator grabSequence()
	{
		Vector3 posVel = Vector3.zero;
		Transform originalParent = supplementObject.transform.parent;
		supplementObject.transform.parent = grabHand.transform;
		supplementObject.rb.isKinematic = true;
		// 0.0025 is 0.05 squared, so the loop ends once the object is within about 0.05 units of
		// the hand's origin.
		while(supplementObject.transform.localPosition.sqrMagnitude > 0.0025000002f)
		{
			// The object is parented to the hand and kinematic, so SmoothDamp over about 0.2 s
			// pulls it in without physics pushing back.
			supplementObject.transform.localPosition = Vector3.SmoothDamp(supplementObject.transform.localPosition, Vector3.zero, ref posVel, 0.2f);
			supplementObject.transform.localRotation = Quaternion.Slerp(supplementObject.transform.localRotation, Quaternion.identity, Time.deltaTime * 4);
			yield return null;
		}
		// Once in place, the object returns to its old parent with physics on. From then on the
		// joint, with both anchors at zero, holds it at the hand.
		supplementObject.transform.parent = originalParent;
		supplementObject.rb.isKinematic = false;

		grabHand.autoConfigureConnectedAnchor = false;
		grabHand.connectedBody = supplementObject.rb;
		grabHand.connectedAnchor = Vector3.zero;
		grabHand.anchor = Vector3.zero;
	}

	IEnumerator addressPlayerWarning()
	{
		// Setting this flag makes Update stop the body for the whole warning.
		addressingPlayer = true;
		mBody.SetLookAtTarget(Camera.main.transform);
		mDialogueSource.PlayClip(tweakables.helperDialogue.mobileHelperWarning);

		mEyes.EnableBlink(false);
		mEyes.SetOverrideEye("!", "!");
		mBody.AddBobForce(Vector3.up * 75);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.1f, this);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.7f, this);
		mEyes.ReleaseOverrideEye();
		mBody.AddBobForce(Vector3.down * 25);
		// The timed steps add up to 0.1 + 0.7 + 1.1 + 1.3 = 3.2 s of eye and bob beats, then the
		// coroutine waits for the clip to end.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.1f, this);
		mEyes.SetOverrideEye("O", "O");
		mBody.AddBobForce(Vector3.up * 25);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.3f, this);
		mEyes.SetOverrideEye("X", "X");
		mBody.AddBobForce(Vector3.down * 25);

		while(mDialogueSource.isPlaying)
		{
			yield return null;
		}
		mEyes.ReleaseOverrideEye();
		mEyes.EnableBlink(true);
		// Blinking was disabled during the expressions. ForceBlink zeroes the timer so the eyes
		// blink right away on resuming.
		mEyes.ForceBlink();

		mBody.SetLookAtTarget(null);
		addressingPlayer = false;

		// The after-warning route loops but is not made the default.
		mBody.OverridePath(postPlayerWarningPath, true);
	}

	IEnumerator addressPlayerHernandezDead()
	{
		addressingPlayer = true;
		mBody.SetLookAtTarget(Camera.main.transform);
		mDialogueSource.PlayClip(tweakables.helperDialogue.hernandezIsDeadGreeting);
		mEyes.ReleaseOverrideEye();

		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.7f, this);
		mEyes.SetOverrideEye(".", ".");
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.2f, this);
		mEyes.ReleaseOverrideEye();
		// These waits total 0.7 + 1.2 + 1.78 + 1.72 + 2.5 = 7.9 s of timed expressions before
		// waiting out the clip.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.78f, this);
		mEyes.SetOverrideEye("^", "^");
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.72f, this);
		mEyes.ReleaseOverrideEye();
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);
		mEyes.SetOverrideEye("<=", "<=");

		while(mDialogueSource.isPlaying)
		{
			yield return null;
		}
		mEyes.ReleaseOverrideEye();
		mBody.SetLookAtTarget(null);
		addressingPlayer = false;

		// Here the looping route is also made the default, unlike after the warning.
		mBody.OverridePath(postHernandezLoopingPath, true);
		mBody.SetDefaultPath(postHernandezLoopingPath);
	}
}
