/*
 * Drives one member of a swarm: it steers its rigidbody by separation, alignment and cohesion
 * toward a target its behavior chooses, and it reacts to being grabbed, to collisions and to
 * losing power. State is split between two enums. The behavior is ticked in Update and chooses
 * targets. The action is ticked in FixedUpdate and moves the body. Both ticks are skipped while
 * power is off. SetBehaviorMode and SetActionMode are the entry points for changing state, and
 * they also pass looping sounds and music between boids through BoidSoundPool and the controller's
 * flyingSoundBoids list.
 */
using UnityEngine;
using System.Collections;

public class ObjectBoid : ObjectBase
{
    //
    // externally modifiable variables
    //

    public BoidController controller;

    /// <summary>
    /// The action mode picks the FixedUpdate routine that moves the body. It is changed through
    /// SetActionMode so that sounds follow the change. BADefault is the exception and assigns it
    /// directly.
    /// </summary>
    public enum actionMode { transfering, flying, sitting, held, avoidingObstacle, hugging, docking };
    public actionMode currentAction = actionMode.flying;

    /// <summary>
    /// The behavior mode picks the Update routine that chooses targets and switches modes. It is
    /// changed through SetBehaviorMode.
    /// </summary>
    public enum behaviorMode { ambient, search, destroy, searchAndDestroy, chase, construct, deconstruct, roost };
    public behaviorMode startBehavior;
    public behaviorMode currentBehavior;

    /// <summary>
    /// AmbientUpdate and SittingFixedUpdate share this timer, so time spent in one mode carries
    /// over into the next check of the other.
    /// </summary>
    private float alternateTimer = 0f;
    /// <summary>
    /// Seconds between random checks that move the boid from ambient to roost or back.
    /// </summary>
    [Range(0.1f, 20f)]
    public float ambientRoostAlternateTime = 10f;

    public Mesh highLODHeadset;
    public Mesh lowLODHeadset;
    public MeshFilter hFilter;
    public GameObject eyeGlow;
    public GameObject eyeWhite;
	public GameObject eyeBlack;

    [HideInInspector]
    public Headset h;
    private ParticleSystem particles;

    //
    //	Private Variables
    //

    private float noiseOffset;

    private VVRConsumer consumer;

    public Vector3 _targetPosition;

    private Transform player;

    /// <summary>
    /// Awake reads this: the boid starts with its power flag false, a box collider, black eyes and,
    /// unless startNoGrav is set, gravity.
    /// </summary>
    public bool startPoweredOff = false;
    public bool startNoGrav = false;
    /// <summary>
    /// When set, an impact above the break speed disables the boid and leaves it as a falling
    /// physics body instead of restarting it.
    /// </summary>
    public bool killOnBreak = false;
    public bool noCollisions = false;
    public bool noLeashBreak = false;

    /// <summary>
    /// Backing field for highLOD. It is stored even when the mesh swap cannot be done.
    /// </summary>
    private bool _highLOD = false;

    /// <summary>
    /// Grab forces copied from the Manipulator in Start and written back in GrabRelease.
    /// </summary>
    private float manipGForce;
    private float manipCForce;

    /// <summary>
    /// While false, Update and FixedUpdate do nothing. PowerDownCoroutine clears it at once, but
    /// PowerUpCoroutine sets it only at the end of its flicker.
    /// </summary>
    private bool power = true;

    private Edelweiss.Coroutine.SafeCoroutine restartThread;

    private Edelweiss.Coroutine.SafeCoroutine powerDownThread;

    private Edelweiss.Coroutine.SafeCoroutine powerUpThread;

    /// <summary>
    /// Construct and deconstruct pick at random among only the first this-many entries of their
    /// lists.
    /// </summary>
    private int priorityQueue = 3;
    /// <summary>
    /// Squared distance, so 4 means the boid starts a construct transfer within 2 units of its
    /// target.
    /// </summary>
    public float constructionDetectaionSqr = 4f;
    /// <summary>
    /// Fractions of the remaining rotation and distance covered on each fixed step while docking.
    /// </summary>
    private float dockingRotationSpeed = 0.03f;
    private float dockingMoveSpeed = 0.02f;

    public float playerVisionDistSQR = 25f;
    /// <summary>
    /// Squared distance to the dock point at which roosting switches to docking. 0.5 is about 0.71
    /// units.
    /// </summary>
    public float roostDetectionSqrDist = 0.5f;
    /// <summary>
    /// How far in front of the roost, along its forward axis, the approach point sits.
    /// </summary>
    public float dockingDistance = 1f;

    public bool Power
    {
        get
        {
            return power;
        }

        set
        {
            // A power change starts only when the requested value differs from the current flag
            // and no coroutine of the same kind is running. Repeated sets therefore do not stack.
            if (value && !power)
            {
                if (powerUpThread == null || !powerUpThread.IsRunning)
                {
                    PowerUp();
                }
            }
            else if (!value && power)
            {
                if (powerDownThread == null || !powerDownThread.IsRunning)
                {
                    PowerDown();
                }
            }
        }
    }

    /// <summary>
    /// Coroutine handles let Restart, PowerDown and PowerUp refuse to start a second copy while one
    /// is still running.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Found here, not in Start, so a mode set as the boid is spawned already sees its consumer.
        consumer = gameObject.GetComponent<VVRConsumer>();
        if (startPoweredOff == true)
        {
            power = false;
            if (startNoGrav == false)
            {
                if (GetComponent<Rigidbody>() != null)
                {
                    GetComponent<Rigidbody>().useGravity = true;
                }
            }
            // Collider swap for the powered-off state. It happens only when both colliders exist,
            // so a boid that lacks either keeps its colliders as they are.
            if (GetComponent<BoxCollider>() != null && GetComponent<SphereCollider>() != null)
            {
                GetComponent<BoxCollider>().enabled = true;
                GetComponent<SphereCollider>().enabled = false;
            }
            eyeWhite.SetActive(false);
            eyeBlack.SetActive(true);
        }
    }

    //
    // dynamic properties
    //

	private float scalar = 80f;
	/// <summary>
	/// scalar sets the length of the struggle direction used while held. It is a different field
	/// from scaler, which the separation step uses.
	/// </summary>
	private Vector3 randomDirection = Vector3.zero;

    Vector3 GetSeparationVector(Transform target)
    {
        // Reads currentPosition, so FlyingFixedUpdate must set it before the neighbor loop. The
        // push falls linearly from full at zero distance to nothing at neighborDist. With
        // neighborDist 2 and a neighbor 0.5 away, scaler is 0.75 and the result is the unit
        // direction away from the neighbor times 0.75.
        diff = currentPosition - target.position;
        diffLen = diff.magnitude;
		scaler = Mathf.Clamp01(1f - diffLen / controller.neighborDist);
		// When the neighbor sits exactly on this boid, diffLen is zero and the division yields
		// NaN. In that case no separation is added, so the NaN cannot spread into direction.
		if (float.IsNaN ((diff * (scaler / diffLen)).x)) {
			return Vector3.zero;
		}
        return diff * (scaler / diffLen);
    }

    Vector3 targetPosition
    {
        // mouse position (table position) or player position (sky position)
        get {
            // Priority order: obstacle avoidance first, then chasing a point one unit in front of
            // the camera, then the roost's approach point, then the current consumable. Each falls
            // back to controller.t's position when its object is missing.
            if (currentAction == actionMode.avoidingObstacle) {
                return targetConsumable != null ? targetConsumable.transform.position :  controller.t.position;
            } else if (currentBehavior == behaviorMode.chase) {
                return player.position + player.forward;
            } else if (currentBehavior == behaviorMode.roost) {
                return targetRoost != null ? targetRoostDock : controller.t.position;
            } else {
                return targetConsumable != null ? targetConsumable.transform.position : controller.t.position;
            }
        }
        // The setter only stores into _targetPosition, which this getter does not read.
        set { _targetPosition = value; }
    }

    public bool highLOD
    {
        get
        {
            return _highLOD;
        }

        set
        {
            // The mesh and the eye glow change only when both meshes and the filter are assigned,
            // but the flag below is stored either way.
            if (highLODHeadset != null && lowLODHeadset != null && hFilter != null)
            {
                if (value)
                {
                    hFilter.mesh = highLODHeadset;
                    if (eyeGlow != null)
                    {
                        eyeGlow.SetActive(true);
                    }
                }
                else
                {
                    hFilter.mesh = lowLODHeadset;
                    if (eyeGlow != null)
                    {
                        eyeGlow.SetActive(false);
                    }
                }
            }
            _highLOD = value;
        }
    }

    //
    // life cycle functions
    //

    protected override void Start()
    {
		base.Start ();
        // Because currentBehavior may already equal startBehavior, this call can return early and
        // then none of the mode's setup, such as music, runs.
        changeHeldLayer = false;
        SetBehaviorMode(startBehavior);
        // Each boid samples a different row of Perlin noise, so swarm members speed up and slow
        // down out of step.
        noiseOffset = UnityEngine.Random.value * 10.0f;
        // Lifts the rigidbody's angular speed cap so the rotation set each fixed step is not
        // clamped.
        rb.maxAngularVelocity = float.MaxValue; // otherwise we can't look in some directions

        player = Camera.main.transform;

        manipGForce = Manipulator.instance.grabForce;
        manipCForce = Manipulator.instance.counterForce;

        h = GetComponent<Headset>();
        particles = GetComponentInChildren<ParticleSystem>();
        if (particles != null)
        {
            particles.Stop();
        }
        // Going through the setter installs the low-detail mesh and hides the eye glow from the
        // first frame.
        highLOD = false;
    }

    void Update()
    {
        if (this.power) {
            switch (currentBehavior) {

            // destroy, search and searchAndDestroy share one routine, which branches on
            // currentBehavior to decide which timed searches to run.
            case behaviorMode.ambient:
                AmbientUpdate();
                break;

            case behaviorMode.destroy:
                SearchAndDestroyUpdate();
                break;

            case behaviorMode.search:
                SearchAndDestroyUpdate();
                break;

            case behaviorMode.searchAndDestroy:
                SearchAndDestroyUpdate();
                break;

            case behaviorMode.chase:
                ChaseUpdate();
                break;

            case behaviorMode.construct:
                ConstructUpdate();
                break;

            case behaviorMode.deconstruct:
                DeconstructUpdate();
                break;

            case behaviorMode.roost:
                RoostUpdate();
                break;


            default:
                break;
            }
        }
    }


    void FixedUpdate()
    {
        // "pathfinding" type stuff (including bump handling) is done in fixed update

        if (this.power) {
            switch (currentAction) {
            // Flying and obstacle avoidance use the same steering. They differ only in what
            // targetPosition returns.
            case actionMode.flying:
                FlyingFixedUpdate();
                break;

            case actionMode.avoidingObstacle:
                FlyingFixedUpdate();
                break;

            case actionMode.transfering:
                TransferingFixedUpdate();
                break;

            case actionMode.sitting:
                SittingFixedUpdate();
                break;

            case actionMode.held:
                HeldFixedUpdate();
                break;

            case actionMode.hugging:
                HuggingFixedUpdate();
                break;

            case actionMode.docking:
                DockingFixedUpdate();
                break;

            default:
                break;
            }
        }
    }

	void OnDisable() {
        // Also runs when HuggingFixedUpdate or a killing impact sets enabled to false. The boid
        // gives up its flying sound slot and any music attached to it.
        if (BoidSoundPool.instance != null)
        {
            if (controller.flyingSoundBoids.Contains(this))
            {
                controller.flyingSoundBoids.Remove(this);
            }

            BoidSoundPool.instance.StopBoidSound(this);

            if (BoidSoundPool.instance.musicEmitter[0].GetAttachedObject() == this)
            {
                BoidSoundPool.instance.StopBoidMusic();
            }
        }
    }

    void OnEnable()
    {
        // Re-registers this boid for the flying sound and for music when it is enabled again,
        // based on its current modes.
        setUpFlyingSound(currentAction);
        setUpMusic(currentBehavior, currentAction);
    }

    //
	// Controller functions
	//

    void setUpFlyingSound(actionMode action)
    {
        // Only a flying boid can take a slot. It also needs the controller to allow sound, the
        // list to be under GetFlyingSoundCount, no emitter already on this boid, and no existing
        // entry in the list.
        if (action == actionMode.flying)
        {
            if (BoidSoundPool.instance == null)
            {
                return;
            }

            bool add = controller.playsSound && controller.flyingSoundBoids.Count < controller.GetFlyingSoundCount() && BoidSoundPool.instance.getAttachedEmitter(this) == null && !controller.flyingSoundBoids.Contains(this);

            if (add)
            {
                controller.flyingSoundBoids.Add(this);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.flying, this);
            }
        }
    }

    void setUpMusic(behaviorMode b, actionMode a)
    {
        // When both conditions hold, the hugging state 2 is set last and wins.
        if (controller.playsMusic)
        {
            if (b == behaviorMode.chase)
            {
                BoidSoundPool.instance.SetMusicState(1);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.music, this);
            }
            if (a == actionMode.hugging)
            {
                BoidSoundPool.instance.SetMusicState(2);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.music, this);
            }
        }

    }

    void transferFlyingSound(actionMode action)
    {
        // Hands this boid's flying sound to the first boid in boidList whose action is flying.
        // This runs before SetActionMode assigns the new action, so this boid still counts as
        // flying during the search.
        bool attached = false;
        switch (action)
        {
            // For a grab, a new flying sound is started on the other boid and the list entry moves
            // to it. This boid's own sound is left for SetActionMode to deal with later, when the
            // boid leaves the held mode.
            case actionMode.held:
                for (int i = 0; i < controller.boidList.Count; i++)
                {
                    if (controller.boidList[i].currentAction == actionMode.flying)
                    {
                        controller.flyingSoundBoids.Remove(this);
                        BoidSoundPool.instance.PlayBoidSound(BoidSoundType.flying, controller.boidList[i]);
                        controller.flyingSoundBoids.Add(controller.boidList[i]);
                        return;
                    }
                }
                break;
            default:
                for (int i = 0; i < controller.boidList.Count; i++)
                {
                    if (controller.boidList[i].currentAction == actionMode.flying)
                    {
                        BoidSoundPool.instance.ChangeAttachedObject(this, controller.boidList[i]);
                        attached = true;

                        controller.flyingSoundBoids.Remove(this);
                        controller.flyingSoundBoids.Add(controller.boidList[i]);
                        break;
                    }
                }
                // If no flying boid was found, the sound stops with a fade length of zero and the
                // slot is freed.
                if (!attached)
                {
                    BoidSoundPool.instance.StopBoidSound(this, 0f);

                    controller.flyingSoundBoids.Remove(this);
                }
                break;
        }
    }

    public void SetActionMode(actionMode newAction)
    {
        // Setting the same action again does nothing, so sounds are not restarted.
        if (newAction == currentAction)
        {
            return;
        }

        // The sound handoff uses the old action, which is why currentAction is assigned only at
        // the end. The cases below can still test which action the boid is leaving.
        if (currentAction == actionMode.flying && controller.flyingSoundBoids.Contains(this))
        {
            transferFlyingSound(newAction);
        }
        else if (currentAction == actionMode.held)
        {
            BoidSoundPool.instance.StopBoidSound(this, 2f);
        }
        // Does anything only when the new action is flying.
        setUpFlyingSound(newAction);
        switch (newAction) {

        case actionMode.flying:
            if (currentAction == actionMode.transfering)
            {
                if (BoidSoundPool.instance != null)
                {
                    BoidSoundPool.instance.StopBoidSound(this, 1f);
                }
            }
            break;
        case actionMode.transfering:
            if (BoidSoundPool.instance != null)
            {
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.consuming, this);
            }
            break;
        case actionMode.sitting:
            print("sitting");
            break;
        case actionMode.hugging:
            if (currentAction == actionMode.transfering)
            {
                if (BoidSoundPool.instance != null)
                {
                    BoidSoundPool.instance.StopBoidSound(this, 1f);
                }
            }
            if (controller.playsMusic && BoidSoundPool.instance != null)
            {
                BoidSoundPool.instance.SetMusicState(2);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.music, this);
            }
            break;
        case actionMode.avoidingObstacle:
            if (currentAction == actionMode.transfering)
            {
                if (BoidSoundPool.instance != null)
                {
                    BoidSoundPool.instance.StopBoidSound(this, 1f);
                }
            }
            // Marks a random point two units away and schedules RejoinSwarm, so avoidance lasts
            // about one second before normal flying resumes.
            targetPosition = myTransform.position + UnityEngine.Random.onUnitSphere * 2;
            Invoke("RejoinSwarm", 1f);
            break;
        case actionMode.held:
            if (currentAction == actionMode.transfering)
            {
                if (BoidSoundPool.instance != null)
                {
                    BoidSoundPool.instance.StopBoidSound(this, 1f);
                }
            }
            break;
        }
        currentAction = newAction;
    }

    public void SetBehaviorMode(behaviorMode newBehavior)
    {
        // Music is stopped before the same-mode check, so it ends when the boid leaves search or
        // chase for any other mode, as long as the music emitter is attached to this boid.
        if (currentBehavior == behaviorMode.search || currentBehavior == behaviorMode.chase)
        {
            if (newBehavior != behaviorMode.search && newBehavior != behaviorMode.chase && BoidSoundPool.instance != null && BoidSoundPool.instance.IsPlayingMusic() && BoidSoundPool.instance.musicEmitter[0].GetAttachedObject() == this)
            {
                BoidSoundPool.instance.StopBoidMusic(1f);
            }
        }

        if (newBehavior == currentBehavior) {
            return;
        }

        // Leaving roost gives the chosen roost back to the roost controller so another boid can
        // take it.
        if (currentBehavior == behaviorMode.roost && controller.roostController != null && controller.roostController.occupiedRoostPositions.Contains(targetRoost))
        {
            controller.roostController.vacateRoost(targetRoost);
            targetRoost = null;
        }

        switch (newBehavior) {

        // Switching to flying here happens while currentBehavior still holds the old mode. The new
        // behavior is assigned only after the switch.
        case behaviorMode.ambient:
            targetConsumable = null;
            SetActionMode(actionMode.flying);
            break;

        case behaviorMode.destroy:
            // A boid without a VVRConsumer cannot consume. It falls back to ambient, or to plain
            // search for searchAndDestroy, and returns before the outer call would overwrite
            // currentBehavior.
            if (consumer == null) {
                SetBehaviorMode(behaviorMode.ambient);
                return;
            }
            break;

        case behaviorMode.search:
            if (controller.playsMusic && BoidSoundPool.instance != null)
            {
                BoidSoundPool.instance.SetMusicState(0);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.music, this);
            }
            break;

        case behaviorMode.searchAndDestroy:
            if (consumer == null) {
                SetBehaviorMode(behaviorMode.search);
                return;
            }
            break;

        case behaviorMode.chase:
            if (controller.playsMusic && BoidSoundPool.instance != null)
            {
                BoidSoundPool.instance.SetMusicState(1);
                BoidSoundPool.instance.PlayBoidSound(BoidSoundType.music, this);
            }
            SetActionMode(actionMode.flying);
            break;

        case behaviorMode.construct:
            if (consumer == null) {
                SetBehaviorMode(behaviorMode.ambient);
                return;
            }
            SetActionMode(actionMode.flying);
            break;

        case behaviorMode.deconstruct:
            if (consumer == null) {
                SetBehaviorMode(behaviorMode.ambient);
                return;
            }
            SetActionMode(actionMode.flying);
            break;

        case behaviorMode.roost:
            SetActionMode(actionMode.flying);
            break;
        }
        currentBehavior = newBehavior;
    }

    void AmbientUpdate() {
        // Once every ambientRoostAlternateTime seconds there is a 2 in 10 chance to roost.
        // Random.Range with ints excludes its maximum, so it yields 0 to 9.
        if (controller.ambientRoostAlternate && currentAction != actionMode.held && this.power)
        {
            alternateTimer += Time.deltaTime;
            if (alternateTimer >= ambientRoostAlternateTime)
            {
                alternateTimer = 0f;
                if (UnityEngine.Random.Range(0, 10) < 2)
                {
                    SetBehaviorMode(behaviorMode.roost);
                }
            }
        }
    }

    void SearchAndDestroyUpdate()
    {

        if (targetConsumable != null)
        {
            // A consumable that has been fully consumed is dropped so FoodSearch can pick a new
            // one.
            if (targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
            {
                targetConsumable = null;
            }
        }

        if (currentBehavior == behaviorMode.destroy || currentBehavior == behaviorMode.searchAndDestroy)
        {
            // The search for food runs every 0.25 s and the search for the player every 0.17 s
            // rather than on every frame.
            foodSearchTimer += Time.deltaTime;
            if (foodSearchTimer > 0.25f)
            {
                FoodSearch();
                foodSearchTimer = 0f;
            }
        }

        if (currentBehavior == behaviorMode.search || currentBehavior == behaviorMode.searchAndDestroy)
        {
            playerSearchTimer += Time.deltaTime;
            if (playerSearchTimer > 0.17f)
            {
                playerSearchTimer = 0f;
                PlayerSearch();
            }

        }
    }

    void ChaseUpdate()
    {
        // Checks for the hug every 0.1 s.
        hugTestTimer += Time.deltaTime;
        if (hugTestTimer > 0.1f)
        {
            hugTestTimer = 0f;
            HugTest();
        }
    }

    void ConstructUpdate()
    {
        constructTimer += Time.deltaTime;
        // All construct bookkeeping runs twice a second.
        if (constructTimer > 0.5f) {
            constructTimer = 0f;

            // Because of short-circuiting, controller.constructUpdate() is called only when
            // toConstruct is empty, and toDeconstruct is checked only when that call returns
            // false.
            if (controller.toConstruct.Count <= 0 && controller.constructUpdate() == false && controller.toDeconstruct.Count <= 0)
            {
                targetConsumable = null;
                SetBehaviorMode(behaviorMode.ambient);
                return;
            }

            if (targetConsumable != null)
            {
                if (!controller.toConstruct.Contains(targetConsumable) && targetConsumable.gameObject.activeInHierarchy)
                {
                    targetConsumable = null;
                }
                else
                {
                    if (targetConsumable.currentObjectState == VVRConsumable.objectState.wholeStatic ||
                        targetConsumable.currentObjectState == VVRConsumable.objectState.wholeShaking)
                    {
                        // A target that is already whole needs no more building, so it leaves the
                        // shared list for every boid.
                        controller.toConstruct.Remove(targetConsumable);
                        targetConsumable = null;
                    }
                }
            }

			// The boid stops building when it has nothing left to give or nothing left to build.
			// It moves on to deconstruct when there is work there, and to ambient otherwise.
			if (consumer.fill <= 0 || controller.toConstruct.Count <= 0) {

                if (controller.toDeconstruct.Count > 0)
                {
                    SetBehaviorMode(behaviorMode.deconstruct);
                }
                else
                {
                    SetBehaviorMode(behaviorMode.ambient);
                }
                return;
            }
				
            if (targetConsumable == null)
            {
                // Picks among the first priorityQueue entries. With 10 queued items and
                // priorityQueue 3, r is 0, 1 or 2.
                int r = UnityEngine.Random.Range(0, Mathf.Min(priorityQueue, controller.toConstruct.Count));
                targetConsumable = controller.toConstruct[r];
            }

            // The transfer starts when the boid is close enough. Until then targetPosition steers
            // the boid toward the target.
            if (targetConsumable != null && targetConsumable.gameObject.activeInHierarchy && Vector3.SqrMagnitude(myTransform.position - targetConsumable.transform.position) < constructionDetectaionSqr)
            {
                SetupTransfer(targetConsumable);
            }
        }
    }

    void DeconstructUpdate()
    {
        deconstructTimer += Time.deltaTime;
        if (deconstructTimer >= 0.5f)
        {
            deconstructTimer = 0f;

            // Same short-circuit pattern as ConstructUpdate, with the two lists swapped.
            if (controller.toDeconstruct.Count <= 0 && controller.deconstructUpdate() == false && controller.toConstruct.Count <= 0)
            {
                targetConsumable = null;
                SetBehaviorMode(behaviorMode.ambient);
                return;
            }

            if (targetConsumable != null)
            {
                if (!controller.toDeconstruct.Contains(targetConsumable))
                {
                    targetConsumable = null;
                }
                else
                {
                    // Targets that are used up or inactive are removed from the shared list, not
                    // only from this boid.
                    if (targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer ||
                        targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic ||
                        !targetConsumable.gameObject.activeInHierarchy)
                    {
                        controller.toDeconstruct.Remove(targetConsumable);
                        targetConsumable = null;
                    }
                }
            }

            // The small tolerance lets a fill that reaches capacity within float rounding count as
            // full.
            if (consumer.fill >= consumer.capacity - 0.001f || controller.toDeconstruct.Count <= 0)
            {
                if (controller.toConstruct.Count > 0)
                {
                    SetBehaviorMode(behaviorMode.construct);
                }
                else
                {
                    SetBehaviorMode(behaviorMode.ambient);
                }
                return;
            }

            if (targetConsumable == null || !targetConsumable.gameObject.activeInHierarchy)
            {
                int r = UnityEngine.Random.Range(0, Mathf.Min(priorityQueue, controller.toDeconstruct.Count));
                targetConsumable = controller.toDeconstruct[r];
                // Null entries are pruned when they are drawn, so the list shrinks over later
                // ticks.
                if (targetConsumable == null) {
                    controller.toDeconstruct.RemoveAt(r);
                }
            }
        }
    }

    private float foodSearchTimer = 0f;
    private float playerSearchTimer = 0f;
    private float hugTestTimer = 0f;
    private float constructTimer = 0f;
    private float deconstructTimer = 0f;
    private Vector3 headsetDelta;

    private float lookDot;

    void HugTest()
    {
        // lookDot is the cosine between the camera's view and the direction to the boid. 0.8 is
        // about 37 degrees off center. A squared distance between 1 and 9 means 1 to 3 units away.
        headsetDelta = myTransform.position - player.position;
        lookDot = Vector3.Dot(player.forward, headsetDelta.normalized);
        if (lookDot > 0.8f && headsetDelta.sqrMagnitude < 9f && headsetDelta.sqrMagnitude > 1f)
        {
            // playerUnderAttack is a global flag, so only one boid can begin a hug at a time, and
            // none begins while a scene switch is in progress.
            if (!EagerMaster.instance.playerUnderAttack && !EagerMaster.instance.isSwitchingScenes)
            {
                EagerMaster.instance.playerUnderAttack = true;
                SetActionMode(actionMode.hugging);
                if (Straps != null)
                {
                    Straps.Activate();
                }
                highLOD = true;
            }
        }
        else if (lookDot < 0.1f || headsetDelta.sqrMagnitude > 16f)
        {
            if (currentAction == actionMode.hugging)
            {
                SetActionMode(actionMode.flying);
                EagerMaster.instance.playerUnderAttack = false;
                if (Straps != null)
                {
                    Straps.Deactivate();
                }
                highLOD = false;
            }
        }

    }

    private float velocityDot;

	public BoidStraps Straps;

    void HuggingFixedUpdate()
    {
        // Within one unit the boid hands over to the headset routine and disables itself.
        // OnDisable then runs and releases its sounds. The force and rotation below still run for
        // this one step.
        if (Vector3.Distance(myTransform.position, player.position) < 1f)
        {
            h.StartAddingHeadset();
            if (Straps != null)
            {
                Straps.StartGrab();
            }
            EagerMaster.instance.playerUnderAttack = false;
            enabled = false;
        }

        headsetDelta = Camera.main.transform.position - rb.position;

        // The pull grows with distance: at 2 units away the force is 0.6 along the offset.
        rb.AddForce(headsetDelta * 0.3f);

        // Turns 15 percent of the way toward facing the camera on each fixed step.
        rb.MoveRotation(Quaternion.Lerp(rb.rotation, Quaternion.LookRotation(headsetDelta.normalized), 0.15f));
    }

    /// <summary>
    /// Size of the overlap buffer. If more than 64 colliders overlap the sphere, the extras are
    /// left out of the neighbor count.
    /// </summary>
    private const int MAX_BUFFER = 64;
    int cnt;

    private void UpdateNearbyBoids()
    {
        if (nearbyBoids == null)
        {
            nearbyBoids = new Collider[MAX_BUFFER];
        }

        // cnt tells how many entries of nearbyBoids are valid for this step. Entries past cnt hold
        // stale colliders and must not be read.
        cnt = Physics.OverlapSphereNonAlloc(myTransform.position, controller.neighborDist, nearbyBoids, (int)controller.searchLayer);
    }

    private Vector3 cachedTP;

    private float noise;
    private float velocity;

    private Vector3 separation;
    private Vector3 alignment;
    private Vector3 cohesion;
    private Vector3 diff;

    private float avg;
    private float diffLen;
    private float scaler;

    private Collider[] nearbyBoids;
    private Collider boidCollider;

    private Transform bt;

    private Vector3 currentPosition;
	private Quaternion currentRotation;
	private Vector3 direction;

    private int avgInt;

    void FlyingFixedUpdate()
    {
        currentPosition = rb.position;
        currentRotation = rb.rotation;

        // get global velocity
        noise = Mathf.PerlinNoise(Time.time, noiseOffset) * 2 - 1;
        // PerlinNoise is mapped to about -1..1. With controller.velocity 2, velocityVariation 0.5
        // and noise -0.4, the speed is 2 * 0.8 = 1.6.
        velocity = controller.velocity * (1 + noise * controller.velocityVariation);

        separation = Vector3.zero;
        alignment = Vector3.zero;
        cohesion = targetPosition;

        UpdateNearbyBoids();

        // prevent dividing by zero
        if (cnt > 1) {
            // The boid's own collider is skipped, but when it is among the hits its slot in the
            // average is taken by targetPosition, which seeded cohesion. With self plus two
            // neighbors, cohesion is (target + p1 + p2) / 3. With no neighbors, cohesion is just
            // the target.
            for(int i = 0; i < cnt; i++) {

                boidCollider = nearbyBoids[i];

                if (boidCollider.gameObject == gameObject) {
                    continue;
                }

                bt = boidCollider.transform;

                // accumulate vectors
                separation += GetSeparationVector(bt);
                alignment += bt.forward;
                cohesion += bt.position;
            }

            avg = 1f / cnt;

            // final position calculations
            alignment *= avg;
            cohesion *= avg;
        }

        // average position to head to
        cohesion = (cohesion - currentPosition).normalized;

        // accumulate all three vectors
        direction = separation + alignment + cohesion;

        // calculate rotation 
        rotation = Quaternion.FromToRotation (Vector3.forward, direction.normalized);

        // The three steering terms are summed without weights and turned into a world rotation.
        // This method then eases toward that rotation and moves the boid forward.
        updateBoidPosition();
    }

    void updateBoidPosition() {

        // rotation
        if (rotation != currentRotation)
        {
            // ip is the share of the old rotation kept this step. With rotationCoeff 4 and a 0.02
            // s step, ip is about 0.923, so the boid turns about 8 percent of the way toward the
            // new heading.
            ip = Mathf.Exp(-controller.rotationCoeff * Time.deltaTime);

            rb.rotation = Quaternion.Slerp(rotation, currentRotation, ip);
        }

        // position
        if (controller.physicsBoids)
        {
            // physicsBoids chooses an impulse that builds up with drag and collisions, rather than
            // a kinematic move of exactly speed times step.
            rb.AddForce(myTransform.forward * (velocity * Time.deltaTime), ForceMode.Impulse);
        }
        else
        {
            rb.MovePosition(currentPosition + myTransform.forward * (velocity * Time.deltaTime));
        }
    }

    void updateBoidVelocity()
    {
        // Sets the angular velocity that would close the heading error in 0.2 s, and sets the
        // linear velocity to full speed along forward.
        rotation = Quaternion.FromToRotation(rb.transform.forward, direction.normalized);
        rotation.ToAngleAxis(out angle, out axis);
        if (angle != 0)
        {
            angularDisplacement = (axis * angle * Mathf.Deg2Rad);
            rb.angularVelocity = (angularDisplacement / 0.2f);
        }

        positionDelta = myTransform.forward * velocity;

        rb.velocity = positionDelta;
    }


    private float angle;
    private float ip;
    private Quaternion rotation;


    private Vector3 positionDelta;
    private Vector3 axis;
    private Vector3 angularDisplacement;

    

    void DockingFixedUpdate()
    {
        // possible pause if rotation is too great?
        myTransform.rotation = Quaternion.Lerp(myTransform.rotation, targetRoostTransform.rotation, dockingRotationSpeed);
        // Squared threshold, about 0.0055 units. Above it the boid covers 2 percent of the gap
        // each fixed step, so the gap shrinks by a factor.
        if (Vector3.SqrMagnitude(myTransform.position - targetRoostTransform.position) > 0.00003f)
        {
            myTransform.position = Vector3.Lerp(myTransform.position, targetRoostTransform.position, dockingMoveSpeed);
        }
        else
        {
            // Snaps exactly onto the roost and stops all motion before sitting, so no drift
            // remains.
            myTransform.position = targetRoostTransform.position;
            myTransform.rotation = targetRoostTransform.rotation;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            SetActionMode(actionMode.sitting);
        }
    }

    void SittingFixedUpdate()
    {
        if (controller.ambientRoostAlternate)
        {
            alternateTimer += Time.deltaTime;
            if (alternateTimer >= ambientRoostAlternateTime)
            {
                alternateTimer = 0f;
                // After each interval there is a 3 in 10 chance to leave the roost and go back to
                // ambient.
                if (UnityEngine.Random.Range(0, 10) < 3)
                {
                    SetBehaviorMode(behaviorMode.ambient);
                    if (controller.roostController != null)
                    {
                        controller.roostController.vacateRoost(targetRoost);
                    }
                }
            }
        }
    }

    private float sqrDistFromBite;
    private Vector3 biteDelta;


    void TransferingFixedUpdate()
    {
        // The transfer ends if the target is gone or has been fully consumed.
        if (targetConsumable == null  
            || targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer 
            || targetConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
        {
            consumer.StopTransfer();
            targetConsumable = null;
            SetActionMode(actionMode.flying);
            return;
        }

        biteDelta = bitePosition - rb.position;
        // The force uses the offset, directed toward the bite point.
        rb.AddForce(biteDelta * 5f);

        sqrDistFromBite = Vector3.SqrMagnitude(biteDelta);
        // The transfer also ends once the bite point is more than a quarter unit beyond the mouth
        // radius. With _mouthRadius 0.25 the squared limit is 0.25, which means 0.5 units.
        if (sqrDistFromBite > Mathf.Pow(consumer._mouthRadius + 0.25f, 2f))
        {
            consumer.StopTransfer();
            SetActionMode(actionMode.flying);
            return;
        }
    }

    /// <summary>
    /// The first contact point of the most recent collision. TransferingFixedUpdate pulls the boid
    /// toward it.
    /// </summary>
    private Vector3 bitePosition;

    void PlayerSearch()
    {
        // Squared distance: 25 means within 5 units the boid switches to chase.
        if (Vector3.SqrMagnitude(player.position - rb.position) < playerVisionDistSQR)
        {
            SetBehaviorMode(behaviorMode.chase);
        }
    }

    void FoodSearch()
    {
        highConsumable = null;
        highConsumeScore = -999f;
        // Scores at most the first eight nearby edibles per search.
        numberToCheck = Mathf.Min(consumer._nearbyEdibles.Count, 8);
        if (numberToCheck == 0)
        {
            return;
        }

        for (int i = 0; i < numberToCheck; i++)
        {
            testConsumable = consumer._nearbyEdibles[i];
            if (testConsumable == null)
            {
                continue;
            }

            // Score: -1 when more than four consumers share the item; +1 if it is partially
            // consumed, and +2 more if its vacuum lerp is between 0.25 and 0.6 with fewer than two
            // consumers; plus a distance term from 2 down to 0. Example: partially consumed, lerp
            // 0.4, one consumer, squared distance 4 gives 1 + 2 + 1 = 4.
            consumeScore = 0f;
            if (testConsumable.consumerList.Count > 4)
            {
                consumeScore -= 1;
            }

            if (testConsumable.currentObjectState == VVRConsumable.objectState.partiallyConsumed)
            {
                consumeScore += 1f;
                if (testConsumable.currentVacuumLerp > 0.25f && testConsumable.currentVacuumLerp < 0.6f && testConsumable.consumerList.Count < 2)
                {
                    consumeScore += 2f;
                }
            }

            consumeScore += 2f - Mathf.Clamp((testConsumable.gameObject.transform.position - myTransform.position).sqrMagnitude, 0f, 8f) * 0.25f;

            // The strict comparison keeps the earlier item on a tie. Starting at -999 makes the
            // first non-null item always win.
            if (consumeScore > highConsumeScore)
            {
                highConsumeScore = consumeScore;
                highConsumable = testConsumable;
            }
        }

        // If every entry checked was null, the current target stays.
        if (highConsumable != null) {
            targetConsumable = highConsumable;
        }
    }

    private VVRConsumable highConsumable;
    private VVRConsumable testConsumable;
    private float consumeScore;
    private float highConsumeScore;
    private int numberToCheck;

    int chaseAvoidInt;

    protected override void OnCollisionEnter(Collision collision)
    {
        if (noCollisions == true)
        {
            return;
        }
        base.OnCollisionEnter(collision);

        // Relative speed above 9 counts as a hard hit. It can break the grab and then either
        // disables the boid for good or sparks and restarts it.
        if (collision.relativeVelocity.magnitude > 9f)
        {
            if (isGrabbed == true && noLeashBreak == false)
            {
                Manipulator.instance.Break();
            }
            if (killOnBreak == true)
            {
                rb.useGravity = true;
                rb.isKinematic = false;
                if (GetComponent<BoxCollider>() != null && GetComponent<SphereCollider>() != null)
                {
                    GetComponent<BoxCollider>().enabled = true;
                    GetComponent<SphereCollider>().enabled = false;
                }
                enabled = false;
                return;
            }
            else
            {
                Spark();
                if (Power == true)
                {
                    // The outage lasts a quarter of the impact speed, limited to 3..15 seconds. A
                    // 20 m/s hit gives 5 s, and a 10 m/s hit gives 3 s.
                    Restart(Mathf.Clamp(collision.relativeVelocity.magnitude * 0.25f, 3f, 15f));
                }
            }
        }

        if (collision.contacts.Length <= 0)
        {
            return;
        }

        // Recorded for every contact, so later transfers pull toward where this collision
        // happened.
        bitePosition = collision.contacts[0].point;

        testConsumable = collision.collider.gameObject.GetComponentInParent<VVRConsumable>();

        if (testConsumable != null && testConsumable.boidsIgnore == false)
        {
            switch (currentBehavior)
            {

                case behaviorMode.destroy:
                    SetupTransfer(testConsumable);
                    break;

                case behaviorMode.searchAndDestroy:
                    SetupTransfer(testConsumable);
                    break;

                case behaviorMode.chase:
                    // Counts hits taken while chasing, capped at 3. SetupTransfer sets it back to
                    // zero.
                    if (chaseAvoidInt < 3)
                    {
                        chaseAvoidInt++;
                    }
                    break;

                case behaviorMode.deconstruct:
                    // While deconstructing, the boid bites only its own target or an item queued
                    // for deconstruction, and it adopts the latter as its target.
                    if (testConsumable == targetConsumable)
                    {
                        SetupTransfer(testConsumable);
                    }
                    else if (controller.toDeconstruct.Contains(testConsumable))
                    {
                        targetConsumable = testConsumable;
                        SetupTransfer(testConsumable);
                    }
                    break;
            }
        }
    }

    void RejoinSwarm()
    {
        SetActionMode(actionMode.flying);
    }

    void RoostUpdate()
    {
        if (controller.roostController != null)
        {
            // A free roost is claimed at once, so other boids will not choose it. The approach
            // point lies dockingDistance in front of it.
            if (targetRoost == null)
            {
                if (controller.roostController.unoccupiedRoostPositions.Count > 0)
                {
                    targetRoost = controller.roostController.unoccupiedRoostPositions[UnityEngine.Random.Range(0, controller.roostController.unoccupiedRoostPositions.Count)];
                    targetRoostTransform = targetRoost.transform;
                    targetRoostDock = targetRoostTransform.position + targetRoostTransform.forward * dockingDistance;
                    controller.roostController.occupyRoost(targetRoost);
                }
            }
            else if (Vector3.SqrMagnitude(myTransform.position - targetRoostDock) <= roostDetectionSqrDist && currentAction != actionMode.sitting)
            {
                SetActionMode(actionMode.docking);
            }
        }
    }

    public GameObject targetRoost;
    /// <summary>
    /// Set together with targetRoost in RoostUpdate. DockingFixedUpdate needs it to be non-null.
    /// </summary>
    [HideInInspector]
    public Transform targetRoostTransform;
    [HideInInspector]
    public Vector3 targetRoostDock;

    public VVRConsumable targetConsumable;

    private void SetupTransfer(VVRConsumable newConsumable)
    {
        chaseAvoidInt = 0;
        targetConsumable = newConsumable;
        // A transfer that is already running is not restarted. Construct passes false with the
        // target, deconstruct passes true with the target, and every other behavior passes only
        // true.
        if (consumer.isTransfering == false)
        {
            if (currentBehavior == behaviorMode.construct)
            {
                consumer.StartTransfer(false, targetConsumable);
            }
            else if (currentBehavior == behaviorMode.deconstruct)
            {
                consumer.StartTransfer(true, targetConsumable);
            }
            else
            {
                consumer.StartTransfer(true);
            }
        }
        // The velocities are cleared after the mode change so the bite pull starts from rest.
        SetActionMode(actionMode.transfering);
        rb.angularVelocity = Vector3.zero;
        rb.velocity = Vector3.zero;
    }

    private actionMode preGrabAction;
    private behaviorMode preGrabBehavior;

    /// <summary>
    /// Shapes the struggle force over each struggle period. The value is mapped from 0..1 to -1..1.
    /// </summary>
    [CurveRange]
    [SerializeField]
    AnimationCurve struggleCurve;
    private float struggleTimer = 0f;
    private float struggleFreq = 0f;

    private float stretch;
    private float length;
    private int breakCount = 0;
    /// <summary>
    /// Makes a single stretch above the threshold count only once, until the stretch drops back
    /// below the lower threshold.
    /// </summary>
    private bool alreadyIncrementedBreakCount = false;
    private float breakValue;

    //
    // Public Functions
    //

    public override void GrabInitialize()
    {
        // preGrabAction is recorded before the switch to held, so BADefault can restore it after
        // release.
        base.GrabInitialize();
        preGrabAction = currentAction;
        GlobalCoroutineContainer.AddThread(controller.ScatterSwarm(4f, 3f), controller);
        if (controller.canAttack == true)
        {
            controller.SetSwarmBehavior(behaviorMode.chase);
        }
        if (GetComponent<FixedJoint>())
        {
            // Caps the joint's break force at 150 while held.
            GetComponent<FixedJoint>().breakForce = 150f;
        }

		if (currentAction == actionMode.hugging) {
			// Clears the global hug flag, so another boid may start a hug once this one is
			// grabbed.
			EagerMaster.instance.playerUnderAttack = false;
		}
		
        SetActionMode(actionMode.held);

        highLOD = true;
    }

    void HeldFixedUpdate()
    {
        // random struggling
        if (power == true)
        {
            // A new random direction is drawn after each period of 0.8 to 2 s. A direction with a
            // dot of -0.3 or less against the Manipulator's t forward is flipped.
            struggleTimer += Time.deltaTime;
            if (struggleTimer >= struggleFreq)
            {
                randomDirection = UnityEngine.Random.onUnitSphere * scalar;
                if (Vector3.Dot(randomDirection, Manipulator.instance.t.forward) <= -0.3f)
                {
                    randomDirection = -randomDirection;
                }
                struggleTimer = 0f;

                struggleFreq = UnityEngine.Random.Range(0.8f, 2f);
            }

            rb.rotation = Quaternion.Lerp(rb.rotation, Quaternion.LookRotation(randomDirection), 0.2f);
            // The force factor is curve * 2 - 1: a curve value of 0.75 pushes at half strength
            // along the direction, and 0.5 pushes not at all.
            rb.AddForce(randomDirection * (struggleCurve.Evaluate(struggleTimer/struggleFreq) * 2 - 1));
        }

        // leash break check
        if (noLeashBreak == false)
        {
            // stretch is the squared gap between the grab point and the point grabTargetDistance
            // ahead of the Manipulator. Dividing by the squared leash length plus 5 makes long
            // leashes tolerate more. With stretch 5 and length 3, breakValue is 0.625 and counts.
            stretch = Vector3.SqrMagnitude(Manipulator.instance.grabLocation - ((Quaternion.identity * Manipulator.instance.transform.forward * Manipulator.instance.grabTargetDistance) + Manipulator.instance.transform.position));
            length = Vector3.SqrMagnitude(Manipulator.instance.transform.position - Manipulator.instance.grabLocation);
            breakValue = stretch / (length + 5);
            if (breakValue > 0.5f && alreadyIncrementedBreakCount == false)
            {
                breakCount += 1;
                alreadyIncrementedBreakCount = true;
                if (breakCount >= 3)
                {
                    // The third separate over-stretch breaks the grab and resets the count.
                    Manipulator.instance.Break();
                    breakCount = 0;
                    alreadyIncrementedBreakCount = false;
                }
            }
            else if (breakValue < 0.45f)
            {
                alreadyIncrementedBreakCount = false;
            }
        }
    }

    public override void GrabRelease()
    {
        base.GrabRelease();

        if (EagerMaster.instance.playerUnderAttack == true)
        {
            EagerMaster.instance.playerUnderAttack = false;
        }

        // Puts back the Manipulator forces captured in Start.
        Manipulator.instance.grabForce = manipGForce;
        Manipulator.instance.counterForce = manipCForce;
        myTransform.localScale = new Vector3(1, 1, 1);
        // Restores the pre-grab action or behavior, then switches to the low-detail mesh.
        BADefault();

        highLOD = false;
    }

    public void OnRemovedHeadset()
    {
        if (Straps != null)
        {
            Straps.Deactivate();
        }
        highLOD = false;
    }

    // turn power off / on
    void Restart(float duration)
    {
        // Only one restart runs at a time. A hit during an outage does not extend it.
        if (restartThread == null || !restartThread.IsRunning)
        {
            restartThread = GlobalCoroutineContainer.AddThread(RestartCoroutine(duration), this);
        }
    }

    IEnumerator RestartCoroutine(float duration)
    {
        // turn the power off
        Power = false;

        // Waits until the power flag reads false before counting down the outage.
        while (Power == true)
        {
            yield return null;
        }

        float t = 0f;
        while (t < duration)
        {
            // Each frame there is a 1 in 600 chance of a spark with a random upward push and
            // torque, so a dead boid twitches now and then.
            int r = UnityEngine.Random.Range(0, 600);
            if (r == 0)
            {
                Spark();
                if (GetComponent<Rigidbody>() != null)
                {
                    GetComponent<Rigidbody>().AddForce(Vector3.up * UnityEngine.Random.Range(8f, 24f));
                    GetComponent<Rigidbody>().AddTorque(base.transform.position * UnityEngine.Random.Range(-0.07f, 0.07f));
                }
            }
            t += Time.deltaTime;

            yield return null;
        }

        // turn the power back on
        Power = true;

        // Setting Power to true above starts PowerUpCoroutine. The boid resumes moving only when
        // that coroutine finishes its flicker.
        yield return null;
    }

    // PowerDown for basic visual indicator while power is off
    IEnumerator PowerDownCoroutine()
    {
        // Cleared before the flicker so steering stops at once. The boid also drops its flying
        // slot and any music it carries.
        power = false;
        if (BoidSoundPool.instance != null)
        {
            BoidSoundPool.instance.StopBoidSound(this);
            BoidSoundPool.instance.PlayBoidSound(BoidSoundType.off, this);
		

            if (controller.flyingSoundBoids.Contains(this))
            {
                controller.flyingSoundBoids.Remove(this);
            }

            if (BoidSoundPool.instance.musicEmitter[0].GetAttachedObject() == this)
            {
                BoidSoundPool.instance.StopBoidMusic();
            }
        }

        float t = 0.7f;
        while (t > 0f)
        {
            // Each frame there is a 1 in 10 chance to swap the eye state, over 0.7 s, ending on
            // black.
            int r = UnityEngine.Random.Range(0, 10);
            if (r == 0)
            {
                if (eyeWhite.activeSelf == true)
                {
                    eyeWhite.SetActive(false);
					eyeBlack.SetActive(true);
                }
                else
                {
                    eyeWhite.SetActive(true);
					eyeBlack.SetActive(false);
                }
            }
            t -= Time.deltaTime;
            yield return null;
        }
		eyeWhite.SetActive(false);
		eyeBlack.SetActive(true);

        // Gravity and the box collider make the unpowered boid fall and settle like a box.
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().useGravity = true;
        }
        if (GetComponent<BoxCollider>() != null && GetComponent<SphereCollider>() != null)
        {
            GetComponent<BoxCollider>().enabled = true;
            GetComponent<SphereCollider>().enabled = false;
        }

        yield return null;
    }

    // PowerUp for basic visual indicator while power comes on
    IEnumerator PowerUpCoroutine()
    {
        // Plays the power-on sound and restarts any chase or hug music before the 1.1 s flicker.
        if (BoidSoundPool.instance != null)
        {
            BoidSoundPool.instance.PlayBoidSound(BoidSoundType.on, this);
            setUpMusic(currentBehavior, currentAction);
        }
        float t = 1.1f;
        while (t > 0)
        {
            int r = UnityEngine.Random.Range(0, 10);
            if (r == 0)
            {
                if (eyeWhite.activeSelf == true)
                {
                    eyeWhite.SetActive(false);
					eyeBlack.SetActive(true);
                }
                else
                {
                    eyeWhite.SetActive(true);
					eyeBlack.SetActive(false);
                }
            }
            t -= Time.deltaTime;
            yield return null;
        }
        eyeWhite.SetActive(true);
		eyeBlack.SetActive(false);
        // Reverses the power-down physics: no gravity and the sphere collider. It happens before
        // the power flag is set, so steering resumes with the flying setup.
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().useGravity = false;
        }
        if (GetComponent<BoxCollider>() != null && GetComponent<SphereCollider>() != null)
        {
            GetComponent<BoxCollider>().enabled = false;
            GetComponent<SphereCollider>().enabled = true;
        }
        // BADefault runs before power is restored, so the restored mode is in place when the next
        // tick runs.
        BADefault();

        power = true;

        yield return null;
        if (BoidSoundPool.instance != null)
        {
            // Passes flying whatever the current action is, so after power-up the boid may take a
            // flying sound slot.
            setUpFlyingSound(actionMode.flying);
        }
    }

    // PowerDown call
    void PowerDown()
    {
		// Guards against starting a power-down when the flag is already false.
		if (power == false) {
			return;
		}

        if (powerDownThread == null || !powerDownThread.IsRunning)
        {
            powerDownThread = GlobalCoroutineContainer.AddThread(PowerDownCoroutine(), this);
        }
    }

    // PowerUp call
    void PowerUp()
    {
		// Guards against starting a power-up when the flag is already true.
		if (power == true) {
			return;
		}

        if (powerUpThread == null || !powerUpThread.IsRunning)
        {
            powerUpThread = GlobalCoroutineContainer.AddThread(PowerUpCoroutine(), this);
        }
    }

    void Spark()
    {
        GlobalCoroutineContainer.AddThread(SparkCoroutine(), this);
    }

    /// <summary>
    /// Plays the child particle system for 0.1 s. A boid without particles only yields one frame.
    /// </summary>
    IEnumerator SparkCoroutine()
    {
        if (particles != null)
        {
            particles.Play();
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.1f, this);
            particles.Stop();
        }

        yield return null;
    }

    void BADefault()
    {
        // Order matters: a boid still grabbed stays held; otherwise an attacking controller sends
        // it to chase; otherwise its pre-grab action is restored, except that docking or sitting
        // becomes ambient. Assigning currentAction directly skips the sound handling in
        // SetActionMode.
        if (isGrabbed == true)
        {
            currentAction = actionMode.held;
        }
        else if (controller.canAttack == true)
        {
            SetBehaviorMode(behaviorMode.chase);
        }
        else if (preGrabAction != actionMode.docking && preGrabAction != actionMode.sitting)
        {
            currentAction = preGrabAction;
        }
        else
        {
            SetBehaviorMode(behaviorMode.ambient);
        }
        return;
    }
}
