/*
 * Tracks how much of an object vacuum consumers have drained or refilled. It keeps a value clamped
 * between 0 and totalVacuumValue, moves the object through five visual states, and writes vacuum
 * position, power, range, fill and glimmer values to the renderer through one shared
 * MaterialPropertyBlock. Consumers report entering and leaving range. While any are recorded,
 * UpdateVacuumProperties picks a main affector and eases the shader toward its power and range.
 * The value changes through per-frame Transfer calls or a single OneShotTransfer, and both can
 * hand the rest of the change to AnimationUpdate. SetObjectState swaps mesh, material, layer and
 * kinematic state, and the first switch into a ghost state raises OnVacuumedUpEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class VVRConsumable : MonoBehaviour {
	
	
	/// <summary>
	/// Raised from setObjectGhost with the instance that just became a ghost, that is, entered
	/// fullyConsumedStatic or fullyConsumedGlimmer from a non-ghost state.
	/// </summary>
	public static event OnVacuumedUpEventHandler OnVacuumedUpEvent;
	public delegate void OnVacuumedUpEventHandler(VVRConsumable consumedObj);
	
	/// <summary>
	/// The two whole states mean the value is full, partiallyConsumed sits between full and empty,
	/// and both fullyConsumed states mean the value is 0, with Glimmer keeping the ghost visible.
	/// </summary>
	public enum objectState {wholeStatic, wholeShaking, partiallyConsumed,fullyConsumedStatic, fullyConsumedGlimmer}
	/// <summary>
	/// Seconds a glimmer fade takes to go from 0 to 1; Transfer also compares currentVacuumLerp
	/// against it as the top-off threshold.
	/// </summary>
	private const float glimmerTransDur = .75f;

	/// <summary>
	/// The renderer's material captured at initialization; the Vacuum and Ghost variations are
	/// looked up from it, and wholeStatic restores it.
	/// </summary>
	private Material sharedStaticMat;

	/// <summary>
	/// Set while a one-shot transfer runs. While it is set OneShotTransfer refuses,
	/// UpdateMainConsumer keeps the assigned affector, and onExitVacuumRange leaves the affector
	/// and shader position in place.
	/// </summary>
	[HideInInspector]
	public bool dontStartNewTransfer = false;

	[HideInInspector]
	public Rigidbody rb;
	/// <summary>
	/// When set, the main affector is taken from Manipulator.instance.blackHole instead of scoring
	/// the consumer list.
	/// </summary>
	public bool singleConsumer;
	public bool boidsIgnore = false;

	[HideInInspector]
	public VVRConsumer mainAffector;

	/// <summary>
	/// Meshes are swapped only when highPolyMesh is assigned: low for wholeStatic, high for
	/// shaking, partial and glimmer. If lowPolyMesh is empty, initialize fills it with the filter's
	/// current mesh.
	/// </summary>
	public Mesh lowPolyMesh;
	public Mesh highPolyMesh;

	private MeshFilter mFilter;

	[Header("Vac Values")][Space]
	public float totalVacuumValue = 0;
	/// <summary>
	/// A value strictly between 0 and 1 makes initializeState start the object partially consumed
	/// at that fraction of the total.
	/// </summary>
	public float partialStartPercent = 0;

	private Material currentMaterial;

	private bool originalKinematic;
	private int originalLayer;

	[Space]
	[Header ("Vac Visual FX")]
	public float vacuumEffectScalar = 1.0f;

	#region vac shader properties
	
	/// <summary>
	/// Static, so every instance shares the shader property IDs that updateMaterialPropIDs looks
	/// up.
	/// </summary>
	private static int suckPropID;
	private static int vacPowerPropID;
	private static int vacRangePropID;
	private static int vacPosPropID;
	private static int glimmerTransPropID;
	private static int seedPropID = 0;
	private float fullMass;
	#endregion

	#region Vac bools
	
	[Space]
	[Header ("Vac Bools")]
	public bool destroyOnConsume = false;
	public bool unconsumable = false;
	
	/// <summary>
	/// True while consumerList is non-empty; it keeps UpdateVacuumProperties looping and makes the
	/// glimmer show.
	/// </summary>
	public bool isBeingAffectedByVacuum = false;
	
	public bool usePhysicsVacuum = false;

	#region Vac Consumer values

	[HideInInspector]
	public List<VVRConsumer> consumerList = new List<VVRConsumer>(5);

	/// <summary>
	/// Each linked consumable receives the same one-shot transfer, called with linked set to false
	/// so it is not passed on again.
	/// </summary>
	public List<VVRConsumable> linkedConsumables = new List<VVRConsumable>();

	
	#endregion
	
	#region Vac currentVacuum
	private float _currentVacuumValue;
	public Renderer oRenderer {get;private set;}
	
	
	/// <summary>
	/// Clamps on write. With a total of 20, setting 25 stores 20 and setting -3 stores 0.
	/// </summary>
	public float currentVacuumValueCapped {
		get{ return _currentVacuumValue;}
		set{ _currentVacuumValue = Mathf.Clamp(value, 0, totalVacuumValue); }
	}

	/// <summary>
	/// Doubled before dividing, so it reaches 1 at half the total. With a total of 20, a value of 5
	/// gives 0.5 and any value of 10 or more gives 1.
	/// </summary>
	public float currentVacuumLerp {
		get{ return Mathf.Clamp01(currentVacuumValueCapped * 2 / totalVacuumValue ); }
	}
	#endregion

	#region Internal Vac values
	private float internalVacPower;
	private float internalVacRange = 1;

	#endregion

	#endregion	

	#region Object States
	private bool initialized = false;
	
	private bool stateInitialized = false;
	
	private MaterialPropertyBlock block;
	#endregion
	
	private WaitForSeconds wfs;
	/// <summary>
	/// Seconds since the main consumer was last chosen.
	/// </summary>
	private float mainConsumerYield = 0.0f;
	private Coroutine vacPropCoroutine;
	private Coroutine oneShotCoroutine;

	#region main consumer update private vars
	/// <summary>
	/// Scratch fields that UpdateMainConsumer reuses on each call.
	/// </summary>
	private VVRConsumer tempConsumer, highConsumer;
	private float consumerScore, highConsumerScore;
	private int numberToCheck;
	#endregion	
	private float currentFrameTransfer;
	
	private float startSpewPower;
	/// <summary>
	/// Set once the last of a drain has been handed to an animation; Transfer with a negative rate
	/// returns 0 while it is set. A positive rate or the animation reaching 0 clears it.
	/// </summary>
	private bool drainingTheDregs = false;

	/// <summary>
	/// Both calls are guarded by flags, so later calls from SetObjectState or LoadFromSaveData do
	/// no repeated work unless forced.
	/// </summary>
	private void Start(){
		initialize();
		initializeState();
	}

	#region init functions
	
	/// <summary>
	/// Runs its body once per instance, caching components and the original layer, material and
	/// kinematic flag that ghost mode later restores.
	/// </summary>
	private void initialize(){
		if(!initialized){
			initialized = true;
			rb = gameObject.GetComponentInChildren<Rigidbody>();
			// With a Rigidbody of mass 2 and Random.value 0.5, the total is 15 + 5 * 0.5 * 2 = 20.
			// Without one, the total falls between 15 and 40.
			if(totalVacuumValue == 0){
				if(rb != null){
					totalVacuumValue = 15 + (5 * Random.value * rb.mass);
				}else{
					totalVacuumValue = 15 + (25 * Random.value);
				}
			}
			mFilter = GetComponent<MeshFilter>();
			if(lowPolyMesh == null && highPolyMesh != null){
				lowPolyMesh = mFilter.mesh;
			}
			block = new MaterialPropertyBlock();
			oRenderer = GetComponentInChildren<Renderer>();
			currentMaterial = oRenderer.sharedMaterial;
			sharedStaticMat = currentMaterial;
			originalLayer = gameObject.layer;
			// The lookup runs while seedPropID still holds its initial 0, and after that the IDs
			// are shared.
			if(seedPropID == 0){
				updateMaterialPropIDs();	
			}
			if(rb != null){
				originalKinematic = rb.isKinematic;
			}
		}
	}
	
	
	/// <summary>
	/// forceInitialize lets LoadFromSaveData apply saved values after Start has already run.
	/// </summary>
	private void initializeState(bool forceInitialize = false){
		if(!stateInitialized || forceInitialize){
			stateInitialized = true;
			// With partialStartPercent 0.4 and a total of 20, the value starts at 8 and the
			// partial material is forced on.
			if(partialStartPercent > 0 && partialStartPercent < 1){
				currentVacuumValueCapped = partialStartPercent * totalVacuumValue;
				UpdatePartialMaterial(true);
			}else{
				// Any other percent resets the value from the state: whole and partial states
				// become full, and consumed states become empty and static.
				if(currentObjectState == objectState.wholeStatic || currentObjectState == objectState.wholeShaking || currentObjectState == objectState.partiallyConsumed){
					currentVacuumValueCapped = totalVacuumValue;
					currentObjectState = isBeingAffectedByVacuum ? objectState.wholeShaking : objectState.wholeStatic;
				}else{
					currentVacuumValueCapped = 0.0f;
					currentObjectState = objectState.fullyConsumedStatic;
				}
				// Forced so mesh, material, layer and kinematic state are applied even when the
				// enum already matches.
				SetObjectState(currentObjectState, true);
			}
		}
	}
	
	#endregion

	#region VacuumtEvents

	
	
	
	/// <summary>
	/// Ignores consumers it already holds. Static states are raised to their active counterparts,
	/// and the property coroutine starts only for shaking or partial objects, so ghosts never run
	/// it.
	/// </summary>
	public void onEnterVacuumRange(VVRConsumer consumer){
		if(consumerList.Contains(consumer)){
			return;
		}else{
			consumerList.Add(consumer);
			isBeingAffectedByVacuum = true;
			if(currentObjectState == objectState.wholeStatic){
				SetObjectState(objectState.wholeShaking);
			}else if(currentObjectState == objectState.fullyConsumedStatic){
				SetObjectState(objectState.fullyConsumedGlimmer);
			}
			if(currentObjectState == objectState.wholeShaking || currentObjectState == objectState.partiallyConsumed){
				if(vacPropCoroutine == null){
					vacPropCoroutine = StartCoroutine(UpdateVacuumProperties());
				}
			}			
		}
	}

	/// <summary>
	/// Remove returns false for consumers not held, so those calls do nothing. When the last one
	/// leaves, the shader position is parked at (1000,1000,1000) unless a one-shot is running.
	/// </summary>
	public void onExitVacuumRange(VVRConsumer consumer){
		if(!consumerList.Remove(consumer)){
			return;
		}else{
			if(consumerList.Count < 1){
				isBeingAffectedByVacuum = false;
				if(!dontStartNewTransfer){
					mainAffector = null;
					block.SetVector(vacPosPropID, new Vector3(1000f,1000f,1000f));
					oRenderer.SetPropertyBlock(block);
					if(currentObjectState == objectState.wholeShaking){
						SetObjectState(objectState.wholeStatic);
					}
				}

			}
		}
	}

	
	/// <summary>
	/// OnDisable stops the property coroutine, so it is restarted here if consumers were still
	/// recorded.
	/// </summary>
	public void OnEnable(){
		if(consumerList.Count > 0){
			if(currentObjectState == objectState.wholeShaking || currentObjectState == objectState.partiallyConsumed){
				if(vacPropCoroutine == null){
					vacPropCoroutine = StartCoroutine(UpdateVacuumProperties());
				}
			}			
		}
	}

	#endregion

	#region consumer update

	/// <summary>
	/// Loops once per frame while any consumer is in range. It picks a main consumer when none is
	/// set or every 0.15 seconds, then eases power and range toward that consumer's values by 9 *
	/// deltaTime per frame, about 0.15 at 60 fps, and snaps once within 0.01.
	/// </summary>
	IEnumerator UpdateVacuumProperties(){
		while(isBeingAffectedByVacuum){
			mainConsumerYield += Time.deltaTime;
			if(mainAffector == null || mainConsumerYield > .15f){
				UpdateMainConsumer();
				mainConsumerYield = 0;
			}
			if(unconsumable){
				internalVacPower = Mathf.Lerp(internalVacPower, mainAffector.vacuumPower, 9f * Time.deltaTime);
				internalVacRange = Mathf.Lerp(internalVacRange, mainAffector.vacuumRange, 9f * Time.deltaTime);
				if(Mathf.Abs(mainAffector.vacuumPower - internalVacPower) < 0.01f){
					internalVacPower = mainAffector.vacuumPower;
				}
				
				if(Mathf.Abs(mainAffector.vacuumRange - internalVacRange) < 0.01f){
					internalVacRange = mainAffector.vacuumRange;
				}
			}else{
				internalVacPower = Mathf.Lerp(internalVacPower, mainAffector.vacuumPower, 9f * Time.deltaTime);
				internalVacRange = Mathf.Lerp(internalVacRange, mainAffector.vacuumRange, 9f * Time.deltaTime);
				if(Mathf.Abs(mainAffector.vacuumPower - internalVacPower) < 0.01f){
					internalVacPower = mainAffector.vacuumPower;
				}
				
				if(Mathf.Abs(mainAffector.vacuumRange - internalVacRange) < 0.01f){
					internalVacRange = mainAffector.vacuumRange;
				}
			}
			
			block.SetVector(vacPosPropID, mainAffector.mouthTransform.position);
			block.SetFloat (vacPowerPropID, internalVacPower * vacuumEffectScalar);
			block.SetFloat (vacRangePropID, internalVacRange);
			oRenderer.SetPropertyBlock (block);
			yield return null;
		}
		// Cleared so later range or one-shot events can start the coroutine again.
		vacPropCoroutine = null;
		yield break;
	}

	#region update main consumer
	/// <summary>
	/// Chooses the consumer whose effect the shader shows, scoring only the first 12 entries of
	/// consumerList.
	/// </summary>
	private void UpdateMainConsumer(){

		// During a one-shot the consumer assigned by OneShotTransfer stays in place.
		if(dontStartNewTransfer && mainAffector != null){
			return;
		}
		
		if(singleConsumer){
			mainAffector = Manipulator.instance.blackHole.vacConsumer;
			return;
		}
		highConsumer = null;
		highConsumerScore = float.NegativeInfinity;
		numberToCheck = Mathf.Min(consumerList.Count, 12);
		for(int i = 0; i < numberToCheck; i++){
			tempConsumer = consumerList[i];			
			consumerScore = 0;
			// A consumer that is transferring adds 3 when sucking and 2 otherwise, so active
			// consumers outrank idle ones.
			if(tempConsumer.isTransfering){
				if(tempConsumer.isSucking){
					consumerScore += 3;
				}else{
					consumerScore += 2;
				}
			}
			// Adds closeness from squared distance, which only matters within one unit: a mouth
			// 0.5 units away gives 1 - 0.25 = 0.75.
			consumerScore += 1 - Mathf.Clamp01((tempConsumer.mouthTransform.position - transform.position).sqrMagnitude);
			
			consumerScore += tempConsumer.shaderPriority;
			// A strict comparison starting below any score means the first consumer checked
			// always wins unless a later one scores higher.
			if(consumerScore > highConsumerScore ){
				highConsumerScore = consumerScore;
				highConsumer = tempConsumer;			
			}
		}
		mainAffector = highConsumer;
	}

	#endregion

	#endregion
	/// <summary>
	/// Written to _Seed; it advances 0.5 per second during transfers and animations.
	/// </summary>
	private float seed = 1;
	private float roundedValue;
	private float roundedFill;
	/// <summary>
	/// Starts a full drain (negative rate) or full refill (positive rate) in one go and returns
	/// whether it started. The missing amount and the consumer fill are rounded to tenths before
	/// they are compared.
	/// </summary>
	public bool OneShotTransfer(VVRConsumer consumer, float rate, bool linked = true){
		roundedValue = Mathf.Round((totalVacuumValue - currentVacuumValueCapped) * 10) * .1f;
		roundedFill = Mathf.Round(consumer.fill * 10) * .1f;
		// Refuses when sucking an object that is nearly empty or spewing into one that is already
		// full.
		if(unconsumable || rate == 0 || dontStartNewTransfer || (currentVacuumValueCapped < 0.1f && consumer.isSucking) || (currentVacuumValueCapped == totalVacuumValue && !consumer.isSucking)){
			return false;
		}
		// A refill needs the consumer to hold the whole missing amount. With a total of 20 and a
		// value of 12, 8 is missing, so a fill of 5.04 (rounded to 5.0) is refused. The error
		// sound then plays at most once per random 1 to 3 second window.
		if(roundedValue > roundedFill && !consumer.isSucking){
			if(Time.time - lastEmptyTime > emptyWaitThreshold){
				EagerSounds.instance.UI_Wrong.Play();
				lastEmptyTime = Time.time;
				emptyWaitThreshold = Random.Range(1f,3f);
			}
			return false;
		}
		if(linkedConsumables.Count > 0 && linked){
			for(int i = 0; i < linkedConsumables.Count; i++){
				linkedConsumables[i].OneShotTransfer(consumer, rate, false);
			}
		}
		// The missing amount is taken from the consumer up front: a fill of 10 with 8 missing
		// leaves 2.
		if(!consumer.isSucking){
			consumer.fill = Mathf.Max(0,roundedFill - roundedValue);
		}
		dontStartNewTransfer = true;
		mainAffector = consumer;
		distanceFromVac = Vector3.Distance(transform.position, consumer.transform.position);
		if(rate < 0){
			internalVacPower = mainAffector.activePower;
			internalVacRange = mainAffector.activeRange;
			// Duration grows with the amount left: a value of 12 at rate -4 gives 0.35 + 0.5 * 3 =
			// 1.85 seconds.
			oneShotDuration = .35f + (.5f *(currentVacuumValueCapped / -rate));
			drainingTheDregs = true;
			toppingItOff = false;
		}else{
			// A refill starts power and range high, in proportion to distance, and UpdateOneShot
			// then decays them.
			internalVacPower = (distanceFromVac * 4) + mainAffector.activePower;
			internalVacRange = (distanceFromVac * 12) + mainAffector.activeRange;
			
			oneShotDuration = .35f + (.5f *(totalVacuumValue - currentVacuumValueCapped) / rate );
			toppingItOff = true;
			drainingTheDregs = false;
		}
		// Stopped so the two coroutines do not both write the property block.
		if(vacPropCoroutine != null){
			StopCoroutine(vacPropCoroutine);
			vacPropCoroutine = null;
		}
		SetObjectState(objectState.partiallyConsumed);
		// Only one one-shot coroutine runs at a time. A call made while one runs still overwrites
		// the fields above and returns true.
		if(oneShotCoroutine == null){
			oneShotCoroutine = StartCoroutine(UpdateOneShot(drainingTheDregs, oneShotDuration));
		}
		return true;
		
	}

	private float lastEmptyTime = 0;
	/// <summary>
	/// The initial -1 lets the first refused refill play the sound at once, since Time.time - 0 is
	/// always above -1.
	/// </summary>
	private float emptyWaitThreshold = -1;

	private float initialVacPower;
	private float initialVacRange;
	private float distanceFromVac;

	private float oneShotDuration;

	private bool toppingItOff = false;
	/// <summary>
	/// Sucking grows power and range and, at 70 percent of the duration, animates the value to 0
	/// over the remaining 30 percent. Spewing animates to full at once and decays power and range
	/// until both reach 0.01. The loop ends only when the time is up and that effect has finished.
	/// </summary>
	IEnumerator UpdateOneShot(bool sucking, float duration){
		float t = 0;
		float lerp = 0;
		bool animationTriggered = false;
		initialVacPower = internalVacPower;
		initialVacRange = internalVacRange;
		// Distance has a floor of 2, so at 1 unit the power still changes by 8 per second.
		distanceFromVac = Mathf.Max(2,distanceFromVac);
		
		bool stillAnimating = true ;
		while(lerp < 1 || stillAnimating){
			t += Time.deltaTime;
			lerp = Mathf.Clamp01(t / duration);
			if(sucking){
				internalVacPower += (4 * distanceFromVac) * Time.deltaTime;
				internalVacRange += (12 * distanceFromVac) * Time.deltaTime;
				if(lerp >= 0.7f && !animationTriggered){
					AnimateSuckUpToValue(0 , .3f * duration);
					animationTriggered = true;
					stillAnimating = false;
				}
			}else{
				if(!animationTriggered){
					AnimateSuckUpToValue(totalVacuumValue , .3f * duration);
					animationTriggered = true;
				}
				internalVacPower = Mathf.Clamp(internalVacPower - (4 * distanceFromVac) * Time.deltaTime, 0, 2000);
				internalVacRange = Mathf.Clamp(internalVacRange - (12 * distanceFromVac) * Time.deltaTime, 0, 2000);
				if(internalVacPower <= .01f && internalVacRange <= .01f){
					stillAnimating  = false;
				}
			}
			block.SetVector(vacPosPropID, mainAffector.mouthTransform.position);
			block.SetFloat (vacPowerPropID, internalVacPower * vacuumEffectScalar);
			block.SetFloat (vacRangePropID, internalVacRange);
			oRenderer.SetPropertyBlock (block);
			yield return null;
		}
		// Transfers are allowed again. The object resumes following consumers in range, or
		// otherwise settles into the static state that matches the direction.
		dontStartNewTransfer = false;
		oneShotCoroutine = null;
		if(isBeingAffectedByVacuum){
			if(vacPropCoroutine == null){
				vacPropCoroutine = StartCoroutine(UpdateVacuumProperties());
			}
		}else{
			if(sucking){
				SetObjectState(objectState.fullyConsumedStatic);
			}else{
				SetObjectState(objectState.wholeStatic);
			}
		}
		
		yield break;
	}

	#region material update
	/// <summary>
	/// Moves deltaTime * rate per frame and returns the signed amount moved. A negative rate lowers
	/// the value and raises consumer.fill; a positive rate does the reverse.
	/// </summary>
	public float Transfer(VVRConsumer consumer, float rate){
		if(unconsumable || rate == 0){
			return 0;
		}
		currentFrameTransfer = Time.deltaTime * rate;
		if(rate < 0){
			toppingItOff = false;
			// A drain returns 0 once the object is consumed, the consumer is full to within
			// 0.000001, or the dregs are already being animated.
			if(currentObjectState == objectState.fullyConsumedStatic ||  currentObjectState == objectState.fullyConsumedGlimmer || consumer.capacity - consumer.fill < 0.000001f || drainingTheDregs){
				return 0;
			}
			currentFrameTransfer = Mathf.Min(currentFrameTransfer, currentVacuumValueCapped);
			currentFrameTransfer = Mathf.Min(currentFrameTransfer, consumer.capacity - consumer.fill);
		}else if(rate > 0){
			drainingTheDregs = false;
			// A refill returns 0 for whole objects, for an empty consumer, or while the top-off
			// animation runs.
			if(currentObjectState == objectState.wholeStatic || currentObjectState == objectState.wholeShaking || consumer.fill < 0.000001f || toppingItOff){
				return 0;
			}
			// At rate 6 and a 0.02 second frame, 0.12 is requested; with only 0.05 missing, 0.05
			// moves.
			currentFrameTransfer = Mathf.Min(currentFrameTransfer, (totalVacuumValue - currentVacuumValueCapped));
			currentFrameTransfer = Mathf.Min(currentFrameTransfer, consumer.fill);
		}
		currentVacuumValueCapped += currentFrameTransfer;
		consumer.fill -= currentFrameTransfer;
		UpdatePartialMaterial();
		seed += Time.deltaTime * .5f;
		// Below a lerp of 0.25 (an eighth of the total), the rest of the drain is animated. With a
		// total of 20, rate -4 and one consumer, that takes 20 * 0.15 / (4 * 2) = 0.375 seconds.
		// Above 0.75 (37.5 percent of the total), the top-off is animated the same way.
		if(currentVacuumLerp < .25f && rate < 0){
			drainingTheDregs = true;
			AnimateSuckUpToValue(0, totalVacuumValue * .15f/ (Mathf.Abs(rate) * (consumerList.Count + 1)));
		}else if(currentVacuumLerp > glimmerTransDur && rate > 0){
			toppingItOff = true;
			AnimateSuckUpToValue(totalVacuumValue, totalVacuumValue * .15f/ (Mathf.Abs(rate) * (consumerList.Count + 1)) );
		}
		return currentFrameTransfer;
	}

	/// <summary>
	/// Switches to partiallyConsumed, which does nothing when the state already matches unless
	/// forced, then pushes the suck amount and seed.
	/// </summary>
	private void UpdatePartialMaterial(bool force = false){
		SetObjectState(objectState.partiallyConsumed, force);
		block.SetFloat (suckPropID, currentVacuumLerp);
		block.SetFloat(seedPropID, seed );
		oRenderer.SetPropertyBlock (block);
	}


	#endregion
	
	#region animateToValue
	
	
	/// <summary>
	/// Skipped on inactive objects, where StartCoroutine cannot run. A new call replaces any
	/// animation already running.
	/// </summary>
	public void AnimateSuckUpToValue(float toValue, float totalSeconds){
		if(!gameObject.activeInHierarchy){
			return;
		}
		
		toValue = Mathf.Clamp(toValue, 0, totalVacuumValue);
		if(animationUpdateCoroutine != null){
			StopCoroutine(animationUpdateCoroutine);
		}
		animationUpdateCoroutine = StartCoroutine(AnimationUpdate(toValue, totalSeconds));	
	}
	
	private float totalAnimationDelta;
	private float animationProgress;
	private float animationFrameData;
	private Coroutine animationUpdateCoroutine;
	private bool keepAnimating;

	/// <summary>
	/// Moves the value linearly by totalAnimationDelta spread over totalSeconds, then adds whatever
	/// remains in one step. Going from 4 to 0 over 0.5 seconds with 0.1 second frames moves -0.8
	/// per frame.
	/// </summary>
	IEnumerator AnimationUpdate(float toValue, float totalSeconds){
		keepAnimating = true;
		animationProgress = 0;
		totalAnimationDelta = toValue - currentVacuumValueCapped;
		while (keepAnimating){
			animationProgress += Time.deltaTime;
			animationFrameData = animationProgress < totalSeconds ? Time.deltaTime / totalSeconds * totalAnimationDelta : toValue - currentVacuumValueCapped;
			currentVacuumValueCapped += animationFrameData;
			
			// A falling value is credited to the main affector's fill.
			if(animationFrameData < 0 && mainAffector != null){
				mainAffector.fill -= animationFrameData;
			}
			seed += Time.deltaTime * .5f;
			UpdatePartialMaterial();
			
			
			// Reaching full ends in a whole state and reaching empty ends consumed. Any other
			// target simply stops once within 0.01.
			if(totalVacuumValue - currentVacuumValueCapped < .01f){
				keepAnimating = false;
				currentVacuumValueCapped = totalVacuumValue;
				if(isBeingAffectedByVacuum || dontStartNewTransfer){
					SetObjectState(objectState.wholeShaking);
				}else{
					SetObjectState(objectState.wholeStatic);
				}
				toppingItOff = false;
			}else if(currentVacuumValueCapped < .01f){
				keepAnimating = false;
				currentVacuumValueCapped = 0;
				SetObjectState(objectState.fullyConsumedStatic);
				drainingTheDregs = false;
			}else if (Mathf.Abs(currentVacuumValueCapped - toValue) < .01f){
				keepAnimating = false;
				currentVacuumValueCapped = toValue;
			}
			yield return null; 
		}
		animationUpdateCoroutine = null;
		yield break;
	}
	#endregion
	
	#region generic prop ID , object states
	
	/// <summary>
	/// Transient saved states are mapped to their resting forms and the saved fill becomes
	/// partialStartPercent before a forced re-initialization.
	/// </summary>
	public void LoadFromSaveData (ConsumableSaveData saveData) {
		if(saveData.consumableState == objectState.fullyConsumedGlimmer){
			saveData.consumableState = objectState.fullyConsumedStatic;
		}
		if(saveData.consumableState == objectState.wholeShaking){
			saveData.consumableState = objectState.wholeStatic;
		}
		currentObjectState = saveData.consumableState;
		partialStartPercent = saveData.fillPercent;
		initialize();
		initializeState(true);
	}
	
	/// <summary>
	/// Public, so a state set beforehand is what initializeState starts from.
	/// </summary>
	public  objectState currentObjectState = objectState.wholeStatic;
	bool ghostStatus = false;	
	
	#region SetObjectState
	
	
	/// <summary>
	/// Calls initialize first so it also works before Start. The same state is skipped unless
	/// forced, and every case finishes by assigning currentMaterial and recording the state.
	/// </summary>
	private void SetObjectState(objectState os, bool force = false){
		initialize();
		if(os == currentObjectState && !force){
			return;
		}
		
		switch(os){
		case objectState.wholeStatic:
			oRenderer.enabled = true;
			glimmerTransActive = false;
			glimmerFullActive = false;
			if(highPolyMesh != null){
				mFilter.mesh = lowPolyMesh;
			}
			setObjectGhost(false);
			currentMaterial = sharedStaticMat;
			internalVacPower = 0;
			internalVacRange = .5f;
			// Cleared so no vacuum or glimmer values remain on the static material.
			block.Clear();
			oRenderer.SetPropertyBlock(block);
			break;
		case objectState.wholeShaking:
			oRenderer.enabled = true;
			glimmerTransActive=false;
			glimmerFullActive = false;
			if(highPolyMesh != null){
				mFilter.mesh = highPolyMesh;
			}
			setObjectGhost(false);
			currentMaterial = MaterialManager.GetMaterialVariation(sharedStaticMat, MaterialVariations.Vacuum);	
			break;
		case objectState.partiallyConsumed:
			oRenderer.enabled = true;
			glimmerTransActive = false;
			glimmerFullActive = false;
			if(highPolyMesh){
				mFilter.mesh = highPolyMesh;
			}
			setObjectGhost(false);
			currentMaterial =  MaterialManager.GetMaterialVariation(sharedStaticMat, MaterialVariations.Vacuum);	
			break;
		case objectState.fullyConsumedStatic:
			// The renderer is hidden, so the material left from the previous state is not seen.
			oRenderer.enabled = false;
			glimmerTransActive = false;
			glimmerFullActive = false;
			setObjectGhost(true);
			glimmerTransAmount = 0;
			glimmerTransActive = false;
			break;
		case objectState.fullyConsumedGlimmer:
			oRenderer.enabled = true;
			glimmerTransActive = true;
			glimmerFullActive = false;
			block.Clear();
			oRenderer.SetPropertyBlock(block);
			if(highPolyMesh != null){
				mFilter.mesh = highPolyMesh;
			}
			currentMaterial = MaterialManager.GetMaterialVariation(sharedStaticMat, MaterialVariations.Ghost);
			setObjectGhost(true);			
			// Runs on GlobalCoroutineContainer and starts only when no glimmer routine is running.
			if(glimmerTransRoutine == null || !glimmerTransRoutine.IsRunning){
				glimmerTransRoutine = GlobalCoroutineContainer.AddThread(UpdateGlimmerProperties(), this);
			}
			break;
		default:
			break;
		}
		oRenderer.sharedMaterial = currentMaterial;
		currentObjectState = os;
	}

	#endregion
	
	/// <summary>
	/// Acts only when the ghost flag changes. Becoming a ghost raises the event, optionally
	/// destroys the object, moves it to the Vacuumed layer, makes it kinematic and zeroes the
	/// value; leaving ghost mode restores the layer and kinematic flag.
	/// </summary>
	private void setObjectGhost(bool ghost){
		if(ghost == ghostStatus){
			return;
		}else{
			ghostStatus = ghost;
			if(ghost){
				
				if (OnVacuumedUpEvent != null) {
					OnVacuumedUpEvent (this);
				}
				
				// Unity's Destroy takes effect after the current frame's update, so the lines
				// below still run.
				if(destroyOnConsume){
					destroyThis();
				}	
			
				gameObject.transform.SetLayer(LayerMask.NameToLayer("Vacuumed"));
				if(rb != null){
					rb.isKinematic = true;
				}
				currentVacuumValueCapped = 0;

			}else{
				
				gameObject.transform.SetLayer(originalLayer);
				
				if(rb != null){
					rb.isKinematic = originalKinematic;

				}
			}
		}
	}
	
	private void destroyThis(){
		// Each consumer in range drops this object from its list before the object goes.
		foreach(VVRConsumer con in consumerList){
			con.removeFromEdibleList(this);	
		}
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Stops each coroutine and nulls its handle so the null checks elsewhere can start it again.
	/// </summary>
	void OnDisable(){
		if(vacPropCoroutine != null){
			StopCoroutine(vacPropCoroutine);
			vacPropCoroutine = null;
		}
		if(animationUpdateCoroutine != null){
			StopCoroutine(animationUpdateCoroutine);
			animationUpdateCoroutine = null;
			// Cleared when a value animation was cut off.
			dontStartNewTransfer = false;
		}
		if(oneShotCoroutine != null){
			StopCoroutine(oneShotCoroutine);
			oneShotCoroutine = null;
			dontStartNewTransfer = false;
		}
	}
	
	private void updateMaterialPropIDs(){
		seedPropID = Shader.PropertyToID("_Seed");
		suckPropID = Shader.PropertyToID("_SuckUp");
		vacPowerPropID = Shader.PropertyToID("_VacuumPower");
		vacPosPropID = Shader.PropertyToID("_VacuumPosition");
		vacRangePropID = Shader.PropertyToID("_VacuumRange");
		glimmerTransPropID = Shader.PropertyToID("_GlimmerTransAmount");
	}
	
	#endregion

	#region glimmer
	
	
	/// <summary>
	/// Trans means a glimmer fade is in progress; Full means the glimmer is held at full strength.
	/// </summary>
	private bool glimmerTransActive = false;
	private bool glimmerFullActive = false;
	private bool inGlimmerRange = false;
	private float glimmerTransAmount = 0;
	
	/// <summary>
	/// Each glimmer check clears the flag, so it must be set again every frame to keep the glimmer
	/// showing.
	/// </summary>
	public void MarkInGlimmerRange(){
		inGlimmerRange = true;
		if(currentObjectState == objectState.fullyConsumedStatic){
			SetObjectState(objectState.fullyConsumedGlimmer);
		}
	}
	
	private bool shouldGlimmer = false;
	private SafeCoroutine glimmerTransRoutine;
 	
	private float direction = 0;
	/// <summary>
	/// Fades glimmerTransAmount toward 1 while the object should glimmer and holds it there.
	/// Otherwise it fades back, and at 0 it returns to fullyConsumedStatic and ends. At 60 fps each
	/// step is about 0.022, so a full fade takes about 45 frames.
	/// </summary>
	IEnumerator UpdateGlimmerProperties(){
		while(glimmerTransActive || glimmerFullActive){			
			shouldGlimmer = inGlimmerRange || isBeingAffectedByVacuum;
			inGlimmerRange = false;
			if(glimmerFullActive && !shouldGlimmer){
				glimmerTransActive = true;
				glimmerFullActive = false;
			}
			if(glimmerTransActive){
				direction = shouldGlimmer ? 1 : -1;
				glimmerTransAmount += (Time.deltaTime / glimmerTransDur) * direction;
				if(shouldGlimmer && glimmerTransAmount >= 1){ // transition phase
					glimmerTransAmount = 1;
					glimmerTransActive = false;
					glimmerFullActive = true;
					
				}else if(!shouldGlimmer && glimmerTransAmount <= 0){
					glimmerTransAmount = 0;
					glimmerTransActive = false;
					glimmerFullActive = false;
					SetObjectState(objectState.fullyConsumedStatic);
					break;
				}else{
					block.SetFloat(glimmerTransPropID, glimmerTransAmount);
					oRenderer.SetPropertyBlock(block);
				}
			}
			yield return null;
		}
		glimmerTransRoutine = null;
		yield break;
	}
	
	/// <summary>
	/// Runs the same glimmer fade for a caller that ticks it each frame, acting only in the two
	/// consumed states and writing the raw glimmer amount to the shader.
	/// </summary>
	public void LatestUpdate(){
		if(currentObjectState != objectState.fullyConsumedGlimmer && currentObjectState != objectState.fullyConsumedStatic){
			return;
		}
		shouldGlimmer = inGlimmerRange || isBeingAffectedByVacuum;
		inGlimmerRange = false;
		// Entering or leaving the glimmer starts a fade and clears stale block values.
		if(currentObjectState == objectState.fullyConsumedStatic && shouldGlimmer){
			SetObjectState(objectState.fullyConsumedGlimmer);
			glimmerTransActive = true;
			block.Clear();
		}else if(currentObjectState == objectState.fullyConsumedGlimmer && !shouldGlimmer){
			glimmerTransActive = true;
			block.Clear();
		}
		
		if(!glimmerTransActive){
			return;
		}
		float direction = shouldGlimmer ? 1 : -1;
		
		glimmerTransAmount += (Time.deltaTime / glimmerTransDur) * direction;
		// At full strength the fade stops and the block is cleared.
		if(shouldGlimmer && glimmerTransAmount >= 1){ // transition phase
			glimmerTransAmount = 1;
			glimmerTransActive = false;
			block.Clear();
			oRenderer.SetPropertyBlock(block);
			return;
		}else if(!shouldGlimmer && glimmerTransAmount <= 0){
			glimmerTransAmount = 0;
			glimmerTransActive = false;
			SetObjectState(objectState.fullyConsumedStatic);
			return;
		}
		float easedValue = glimmerTransAmount;
		if ( easedValue < 0.5 ){ 
			easedValue *= 2; 
			easedValue = Mathf.Pow ( easedValue, 3 ); 
			easedValue *= 0.5f;
		} else { 
			easedValue -= 0.5f; 
			easedValue *= 2; 
			easedValue = 1 - Mathf.Pow ( 1 - easedValue, 3 ); 
			easedValue *= 0.5f; 
			easedValue += 0.5f;
		}
		
		block.SetFloat(glimmerTransPropID, glimmerTransAmount);
		oRenderer.SetPropertyBlock(block);
	}
	
	#endregion
}
