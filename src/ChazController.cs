using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;

///<summary>
///Class outlining how the Chaz creatures behave and look, along with some methods for 
///moving them and changing their look.
///</summary>
public class ChazController : MonoBehaviour {
	///<summary>
	///The body of the creature.
	///</summary>
	public GameObject head;
	///<summary>
	///The glow around the creature's eye, hidden while powered down.
	///</summary>
	public GameObject eyeGlowGO;
	private Rigidbody headRB;

	///<summary>
	///The root positioning controller of the creature's stepping.
	///</summary>
	public RootPositioner rootPositioner;
	private Transform rootPositionerTransform;
	private Transform headTransform;
	private Vector3 initialOffset;
	private float initialHeight;
	private SpringJoint chazSpring;

	///<summary>
	///Where the creature's steps syncs its up vector to. Should be at the bottom 
	///of the creature.
	///</summary>
	public float groundLevel;
	private Vector3 initialLeftOffset;
	private Vector3 initialRightOffset;
	private ConfigurableJoint storageJoint;

	///<summary>
	///Sound source for the creature's voice.
	///</summary>
	public VVRDialogueSource chazSpeak;
	///<summary>
	///Left hip of the creature.
	///</summary>
	public HingeJoint leftHip;
	///<summary>
	///Right hip of the creature.
	///</summary>
	public HingeJoint rightHip;
	///<summary>
	///The creature eye's transform controller.
	///</summary>
	public Transform chazEye;
	///<summary>
	///The creature pupil's transform controller.
	///</summary>
	public Transform chazPupil;
	///<summary>
	///The center of the creature's eye.
	///</summary>
	public Transform eyeCenter;
	///<summary>
	///Mouth transform of the creature.
	///</summary>
	public Transform mouth;
	///<summary>
	///Particle effect that shows up when the creature eats something.
	///</summary>
	public GameObject particleIn;
	///<summary>
	///The default color (emotion) of the creature's eyes.
	///</summary>
	public Color eyeDefault;
	///<summary>
	///The thinking color (emotion) of the creature's eyes.
	///</summary>
	public Color eyeThinking;
	///<summary>
	///The angry color (emotion) of the creature's eyes.
	///</summary>
	public Color eyeAngry;
	///<summary>
	///The happy color (emotion) of the creature's eyes.
	///</summary>
	public Color eyeHappy;
	///<summary>
	///The deactivated color (emotion) of the creature's eyes.
	///</summary>
	public Color eyeDeactivated;
	///<summary>
	///The material controlling the creature's eye color.
	///</summary>
	public Material eyeColorMat;
	///<summary>
	///The material controlling the color of the halo around the creature's eye.
	///</summary>
	public Material glowColorMat;
	///<summary>
	///Spins the creature's camera while powering down and up.
	///</summary>
	public RotateObject chazCameraRotate;
	///<summary>
	///An enumeration of all the "emotions" a Chaz movement/state can accompany.
	/// These include:
	/// - Default: Regular Chaz eye color (white).
	/// - Thinking: Different than default. Similar movements may include looking
	///			at an objective, or drastically changing course.
	/// - Angry: Chaz interrupted or too many bad trends in a row.
	/// - Happy: Positive events, such as finding a new object.
	/// - Deactivated: Chaz is offline/asleep/etc.
	///</summary>
	[HideInInspector]
	public enum eyeColor {
		Default,
		Thinking,
		Angry,
		Happy,
		Deactivated
	}
	///<summary>
	///An enumeration of all the modes Chaz will change his stepping algorithm to.
	///- leftLegGrab			the creature has its left leg grabbed.
	///- rightLegGrab		the creature has its right leg grabbed.
	///- headGrab				the creature has its root positioner grabbed.
	///- standing				the creature is standing still and straightening its feet.
	///- walking				the creature is walking.
	///- waving					the player is waving to the creature				[NOT IN USE]
	///- knockedOut			the creature has been knocked out						[NOT IN USE]
	///- standingUp			the creature is standing up from being knocked out. [NOT IN USE]
	///</summary>
	public enum chazMode {
		leftLegGrab,
		rightLegGrab,
		headGrab,
		standing,
		walking,
		waving,
		knockedOut,
		standingUp,
	}
	///<summary>
	///The mode the creature is currently in, which decides how it steps.
	///</summary>
	private chazMode currentChazMode = chazMode.standing;
	///<summary>
	///Master rigidbodies of the creature.
	///</summary>
	[HideInInspector]
	public Rigidbody[] chazRBs;
	///<summary>
	///Curve to determine the height of the step underneath the creature as it passes through.
	///</summary>
	[SerializeField]
	[CurveRange(0, 1, 0, 1)]
	private AnimationCurve stepCurve;

	private float initialAngularDrag;
	private float initialSpring;
	private float initialDamper;
	private float initialDrag;

	/// <summary>
	/// The speed that the creature steps. The lower the number, the faster.
	/// </summary>
	public float stepSpeed = 0.05f;
	/// <summary>
	/// The distance the creature will step past its head.
	/// </summary>
	public float stepPastHeadDist = 0.1f;
	//only step with intervals
	private bool canStep = true;
	/// <summary>
	/// Boid creator.
	/// </summary>
	public BoidController spawnBoids;

	//lazer stuff
	[Space]
	[Header("LAZERS")]
	/// <summary>
	///The prefab for the powdered ash of whatever object the lazer vaporized
	/// </summary>
	public GameObject lazerAshPrefab;
	/// <summary>
	///The line
	/// </summary>
	public LineRenderer lazerLine;
	/// <summary>
	///The dot
	/// </summary>
	public GameObject lazerEnd;
	/// <summary>
	///The game object that holds the lazer line and dot
	/// </summary>
	public GameObject lazerGO;
	/// <summary>
	///The color of the lazer, though it's purely decorative
	/// </summary>
	public Color lazerColor;


	
	/// <summary>
	/// Sound when left leg moves.
	/// </summary>
	[Header("SFX")]
	[Space]
	public AudioEvent leftStepSFX;
	/// <summary>
	/// Sound when right leg moves.
	/// </summary>
	public AudioEvent rightStepSFX;
	/// <summary>
	/// Sound when body bends
	/// </summary>
	public AudioEvent bodyStepSFX;
	/// <summary>
	///Pitching is connected to the speed the creature is moving.
	/// </summary>
	public AudioLoop servoLoop;
	/// <summary>
	///The squared distance between body and feet needed before the creature steps.
	/// </summary>
	public float stepThreshold = 1.0f;
	/// <summary>
	/// The maximum that the audio can be pitched by.
	/// </summary>
	[Space]
	[Header("Servo Values")]
	public float pitchMax = 1.5f;
	/// <summary>
	///The randomness of the pitching.
	/// </summary>
	[Range(0, 1)]
	public float pitchRandomAmount = 1f;
	/// <summary>
	/// How fast the creature pitches randomly.
	/// </summary>
	public float pitchRandomSpeed = 3f;
	/// <summary>
	/// Shift speed of pitching.
	/// </summary>
	public float pitchShiftSpeed = 10f;
    public AudioEvent openSound;
    public AudioEvent closeSound;

	///<summary>
	///The steps of straightening up necessary
	///</summary>
	private int straightenUpSteps = 999;
	///<summary>
	///The timer that, once reached, allows stepping to resume and straightening (otherwise, the straighening is paused to give room for the player to alter it)
	///</summary>
	private float stepTimerThreshold = 0.1f;

	void Start() {
		//start off the servo hum
		servoLoop.Play();
		//find the chaz mind (spring)
		chazSpring = head.GetComponent<SpringJoint>();
		headRB = head.GetComponent<Rigidbody>();
		headTransform = head.transform;
		rootPositionerTransform = rootPositioner.transform;
		storageJoint = head.GetComponent<ConfigurableJoint>();
		//remember the offset and height
		initialOffset = transform.position - rootPositionerTransform.position;
		//save chaz's rigidbodies
		chazRBs = GetComponentsInChildren<Rigidbody>();
		// The standing height is used by WalkTo to keep the walk target at body height.
		initialHeight = headTransform.position.y;
		//remember the spring and drag values
		initialDrag = headRB.drag;
		initialAngularDrag = headRB.angularDrag;
		initialSpring = chazSpring.spring;
		initialDamper = chazSpring.damper;

		initialLeftOffset = rootPositioner.pos1.position - headTransform.position;
		initialRightOffset = rootPositioner.pos2.position - headTransform.position;
		initialPupilScale = chazPupil.transform.localScale.x;

		// PowerDown also fades the eye to the deactivated colour and starts spinning the camera,
		// so the default colours are set only when starting powered up.
		if (!poweredUp) {
			PowerDown();
		} else {
			eyeColorMat.SetColor("_Color", eyeDefault);
			// The glow is the eye colour darkened by 0.3 per channel. Color does not clamp, so
			// channels below 0.3 go negative.
			glowColorMat.SetColor("_Color", new Vector4(eyeDefault.r - 0.3f, eyeDefault.g - 0.3f, eyeDefault.b - 0.3f, 1.0f));
		}

		// The default look targets the main camera with no duration, so it holds until another
		// look replaces it. Start needs a camera tagged MainCamera.
		defaultEyeLook = new ChazLook();
		defaultEyeLook.color = eyeDefault;
		defaultEyeLook.target = Camera.main.transform;
		defaultEyeLook.duration = 0;
		defaultEyeLook.pupilScalar = 1.0f;
		currentEyeLook = defaultEyeLook;
        rootPositionerRB = rootPositioner.GetComponent<Rigidbody>();
	}
	///<summary>
	///Sets the mode Chaz is currently under, changing his stepping algorithm among other things.
	///</summary>
	public void SetChazMode(chazMode newMode) {
		// Repeating the current mode does nothing, so calling this every frame does not reset the
		// step timer threshold. walking and the other unhandled modes only record the mode.
		if (newMode != currentChazMode) {
			switch (newMode) {
				case (chazMode.headGrab):
					straighteningActive = false;
					steppingActive = true;
					stepTimerThreshold = 0.1f;
					break;
				case (chazMode.leftLegGrab):
					straighteningActive = false;
					steppingActive = true;
					// A grabbed leg waits 0.2 s between steps instead of 0.1, which gives the
					// player room to pose it.
					stepTimerThreshold = 0.2f;
					break;
				case (chazMode.rightLegGrab):
					straighteningActive = false;
					steppingActive = true;
					stepTimerThreshold = 0.2f;
					break;
				case (chazMode.standing):
					straighteningActive = true;
					steppingActive = true;
					stepTimerThreshold = 0.1f;
					break;
				case (chazMode.walking):
					break;
				default:
					break;
			}
			currentChazMode = newMode;
		}
	}
	///<summary>
	/// Sets the spring of Chaz's head to its default.
	/// </summary>
	public void ResetSpring() {
		chazSpring.spring = initialSpring;
		chazSpring.damper = initialDamper;
	}
	///<summary>
	/// Makes the creature limp by lowering the head spring, making the velocity of the head result in a limp body.
	/// Mostly used for when the player is holding the body of the creature. Lowers spring by percentageInitial.
	/// </summary>
	public void GoLimpSpring(float percentageInitial = 0) {
		// The factor scales both spring and damper. The default of 0 leaves the head with no
		// spring at all, and 0.65 keeps 65%.
		chazSpring.spring = initialSpring * percentageInitial;
		chazSpring.damper = initialDamper * percentageInitial;
	}
	///<summary>
	/// Makes the creature limp by setting the drag (both regular and angular) to 0.
	/// Mostly used for when the player is holding the body of the creature.
	/// </summary>
	public void GoLimpDrag() {
		Rigidbody tempRB;
		for (int i = 0; i < chazRBs.Length; i++) {
			tempRB = chazRBs[i];
			// Entries can be destroyed after Start collected them, so null ones are skipped.
			if (tempRB != null) {
				tempRB.drag = 0;
				// Angular drag is set to 0.03 rather than 0, which keeps a little rotational
				// damping while limp.
				tempRB.angularDrag = 0.03f;
			}
		}

	}
	///<summary>
	/// Restores Chaz's drag to its default.
	/// </summary>
	public void ResetDrag() {
		Rigidbody tempRB;
		for (int i = 0; i < chazRBs.Length; i++) {
			tempRB = chazRBs[i];
			if (tempRB != null) {
				tempRB.drag = initialDrag;
				tempRB.angularDrag = initialAngularDrag;
			}
		}
	}

	//whether the creature's storage is presenting an object
	public bool isPresenting;
	//the object the storage is CURRENTLY presenting
	private GameObject objectToPresent;
	///<summary>
	///Opens the storage unit and presents the object to the player. Player can then grab the object,
	///and the storage will close upon dropping of the object.
	///</summary>
	public void PresentObject(GameObject newObject) {
		objectToPresent = newObject;
		isPresenting = true;
		// Any earlier presentation or closing is stopped first, so only one routine drives the
		// storage anchor at a time.
		if (presentRoutine != null && presentRoutine.IsRunning) {
			presentRoutine.Stop();
		}
		if (closeStorageRoutine != null && closeStorageRoutine.IsRunning) {
			closeStorageRoutine.Stop();
		}
		presentRoutine = GlobalCoroutineContainer.AddThread(PresentObjectUpdate(), this);
	}

	public void PresentBoid() {
		// With no boids to present, the storage is left as it is.
		if (spawnBoids == null || spawnBoids.boidList.Count < 1) {
			return;
		}
		//cancel current presenting
		if (presentRoutine != null && presentRoutine.IsRunning) {
			presentRoutine.Stop();
			isPresenting = false;
		}
		if (closeStorageRoutine != null && closeStorageRoutine.IsRunning) {
			closeStorageRoutine.Stop();
		}
		presentRoutine = GlobalCoroutineContainer.AddThread(PresentObjectUpdate(true), this);
	}
	//the routine used for presenting an object
	private SafeCoroutine presentRoutine;
	//the routine used for closing the storage
	private SafeCoroutine closeStorageRoutine;

	//the object Chaz is eating
	private GameObject objectToGrab;
	public void GrabObject(GameObject newObject, bool destroy = false) {
		Debug.Log("Chaz is grabbing an object");
		if (newObject == null ||
				!newObject.activeInHierarchy ||
				newObject.GetComponent<Rigidbody>() == null ||
				newObject.GetComponent<Collider>() == null ||
				objectJoint != null && objectJoint.connectedBody.gameObject == newObject) {
			return;
		}
		objectToGrab = newObject;

		//cancel current presenting
		if (presentRoutine != null && presentRoutine.IsRunning) {
			presentRoutine.Stop();
		}
		// A running grab is never restarted. objectToGrab is still overwritten above, so the
		// running grab moves on to the newer object for the parts it has not reached yet.
		if (grabRoutine != null && grabRoutine.IsRunning) {
			return;
		}
		if (closeStorageRoutine != null && closeStorageRoutine.IsRunning) {
			closeStorageRoutine.Stop();
		}
		grabRoutine = GlobalCoroutineContainer.AddThread(GrabObjectUpdate(destroy), this);
	}
	//the routine used for eating an object
	private SafeCoroutine grabRoutine;

	///<summary>
	///The game object targeted by the lazer.
	///</summary>
	private GameObject lazeredObject;
	///<summary>
	///Lases the grabbed object with a red line, then vaporizes the object into ash.
	///Don't let chaz lase your objects!!!
	///</summary>
	public void LazerObject(GameObject targetObject,bool destroy = false) {
		//dont lase if asleep
		if (!poweredUp) {
			return;
		}
		lazeredObject = targetObject;
		//lase
		if (lazerRoutine != null && lazerRoutine.IsRunning) {
			lazerRoutine.Stop();
		}
		lazerRoutine = GlobalCoroutineContainer.AddThread(LazerUpdate(destroy), this);
	}
	//used just for lazering
	private SafeCoroutine lazerRoutine;
	//timer of the lazer sequence
	private float lazerT;
	//the ash left behind by the lazer
	private GameObject lazerAsh;
	//joint holding the object in the creature's mouth
	private FixedJoint objectJoint;
	private Rigidbody rootPositionerRB;

	///<summary>
	///Sequence of lazering: the eye looks angrily at the object, then the lazer line is drawn from the eye
	///to the object, the object is swapped for a pile of ash, and the line follows the ash before disappearing.
	///</summary>
	private IEnumerator LazerUpdate(bool destroy) {
		//eyecute
		EyeLookAt(lazeredObject.transform, 1, eyeAngry, 0.3f, true);
		lazerT = 0;
		//make the lazer appear
		while (lazerT < 0.3f) {
			lazerT += Time.deltaTime;
			yield return null;
		}
		lazerGO.SetActive(true);
		lazerT = 0;
		//fade the lazer dot and draw the line
		while (lazerT < 0.25f) {
			// The line and dot follow the target every frame for 0.25 s in case it moves.
			lazerEnd.transform.position = lazeredObject.transform.position;
			lazerLine.SetPosition(0, eyeCenter.position);
			lazerLine.SetPosition(1, lazeredObject.transform.position);
			lazerT += Time.deltaTime;
			yield return null;
		}
		//hide the lazered object, show ash
		lazerAsh = Instantiate(lazerAshPrefab, lazeredObject.transform.position, lazeredObject.transform.rotation);
		// Ash is parented to the active scene root so it belongs to that scene and not to the
		// creature.
		lazerAsh.transform.parent = EagerScenes.instance.activeScene.transform;
		lazerAsh.name = "LazerAshPile";
		lazerAsh.SetActive(true);
		// The target is only deactivated, not destroyed. The destroy flag is not used here.
		lazeredObject.SetActive(false);
		lazerT = 0;
		//put the line back to the ash
		while (lazerT < 0.25f) {
			lazerLine.SetPosition(0, eyeCenter.position);
			lazerLine.SetPosition(1, lazerAsh.transform.position);
			lazerT += Time.deltaTime;
			yield return null;
		}
		//gone
		lazerGO.SetActive(false);
		lazerRoutine = null;
	}

	private bool SetupObject(bool boid = false) {
		if (boid) {
			objectToPresent = null;
			for (int i = 0; i < spawnBoids.boidList.Count; i++) {
				// Takes the first inactive boid from the list. If all are active, nothing is
				// presented.
				if (!spawnBoids.boidList[i].gameObject.activeSelf) {
					objectToPresent = spawnBoids.boidList[i].gameObject;
					break;
				}
			}
			if (objectToPresent == null) {
				return false;
			}
			objectToPresent.transform.rotation = Quaternion.LookRotation(mouth.forward, mouth.up);
		} else {
			//pleasee do not change this line of code
			objectToPresent.transform.rotation = Quaternion.LookRotation(-mouth.forward, mouth.up);
		}
		// The object sits 0.3 below the mouth along its up axis. GrabObjectUpdate pulls objects to
		// the same spot.
		objectToPresent.transform.position = mouth.position + mouth.up * -0.3f;
		// The collider stays off while the hatch opens, so the object does not push against the
		// closing parts. It is turned back on when the hatch reaches 0.4.
		objectToPresent.GetComponent<Collider>().enabled = false;
		objectToPresent.SetActive(true);
		// Adds a new joint each time. Callers destroy the previous one first through DestroyJoint.
		objectJoint = mouth.gameObject.AddComponent<FixedJoint>();
		objectJoint.connectedBody = objectToPresent.GetComponent<Rigidbody>();
		return true;
	}

	/// <summary>
	/// Grab the object.
	/// </summary>
	/// <param name="destroy">True if you want chaz to keep the object and destroy it. False if you want hes to give it to the player.</param>
	private IEnumerator GrabObjectUpdate(bool destroy) {
		if (objectJoint != null) {
			objectJoint.connectedBody.GetComponent<Collider>().enabled = false;
		}

		//open storage
		closeSound.Play();
		// The hatch anchor closes at 1 unit per second and snaps to 0.2 once it reaches 0.21, so
		// the loop always ends. It opens at 0.8 per second and snaps to 0.4 at 0.39. Every storage
		// routine uses the same bounds.
		while (storageJoint.connectedAnchor.y > .21) {
			storageJoint.connectedAnchor -= new Vector3(0, Time.deltaTime * 1.0f, 0);

			if (storageJoint.connectedAnchor.y <= .21f) {
				storageJoint.connectedAnchor = new Vector3(0, .2f, 0);
			}
			yield return null;
		}
		// Closing removes whatever the mouth was holding and deactivates it before the new object
		// is brought in.
		DestroyJoint();
		openSound.Play();
		while (storageJoint.connectedAnchor.y < .39f) {
			storageJoint.connectedAnchor += new Vector3(0, Time.deltaTime * 0.8f, 0);

			if (storageJoint.connectedAnchor.y >= .39f) {
				storageJoint.connectedAnchor = new Vector3(0, .4f, 0);
			}
			yield return null;
		}

		/*
		* Get Object
		*/

		Vector3 goal = mouth.position + mouth.up * -0.3f;
		Vector3 toGoal = goal - objectToGrab.transform.position;

		Vector3 initialPosition = objectToGrab.transform.position;
		Quaternion initialRotation = objectToGrab.transform.rotation;

		// Pull-in time is 0.15 s per unit of distance, held between 0.2 and 3 s. An object 4 units
		// away takes 0.6 s.
		float animationDuration = Mathf.Clamp(toGoal.magnitude * 0.15f, .2f, 3);
		float timer = 0;
		float lerp = 0;


		objectToGrab.GetComponent<Collider>().enabled = false;
		particleIn.SetActive(true);
		while (lerp < 1.0f) {
			yield return null;
			// The goal is recomputed each frame because the mouth moves while the body steps.
			goal = mouth.position + mouth.up * -0.3f;

			// If the player is holding the object, they drop it so the hand does not fight the
			// pull.
			if (objectToGrab.GetComponentInChildren<ObjectBase>() == EagerMaster.instance.leashGrabbed) {
				Manipulator.instance.Drop(true);
			}

			timer += Time.deltaTime;
			lerp = Mathf.Clamp(timer / animationDuration, 0, 1);
			objectToGrab.transform.position = Vector3.Lerp(initialPosition, goal, lerp);
			objectToGrab.transform.rotation = Quaternion.Lerp(initialRotation, Quaternion.LookRotation(-mouth.forward, mouth.up), lerp);
		}

		objectJoint = mouth.gameObject.AddComponent<FixedJoint>();
		objectJoint.connectedBody = objectToGrab.GetComponent<Rigidbody>();
		objectToGrab.GetComponent<Collider>().enabled = true;
		particleIn.SetActive(false);

		if (!destroy) {
			if (objectJoint != null) {
				// An infinite break force keeps the object in place until the player takes hold.
				// After that the force is 20, so pulling breaks the joint.
				objectJoint.breakForce = Mathf.Infinity;
			}
			//now wait for player to pick up link
			while (EagerMaster.instance.leashGrabbed == null || (EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed.gameObject != objectToGrab)) {
				isPresenting = true;
				yield return null;
			}
			isPresenting = false;
			if (objectJoint != null) {
				objectJoint.breakForce = 20;
			}
		} else {
			//close storage
			while (storageJoint.connectedAnchor.y > .21) {
				storageJoint.connectedAnchor -= new Vector3(0, Time.deltaTime * 1.0f, 0);

				if (storageJoint.connectedAnchor.y <= .21f) {
					storageJoint.connectedAnchor = new Vector3(0, .2f, 0);
				}
				yield return null;
			}
			DestroyJoint();
			objectToGrab.SetActive(false);
		}
	}

	public void DestroyJoint() {
		if (objectJoint != null) {
			// Destroying the joint also deactivates the object it held.
			objectJoint.connectedBody.gameObject.SetActive(false);
			Destroy(objectJoint);
			objectJoint = null;
		}
	}
	///<summary>
	/// Enumerator to coroutine. Sequence: storage closes up on the body, checks if object exists and stops this coroutine if not, opens storage, and wait for player to pick up the object.
	/// </summary>
	private IEnumerator PresentObjectUpdate(bool boid = false) {
		if (boid) {
			//wait for this coroutine to finish, we still want it to finish if we have a boid setup
			if (grabRoutine != null) {
				while (grabRoutine.IsRunning) {
					yield return null;
				}
			}
		}
		//Close legs into body
		if (objectJoint != null) {
			objectJoint.connectedBody.GetComponent<Collider>().enabled = false;
		}

		// The close sound only plays if the hatch is noticeably open, above 0.22.
		if (storageJoint.connectedAnchor.y > .22) {
			closeSound.Play();
		}

		while (storageJoint.connectedAnchor.y > .21) {
			storageJoint.connectedAnchor -= new Vector3(0, Time.deltaTime * 1.0f, 0);

			if (storageJoint.connectedAnchor.y <= .21f) {
				storageJoint.connectedAnchor = new Vector3(0, .2f, 0);
			}
			yield return null;
		}

		DestroyJoint();

		if (!SetupObject(boid)) {
			yield break;
		}

		openSound.Play();
		//Open legs out of body
		while (storageJoint.connectedAnchor.y < .39f) {
			storageJoint.connectedAnchor += new Vector3(0, Time.deltaTime * 0.8f, 0);

			if (storageJoint.connectedAnchor.y >= .39f) {
				storageJoint.connectedAnchor = new Vector3(0, .4f, 0);
				objectToPresent.GetComponent<Collider>().enabled = true;
			}
			yield return null;
		}

		if (boid) {
			objectToPresent.GetComponent<ObjectBoid>().Power = true;

			yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);
			// A break force of 0 lets the boid break away on the next physics step, one second
			// after it powers on.
			objectJoint.breakForce = 0;
		} else {
			//Wait for player to pick up the object, presenting takes precedence over grabbing if both are running
			while (EagerMaster.instance.leashGrabbed == null || (EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed.gameObject != objectToPresent)) {
				// The break force stays infinite until the player grabs this object, then drops to
				// 20 so the object can be pulled free.
				objectJoint.breakForce = Mathf.Infinity;
				yield return null;
			}
			objectJoint.breakForce = 20;
		}
		//Done presenting
		objectToPresent = null;
		isPresenting = false;
	}

	/// <summary>
	/// When Chaz dies and storage needs to close/Boids spawning.
	/// </summary>
	public void CloseStorage(float delay = 0) {
		if (presentRoutine != null && presentRoutine.IsRunning) {
			presentRoutine.Stop();
		}
		if (closeStorageRoutine != null && closeStorageRoutine.IsRunning) {
			closeStorageRoutine.Stop();
		}
		closeStorageRoutine = GlobalCoroutineContainer.AddThread(closeStorageUpdate(delay), this);
	}
	private IEnumerator closeStorageUpdate(float delay) {
		// The delay is counted in frames with deltaTime, so it pauses with time scale 0.
		while (delay > 0) {
			delay -= Time.deltaTime;
			yield return null;
		}
		if (objectJoint != null) {
			objectJoint.connectedBody.GetComponent<Collider>().enabled = false;
		}
		closeSound.Play();


		while (storageJoint.connectedAnchor.y > .21) {
			storageJoint.connectedAnchor -= new Vector3(0, Time.deltaTime * 1.0f, 0);

			if (storageJoint.connectedAnchor.y <= .21f) {
				storageJoint.connectedAnchor = new Vector3(0, .2f, 0);
			}
			yield return null;
		}
		DestroyJoint();
	}

	/// <summary>
	/// When the player presses the correct button at the hub!
	/// </summary>
	public void ReStraighten() {
		// Setting the count to 0 lets Update run up to 3 more straightening steps.
		straightenUpSteps = 0;
	}
	//routine reference for straightening up Chaz
	private SafeCoroutine straightRoutine;
	//which foot takes the next straightening step. true == right
	private bool rightFootsTurn;
	//the end position of the step
	private Vector3 endPos;
	//the vector from the ground to the creature's head
	private Vector3 flatHead;
	//the vector from the ground to the target
	private Vector3 flatTarget;
	//the vector from the ground to each of the creature's feet
	private Vector3 flatLeft, flatRight, flatRootPositioner;
	//the length of the most recent interpolation step
	private float stepLength;
	//lerp of the step animation
	private float stepLerp;
	//the starting position of the step;
	private Vector3 startPos;
	//the rigidbody of the foot furthest from the head
	private Rigidbody furthestFootRB;
	//whether the creature's feet are active and stepping
	private bool fixedActive;
	//whether the creature is walking towards a target
	private bool walking;
	//pitch and volume variables of the audio
	private float currentVolume,
				 targetVolume,
				 currentPitch,
				 targetPitch;
	//target of the creature's walking towards it
	private Vector3 walkingTarget;
	//how high the creature will step forward
	public float stepHeight = .05f;
	//temporary spot of step height depending on whether Chaz is standing up or walking
	private float workingStepHeight;
	//eye animation properties
	private ChazLook defaultEyeLook,
					 currentEyeLook;
	///<summary>
	///Whether Chaz is powered up
	///</summary>
	public bool poweredUp = true;

	private bool steppingActive = true;
	private bool straighteningActive = true;
	//temporary variables for vectors
	private Vector3 w, e, groundPoint;
	//the target to aim towards
	private Vector3 toTarget,
					toTargetConstrained;
	//The projected point of the pupil
	private Vector3 projectedPoint;
	//2d position of the pupil
	private Vector2 pupilCoordinates = new Vector2(0, 0);
	//Vector From Eye To Front Facing Direction
	private Vector3 pupilToTarget;
	//Front facing position, pupil to target projected onto the front facing direction
	private Vector3 pupilPoint;
	private float testAngle;
	//eye rotation/pupil delation behavior
	//whether Chaz's eyes are animating currently
	private bool eyeAnimating = true;
	//hip joint spring values
	private JointSpring hipSpring;
	//1 if the eye target is in front of the hips, -1 if behind
	private float frontBack = 1;
	//List of looks/emotions waiting to be shown
	private List<ChazLook> chazLookQueue = new List<ChazLook>();
	private float finalStrideLength;
	///<summary>
	///The length of time to wait while standing still to resume straightening.
	///</summary>
	private float straightenUpPause = 0;
	///<summary>
	///Time spent in the current step.
	///</summary>
	private float t = 0;
	///<summary>
	///Timer AFTER steps are thrown that resets the straightening algorithm.
	///</summary>
	private float stepTimer = 0;
	private float upT, downT;
	//time spent in the current look
	private float chazLookTimer;
	//initial scale of the pupil
	private float initialPupilScale = 1;

	/// <summary>
	/// Point touching the ground directly underneath the input point (input - normal).
	/// </summary>
	private Vector3 PointOnGround(Vector3 point) {
		w = point - groundOrigin;
		e = Vector3.Project(w, groundUp);
		groundPoint = point - e;
		return groundPoint;
	}
	void Update() {
		//lerp the pitch and volume towards their target level
		currentVolume = Mathf.Lerp(currentVolume, targetVolume, 10 * Time.deltaTime);
		currentPitch = Mathf.Lerp(currentPitch, targetPitch, pitchShiftSpeed * Time.deltaTime);
		servoLoop.SetSourceVolume(currentVolume);
		servoLoop.SetSourcePitch(currentPitch);
		//update the creature's eye
		UpdateEye();

		//Step timers
		flatRootPositioner = PointOnGround(rootPositionerTransform.position);
		flatHead = PointOnGround(headTransform.position);

		//checking distance between the root positioner and head
		//StepThreshold is the minimum distance needed for chaz to start thinking about stepping.
		stepTimer += Time.deltaTime;
		// stepThreshold is compared against the squared distance, so a threshold of 1.0 means a 1
		// m horizontal gap and 0.25 means 0.5 m.
		if ((flatRootPositioner - flatHead).sqrMagnitude > stepThreshold && canStep && steppingActive && stepTimer > stepTimerThreshold) {
			//straightening cancelled if feet are lifting
			if (straightRoutine != null && straightRoutine.IsRunning) {
				// A real step takes priority over straightening. The straightening routine is
				// stopped and cleared so the else branch can start a new one later.
				straightRoutine.Stop();
				straightRoutine = null;
			}
			GlobalCoroutineContainer.AddThread(Stepping(), this);
			//otherwise, check for a certain pause, and then compare distance to potential target feet
		} else if (straightenUpSteps < 3 && straightRoutine == null && stepTimer > stepTimerThreshold && straighteningActive) {
			straightenUpPause += Time.deltaTime;
			if (straightenUpPause > 0.35f) {
				straightRoutine = GlobalCoroutineContainer.AddThread(Straightening(), this);
			}
		}
	}
	public void UpdateEye() {
		if (poweredUp) {
			//eye rotation and pupil dilation behavior
			toTarget = (currentEyeLook.target.position - chazEye.position).normalized;
			//constrain angle of Chaz eye to be relative to head
			toTargetConstrained = toTarget - Vector3.Project(toTarget, chazEye.up);
			testAngle = Quaternion.Angle(Quaternion.LookRotation(toTargetConstrained), Quaternion.LookRotation(chazEye.forward));
			// These two angles form a hysteresis band: the eye starts turning past 35 degrees and
			// stops below 6. Between them it keeps its current state, which stops it jittering
			// around one angle.
			if (testAngle > 35) {
				eyeAnimating = true;
			}
			if (testAngle < 6) {
				eyeAnimating = false;
			}

			if (eyeAnimating) {
				chazEye.rotation = Quaternion.Lerp(chazEye.rotation, Quaternion.LookRotation(toTargetConstrained), 9 * Time.deltaTime);
				Vector3 newEulerAngles = chazEye.localEulerAngles;
				// Zeroing local x and z after the slerp keeps the eye turning only around its
				// local y.
				newEulerAngles.x = 0; newEulerAngles.z = 0;
				chazEye.localEulerAngles = newEulerAngles;
				//audio controls
				targetPitch = Mathf.Lerp(pitchMax, pitchMax * Mathf.PerlinNoise(Time.time * pitchRandomSpeed, 0), pitchRandomAmount);
				targetVolume = 1.0f;
			}
			//calculate pupil delation
			pupilToTarget = (currentEyeLook.target.position - eyeCenter.position).normalized;
			pupilPoint = eyeCenter.position + pupilToTarget;
			projectedPoint = chazEye.InverseTransformPoint(pupilPoint);
			// Pupil coordinates come from the unit direction to the target in the eye's local
			// space, so each lies roughly in -1..1 (scaled by the eye transform). They are
			// smoothed at a rate of 10 per second.
			pupilCoordinates = Vector2.Lerp(pupilCoordinates, new Vector2(projectedPoint.x, projectedPoint.y), 10 * Time.deltaTime);
			if (Vector3.Dot(-leftHip.transform.forward, pupilToTarget) > 0) {
				frontBack = 1;
			} else {
				frontBack = -1;
			}
			UpdatePupil(pupilCoordinates);
			hipSpring = leftHip.spring;
			// The hips tilt with the pupil's height, mirrored when the target is behind. A y of
			// 0.2 in front gives 0.2 * -75 - 5 = -20 degrees. Both hips share the same spring.
			hipSpring.targetPosition = pupilCoordinates.y * -75 * frontBack - 5;
			leftHip.spring = hipSpring;
			rightHip.spring = hipSpring;
		}
	}
	/// <summary>
	/// Turns and raises the pupil according to its 2d position.
	/// </summary>
	private void UpdatePupil(Vector2 pupilPos) {
		// A pupil x of 1 turns the pupil 26 degrees, and a y of 1 raises it 0.08.
		chazPupil.localEulerAngles = new Vector3(0, 26 * pupilPos.x, 0);
		chazPupil.localPosition = new Vector3(0, 0.08f * pupilPos.y, 0);
	}
	/// <summary>
	/// Starts pitching-down process. If pitch is true, will pitch down the creature's voice.
	/// </summary>
	/// <param name="pitch">If true, pitch Chaz's voice down.</param>
	/// <param name="offlineDuration">0 = go to sleep forever
	/// >0 = wait this many seconds before powering back upS</param>
	public void PowerDown(bool pitch = false, float offlineDuration = 0) {
		if (pDownRoutine != null && pDownRoutine.IsRunning) {
			pDownRoutine.Stop();
		}
		pDownRoutine = GlobalCoroutineContainer.AddThread(PowerDownRoutine(offlineDuration), this);
		if (pitch && chazSpeak != null) {
			chazSpeak.PitchDownPause(1f);
		}
	}
	private SafeCoroutine pDownRoutine;

	private IEnumerator PowerDownRoutine(float offlineDuration) {
		// Calls the overload with duration 1, so the deactivated colour and a 0.3 pupil scale go
		// on the look queue.
		EyeLookAt(rootPositioner.transform, 1, eyeColor.Deactivated, true);
		GoLimpSpring(0.65f);
		downT = 0;
		while (downT < 0.5f) {
			downT += Time.deltaTime;
			// The camera spin slows linearly from 2000 to 0 over 0.5 s. At 0.25 s it is 1000.
			chazCameraRotate.rotation = new Vector3(0, (1 - downT / 0.5f) * 2000, 0);
			yield return null;
		}
		chazCameraRotate.rotation = new Vector3(0, 0, 0);
		eyeGlowGO.SetActive(false);
		// poweredUp turns false only after the half-second animation, so the eye keeps tracking
		// until then.
		poweredUp = false;
		// A positive duration powers back up after that many seconds. 0 stays down until PowerUp
		// is called.
		if (offlineDuration > 0) {
			if (pUpRoutine != null && pUpRoutine.IsRunning) {
				pUpRoutine.Stop();
			}
			pUpRoutine = GlobalCoroutineContainer.AddThread(PowerUpRoutine(offlineDuration), this);
		}

		pDownRoutine = null;
	}
	///<summary>
	/// Starts powering up after the delay. If pitch is true, will pitch the creature's voice back up.
	///</summary>
	public void PowerUp(bool pitch = false, float delay = 0) {
		if (pUpRoutine != null && pUpRoutine.IsRunning) {
			pUpRoutine.Stop();
		}
		pUpRoutine = GlobalCoroutineContainer.AddThread(PowerUpRoutine(delay), this);
		if (pitch && chazSpeak != null) {
			chazSpeak.PitchUpUnpause(1f);
		}
	}
	private IEnumerator PowerUpRoutine(float delay) {
		upT = 0;
		while (upT < delay) {
			upT += Time.deltaTime;
			yield return null;
		}

		// The spin is set to 2000 and left there. Nothing here winds it down after powering up.
		chazCameraRotate.rotation = new Vector3(0, 2000, 0);
		eyeGlowGO.SetActive(true);
		ResetDrag();
		ResetSpring();
		poweredUp = true;
		pUpRoutine = null;
	}
	private SafeCoroutine pUpRoutine;
	/// <summary>
	/// Walks Chaz towards the specified position.
	/// </summary>
	/// <param name="target">Target position.</param>
	/// <param name="distance">Distance to walk from the body towards the target.</param>
	public void WalkTowards(Vector3 target, float distance) {
		WalkTo(headRB.position + distance * (target - headRB.position).normalized);
	}
	/// <summary>
	/// Walks Chaz towards the target, keeping his standing height.
	/// </summary>
	/// <param name="target">Target position.</param>
	public void WalkTo(Vector3 target) {
		// Only x and z are taken from the target. Height is fixed at the standing height measured
		// in Start, so walking force never pushes up or down toward a raised target.
		walkingTarget = new Vector3(target.x, initialHeight, target.z);
		walking = true;
	}

	///<summary>
	/// Returns whether Chaz is walking or not.
	///</summary>
	public bool GetWalking() {
		return walking;
	}

	/// <summary>
	/// Stops Chaz from walking.
	/// </summary>
	public void StopWalking() {
		walking = false;
	}
	/// <summary>
	/// Causes Chaz to look at the object with certain emotions.
	/// </summary>
	public void EyeLookAt(Transform target, bool immediately) {
		EyeLookAt(target, 0.0f, eyeDefault, 1.0f, immediately);
	}

	/// <summary>
	/// Causes Chaz to look at the object right away with his default emotion.
	/// </summary>
	public void EyeLookAt(Transform target) {
		EyeLookAt(target, 0.0f, eyeDefault, 1.0f, true);
	}

	/// <summary>
	/// Causes Chaz to look at the object with certain emotions.
	/// </summary>
	public void EyeLookAt(Transform target, float duration, eyeColor color, bool immediately = true) {
		Color newColor;
		switch (color) {
			case (eyeColor.Default):
				newColor = eyeDefault;
				emotionPupilScalar = 1;
				break;
			case (eyeColor.Thinking):
				newColor = eyeThinking;
				emotionPupilScalar = 1.2f;
				break;
			case (eyeColor.Angry):
				newColor = eyeAngry;
				emotionPupilScalar = 0.6f;
				break;
			case (eyeColor.Happy):
				newColor = eyeHappy;
				emotionPupilScalar = 1.30f;
				break;
			case (eyeColor.Deactivated):
				newColor = eyeDeactivated;
				emotionPupilScalar = 0.3f;
				break;
			default:
				newColor = eyeDefault;
				emotionPupilScalar = 1;
				break;
		}
		EyeLookAt(target, duration, newColor, emotionPupilScalar, immediately);
	}
	///<summary>
	///Causes Chaz to look at the object with a certain color indicator of his "emotion".
	///</summary>
	public void EyeLookAt(Transform target, float duration, Color color, float pupilScalar, bool immediately) {
		ChazLook newLook = new ChazLook();
		newLook.color = color;
		newLook.target = target;
		newLook.duration = duration;
		newLook.pupilScalar = pupilScalar;
		// A positive duration queues a temporary look. Zero or less replaces the default look, and
		// only takes effect now if immediately is true, otherwise at the end of the queue.
		if (duration > 0) {
			if (immediately) {
				if (lookRoutine != null && lookRoutine.IsRunning) {
					lookRoutine.Stop();
				}
				chazLookTimer = 0;
				chazLookQueue.Clear();
				chazLookQueue.Add(newLook);
				lookRoutine = GlobalCoroutineContainer.AddThread(LookQueueManager(), this);
				
			} else {
				chazLookQueue.Add(newLook);
				// lookRoutine is cleared when the queue finishes, so a null reference means the
				// manager has stopped and must restart.
				if (lookRoutine == null) {
					lookRoutine = GlobalCoroutineContainer.AddThread(LookQueueManager(), this);
				}
			}
		} else {
			defaultEyeLook = newLook;
			if (immediately) {
				if (lookRoutine != null && lookRoutine.IsRunning) {
					lookRoutine.Stop();
					lookRoutine = null;
				}
				chazLookTimer = 0;
				chazLookQueue.Clear();
				currentEyeLook = defaultEyeLook;
				eyeAnimating = true;
				if (eyeChangeRoutine != null && eyeChangeRoutine.IsRunning) {
					eyeChangeRoutine.Stop();
				}
				eyeChangeRoutine = GlobalCoroutineContainer.AddThread(EyeChangeAnimation(newLook.color, 0.2f, newLook.pupilScalar), this);
				
			}
		}
	}
	private SafeCoroutine lookRoutine;
	///<summary>
	/// Private method for working through the queue of eye animations while Chaz has it set to other than his default eye behaviors.
	///</summary>
	private IEnumerator LookQueueManager() {
		while (chazLookQueue.Count > 0) {
			currentEyeLook = chazLookQueue[0];
			eyeAnimating = true;
			if (eyeChangeRoutine != null && eyeChangeRoutine.IsRunning) {
				eyeChangeRoutine.Stop();
			}
			eyeChangeRoutine = GlobalCoroutineContainer.AddThread(EyeChangeAnimation(currentEyeLook.color, 0.2f, currentEyeLook.pupilScalar), this);
			float currentLookDuration = currentEyeLook.duration;
			chazLookQueue.RemoveAt(0);
			chazLookTimer = 0;
			// Look time does not advance while powered down, so a queued look lasts its full
			// duration once the creature is awake.
			while (chazLookTimer < currentLookDuration) {
				if (poweredUp) {
					chazLookTimer += Time.deltaTime;
				}
				yield return null;
			}
		}
		currentEyeLook = defaultEyeLook;
		eyeAnimating = true;
		if (eyeChangeRoutine != null && eyeChangeRoutine.IsRunning) {
			eyeChangeRoutine.Stop();
		}
		// This uses the default look's own pupil scale, because currentEyeLook was just set to it.
		eyeChangeRoutine = GlobalCoroutineContainer.AddThread(EyeChangeAnimation(defaultEyeLook.color, 0.2f, currentEyeLook.pupilScalar), this);

		lookRoutine = null;
	}
	private SafeCoroutine eyeChangeRoutine;
	///<summary>
	/// Private method for animating the change into creature's emotions.
	///</summary>
	private IEnumerator EyeChangeAnimation(Color newColor, float duration, float pupilScalar) {

		Color oldColor = eyeColorMat.color;
		float eyeLerp = 0;
		float eyeTimer = 0;
		Vector3 oldPupilScale = chazPupil.transform.localScale;
		Vector3 newPupilScale = new Vector3(initialPupilScale * pupilScalar, initialPupilScale * pupilScalar, 1);
		// duration must be above 0 or eyeLerp is infinite. Colours past the first frame lerp past
		// 1 only on the overshooting frame, since the loop exits once eyeLerp reaches 1.
		while (eyeLerp < 1) {
			eyeTimer += Time.deltaTime;
			eyeLerp = eyeTimer / duration;
			eyeColorMat.SetColor("_Color", Color.Lerp(oldColor, newColor, eyeLerp));
			// The glow fades from the eye's old colour, not the glow's own, to the new colour
			// darkened by 0.3.
			glowColorMat.SetColor("_Color", Color.Lerp(oldColor, new Vector4(newColor.r - 0.3f, newColor.g - 0.3f, newColor.b - 0.3f, 1.0f), eyeLerp));
			chazPupil.transform.localScale = Vector3.Lerp(oldPupilScale, newPupilScale, eyeLerp);
			yield return null;
		}
	}
	///<summary>
	/// Private method to Chaz's stepping algorithm.
	///</summary>
	private IEnumerator Stepping() {
		stepTimer = 0;
		// Any step resets the straightening counters, so the creature straightens its feet again
		// once it comes to rest.
		straightenUpSteps = 0;
		straightenUpPause = 0;
		// canStep stays false until this step finishes, so Update cannot start a second Stepping
		// coroutine. Stepping routines are not stored, so nothing else can stop one.
		canStep = false;
		flatLeft = PointOnGround(rootPositioner.pos1.position);
		flatRight = PointOnGround(rootPositioner.pos2.position);
		switch (currentChazMode) {
			case (chazMode.leftLegGrab):
				furthestFootRB = rootPositioner.pos2.GetComponent<Rigidbody>();
				// The grabbed left leg cannot move, so the right foot always steps here. It lands
				// at the head's ground point, pushed stepPastHeadDist further along its own line
				// of travel, then 0.2 to the head's right.
				endPos = flatHead + (Vector3.MoveTowards(flatRight, flatHead, stepPastHeadDist) - flatRight) + headTransform.right * .2f;
                rightFootsTurn = false;
				break;
			case (chazMode.rightLegGrab):
				furthestFootRB = rootPositioner.pos1.GetComponent<Rigidbody>();
				endPos = flatHead + (Vector3.MoveTowards(flatLeft, flatHead, stepPastHeadDist) - flatLeft) + headTransform.right * -.2f;
                rightFootsTurn = true;
				break;
			default:
				//for all other cases of Chaz stepping, use the normal distance throwing method
				if ((flatLeft - flatHead).sqrMagnitude > (flatRight - flatHead).sqrMagnitude) {
					furthestFootRB = rootPositioner.pos1.GetComponent<Rigidbody>();
					endPos = flatHead + (Vector3.MoveTowards(flatLeft, flatHead, stepPastHeadDist) - flatLeft) + headTransform.right * -.2f;
					rightFootsTurn = true;
				} else {
					furthestFootRB = rootPositioner.pos2.GetComponent<Rigidbody>();
					endPos = flatHead + (Vector3.MoveTowards(flatRight, flatHead, stepPastHeadDist) - flatRight) + headTransform.right * .2f;
					rightFootsTurn = false;
				}
				break;
		}
		stepLerp = 0;
		startPos = furthestFootRB.position;
		t = 0;
		stepLength = Vector3.Distance(startPos, endPos);

		// The loop stops at 0.99 rather than 1, so the last frame can leave the foot just short of
		// endPos.
		while (stepLerp < 0.99f) {
			//want stepping to be faster than the rotation
			t += Time.deltaTime;
			// Step duration grows with step length: with stepSpeed 0.05 and a 2 m step the foot
			// takes 0.05 * 2 + 0.07 = 0.17 s. The 0.07 floor keeps a zero-length step from
			// dividing by zero.
			stepLerp = (t) / (stepSpeed * stepLength + 0.07f);
			fixedActive = true;
			//more stringent step for normally
			workingStepHeight = stepHeight;
			yield return null;
		}
		fixedActive = false;
		canStep = true;
	}
	///<summary>
	/// Private method to Chaz's straightening algorithm.
	///</summary>
	private IEnumerator Straightening() {
		stepTimer = 0;
		straightenUpSteps++;
		//if feet turn is right, straighten the left foot (and vice versa)
		if (!rightFootsTurn) {
			furthestFootRB = rootPositioner.pos1.GetComponent<Rigidbody>();
			// Rest positions are the foot offsets captured in Start, added to the head's current
			// position. They are world-space offsets, so they do not turn with the head.
			endPos = headTransform.position + initialLeftOffset;
			rightFootsTurn = true;
		} else {
			furthestFootRB = rootPositioner.pos2.GetComponent<Rigidbody>();
			endPos = headTransform.position + initialRightOffset;
			rightFootsTurn = false;
		}
		stepLerp = 0;
		startPos = furthestFootRB.position;
		float stepT = 0;
		stepLength = Vector3.Distance(startPos, endPos);
		//If chaz has already straightened the leg due to a previous step, count it
		if (stepLength < 0.25f) {
			straightenUpSteps++;
		}
		while (stepLerp < 0.99f) {
			//want stepping to be faster than the rotation
			stepT += Time.deltaTime;
			// Straightening uses a longer floor (0.2 s) than a normal step, so a 1 m correction
			// with stepSpeed 0.05 takes 0.05 + 0.2 = 0.25 s.
			stepLerp = (stepT) / (stepSpeed * stepLength + 0.2f);
			fixedActive = true;
			//less stringent step for straightening up
			workingStepHeight = stepHeight * 0.3f;
			yield return null;
		}
		fixedActive = false;
		straightRoutine = null;
	}

	void FixedUpdate() {
		//If Chaz is stepping, raise the servo pitch and volume and move the stepping foot
		if (fixedActive && poweredUp) {
			targetPitch = Mathf.Lerp(pitchMax, pitchMax * Mathf.PerlinNoise(Time.time * pitchRandomSpeed, 0), pitchRandomAmount);
			targetVolume = 1.0f;
			// The foot moves along the straight line from startPos to endPos and is lifted along
			// groundUp by stepCurve. With stepHeight 0.05 and a curve value of 1 at mid-step, the
			// foot rises 0.05 above the line.
			furthestFootRB.MovePosition(Vector3.Lerp(startPos, endPos, stepLerp) + groundUp * workingStepHeight * stepCurve.Evaluate(stepLerp));
			//if the eye isn't moving either, quiet the servo down
		} else if (!eyeAnimating) {
			targetPitch = 0.0f;
			targetVolume = 0.5f;
		}
		//use the walking variable to determine whether Chaz is walking or not.
		if (walking && poweredUp) {
			// A constant force toward the target. It never stops at arrival, so StopWalking must
			// be called.
			headRB.AddForce((walkingTarget - headRB.position).normalized * walkingMoveForce);
		}
	}
	void OnDisable() {
		// Only the presenting case is cleaned up. A joint left from grabbing stays in place.
		if (isPresenting) {
			if (objectJoint != null) {
				Destroy(objectJoint);
				objectJoint = null;
				if (presentRoutine != null && presentRoutine.IsRunning) {
					presentRoutine.Stop();
					presentRoutine = null;
					objectToPresent = null;
					isPresenting = false;
				}
			}
		}
	}

	public Vector3 groundOrigin = Vector3.zero;
	public Vector3 groundUp = Vector3.up;
	public float walkingMoveForce = 60;
	//the scale of the pupil target towards the target
	private float emotionPupilScalar = 1;

	///<summary>
	///Where Chaz looks, with which color and pupil size, and for how long.
	///</summary>
	[System.Serializable]
	public class ChazLook {
		public Transform target;
		public Color color;
		public float duration = 0.2f;
		public float pupilScalar = 1f;
	}
}
