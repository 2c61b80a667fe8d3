/*
 * Makes the sun a grabbable object for the sunset job. It counts grabs, raises onBecomeGrabbed,
 * takes the sun out of orbit, and raises the pointer's vertical touchpad sensitivity to 20 while
 * the sun is held. On release the previous sensitivity and the beam width are restored.
 */
using UnityEngine;

public class ObjectSun : ObjectBase {
	private SunsetBehavior mSunsetBehavior;
	public Transform rightEdge;
	public Transform middle;

	private float storedTouchSensitivity;
	/// <summary>
	/// Incremented only while the sun is grabbable, so grabs while ungrabbable do not count toward
	/// the job's first-grab check.
	/// </summary>
	private int timesGrabbed = 0;

	// Use this for initialization
	protected override void Awake () {
		base.Awake ();

		mSunsetBehavior = GetComponent<SunsetBehavior> ();
	}

	public override void GrabInitialize () {
		isGrabbed = true;
		if (!ungrabbable) {
			++timesGrabbed;
		}
		if (onBecomeGrabbed != null) {
			onBecomeGrabbed.Invoke ();
		}

		storedTouchSensitivity = Manipulator.instance.touchPadSensitivityY;
		Manipulator.instance.touchPadSensitivityY = 20f;

		mSunsetBehavior.SetIsInOrbit (false);
	}

	public override void GrabUpdate() {
		base.GrabUpdate ();

		// The beam's end width grows with log2 of the hit distance. At 8 units it is 0.03 × 3 =
		// 0.09.
		Manipulator.instance.GetComponent<LineRenderer>().SetWidth(0.0125f, 0.03f * Mathf.Log(Manipulator.instance.hitPointDistance, 2));
	}

	public override void GrabRelease() {
		isGrabbed = false;
		Manipulator.instance.touchPadSensitivityY = storedTouchSensitivity;

		Manipulator.instance.GetComponent<LineRenderer>().SetWidth(0.0125f, 0.0125f);
	}

	public SunsetBehavior GetSunsetBehavior() {
		return mSunsetBehavior;
	}

	public int GetTimesGrabbed() {
		return timesGrabbed;
	}
}
