using UnityEngine;

/// <summary>
/// Awake fetches the VVRConsumer from this object, so the attribute guarantees it exists before
/// GetComponent runs.
/// </summary>
[RequireComponent(typeof(VVRConsumer))]
public class ObjectVacuum : ObjectBase {

	public GameObject sphereHolder; // The sphere that gets scaled based on the amount of mass.
	public VVRConsumer vacConsumer; // Consumer that this source sends mass to.
	private AudioSource vacuumSound; // Source for calming vacuum audio.
	private float blowForce;
	private float targetVolume;
	private bool firstGrab = true;
	public bool suckOnly;
	public ParticleSystem particleIn;
	public ParticleSystem particleOut;

	// Use this for initialization
	protected override void Awake () {
		base.Awake(); // Call BaseObject's Awake.
		vacuumSound = GetComponent<AudioSource>(); // Locally gets the AudioSource.
		vacConsumer = gameObject.GetComponent<VVRConsumer>();
	}
	
	// Called when player activates vacuum.
	public override void GrabInitialize () {
		base.GrabInitialize(); // Calls ObjectBase's grabInit.
		// Play sound.
		if(vacuumSound)
			vacuumSound.Play();
		Manipulator.instance.currentManipulatorMode = Manipulator.manipulatorMode.vacuum; // Set manipulator to vacuumMode.
		vacConsumer._nearFoodTrigger.enabled = true; // Enables Vacuum's trigger.
	}
	
	public override void GrabRelease () {
		base.GrabRelease(); /// Calls ObjectBase's grabRelease.
		// Stop transfer and sound.
		vacConsumer.StopTransfer();
		if(vacuumSound)
			vacuumSound.Stop();
		Manipulator.instance.currentManipulatorMode = Manipulator.manipulatorMode.grab; // Sets manipulator back to grab mode.
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Alpha1)) {
			vacConsumer.fill += 100;
			print("+100");
		}

		if (Input.GetKeyDown(KeyCode.Alpha2)) {
			vacConsumer.fill -= 100;
			print("-100");
		}

		// Turn the vacuum on and off based off the player's touchpad.
		if(GvrController.ClickButtonDown && this == EagerMaster.instance.leashGrabbed && !firstGrab) {
			// Touches in the upper half of the touchpad (y above 0.5), or any touch when suckOnly
			// is set, give -1, which means inhale. Everything else gives +1, which means exhale.
			blowForce = EagerTouch.touchPos.y > 0.5f || suckOnly? -1f : 1f;
			VacuumParticles();
			targetVolume = 1f;
			// Negative Touch means Inhale. Positive means Exhale.
			if(blowForce > 0)
				vacConsumer.StartTransfer(false, true);
			else
				vacConsumer.StartTransfer(true, true);
		} else if(GvrController.ClickButtonUp && this == EagerMaster.instance.leashGrabbed) {
			firstGrab = false;
			vacConsumer.StopTransfer();
			targetVolume = 0;
			particleOut.Stop();
			particleIn.Stop();
		}
		// targetVolume is set to one when the touchpad is pressed and to zero on release, so this lerp
		// fades the volume in and out. A factor of 5 per second closes about 8% of the gap per frame at 60 fps.
		vacuumSound.volume = Mathf.Lerp(vacuumSound.volume, targetVolume, 5 * Time.deltaTime); // Fades sound in and out depending on volume.
	}

	void VacuumParticles(){
		// Turns particles ON/OFF depending on the Negative Touch state.
		if(blowForce < 0) {
			if(!particleIn.isPlaying)
				particleIn.Play();
			particleOut.Stop();
		} else {
			if(!particleOut.isPlaying)
				particleOut.Play();
			particleIn.Stop();
		}
	}
}
