/*
 * Runs a grabbable stylus used to write a memo. While it is held, each controller click reveals
 * the next player-written memo item by transferring it from the stylus's consumer, and a blinking
 * text cursor marks where the next item goes. Awake hides every memo item and keeps the fixed
 * joint unbreakable until the first grab; the grab restores the break force, blocks dropping, and
 * starts recording and the cursor blink. ReplaceMemo runs a timed sequence that sucks the
 * stylus-written items back one by one, then drops, hides and deactivates the stylus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VVRConsumer))]
public class ObjectStylus : ObjectBase
{
    [SerializeField]
    VVRConsumable[] playerWrittenMemoItems;

    [SerializeField]
    VVRConsumable[] stylusWrittenMemoItems;

    [SerializeField]
    TextMesh memoCursor;

    [SerializeField]
    AudioEvent stylusWriteEvent;

    /// <summary>
    /// The break force set on the joint in the editor, kept while Awake makes the joint unbreakable
    /// and restored on grab.
    /// </summary>
    float cachedBreakForce;
    bool memoRecordingEnabled = false;
    /// <summary>
    /// True only on the frame recording is enabled, so a click seen in that same frame does not
    /// also write the first item.
    /// </summary>
    bool memoRecordingEnabledThisFrame = false;
    public int memoIndex
    {
        get;
        private set;
    }
    public int maxMemoIndex
    {
        get;
        private set;
    }
    DialoguePlaybackInstance mMemoPlayback;
    Renderer memoCursorRenderer;
    FixedJoint mFixedJoint;
    VVRConsumer mConsumer;

    protected override void Awake()
    {
        base.Awake();
        mConsumer = GetComponent<VVRConsumer>();
        memoCursorRenderer = memoCursor.GetComponent<Renderer>();
        mFixedJoint = GetComponent<FixedJoint>();
        cachedBreakForce = mFixedJoint.breakForce;
        mFixedJoint.breakForce = float.PositiveInfinity;
        memoCursorRenderer.enabled = false;

        foreach(VVRConsumable item in playerWrittenMemoItems)
        {
            item.gameObject.SetActive(false);
        }
        foreach(VVRConsumable item in stylusWrittenMemoItems)
        {
            item.gameObject.SetActive(false);
        }
    }
    public override void GrabInitialize()
    {
        // Stops sucking before the base grab logic runs, then forbids dropping so the stylus stays
        // in hand until ReplaceMemo allows a drop.
        mConsumer.isSucking = false;
        base.GrabInitialize();
        Manipulator.SetCanDrop(false);
        enableMemoRecording();
        mFixedJoint.breakForce = cachedBreakForce;
        Manipulator.instance.orientDuringGrab = true;
        // Moves the held point back by half the mesh depth along local z; only this offset is
        // divided by the z scale, not the mesh center.
        float vomitFloatingOffset = -gameObject.GetComponentInChildren<MeshFilter>().mesh.bounds.extents.z;
        Manipulator.instance.heldHighVector =gameObject.GetComponentInChildren<MeshFilter>().mesh.bounds.center + new Vector3(0, 0, vomitFloatingOffset) / transform.lossyScale.z;
        // Starts the endless cursor blink through the shared coroutine container, with this object
        // as owner.
        GlobalCoroutineContainer.AddThread(tickMemoCursor(), this);
    }

    void enableMemoRecording()
    {
        memoRecordingEnabled = true;
        memoRecordingEnabledThisFrame = true;
        memoCursorRenderer.enabled = true;
        foreach (VVRConsumable item in playerWrittenMemoItems)
        {
            item.gameObject.SetActive(true);
        }
    }
    public void LoadMemoPlayback(DialoguePlaybackInstance memoPlaybackIn)
    {
        mMemoPlayback = memoPlaybackIn;
    }

    private void Update()
    {
        //if the player can record and is grabbing and has explicitly clicked something, burn all the effects from that click and then progress
        if ( memoRecordingEnabled )
        {
            maxMemoIndex = playerWrittenMemoItems.Length;
            // Writes only when this is not the enabling frame and items remain; the cursor sits to
            // the left of the current item by half its width plus 0.015 units.
            if (!memoRecordingEnabledThisFrame && memoIndex < maxMemoIndex && memoIndex < playerWrittenMemoItems.Length)
            {
                memoCursorRenderer.enabled = true;
                memoCursor.transform.position = playerWrittenMemoItems[memoIndex].transform.position - playerWrittenMemoItems[memoIndex].transform.right * (.015f + playerWrittenMemoItems[memoIndex].oRenderer.bounds.extents.x);
                if (GvrController.ClickButtonDown)
                {
                    // Each click writes exactly one item at the consumer's spew rate; after the
                    // last one the cursor hides and MemoFullyWritten returns true.
                    playerWrittenMemoItems[memoIndex].OneShotTransfer(mConsumer, mConsumer.spewRate);
                    memoIndex++;
                    stylusWriteEvent.Play();
                }
            }
            else
            {
                memoCursorRenderer.enabled = false;
            }
            memoRecordingEnabledThisFrame = false;
        }
    }

    public void ReplaceMemo()
    {
        GlobalCoroutineContainer.AddThread(replaceMemoSequence(), this);
    }
    IEnumerator replaceMemoSequence()
    {
        memoRecordingEnabled = false;
        float memoVomitTimer = 0;
        mConsumer.isSucking = true;
        //while there is something to suck in
        int memoIndex = stylusWrittenMemoItems.Length - 1;
        while (memoIndex > 0)
        {
            memoVomitTimer += Time.deltaTime;
            // Catches up on the elapsed frame time: with the default 0.002 interval and a 0.016
            // frame, about eight items are sucked in during that frame.
            while (memoVomitTimer > memoVomitInterval && memoIndex >= 0)
            {
                memoVomitTimer -= memoVomitInterval;
                stylusWrittenMemoItems[memoIndex].OneShotTransfer(mConsumer, mConsumer.suckRate);
                memoIndex--;
            }
            yield return null;
        }
        yield return new WaitForSeconds(.2f);
        // After a short pause, the drop is allowed and forced, the stylus moves 10 units below the
        // world origin, and every stylus-written item is hidden before the object deactivates
        // itself.
        Manipulator.SetCanDrop(true);
        Manipulator.instance.Drop(true);
        gameObject.transform.position = Vector3.zero + Vector3.down * 10;
        mConsumer.isSucking = false;
        for(int i = 0; i < stylusWrittenMemoItems.Length; i++)
        {
            stylusWrittenMemoItems[i].gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(.1f);
        gameObject.SetActive(false);
    }

    [SerializeField]
    float memoVomitInterval = .002f;
    [SerializeField]
    float cursorTickInterval = .75f;
    public bool MemoFullyWritten()
    {
        return memoIndex >= playerWrittenMemoItems.Length;
    }
    /// <summary>
    /// Blinks forever, alternating an empty text and a bar for cursorTickInterval seconds each, so
    /// the default 0.75 gives one cycle every 1.5 seconds.
    /// </summary>
    public IEnumerator tickMemoCursor()
    {
        while (true)
        {
            memoCursor.text = string.Empty;
            yield return new WaitForSeconds(cursorTickInterval);
            memoCursor.text = "|";
            yield return new WaitForSeconds(cursorTickInterval);
        }
    }
}
