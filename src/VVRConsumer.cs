/*
 * A vacuum mouth that moves contents between itself and VVRConsumable objects. StartTransfer sets
 * the direction and mode and starts a single IsVacuuming coroutine that runs every frame while
 * isTransfering holds; StopTransfer clears that flag so the coroutine ends on its next frame. In
 * continuous mode CheckMouth scans a sphere at mouthTransform and calls Transfer on what it found;
 * in one-shot mode CheckMouthOneShot lets FindTastiest choose one target from the scan and the
 * current touch status, then raises OneShotEvent on success. Trigger callbacks separately keep
 * _nearbyEdibles and tell consumables when they enter or leave range.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VVRConsumer : MonoBehaviour {
    /// <summary>
    /// vacuumRate returns suckRate while isSucking and spewRate otherwise, and that value is passed
    /// as-is to Transfer and OneShotTransfer.
    /// </summary>
    public float suckRate = -10.0f;
    public float spewRate = 5.0f;

    /// <summary>
    /// vacuumPower and vacuumRange pick the active values while isTransfering is true and the rest
    /// values otherwise.
    /// </summary>
    public float restPower = 0.5f;
    public float activePower = 10.0f;

    public float restRange = 0.5f;
    public float activeRange = 1.0f;

    public int shaderPriority = 1;

    public float capacity = 300f;
    public float fill;

    [HideInInspector]
    public VVRConsumable specifiedConsumable;

    //-----broken out fields--------

    public float vacuumRate {
        get { 
            if (isSucking)
                return suckRate;
            else
                return spewRate;
        }
    }
    public float vacuumPower
    {
        get {
            if (isTransfering)
            {
                return activePower;
            } else
            {
                return restPower;
            }
        }
    }
    public float vacuumRange
    {
        get {
            if (isTransfering)
            {
                return activeRange;
            }
            else
            {
                return restRange;
            }
        }
    }

    // ****
    // mouth features:

    public Transform mouthTransform;
    public SphereCollider _nearFoodTrigger;
    public float _mouthRadius = 0.5f;

    //the edible nearby list, always
    public List<VVRConsumable> _nearbyEdibles = new List<VVRConsumable>(5);
    /// <summary>
    /// Consumables from the most recent CheckMouth scan; kept between scans so transfers still run
    /// on frames without a new scan.
    /// </summary>
    private List<VVRConsumable> _inMouth = new List<VVRConsumable>(5);
    /// <summary>
    /// OverlapSphereNonAlloc fills at most this many colliders per scan; anything beyond sixteen in
    /// the sphere is ignored for that scan.
    /// </summary>
    const int MAX_BUFFER = 16;

    // ****
    // Transferring
    [HideInInspector]
    public bool isSucking = true;
    [HideInInspector]
    public bool isTransfering;
    private Collider[] consumableColliders;
    private VVRConsumable consumable;
    private bool oneShotting = false;
    private bool firstShot = true;
    /// <summary>
    /// Raised only when OneShotTransfer reports success, with the direction and the consumable that
    /// was hit.
    /// </summary>
    public delegate void OneShotEventHandler(bool isSucking, VVRConsumable consumable);
    public event OneShotEventHandler OneShotEvent;

    private Coroutine vacuumRoutine;
    private float oneShotTimer = 0f;
    private float oneShotThreshold = 0f;
    private float mouthTimer;

    private void Awake()
    {
        if (mouthTransform == null)
            mouthTransform = transform;
    }
    /// <summary>
    /// Clears any specified target, so every consumable in the mouth is affected. Calling again
    /// while the coroutine runs only changes the mode; no second coroutine is started.
    /// </summary>
    public void StartTransfer(bool suckBool, bool oneShot=false)
    {
        isSucking = suckBool;
        oneShotting = oneShot;
        isTransfering = true;
        specifiedConsumable = null;
        if (vacuumRoutine == null)
        {
            vacuumRoutine = StartCoroutine(IsVacuuming());
        }
    }

    /// <summary>
    /// Limits continuous transfer to specConsumable, and a null argument behaves like no target. In
    /// one-shot mode the target is not consulted; FindTastiest picks on its own.
    /// </summary>
    public void StartTransfer(bool suckBool, VVRConsumable specConsumable, bool oneShot=false)
    {
        specifiedConsumable = specConsumable;
        isSucking = suckBool;
        oneShotting = oneShot;
        isTransfering = true;
        if (vacuumRoutine == null)
        {
            vacuumRoutine = StartCoroutine(IsVacuuming());
        }
    }
    /// <summary>
    /// Only clears flags; the coroutine notices on its next frame and clears vacuumRoutine. A
    /// StartTransfer before then sets isTransfering again, so the same coroutine just carries on.
    /// </summary>
    public void StopTransfer()
    {
        isTransfering = false;
        oneShotting = false; 
        specifiedConsumable = null;

    }
    private IEnumerator IsVacuuming()
    {
        // 999 exceeds the 0.2 s scan interval, so CheckMouth scans on the very first frame.
        mouthTimer = 999f;  //force first check right away
        // 10 exceeds the starting threshold of 0, so the first one-shot fires on the first frame;
        // the next waits 0.3 s, and later ones come every 0.02 to 0.1 s.
        oneShotTimer = 10f;
        oneShotThreshold = 0f;
        firstShot = true;
        while (isTransfering)
        {
            if (oneShotting)
            {
                //need timer to delay start of one-shot like-speed eat

                oneShotTimer += Time.deltaTime;
                if (oneShotTimer > oneShotThreshold)
                {
                    CheckMouthOneShot();
                    oneShotTimer = 0f;
                    if (firstShot)
                    {
                        firstShot = false;
                        oneShotThreshold = 0.3f;
                    }
                    else
                    {
                        oneShotThreshold = UnityEngine.Random.Range(0.02f, 0.1f);
                    }
                }
        } else
            {
                CheckMouth();
            }
            yield return null;
        }
        vacuumRoutine = null;
    }
    void CheckMouth()
    {
        // Scans at most once per 0.2 s. After a scan the timer restarts at a random 0 to 0.05, so
        // the next scan comes after 0.15 to 0.2 s, spreading scans across frames.
        mouthTimer += Time.deltaTime;
        if (mouthTimer > 0.2f)
        {
            if (consumableColliders == null)
            {
                consumableColliders = new Collider[MAX_BUFFER];
            }

            cnt = Physics.OverlapSphereNonAlloc(mouthTransform.position, _mouthRadius, consumableColliders, EagerMaster.instance.edibleMask);

            mouthTimer = UnityEngine.Random.Range(0f, 0.05f);
            // Rebuilt only on scan frames; on other frames the previous list is reused, so
            // Transfer is called every frame on the last set found.
            _inMouth.Clear();

            for (int i = 0; i < cnt; i++)
            {
                consumable = consumableColliders[i].GetComponentInParent<VVRConsumable>();
                // Skips a consumable on the consumer's own GameObject so it is not fed to itself.
                if (consumable != null && consumable.gameObject != this.gameObject)
                {
                    _inMouth.Add(consumable);
                }
            }
        } 
        // With a target set, only that consumable is transferred, and only while it was in the
        // last scan.
        if (specifiedConsumable)
        {
         
            //handle specific item here
            for (int i = 0; i < _inMouth.Count; i++)
            {
                consumable = _inMouth[i];
                if (consumable == specifiedConsumable)
                {
                    consumable.Transfer(this, vacuumRate);
                }
            }
        }
        else
        {
            for (int i = 0; i < _inMouth.Count; i++)
            {
                consumable = _inMouth[i];
                if (consumable != null)
                {
                    consumable.Transfer(this, vacuumRate);
                }
            }

        }
    }

    private VVRConsumable toEat;
    void CheckMouthOneShot() {

        toEat = FindTastiest();

        if (toEat != null) {
                // The return value decides whether listeners hear about it; a target that refuses
                // the transfer raises nothing.
                if (toEat.OneShotTransfer(this, vacuumRate, true)) {
                    if (OneShotEvent != null)
                    {
                        OneShotEvent.Invoke(isSucking, toEat);
                    }

                }

            toEat = null;
        }
    }

    //Searchers for oneshot vacing
    [HideInInspector]
    public int cnt;
    float squareToMouth;
    float bestSquareToMouth;
    float edibleSquareToMouth;
    float fillableSquareToMouth;
    float bestGlimmerSquare;
    float glimmerSquare;
    VVRConsumable tastiest;
    VVRConsumable bestBest;
    VVRConsumable bestEdible;
    VVRConsumable bestFillable;
    Collider bestCol;
    Collider edibleCol;
    Collider fillableCol;
    VVRConsumable glimmerConsumable;
    Vector3 closestPoint;
    /// <summary>
    /// Scans the mouth sphere and tracks three nearest candidates by squared distance: any
    /// consumable, the nearest edible one (capped vacuum value above 0.01 or unconsumable) and the
    /// nearest fillable one (vacuum lerp below 1 or unconsumable). Consumables marked
    /// dontStartNewTransfer or inactive in the hierarchy are skipped. The touch status then chooses
    /// among them, and VacLabelManager.instance.closestCol is assigned along the way.
    /// </summary>
    public VVRConsumable FindTastiest()
    {
        tastiest = null;

        // 99999 acts as an unset squared distance; with a 0.5 radius any hit is at most 0.25, far
        // below it.
        bestSquareToMouth = 99999f;
        bestBest = null;

        edibleSquareToMouth = 99999f;
        bestEdible = null;

        fillableSquareToMouth = 99999f;
        bestFillable = null;

        if (consumableColliders == null)
        {
            consumableColliders = new Collider[MAX_BUFFER];
        }

        cnt = Physics.OverlapSphereNonAlloc(mouthTransform.position, _mouthRadius, consumableColliders, EagerMaster.instance.edibleMask);

        for (int i = 0; i < cnt; i++)
        {
            consumable = consumableColliders[i].GetComponentInParent<VVRConsumable>();
            if (consumable != null && !consumable.dontStartNewTransfer && consumable.gameObject.activeInHierarchy)
            {
               
                // Distance is to the collider's bounding box, not its centre, so a large object
                // counts as close once its box reaches the mouth.
                closestPoint = consumableColliders[i].ClosestPointOnBounds(mouthTransform.position);
                squareToMouth = Vector3.SqrMagnitude(closestPoint - mouthTransform.position);
                if (squareToMouth < bestSquareToMouth)//for no touch global
                {
                    bestSquareToMouth = squareToMouth;
                    bestBest = consumable;
                    bestCol = consumableColliders[i];
                }
                if (squareToMouth < edibleSquareToMouth)//for touch bottom
                {
                    if (consumable.currentVacuumValueCapped > 0.01f || consumable.unconsumable)
                    {
                        edibleSquareToMouth = squareToMouth;
                        bestEdible = consumable;
                        edibleCol = consumableColliders[i];
                    }
                }

                if (squareToMouth < fillableSquareToMouth)//for touch top
                {
                    if (consumable.currentVacuumLerp < 1f || consumable.unconsumable)
                    {
                        fillableSquareToMouth = squareToMouth;
                        bestFillable = consumable;
                        fillableCol = consumableColliders[i];
                    }
                }
            } 
        }

        // noTouch takes the nearest of all; touchBottom and touchTop prefer edible or fillable and
        // fall back to the nearest of all; clicks take edible when sucking or fillable when
        // spewing, with no fallback to the nearest.
        switch (EagerTouch.currentTouchStatus)
        {

            case (EagerTouch.touchStatus.noTouch):
           
                    tastiest = bestBest; //CAN BE NULL
                    VacLabelManager.instance.closestCol = bestCol;
                    break;
      
      
            case (EagerTouch.touchStatus.touchBottom):
       

                    tastiest = (bestEdible != null ? bestEdible : bestBest);
                    VacLabelManager.instance.closestCol = (bestEdible != null ? edibleCol : bestCol);
                    break;
         
            case (EagerTouch.touchStatus.touchTop):
                tastiest = (bestFillable != null ? bestFillable : bestBest);
                VacLabelManager.instance.closestCol = (bestFillable != null ? fillableCol : bestCol);
                break;
         
            // If a click finds nothing suitable in the mouth, the target falls back to the closest
            // hit in Manipulator's cast results, measured from this transform rather than the
            // mouth.
            case (EagerTouch.touchStatus.clickTop):
            case (EagerTouch.touchStatus.clickBottom):
           
                tastiest = (isSucking ? bestEdible : bestFillable);
                VacLabelManager.instance.closestCol = (isSucking ? edibleCol : fillableCol);
                if (tastiest == null) //we're clicking on something glimmered!
                {
                    bestGlimmerSquare = 99999f;
                    // Sucking ignores fully consumed and unconsumable objects; spewing accepts
                    // only partially or fully consumed ones that are not unconsumable.
                    if (isSucking == true)
                    {
                        for (int i=0; i < Manipulator.instance.nResults; i++)
                        {
                            glimmerConsumable = Manipulator.instance.castResults[i].collider.GetComponent<VVRConsumable>();
                            if (glimmerConsumable == null || glimmerConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer ||
                                    glimmerConsumable.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic || glimmerConsumable.unconsumable)
                            {
                                continue;
                            }
                            glimmerSquare = Vector3.SqrMagnitude(glimmerConsumable.transform.position - transform.position);
                            if (glimmerSquare < bestGlimmerSquare)
                            {
                                bestGlimmerSquare = glimmerSquare;
                                tastiest = glimmerConsumable;
                            }
                        }
                    }
                    else
                    {

                        for (int i = 0; i < Manipulator.instance.nResults; i++)
                        {
                            glimmerConsumable = Manipulator.instance.castResults[i].collider.GetComponent<VVRConsumable>();
                            if (glimmerConsumable == null || (glimmerConsumable.currentObjectState != VVRConsumable.objectState.partiallyConsumed &&
                                glimmerConsumable.currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer &&
                                glimmerConsumable.currentObjectState != VVRConsumable.objectState.fullyConsumedStatic) || glimmerConsumable.unconsumable)
                            {
                                continue;
                            }
                            glimmerSquare = Vector3.SqrMagnitude(glimmerConsumable.transform.position - transform.position);
                            if (glimmerSquare < bestGlimmerSquare)
                            {
                                bestGlimmerSquare = glimmerSquare;
                                tastiest = glimmerConsumable;
                            }
                        }
                    }
                }
                    break;
            default:
           
              break;
        }
        
            

        // Null when nothing qualifies, and for any touch status outside the listed cases.
        return tastiest;

    }


    //managing near edibles
    private VVRConsumable currentEdible;



    private void OnTriggerEnter(Collider col)
    {
        // GetComponentInParent maps child colliders to their consumable; the Contains check keeps
        // one entry and one onEnterVacuumRange call per consumable even if several of its
        // colliders enter.
        currentEdible = col.GetComponentInParent<VVRConsumable>();
        if (currentEdible != null)
        {
            if (!_nearbyEdibles.Contains(currentEdible))//this only is list of things that the vacuum's ability can hit
            {
                currentEdible.onEnterVacuumRange(this);
                _nearbyEdibles.Add(currentEdible);
            }
        }
    }
    private void OnTriggerExit(Collider col)
    {
        // The consumable is removed on the first exit of any of its colliders.
        currentEdible = col.GetComponentInParent<VVRConsumable>();
        if (currentEdible != null)
        {
            if (_nearbyEdibles.Contains(currentEdible))
            {
                currentEdible.onExitVacuumRange(this);
                _nearbyEdibles.Remove(currentEdible);
            }
        }
    }

    /// <summary>
    /// Removes without calling onExitVacuumRange; cnt is lowered only when the consumable was in
    /// the list.
    /// </summary>
    public void removeFromEdibleList(VVRConsumable edible)
    {
        if (_nearbyEdibles.Remove(edible))
        {
            cnt--;
        }
    }


    //managing disabling
    private void OnDisable()
    {
        // Stopping the coroutine leaves isTransfering unchanged; clearing the handle lets the next
        // StartTransfer start a fresh coroutine.
        if(vacuumRoutine != null)
        {
            StopCoroutine(vacuumRoutine);
            vacuumRoutine = null;
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        if (mouthTransform)
        {
            Gizmos.DrawWireSphere(mouthTransform.position, _mouthRadius);
        }
    }


}
