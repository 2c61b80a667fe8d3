using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pen that draws strokes on raycast surfaces while grabbed, with strokes undrawn over time.
/// </summary>
[RequireComponent(typeof(FixedJoint))]
public class FreeDrawStylus : ObjectBase
{
    //ref to the object we will put the trail on
    [SerializeField] private Transform mCursor;

    [SerializeField] private float maxCursorDistance = 7.5f;

    //Line Rendering data
    //List of LineRenderers
    private List<FreeDrawLineRenderer> mRenderers = new List<FreeDrawLineRenderer>();
    [SerializeField] private Material lineRendererMat;

    private FreeDrawLineRenderer activeRenderer;

    //Distance between each point
    [SerializeField] private float dropPointDist = 0.1f;
    /// <summary>
    /// Square of dropPointDist, stored for squared-distance comparisons.
    /// </summary>
    private float squareDropPointDist;

    //Name things
    [SerializeField] private float lineRendererWidth = 0.1f;
    [SerializeField] private Color trailColor;

    //Detach data
    [SerializeField] private float trailUndrawSpeed = 30f;

    //Trail limit data
    [SerializeField] private bool limitTrailCount;
    [SerializeField] private int maxTrailLimit = 10;
    [SerializeField] private List<int> undrawTrailIds;

    //Hit surface data
    [SerializeField] private float hitOffsetDist = 0.01f;

    //Stroke data
    private float currentStrokeDistance;
    private float currentStrokeMaxCursorDistance;

    //State
    private FreeDrawStylusState mState;
    private enum FreeDrawStylusState
    {
        free,
        drawing
    }

    //Fixed Joint that locks the stylus in place on grab
    private FixedJoint mFixedJoint;
    private float cachedBreakForce;

    //ref to the whiteboard animator
    [SerializeField] private Animator whiteboardAnimator;
    [SerializeField] private GvrAudioSource whiteboardAudioSource;
    [SerializeField] private AudioClip whiteboardPopIn;
    [SerializeField] private AudioClip whiteboardPopOut;

    [SerializeField] private LayerMask cursorMask;

    private float timeSinceUsed = 0f;
    private bool hasBeenUsedOnce = false;
    private bool grabClick = false;

    [SerializeField] private FreedrawSfx sfxModule;

    protected override void Start()
    {
        base.Start();

        squareDropPointDist = dropPointDist * dropPointDist;

        //Start with the cursor being invisible
        mCursor.gameObject.SetActive(false);

        mFixedJoint = GetComponent<FixedJoint>();

        //Cache the break force, and make the joint unbreakable
        cachedBreakForce = mFixedJoint.breakForce;
        // Unbreakable while idle; the real break force only returns once the pen is grabbed.
        mFixedJoint.breakForce = Mathf.Infinity;

        currentStrokeMaxCursorDistance = maxCursorDistance;

        sfxModule.SetSoundsEnabled(false);
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();

        mCursor.gameObject.SetActive(true);

        //Disallow dropping
        Manipulator.SetCanDrop(false);

        //DOnt go too high?
        Manipulator.instance.orientDuringGrab = true;
        // Holds the pen by its rear end along local z, divided by scale because the mesh bounds
        // are unscaled.
        float zHeld = -GetComponentInChildren<MeshFilter>().mesh.bounds.extents.z;
        Manipulator.instance.heldHighVector = GetComponentInChildren<MeshFilter>().mesh.bounds.center + new Vector3(0f, 0f, zHeld) / transform.lossyScale.z;

        //Ungrab if the trigger is already being pressed
        grabClick = true;

        //Enable the fixed joints
        if(mFixedJoint != null)
        {
            mFixedJoint.breakForce = cachedBreakForce;
        }

        if(whiteboardAnimator != null)
        {
            whiteboardAnimator.SetTrigger("PopIn");
            whiteboardAudioSource.PlayOneShot(whiteboardPopIn);
        }
    }

    public override void GrabUpdate()
    {
        base.GrabUpdate();

        Vector3 maxDistanceDrawPoint = transform.position + transform.forward * currentStrokeMaxCursorDistance;

        //Shoot the raycast
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(transform.position, transform.forward), out hitInfo, currentStrokeMaxCursorDistance, cursorMask.value, QueryTriggerInteraction.Ignore))
        {
            Vector3 cursorDrawPoint = hitInfo.point + hitInfo.normal * hitOffsetDist;

            //Set the cursors pos and rot
            maxDistanceDrawPoint = cursorDrawPoint;

            // A stroke only starts on a surface hit, never in mid-air.
            if (mState == FreeDrawStylusState.free && GvrController.ClickButtonDown && !grabClick)
            {
                hasBeenUsedOnce = true;

                //Enter the drawing state
                mState = FreeDrawStylusState.drawing;

                //We need to create a new line renderer
                activeRenderer = new GameObject("LineRenderer path " + mRenderers.Count).AddComponent<FreeDrawLineRenderer>();

                //Parent the new line renderer to this game object temporarily, to help calculate the local positions
                activeRenderer.transform.parent = transform;

                mRenderers.Add(activeRenderer);

                // The hit surface becomes the stroke's parent, so the line moves with it.
                activeRenderer.Initialize(lineRendererWidth, trailColor, lineRendererMat, hitInfo.transform);

                //Give it its first point
                activeRenderer.AddPoint(cursorDrawPoint);

                currentStrokeDistance = Vector3.Distance(transform.position, cursorDrawPoint);
                // Limits the ray for this stroke to one unit past the start distance, so the
                // cursor cannot jump to a far surface mid-stroke.
                currentStrokeMaxCursorDistance = Mathf.Min(currentStrokeDistance + 1, maxCursorDistance);

                sfxModule.StartEndStroke();
                sfxModule.SetSoundsEnabled(true);
            }

            if (mState == FreeDrawStylusState.drawing)
            {
                //TICK SFX
                sfxModule.Tick();

                //Check to see if enough distance has past to add the next point
                float distSinceLastPoint = Vector3.Distance(cursorDrawPoint, activeRenderer.GetLastPoint());
                // A point is added only after the cursor moves more than dropPointDist; e.g. 0.1
                // gives about ten points per unit of movement.
                if (distSinceLastPoint > dropPointDist)
                {
                    activeRenderer.AddPoint(cursorDrawPoint);
                    currentStrokeDistance = Vector3.Distance(transform.position, cursorDrawPoint);
                }
            }
        }
        else if (mState == FreeDrawStylusState.drawing)
        {
            //TICK SFX
            sfxModule.Tick();

            //Convert the mCursor pos and rot into a raycast
            Vector3 maxExtensionDrawPoint = transform.position + transform.forward * currentStrokeDistance;

            float distSinceLastPoint = Vector3.Distance(maxExtensionDrawPoint, activeRenderer.GetLastPoint());
            if(distSinceLastPoint > dropPointDist)
            {
                activeRenderer.AddPoint(maxExtensionDrawPoint);
            }
        }

        if (mState == FreeDrawStylusState.drawing && GvrController.ClickButtonUp)
        {
            //Exit the drawing state
            mState = FreeDrawStylusState.free;

            currentStrokeMaxCursorDistance = maxCursorDistance;

            sfxModule.StartEndStroke();

            //Start managing the number of trails
            if (limitTrailCount && mRenderers.Count > maxTrailLimit)
            {
                for(int i = 0; i < mRenderers.Count - maxTrailLimit; i++)
                {
                    if (!undrawTrailIds.Contains(mRenderers[i].id))
                    {
                        undrawTrailIds.Add(mRenderers[i].id);
                    }
                }
            }
        }

        //cache grab click if click up
        if (GvrController.ClickButtonUp)
        {
            grabClick = false;
        }
       

        mCursor.transform.position = maxDistanceDrawPoint;
        
        // Holding the button counts as use; the idle timer grows only while it is released.
        if (GvrController.ClickButton)
        {
            timeSinceUsed = 0f;
        }
        else
        {
            timeSinceUsed += Time.deltaTime;
        }
    }

    public override void GrabRelease()
    {
        //Hide the mCursor
        mCursor.gameObject.SetActive(false);

        //Allow dropping
        Manipulator.SetCanDrop(true);

        base.GrabRelease();
    }

    public float GetTimeInactive()
    {
        return timeSinceUsed;
    }

    public bool HasBeenUsedOnce()
    {
        return hasBeenUsedOnce;
    }
    
    /// <summary>
    /// A function that calls when the pen has been dropped
    /// </summary>
    public void EraseMemo()
    {
        GlobalCoroutineContainer.AddThread(eraseMemoSequence(), this);
    }

    public void UndrawAllTrails()
    {
        GlobalCoroutineContainer.AddThread(undrawAllTrailsSequence(), this);
    }

    // Update is called once per frame
    void Update()
    {
        //Undraw colored trails!
        if (undrawTrailIds.Count > 0)
        {
            for (int i = 0; i < mRenderers.Count; i++)
            {
                for (int j = 0; j < undrawTrailIds.Count; j++)
                {
                    if (mRenderers[i].id == undrawTrailIds[j])
                    {
                        if (mRenderers[i].TickUndrawTrail(Time.deltaTime, trailUndrawSpeed))
                        {
                            Destroy(mRenderers[i].gameObject);
                            mRenderers.RemoveAt(i);
                            // Step back after removal so the shifted next stroke is not skipped;
                            // break leaves the id loop for a removed entry.
                            i--;
                            break;
                        }
                    }
                }
            }
        }
    }

    private IEnumerator undrawAllTrailsSequence()
    {
        // Waits one frame before starting.
        yield return null;

        //turn current undrawable bool off
        bool cachedUngrabbable = ungrabbable;

        ungrabbable = false;

        while (mRenderers.Count > 0)
        {
            for (int i = 0; i < mRenderers.Count; i++)
            {
                if (mRenderers[i].TickUndrawTrail(Time.deltaTime, trailUndrawSpeed))
                {
                    Destroy(mRenderers[i].gameObject);
                    mRenderers.RemoveAt(i);
                    i--;
                }
            }

            yield return null;
        }

        //set grabbable back
        ungrabbable = cachedUngrabbable;
    }

    private IEnumerator eraseMemoSequence()
    {
        //Whiteboard pop sound
        if(whiteboardAnimator != null)
        {
            whiteboardAudioSource.PlayOneShot(whiteboardPopOut);
            whiteboardAnimator.SetTrigger("PopOut");
        }

        //Drop first, so that we dont have to worry bout the grab manager overriding the untouchable bool
        Manipulator.instance.Drop(true);

        ungrabbable = true;   //Stop picking it up again

        //Make the letter more slidey

        rb.velocity *= 1.5f;

        //Play the earraser sound
        sfxModule.ActivateUndrawSound();

        //Go through each of the trails and cache their transform
        for (int i = 0; i < mRenderers.Count; i++)
        {
            mRenderers[i].CacheParentTransform(transform.parent);
        }

        //Start the sequence to clear the trail as long as possible
        yield return GlobalCoroutineContainer.AddThread(undrawAllTrailsSequence(), this);

        sfxModule.StartEndStroke();

        //Wait for anothwr two seconds
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

        sfxModule.SetSoundsEnabled(false);

        //Remove the gameobject
        gameObject.SetActive(false);
    }
}
