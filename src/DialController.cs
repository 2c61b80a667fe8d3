using UnityEngine;

/// <summary>
/// Snaps a hinge to evenly spaced settings: a spring pulls toward the nearest setting, then a
/// FixedJoint locks it once close enough, until enough torque breaks that joint.
/// </summary>
public class DialController : MonoBehaviour {

	HingeJoint hj;
	JointSpring spring;

	public int numSettings = 3;          // The number of standard settings the dial can lay to
	public float angleIncrement = 45;    // The number of degrees between settings
	int currentSetting;                  // This is the current "locked" setting of the dial (0 being the first setting)
	int lastSetting;                     // The most recent "locked" setting that the dial has been set to 

	FixedJoint fj;						// This FixedJoint is used to lock the dial at "lock" settings preventing it from being manipulated

	public float breakTorque = 30f;      // The torque resulting from physical force that causes the joint to break

	float forceScale;					// This is used for scaling all force values. (Player size is used as the scalar)
	float springStrength = 60f;          // This is the default strength of the spring (in the absence of other influences)
	float springLockStrength = 2000;   // The much higher spring strength used when the dial is locked

	// Use this for initialization
	void Start () {
		//------------- Getting components _and_ Applying valuse from class parameter variables to components ---------------------
		hj = GetComponent<HingeJoint> ();                            // Get the HingeJoint component from this object
		spring = hj.spring;                                          // Get a reference to the hingeJoint's spring
		JointLimits limits = hj.limits;                              // Create a new JointLimits and set it equal to the hingeJoint's current JointLimits
		// Settings start at angle 0, so 3 settings at 45 degrees give a range of 0 to 90.
		limits.max = (numSettings - 1) * angleIncrement;             // Set the limits max value to the multiple of (the number of settings -1) and the angle increment per setting 
		hj.limits = limits;                                          // Set the hingeJoint's limits equal to our modified limits
		//----------------------------------------------------------------------------------------------------------------------

		//------- Applying scale _and_ Applying scale to non-parameter variables (this came after all of the calculations that only depend on parameter variables (variables marked public above))
		forceScale = .11037586f * transform.parent.localScale.x; 
		// Strength, lock strength and break torque all scale with the parent's x scale, so a
		// larger dial needs proportionally more force.
		springStrength *= forceScale; 
		springLockStrength *= forceScale; 
		breakTorque *= forceScale; 
		//------
		spring.damper = 0.1f * springStrength;
		hj.spring = spring; // Reset the hingeJoint's spring to our modified spring
	}

	void Update () {
		// A setting changes only once the angle passes the halfway point to its neighbour, e.g.
		// from setting 1 at 45 degrees the dial moves on past 67.5 or back below 22.5.
		if (hj.angle > currentSetting * angleIncrement + angleIncrement / 2 && currentSetting + 1 < numSettings) {			// If dial goes past second threshold between currentSetting and nextSetting (and that nextSetting exists)
			spring.targetPosition = currentSetting * angleIncrement + angleIncrement;   																// Set the spring to apply force towards next position
			spring.spring = springStrength;											// Set spring strength equal to springStrength
			hj.spring = spring;														// reset hinge joint's spring to our modified version
			// Only one step per frame; a fast spin past several settings catches up over later
			// frames.
			currentSetting++;														// Increment currentSetting
		}else if (hj.angle < currentSetting * angleIncrement - angleIncrement / 2 && currentSetting > 0) {				// If dial goes past the first threshold (behind this setting) and this setting is not the first setting
			spring.targetPosition = currentSetting * angleIncrement - angleIncrement; 																	// spring force is applied towards previous setting
			spring.spring = springStrength;											// Set spring strength equal to springStrength
			hj.spring = spring;														// reset hinge joint's spring to our modified version
			currentSetting--;														// decrement currentSetting
		}
		// Runs every frame, so the lock is retried as soon as the dial settles.
		SnapToSetting ();
	}

	/// <summary>
	/// The FixedJoint is the only joint that gets a break torque, so this normally fires when the
	/// player forces a locked dial; dropping to base strength lets it turn freely again.
	/// </summary>
	void OnJointBreak(float breakForce) {
		Debug.Log("A joint has just been broken!, force: " + breakForce);
		spring.spring = springStrength;
		hj.spring = spring;
	}

	void SnapToSetting() {
		// Within 1 degree the spring stiffens to lock strength to pull the dial in; outside that,
		// or while still locked, it falls back to base strength.
		if (!gameObject.GetComponent<FixedJoint> () && hj.angle < currentSetting * angleIncrement + 1 && hj.angle > currentSetting * angleIncrement - 1) {					// If there is no fixed joint component on this object and the hinge is currently at a setting within 1 degree of the current setting
			if (spring.spring != springLockStrength) {
				spring.spring = springLockStrength;
				hj.spring = spring;
			}
			// The FixedJoint is added only within 0.1 degree, so the dial is frozen at its setting
			// rather than wherever it happened to be.
			if (hj.angle < currentSetting * angleIncrement + .1f && hj.angle > currentSetting * angleIncrement - .1f) {									// If the hinge is within .1 degree of the current setting
				gameObject.AddComponent<FixedJoint> ();																										// Add a fixed joint to this object
				// Clearing angular velocity stops leftover spin from snapping the new joint
				// straight away.
				gameObject.GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
				gameObject.GetComponent<FixedJoint> ().breakTorque = breakTorque;																			// Set the breakTorque of this fixedJoint to breakTorque
			}
		}else if (spring.spring == springLockStrength) {
			spring.spring = springStrength;
			hj.spring = spring;
		}
	}
}
