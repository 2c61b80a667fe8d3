using UnityEngine;

/// <summary>
/// Turns the head toward the look target on yaw only. For small angles it shifts the eye target
/// sideways instead of turning the head.
/// </summary>
public class ElizaRotationFollow : MonoBehaviour 
{
	public VVR_Eliza sceneReference;

	private ObjectBase elizaObject;
	private Vector3 lookPosition;
	private Vector3 lookRotation;
	private float lookStartY;

	/// <summary>
	/// The model faces backwards compared with LookAt, so 180° is added to every look.
	/// </summary>
	private Vector3 extraTurn = new Vector3(0.0f, 180.0f, 0.0f);
	public GameObject eyeTarget;
	//config factors
	public float sideEyeAngleMax = 45.0f;
	//the portion of eyeLookMax, in terms of horizontal eye position, you want to stop lookging with just the eyes
	public float sideEyeXRange = 0.2f;
	//how fast she turns to face the camera
	public float lookEasing = 0.1f;
	public float slowLookEasing = 0.04f;
	//how fast her eye direction changeds based on how much she turned to face the camera
	public float eyeEasing = 0.5f;

	private Vector3 eyeStartPosition;
	private Vector3 eyeLookPosition;
	private float eyeXOffset;

	private Vector3 savedTargetPosition;

	private float lookTime;
	private float lookDuration;
	private float t;
	private Quaternion startLookRotation;
	private Quaternion targetRotation;
	private bool doingLook;
	private bool turnOnLookAtEnd;
	private bool useSlowLook;

	public float lookAwayAngle = -90.0f;
	private Vector3 lookAwayVector;

	//handle grab behavior
	private bool doEyeLookOnly;
	private bool beingGrabbed;
	private ElizaTeleportEffect grabEffect;
	private float grabEffectTime = 0.4f;
	private Transform _lookTarget;
	private bool lookingAway;
	[HideInInspector]
	public bool lookEnabled = false;

	public ObjectBase elizaObjReference 
	{
		get {return elizaObject;}
	}

	public bool doingRise
	{
		get {return doingLook;}
	}

	public Transform lookTarget
	{
		get {return _lookTarget;}
	}

	// Use this for initialization
	void Start () 
	{
		eyeStartPosition = eyeTarget.transform.localPosition;
		elizaObject = GetComponentInParent<ObjectBase>();
		grabEffect = GetComponent<ElizaTeleportEffect>();
		lookAwayVector = new Vector3(0.0f, lookAwayAngle, 0.0f);
	}

	void OnEnable()
	{
		Teleporter.OnFinishTeleportEvent += playerTeleported;
	}
	
	void OnDisable()
	{
		Teleporter.OnFinishTeleportEvent -= playerTeleported;
	}

	// Update is called once per frame
	void Update () 
	{
		if(elizaObject.isGrabbed && !beingGrabbed)
		{
			beingGrabbed = true;
			grabEffect.StartAmbientBlocky(grabEffectTime);

			//swoop sound
			sceneReference.PlayElizaGrabFeedback();
		}

		if(beingGrabbed && !elizaObject.isGrabbed)
		{
			beingGrabbed = false;
			grabEffect.CompleteAmbientBlocky(grabEffectTime);

			//grab let go sound
			sceneReference.EndElizaGrabFeedback();
		}

		if(lookEnabled && !elizaObject.isGrabbed)
		{
			//try setting the look right to eliza's top appendage
			lookPosition = _lookTarget.position;
			// The target is flattened to this object's height so that LookAt only changes yaw.
			lookPosition.y = transform.position.y;
			// The yaw before LookAt is taken as the start, so the head eases from where it was.
			lookStartY = transform.rotation.eulerAngles.y;

			//eye rotation
			transform.LookAt (lookPosition);
			if(lookingAway)
			{
				transform.Rotate(extraTurn + lookAwayVector);
			}
			else
			{
				transform.Rotate (extraTurn);
			}
			lookRotation = transform.rotation.eulerAngles;
			//eyeball movement
			eyeLookPosition = eyeStartPosition;
			if(doEyeLookOnly)
			{
				//need to handle the fact that they will rotate too quickly from 0 to 180 degrees, or 359 to 0 degrees
				//put nearest equivalent angles in terms of -180 to 540
				if(lookStartY - lookRotation.y > 180.0f)
				{
					lookStartY -= 360.0f;
				}
				else if(lookRotation.y - lookStartY > 180.0f)
				{
					lookStartY += 360.0f;
				}

				// Exponential smoothing toward angle ÷ sideEyeAngleMax × sideEyeXRange. For
				// example, 22.5° gives 0.1 with the defaults, and eyeEasing 0.5 closes half the
				// remaining gap each frame. Abs keeps this positive; the side is chosen below.
				eyeXOffset = (1.0f - eyeEasing) * eyeXOffset
						+ eyeEasing * (Mathf.Abs(lookRotation.y - lookStartY) / sideEyeAngleMax * sideEyeXRange);

				//clip to range
				if(eyeXOffset > sideEyeXRange)
				{
					eyeXOffset = sideEyeXRange;
				}
				if(eyeXOffset < -sideEyeXRange)
				{
					eyeXOffset = -sideEyeXRange;
				}
			}
			else
			{
				eyeXOffset = 0.0f;
			}

			if(lookRotation.y > lookStartY) //positive x
			{
				eyeLookPosition.x -= eyeXOffset;
			}
			else //negative x
			{
				eyeLookPosition.x += eyeXOffset;
			}
			eyeTarget.transform.localPosition = eyeLookPosition;

			//head rotation. I think it'd be positive in the starting y rotation of eliza is 0.0f degrees		
			if(doEyeLookOnly)
			{
				//hence, if we're going for an eye look, we don't want the head to turn at all if he's looking in her eyebox
				lookRotation.y = lookStartY;
			}
			else
			{
				//need to handle the fact that they will rotate too quickly from 0 to 180 degrees, or 359 to 0 degrees
				//put nearest equivalent angles in terms of -180 to 540
				if(lookStartY - lookRotation.y > 180.0f)
				{
					lookStartY -= 360.0f;
				}
				else if(lookRotation.y - lookStartY > 180.0f)
				{
					lookStartY += 360.0f;
				}

				if(!useSlowLook)
				{
					// Each frame the head covers a lookEasing fraction of the remaining yaw. For
					// example, 0.1 of a 40° gap is 4°.
					lookRotation.y = (1.0f - lookEasing) * lookStartY
							+ lookEasing * lookRotation.y;
				}
				else
				{
					lookRotation.y = (1.0f - slowLookEasing) * lookStartY
							+ slowLookEasing * lookRotation.y;
				}
			}

			transform.rotation = Quaternion.Euler (lookRotation);
		}
		else if(doingLook)
		{
			handleTurn();
		}
	}

	private void handleTurn()
	{
		if(lookTime > lookDuration)
		{
			doingLook = false;

			if(turnOnLookAtEnd)
			{
				turnOnLookAtEnd = false;
				lookEnabled = true;
				// doAnyway bypasses the elizaIsOn check so that the look starts as soon as the
				// rise finishes.
				ReevaluateTarget(true);
			}
		}
		else
		{
			lookTime += Time.deltaTime;
			t = (lookTime/lookDuration);
			t = Mathf.Sin (t * Mathf.PI * 0.5f);

			transform.rotation = Quaternion.Lerp (startLookRotation, targetRotation, t);
		}
	}

	private void SetGrab()
	{
		beingGrabbed = true;
	}

	private void playerTeleported(Vector3 startpos, Vector3 endpos)
	{
		ReevaluateTarget (false);
	}

	public void ReevaluateTarget(bool doAnyway = false)
	{
		if(sceneReference.elizaIsOn || doAnyway)
		{
			//try setting the look right to eliza's top appendage			
			if(_lookTarget == null)
			{
				// If no target was set, the main camera is used.
				_lookTarget = Camera.main.transform;
			}
			lookPosition = _lookTarget.position;
			lookPosition.y = transform.position.y;
			lookStartY = transform.rotation.eulerAngles.y;

			//eye rotation
			transform.LookAt (lookPosition);

			if(lookingAway)
			{
				transform.Rotate(extraTurn + lookAwayVector);
			}
			else
			{
				transform.Rotate (extraTurn);
			}
			lookRotation = transform.rotation.eulerAngles;

			// Below sideEyeAngleMax only the eyes move and the head yaw holds. This choice stays
			// fixed until the next reevaluation.
			if(Mathf.Abs (Mathf.DeltaAngle (lookStartY, lookRotation.y)) < sideEyeAngleMax)
			{
				doEyeLookOnly = true;
			}
			else
			{
				doEyeLookOnly = false;
				//need to handle the fact that they will rotate too quickly from 0 to 180 degrees, or 359 to 0 degrees
				//put nearest equivalent angles in terms of -180 to 540
				if(lookStartY - lookRotation.y > 180.0f)
				{
					lookStartY -= 360.0f;
				}
				else if(lookRotation.y - lookStartY > 180.0f)
				{
					lookStartY += 360.0f;
				}
			}

			// The head is not turned here. Update eases it toward the target when the look is
			// enabled.
			savedTargetPosition = _lookTarget.position;

			//keep head pointing in the same rotation at the end
			lookRotation.y = lookStartY;

			transform.rotation = Quaternion.Euler (lookRotation);
		}
	}

	public void DoTurn(Quaternion tRotation, float lDuration)
	{
		//initialize
		doingLook = true;
		targetRotation = tRotation;
		startLookRotation = transform.rotation;
		lookDuration = lDuration;
		lookTime = 0.0f;
	}

	public void RiseTurn(float lDuration)
	{
		if(_lookTarget == null)
		{
			_lookTarget = Camera.main.transform;
		}
		//the new behavior for eliza looking at a target is for her to prepare rotation posing, then enable lookat at
		turnOnLookAtEnd = true;

		//keep the last look direction going 
		//for the head turn

		//NO eye movement

		Vector3 targetRotationVector = transform.rotation.eulerAngles;

		// Only yaw is kept, so the rise ends upright.
		targetRotationVector.x = 0.0f;
		targetRotationVector.z = 0.0f;

		DoTurn (Quaternion.Euler (targetRotationVector), lDuration);
	}

	public void SetLookTarget(Transform nTarget)
	{
		_lookTarget = nTarget;
	}

	public void SetLookAway(bool newLookAway)
	{
		lookingAway = newLookAway;
		ReevaluateTarget(false);
	}

	public void SlowLook (bool newLook)
	{
		useSlowLook = newLook;
	}
}
