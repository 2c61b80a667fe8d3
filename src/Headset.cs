/*
 * Represents a grabbable headset linked to a scene by name. UpdateHeadset is a public method
 * rather than a Unity message. It starts the put-on sequence when the headset is held close,
 * tracks whether it has been moved away since removal, and turns it to face away from the camera
 * while it is grabbed nearby. Putting it on hands this object, its eye and its scene to
 * EagerHeadsetManager and disables this component; ResetHeadset restores it after removal.
 */
using UnityEngine;

public class Headset : MonoBehaviour {

	public const float rotationTriggerDistance = 2;
	public const float addHeadsetTriggerDistance = 1;

	[HideInInspector]
	public int sceneIndex;
	[HideInInspector]
    public string sceneName;
	[HideInInspector]
	public bool insideRotationTrigger;
	bool isAddingHeadset;
	bool wasGrabbed;
	Quaternion headsetRotation;
	[HideInInspector]
	public Rigidbody rb;
	[HideInInspector]
	public bool hasBeenUsed;
    public GameObject headsetEye;
	float headsetDistance;
	[HideInInspector]
	public float timeSinceRemoved = 99;
    public bool isActivated = true;
	[HideInInspector]
	public bool headsetHasBeenSafelyRemoved = true;
	public Vector3 spawnPos = Vector3.zero;
	float headsetDropMinTime = 0.5f;

    void Awake() {
        rb = GetComponent<Rigidbody>();
		// A non-zero spawnPos marks the headset as used; ResetPosition clears both.
		if(spawnPos != Vector3.zero) {
			hasBeenUsed = true;
		}
        
    }


    public void UpdateHeadset() {
        headsetDistance = Vector3.Distance(transform.position, EagerMaster.instance.mainCamera.transform.position);

        // insideRotationTrigger is set only while the headset is grabbed within 2 units, so in
        // practice it must be held within 1 unit of the camera, with its scene loaded and its
        // removal complete.
        if (headsetDistance < addHeadsetTriggerDistance && insideRotationTrigger && 
			!isAddingHeadset && EagerScenes.SceneIsLoaded(sceneName) && headsetHasBeenSafelyRemoved) {
			StartAddingHeadset();
		}
		timeSinceRemoved += Time.deltaTime;
		// Removal counts as safe beyond 1.2 units after 0.5 s, or within 0.5 units after 1.5 s.
		// The starting value of 99 keeps the drop check below from firing on a fresh headset.
		if ((headsetDistance > 1.2f && timeSinceRemoved > headsetDropMinTime) || (timeSinceRemoved > 1.5f && headsetDistance < 0.5f)) {
			headsetHasBeenSafelyRemoved = true;
		}

		// Clear from the manipulator if it's close enough to the player.
		if (!GvrController.ClickButton && timeSinceRemoved < headsetDropMinTime && 
			!headsetHasBeenSafelyRemoved)  {
			Manipulator.instance.Drop(true);
		}

		if (!isAddingHeadset) {
			UpdateHeadRotation();
		}
    }

	void UpdateHeadRotation() {

		// Turn while grabbed
		if (headsetDistance < rotationTriggerDistance && EagerMaster.instance.leashGrabbed != null && 
			EagerMaster.instance.leashGrabbed.gameObject == this.gameObject) {

            // On the first grabbed frame the lerp starts from the current rotation, so the headset
            // does not jump; after that it turns 5% per frame toward facing away from the camera.
            if (!insideRotationTrigger) {
                headsetRotation = transform.rotation;
            }
            wasGrabbed = true;
            rb.angularVelocity = Vector3.zero;
            headsetRotation = Quaternion.Lerp(headsetRotation, Quaternion.LookRotation(transform.position - Camera.main.transform.position), 0.05f);
            transform.rotation = headsetRotation;
            insideRotationTrigger = true;
        } else {
            wasGrabbed = false;
            insideRotationTrigger = false;
        }
    }

	public void StartAddingHeadset() { 	
		if (!isActivated) {
			return;
		}
		if (EagerHeadsetManager.instance.isAddingHeadset) {
			return;
		}
		// The collider and physics are turned off before the handover, so nothing disturbs the
		// manager's animation.
		GetComponent<Collider>().enabled = false;
        rb.isKinematic = true;
        SendToEagerHeadset();
		Manipulator.instance.Drop(true);
    }
	public void SendToEagerHeadset() {
		
		if (EagerHeadsetManager.instance.isAddingHeadset) {
			return;
		}
		// The manager's fields are set before AddHeadset is called, because AddHeadset reads
		// headset, headsetEye and sceneName. This component stays disabled until ResetHeadset
		// turns it back on.
		isAddingHeadset = true;
		EagerHeadsetManager.instance.headset = gameObject;
        if(headsetEye == null) {
            headsetEye = transform.GetChild(0).gameObject;
        }
        EagerHeadsetManager.instance.headsetEye = headsetEye;
		EagerHeadsetManager.instance.sceneName = sceneName;
		EagerHeadsetManager.instance.activeHeadset = this;
		EagerScenes.instance.activeHeadset = this;
		EagerMaster.instance.isSwitchingScenes = true;
        EagerHeadsetManager.instance.AddHeadset();

		// disable this until the object is handled
		this.enabled = false;
    }
	// Reset the boid to a working state if its been shot back.
	public void ResetHeadset() {
        transform.parent = EagerScenes.instance.activeScene.transform;
		gameObject.SetActive(true);
		this.enabled = true;
		isAddingHeadset = false;
		wasGrabbed = false;
		insideRotationTrigger = false;
		if (GetComponent<BoxCollider>()) {
			GetComponent<BoxCollider>().enabled = true;
		}

        if (rb != null) {
            rb.useGravity = true;
            rb.isKinematic = false;
        }

    }

    public void ResetPosition() {
        hasBeenUsed = false;
        spawnPos = Vector3.zero;
    }
}
