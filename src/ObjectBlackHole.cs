/*
 * A grabbable vacuum tool that, while held on the leash, pulls nearby light edibles toward its
 * mouth or starts the consumer's reverse transfer, depending on where the touchpad is clicked.
 * Update reads the controller, starts and stops VVRConsumer transfers and fades the hum and eat
 * loops. UpdateLeashMaterial then eases shader values shared by the leash material and the black
 * hole material. FixedUpdate applies the pull while sucking is active. Each OneShotEvent from the
 * consumer becomes one of four pulses travelling along the leash.
 */
using UnityEngine;

[RequireComponent(typeof(VVRConsumer))]
public class ObjectBlackHole : ObjectBase {

	public GameObject sphereHolder;
	/// <summary>
	/// Set by the first Awake or Start to run, then reassigned on every grab, so the most recently
	/// grabbed black hole wins. TriggerLeashObjectAnimation plays its eat sound through it.
	/// </summary>
	public static ObjectBlackHole instance;
	public VVRConsumer vacConsumer;
	/// <summary>
	/// Either -1 (suck) or 1 (blow), chosen on click. It multiplies the suction force, so its sign
	/// sets whether the push is toward or away from the mouth.
	/// </summary>
	float blowForce;
	float targetVolume;
	public bool suckOnly;
	bool firstGrab;

	public ParticleSystem particleIn;
	public ParticleSystem particleOut;

	// ======================================
	// Curve params
	// ======================================
	[SerializeField, CurveRange]
	[Tooltip("Should probably start at 0,1 and end at 1,0\n" + " to make attraction near the suctionOrigin highest")]
	private AnimationCurve _suctionForceDistanceCurve;

	[SerializeField]
	[Tooltip("Should probably start at 0,0 and end at 1,1 to make attraction most in the direction of the suctionOrigin highest\n" + "Note that this curve operates as the normalized cosine of the angle rather than the normalized angle itself!")]
	[CurveRange]
	private AnimationCurve _shakeRangeCurve;
	public float _maxSuctionForce = 100;

	[Tooltip("Suction will only occur if the direction towards the center of an edible is >= this\n" + "Watch the white gizmo lines for reference")]
	[Range(-1, 1)]
	public float _suctionForceMaxFieldOfRange = 0.5f;

	Material vacLeashMat;
	public Material blackHoleMat;
	int leashMatDirId, leashMatSpeedId, leashMatNoiseAmpId;

	public Color inactiveOutlineColor;
	public Color upOutlineColor;
	public Color downOutlineColor;
	public bool overrideColorChanging = false;
	/// <summary>
	/// Must equal the length of leashObjPos and leashObjAmp, since each slot writes to the shader
	/// properties at its own index.
	/// </summary>
	int nLeashObjects = 4;
	string[] leashObjPos = new string[]{"_LeashObjPos0","_LeashObjPos1","_LeashObjPos2","_LeashObjPos3"};
	string[] leashObjAmp = new string[]{"_LeashObjAmp0","_LeashObjAmp1","_LeashObjAmp2","_LeashObjAmp3"};

	public Vector3? labelOrigin;

	[Header("SFX")]
	[Space]
	public AudioEvent vacOnSFX;
	public AudioLoop vacHumLoopSFX;
	public AudioEvent vacOffSFX;
	public AudioEvent vacEatSFX;
	public AudioLoop vacEatLoopSFX;

	public AudioEvent vacBuildSFX;
	public AudioLoop vacBuildLoopSFX;

	/// <summary>
	/// Raised by each one-shot transfer event and eased back toward 0 every frame. It drives the
	/// eat loop volume.
	/// </summary>
	float eatLoopTargetVolume;

	Collider[] consumableColliders;
	/// <summary>
	/// Edibles whose Rigidbody mass is 2 or more are skipped by the suction pass.
	/// </summary>
	float massCutoff = 2f;
	VVRConsumable eatObject;

	float activeScalar;
	float pFill;
	float progress;
	float easeIn;
	float easeOut;
	float transferringInterp;
	float minAmp;
	float maxAmp;
	float amp;
	float targetAmp;
	float dir;
	float targetDir;
	int nextLeashObject;
	/// <summary>
	/// Each slot packs one leash pulse: x is its progress from 0 to 1, y is the end it starts from
	/// (0 when sucking, 1 when building) and z is its amplitude scale.
	/// </summary>
	Vector3[] leashObjects;
	float fillInterp;
	float minVacTime = 0.05f;
	bool isActive;
	float forceWaver;
	Vector3 toSuctionOrigin;
	Vector3 toSuctionOriginNormalized;
	float force;
	float directionFraction;
	float closenessToRange;
	float distanceLerp;
	float finalForce;
	float distance;
	float shakeforce;
	float velocityLerp;
	float minVacWorking;

	VVRConsumable edible;
	VVRConsumable currentEdible;

	protected override void Awake() {
		base.Awake ();
		if (instance == null) {
			instance = this;
		}
		if (vacConsumer == null) {
			vacConsumer = gameObject.GetComponent<VVRConsumer> ();
		}
		if (blackHoleMat == null) {
			// sharedMaterial is the material asset itself, so the per-frame SetFloat and SetColor
			// calls reach every renderer using it.
			blackHoleMat = gameObject.GetComponentInChildren <MeshRenderer> ().sharedMaterial;
		}
	}

	// Use this for initialization
	protected override void Start () {
		base.Start ();
		if (instance == null) {
			instance = this;
		}
		vacLeashMat = Manipulator.instance.vacuumLeashMaterial;
		leashMatDirId = Shader.PropertyToID ("_Directionality");
		leashMatSpeedId = Shader.PropertyToID ("_Speed");
		leashMatNoiseAmpId = Shader.PropertyToID ("_NoiseAmp");
		leashObjects = new Vector3[nLeashObjects];
		for (int i = 0; i < nLeashObjects; i++) {
			// Starting at progress 1, where easeOut is 0, keeps every pulse invisible until an
			// event resets its slot.
			leashObjects [i] = Vector3.one;
		}
	}

	void VacuumParticles() {
		if (blowForce < 0f) {
			if (particleIn.isPlaying == false) {
				particleIn.Play ();
			}
			particleOut.Stop ();
		} else {
			if (particleOut.isPlaying == false) {
				particleOut.Play ();
			}
			particleIn.Stop ();
		}
	}

	/// <summary>
	/// Replaces the base grab setup, so no held-layer switch or impact sound registration happens.
	/// Instead it claims instance, disables its SphereCollider, blocks dropping, hides the reticle
	/// and swaps the leash to the vacuum material.
	/// </summary>
	public override void GrabInitialize() {
		instance = this;
		isGrabbed = true;
		Manipulator.instance.heldHighVector = Vector3.zero;
		Manipulator.instance.orientDuringGrab = true;
		if (onBecomeGrabbed != null) {
			onBecomeGrabbed.Invoke ();
		}
		if (vacHumLoopSFX) {
			vacHumLoopSFX.Play ();
		}
		if (vacOnSFX) {
			vacOnSFX.Play ();
		}


		if (vacEatLoopSFX) {
			vacEatLoopSFX.Play ();
		}
		// Both loops start silent, and Update fades them in.
		vacEatLoopSFX.SetSourceVolume (0);
		vacHumLoopSFX.SetSourceVolume (0);

		gameObject.GetComponent<SphereCollider> ().enabled = false;
		Manipulator.SetCanDrop (false);
		CursorReticle.instance.gameObject.SetActive (false);
		Manipulator.instance.grabBezier.SetMaterial (Manipulator.instance.vacuumLeashMaterial);
		Manipulator.instance.tipMesh.SetActive (false);
		// Turns on the consumer's trigger that gathers the nearby edibles used by the suction
		// pass.
		vacConsumer._nearFoodTrigger.enabled = true;
	}

	public override void GrabRelease() {
		isGrabbed = false;
		OnDrop ();

		vacConsumer.StopTransfer ();
		if (vacEatLoopSFX) {
			vacEatLoopSFX.Stop ();
		}
		Manipulator.SetCanDrop (true);
		CursorReticle.instance.gameObject.SetActive (true);
		Manipulator.instance.grabBezier.SetMaterial(Manipulator.instance.defaultLeashMaterial);
		Manipulator.instance.tipMesh.SetActive (true);

	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Alpha1)) {
			// Number keys 1 and 2 add or remove 100 units of consumer fill directly.
			vacConsumer.fill += 100f;
			print ("+100");
		}

		if (Input.GetKeyDown(KeyCode.Alpha2)) {
			vacConsumer.fill -= 100f;
			print ("-100");
		}
		if (GvrController.ClickButtonDown && this == EagerMaster.instance.leashGrabbed && !firstGrab) {
			// A click on the upper half of the touchpad (y above 0.5), or any click when suckOnly
			// is set, gives -1 (suck). Any other click gives 1 (blow).
			blowForce = EagerTouch.touchPos.y > 0.5f || suckOnly ? -1 : 1;
			VacuumParticles();
			if (blowForce > 0f) {
				vacConsumer.StartTransfer (false, true);
			} else {
				vacConsumer.StartTransfer (true, true);
				// Only sucking enables the FixedUpdate pull. activeScalar restarts at 0 so the
				// force ramps in.
				isActive = true;
				activeScalar = 0;
			}
		} else if (GvrController.ClickButtonUp && this == EagerMaster.instance.leashGrabbed) {
			// =========================================================================
			firstGrab = false;
			isActive = false;
			// =========================================================================
			vacConsumer.StopTransfer ();
			particleOut.Stop ();
			particleIn.Stop ();
		}

		if (GvrController.ClickButton && this == EagerMaster.instance.leashGrabbed && !firstGrab) {
			// While the button is held, the hum eases toward Perlin noise of time by 5 times
			// deltaTime, about 8% of the gap per frame at 60 fps. Otherwise it eases toward 0.
			targetVolume = Mathf.Lerp (targetVolume, Mathf.PerlinNoise (Time.time * 2, 0), 5 * Time.deltaTime);
		} else {
			targetVolume = Mathf.Lerp (targetVolume, 0, 5 * Time.deltaTime);
		}


		eatLoopTargetVolume = Mathf.Lerp (eatLoopTargetVolume, 0, Time.deltaTime * 3f);

		vacEatLoopSFX.SetSourceVolume(eatLoopTargetVolume);
		vacHumLoopSFX.SetSourceVolume (targetVolume);

		UpdateLeashMaterial ();
	}

	/// <summary>
	/// Each value is read back from the material and eased toward its target, so the material holds
	/// the state between frames.
	/// </summary>
	void UpdateLeashMaterial() {
		dir = vacLeashMat.GetFloat (leashMatDirId);
		targetDir = (vacConsumer.isSucking ? 1 : -1);
		// At 13 times deltaTime the direction closes about 22% of the gap per frame at 60 fps.
		dir = Mathf.Lerp (dir, targetDir, 13 * Time.deltaTime);
		vacLeashMat.SetFloat (leashMatDirId, dir);
		blackHoleMat.SetFloat (leashMatDirId, dir);

		minAmp = 0.0075f;
		maxAmp = 0.03f;

		amp = vacLeashMat.GetFloat (leashMatNoiseAmpId);
		targetAmp = vacConsumer.isTransfering ? maxAmp : minAmp;
		// Multiplying by the absolute direction pulls the noise down while the direction passes
		// through 0 during a flip.
		amp = Mathf.Lerp (amp, targetAmp, 13 * Time.deltaTime) * Mathf.Abs (dir);
		vacLeashMat.SetFloat (leashMatNoiseAmpId, amp);
		float targetDist01 = Mathf.Clamp01 (Manipulator.instance.grabTargetDistance / Manipulator.instance.vacMaxLength);
		// Maps amp onto 0 to 1 between minAmp and maxAmp, so 0.01875 gives 0.5. While the absolute
		// direction is small, the result can drop below 0, which Color.Lerp clamps.
		transferringInterp = (amp - minAmp) / (maxAmp - minAmp);
		vacLeashMat.SetFloat ("_TransferringInterp", transferringInterp);
		blackHoleMat.SetFloat ("_TransferringInterp", transferringInterp);

		if (!overrideColorChanging) {
			Color innerColor = Color.black;
			Color outerColor = Color.black;
			if (vacConsumer.isSucking) {
				innerColor = Color.Lerp (Color.black, downOutlineColor, transferringInterp);
				outerColor = Color.Lerp (inactiveOutlineColor, downOutlineColor, transferringInterp);
			} else {
				innerColor = Color.Lerp (Color.black, upOutlineColor, transferringInterp);
				outerColor = Color.Lerp (inactiveOutlineColor, upOutlineColor, transferringInterp);
			}
			vacLeashMat.SetColor ("_OutlineColor", outerColor);
			blackHoleMat.SetColor ("_OutlineColor", outerColor);
			vacLeashMat.SetColor ("_Color", innerColor);
			blackHoleMat.SetColor ("_Color", innerColor);
		}

		vacLeashMat.SetFloat ("_TargetDistance", Manipulator.instance.grabTargetDistance);
		vacLeashMat.SetFloat ("_TargetDistInterp", targetDist01);
		blackHoleMat.SetFloat ("_TargetDistInterp", targetDist01);

		float s;
		float blackHoleSpeedMultiplier = 1;
		for (int i = 0; i < nLeashObjects; i++) {
			// Progress grows by deltaTime divided by 0.5, so each pulse crosses the leash in half
			// a second and then holds at 1.
			progress = Mathf.Clamp01(leashObjects[i].x + Time.deltaTime / (1 / 2f));
			leashObjects [i] = new Vector3 (progress, leashObjects [i].y, leashObjects [i].z);
			easeIn = 1 - Mathf.Pow (1 - progress, 5);
			easeOut = Mathf.Pow (1 - progress, 2.5f);
			// easeOut falls from 1 to 0, so the position moves from 1 - y to y. Sucking pulses
			// travel from 1 to 0, building pulses from 0 to 1.
			vacLeashMat.SetFloat (leashObjPos [i], Mathf.Lerp (leashObjects [i].y, 1 - leashObjects [i].y, easeOut));
			// The amplitude is zero at both ends. At progress 0.5, easeIn is about 0.969 and
			// easeOut about 0.177, giving about 0.077 times z.
			vacLeashMat.SetFloat (leashObjAmp [i], easeIn * easeOut * 0.45f * leashObjects [i].z);

			float xTo1Interp = 0.25f;
			if (leashObjects [i].y > 0.5f) {
				xTo1Interp = 0.5f;
			}

			// s is a triangle bump: 1 when progress equals xTo1Interp (0.25 for sucking, 0.5 for
			// building) and 0 once progress is a quarter away.
			s = 1 - Mathf.Clamp01( Mathf.Abs( progress - xTo1Interp) / (1f / 4f));
			float thisBlackHoleSpeed = 1 + s * Mathf.Lerp (1.25f, 2.5f, leashObjects [i].z);
			// The strongest pulse sets the multiplier. A pulse at its peak with z 0.4 gives 1 +
			// 1.75 = 2.75.
			blackHoleSpeedMultiplier = Mathf.Max(blackHoleSpeedMultiplier, thisBlackHoleSpeed);
		}

		// Black hole noise grows with transfer activity (0.08 to 0.1) and with leash distance (0.5
		// to 5 times), then with the pulse multiplier.
		float blackHoleAmp = Mathf.Lerp(0.08f, 0.1f, transferringInterp) * Mathf.Lerp(0.5f, 5f, targetDist01);
		blackHoleAmp *= blackHoleSpeedMultiplier;
		blackHoleMat.SetFloat (leashMatNoiseAmpId, blackHoleAmp);
	}

	/// <summary>
	/// Cycles through the four slots, so a fifth event before a pulse ends overwrites the oldest
	/// one.
	/// </summary>
	void IncrementLeashObject() {
		nextLeashObject++;
		nextLeashObject %= nLeashObjects;
	}

	/// <summary>
	/// fillInterp maps a value from 10 to 130 onto 0.1 to 0.4, so 70 gives 0.25. Values outside
	/// that range clamp to the ends.
	/// </summary>
	public void TriggerLeashObjectAnimation (bool isSucking, VVRConsumable consumable) {
		if (isSucking == false) {
			vacBuildSFX.Play ();
			fillInterp = Mathf.Lerp (0.1f, 0.4f, Mathf.Clamp01 ((consumable.totalVacuumValue - 10) / 120f));
			leashObjects [nextLeashObject] = new Vector3 (0, 1, fillInterp);
			IncrementLeashObject ();
		} else {
			instance.vacEatSFX.Play ();
			fillInterp = Mathf.Lerp (0.1f, 0.4f, Mathf.Clamp01 ((consumable.currentVacuumValueCapped - 10) / 120f));
			leashObjects [nextLeashObject] = new Vector3 (0, 0, fillInterp);
			IncrementLeashObject ();
		}
		// Each event adds 5% of totalVacuumValue to the eat loop volume, capped at 1.5, so a value
		// of 20 adds 1.
		eatLoopTargetVolume = Mathf.Clamp (eatLoopTargetVolume + consumable.totalVacuumValue * 0.05f, 0f, 1.5f);
	}

	/// <summary>
	/// Skips the base check that shortens the grab when the object lands near other geometry.
	/// </summary>
	public override void onTeleport () {
		return;
	}

	void OnEnable () {
		vacConsumer.OneShotEvent += TriggerLeashObjectAnimation;
	}

	void OnDisable () {
		vacConsumer.OneShotEvent -= TriggerLeashObjectAnimation;

		// On disable, every nearby edible is told it left vacuum range before the list is cleared.
		vacConsumer.cnt = 0;
		for(int i = 0; i < vacConsumer._nearbyEdibles.Count; i++) {
		 	currentEdible = vacConsumer._nearbyEdibles[i];
			if (currentEdible != null) {
				currentEdible.onExitVacuumRange (vacConsumer);
			}
		}
		vacConsumer._nearbyEdibles.Clear ();
	}


	void FixedUpdate () {
		if (isActive) {
			if (activeScalar < 1) {
				// deltaTime here is the fixed step, so the ramp reaches about 1 after half a
				// second. The check comes before the add, so it can end just above 1.
				activeScalar += Time.deltaTime * 2;
			}
			minVacWorking += Time.fixedDeltaTime;
			// With a 0.02 s fixed step the pass runs every third step, since the counter must
			// exceed 0.05.
			if (minVacWorking > minVacTime) {
				minVacWorking = 0;

				for (int i = 0; i < vacConsumer._nearbyEdibles.Count; i++) {
					edible = vacConsumer._nearbyEdibles [i];
					if (edible != null && 
						edible.rb != null && 
						edible.rb.mass < massCutoff && 
						!edible.dontStartNewTransfer) {

						toSuctionOrigin = edible.transform.position - vacConsumer.mouthTransform.position;
						distance = toSuctionOrigin.magnitude;
						// Distance reaches the curves as a fraction of 2.5 m, while velocityLerp
						// is 1 at the mouth and 0 from 1 m out. At 0.5 m these are 0.2 and 0.5.
						distanceLerp = Mathf.Clamp01 (distance / 2.5f);
						velocityLerp = 1 - Mathf.Clamp01 (distance / 1f);

						toSuctionOriginNormalized = Vector3.Normalize (toSuctionOrigin);
						force = _suctionForceDistanceCurve.Evaluate (distanceLerp);

						shakeforce = _shakeRangeCurve.Evaluate (distanceLerp);
						forceWaver = Mathf.PerlinNoise (Time.time * 2, 0);

						// isActive is only set in the sucking branch, where blowForce is -1, so
						// the force points from the edible toward the mouth.
						finalForce = force * forceWaver * _maxSuctionForce * blowForce * activeScalar;
						edible.rb.AddForce (toSuctionOriginNormalized * finalForce);
						// Within 1 m the velocity is also blended toward the force vector, more
						// strongly the closer the edible is.
						edible.rb.velocity = Vector3.Lerp (edible.rb.velocity, toSuctionOriginNormalized * finalForce, velocityLerp);
					}
				}
			}
		}
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.white;
		// Draws the mouth radius and four 2 m rays at the field-of-range angle around the mouth's
		// up and right axes. A value of 0.5 gives 60 degrees.
		if (vacConsumer && vacConsumer.mouthTransform) {
			Gizmos.DrawWireSphere (vacConsumer.mouthTransform.position, vacConsumer._mouthRadius);

			// Using a normalized cosine of domRange, get the equivalent degrees of this
			float domDeg = Mathf.Acos (_suctionForceMaxFieldOfRange) * Mathf.Rad2Deg;

			// Find the upper and lower bounds of the suction
			// These are used as a rotation we take about the heading of the mouth
			Quaternion deg1 = Quaternion.AngleAxis (-domDeg, vacConsumer.mouthTransform.up);
			Quaternion deg2 = Quaternion.Inverse (deg1);

			// Do the same on the other axis of the mouth
			Quaternion deg3 = Quaternion.AngleAxis (-domDeg, vacConsumer.mouthTransform.right);
			Quaternion deg4 = Quaternion.Inverse (deg3);

			// Apply the rotations on the 'forward' direction
			Gizmos.DrawRay (vacConsumer.mouthTransform.position, deg1 * vacConsumer.mouthTransform.forward * 2);
			Gizmos.DrawRay (vacConsumer.mouthTransform.position, deg2 * vacConsumer.mouthTransform.forward * 2);
			Gizmos.DrawRay (vacConsumer.mouthTransform.position, deg3 * vacConsumer.mouthTransform.forward * 2);
			Gizmos.DrawRay (vacConsumer.mouthTransform.position, deg4 * vacConsumer.mouthTransform.forward * 2);
		}
	}
}
