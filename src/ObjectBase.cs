using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base for grabbable objects: impact sounds, Held layer while grabbed, hooks for subclasses.
/// </summary>
public class ObjectBase : MonoBehaviour {
	protected Mesh myMesh;

	[Header("Sound Settings")]
	public float minAudibleForce = .75f; // Minimum velocity of an object when it collides with the environment before it makes a sound. 

	public float volumeMultiplier = 0.45f;  // The volume set by the (relative) velocity of the collision is multiplied by this number. 
													// The volume is clamped between 0 and 1 after multiplication. 

	public ObjectSoundType soundType;       // This assigns the object a "sound type" which describes the material the object is made of. 

	[HideInInspector]
	public bool isGrabbed;
	 
	[Header("Other settings")]
	public bool ungrabbable;
	public bool isButton;

	protected bool changeHeldLayer = true;

	private int storedLayer;

	private float bufferBeforeNextSound = .15f;	// This float prevents sounds from being played within .15 seconds of the last sound (to avoid a buzzsaw effect)
	private float timeLastSoundTriggered;
	/// <summary>
	/// Heavier objects sound louder: sqrt of mass, at least 0.5, so mass 4 doubles volume and mass
	/// 0.1 halves it.
	/// </summary>
	private float massVolumeScalar = 1;

	[HideInInspector]
	public Rigidbody rb;
	[HideInInspector]
	public Collider[] colliders;
	private GameObject colliderGO;
	[HideInInspector]
	public Transform myTransform;

	[HideInInspector]
	public bool isSatisfied;

	public float smashVelocityMin = 5;

	public UnityEvent onBecomeGrabbed;

	int layerMaskInt;

	protected virtual void Awake () {
		colliders = GetComponentsInChildren<Collider> ();
		rb = GetComponentInChildren<Rigidbody> ();
		if(rb != null){
			massVolumeScalar = Mathf.Max(.5f, Mathf.Sqrt(rb.mass));
		}
		myTransform = transform;
	}

	// Use this for initialization
	protected virtual void Start () {}

	public virtual ObjectBase GetObjectBaseForLeash(){
		return this;
	}

	public virtual void GrabInitialize() {
		if (ImpactSoundPool.instance != null) {
			ImpactSoundPool.instance.SetGrabbedObject (this);
		}
		isGrabbed = true;
		if (changeHeldLayer) {
			// Stored so release can restore it; the child colliders get that same stored layer
			// back, not their own original ones.
			storedLayer = gameObject.layer;
			layerMaskInt = LayerMask.NameToLayer ("Held");
			gameObject.layer = layerMaskInt;	// Set this objects layer to the "Held" layer
			for (int i = 0; i < colliders.Length; i++) {
				if (colliders [i] != null) {
					colliders [i].gameObject.layer = layerMaskInt;
				}
			}
		}
		if (onBecomeGrabbed != null) {
			onBecomeGrabbed.Invoke ();
		}
	}

	public virtual void Satisfaction() {
		isSatisfied = true;
	}
		
	/// <summary>
	/// Calls OnDrop last so subclasses see the object already off the Held layer.
	/// </summary>
	public virtual void GrabRelease() {
		if (ImpactSoundPool.instance != null) {
			ImpactSoundPool.instance.ReleaseGrabbedObject ();
		}
		isGrabbed = false;
		if (changeHeldLayer) {
			gameObject.layer = storedLayer;	// Change the layer of this object from the "Held" layer to its previous layer (whatever that was)
			for (int i = 0; i < colliders.Length; i++) {
				if (colliders [i] != null) {
					colliders [i].gameObject.layer = storedLayer;
				}
			}
		}
		OnDrop ();
	}
	
	protected virtual void OnCollisionEnter (Collision collision) {
		// Both a minimum impact speed and a 0.15 s gap are needed; resting contacts would
		// otherwise retrigger constantly.
		if (collision.relativeVelocity.magnitude > minAudibleForce && Time.time - timeLastSoundTriggered > bufferBeforeNextSound) {
			// Example: speed 3, multiplier 0.45, mass 1 gives 1.35, clamped to 1.
			ImpactSoundPool.instance.PlayImpactSound (Mathf.Clamp01 (collision.relativeVelocity.magnitude * volumeMultiplier * massVolumeScalar), this);		// Plays an impact sound at the point an object makes impact on another object. The volume is equal to the relative velocity of the collision multiplied by 'volumeMultiplier' 
			timeLastSoundTriggered = Time.time;																											// Save the time that a sound was last triggered
		}
	}

	/// <summary>
	/// Reused buffer so teleport checks allocate nothing; with more than 10 overlaps the rest are
	/// simply not reported.
	/// </summary>
	Collider[] overlapTeleport = new Collider[10];

	public virtual void onTeleport () {
		// Teleport, Grabbable and Held layers are excluded so only other geometry within 0.2 m counts as
		// an obstruction.
		int teleportMask = 1 << LayerMask.NameToLayer ("Teleport");
		int grabMask = 1 << LayerMask.NameToLayer ("Grabbable");
		int heldMask = 1 << LayerMask.NameToLayer ("Held");
		if (Physics.OverlapSphereNonAlloc (transform.position, 0.2f, overlapTeleport, ~(teleportMask | grabMask | heldMask), QueryTriggerInteraction.Ignore) > 0){
			// If the held object would end up inside geometry, the leash is pulled in to 0.2 m.
			if (Manipulator.instance.grabTargetDistance > 0.2f) {
				Manipulator.instance.AnimateGrabToLength (0.2f, 0.2f, false);
			}
		}
	}

	public virtual void OnHoverStay() {}

	public virtual void OnHoverExit() {}
	public virtual void OnDrop() {}
	public virtual void GrabUpdate() {}
	public virtual void OnButtonPress() {}
	public virtual void OnHoverEnter() {}
}
