/*
 * Drives a stamper box that, once its linked office terminals report full, selects a grid slot
 * from the terminals' power states and dispenses that slot's headset. Update polls IsFull every
 * frame. On the first fill it runs ActivateSequence, a glow sweep across the grid. After that it
 * recomputes the position with calculateGridPosition, applies any change through
 * updateGridPosition and retracts the shown headset with SuckHeadset. PrintHeadset, the public
 * entry point, runs PrintHeadsetCoroutine, which swaps the shown headset for the selected slot's
 * one. While it runs, printHeadsetCoroutine is non-null and Update holds off grid changes and the
 * hover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleBox : MonoBehaviour {
    [SerializeField] OfficeTerminal[] horizontalTerminals;
    [SerializeField] OfficeTerminal[] verticalTerminals;
    [SerializeField] ObjectBase headsetButton;
    /// <summary>
    /// Grid of slots indexed as column[x].row[y], with x and y taken from calculateGridPosition.
    /// </summary>
    [SerializeField] PuzzleGrid[] column;
    VVRConsumable[] consumableComponents;
    /// <summary>
    /// Moved in local space by PrintHeadsetCoroutine, between heights 4 and 9.
    /// </summary>
    [SerializeField] GameObject headsetClone;
    /// <summary>
    /// Headset shown above the box; PrintHeadsetCoroutine sets it and SuckHeadset clears it.
    /// </summary>
    GameObject activeHeadset;
    GameObject oldHeadset;
    GridSlot activeGridSlot;

    [SerializeField] GameObject stamper;

    /// <summary>
    /// Starts at (0, 1), so the first full frame applies any position other than that one.
    /// </summary>
    Vector2 lastGridPos = Vector2.up;
    [SerializeField]
    GvrAudioSource dispenseHeadsetSound;
    [SerializeField]
    GvrAudioSource fillSound;
    [SerializeField]
    GvrAudioSource buzz;

    [SerializeField]
    TerminalAnimations terminal;
    [SerializeField]
    Transform glowCard;

    [SerializeField] GameObject bigGlowCard;

    private void Start()
    {
        // IsFull reports full while this is still null, so caching it here is what makes IsFull
        // start checking the terminals.
        consumableComponents = GetComponentsInChildren<VVRConsumable>();
        // A true value skips the activation sweep, but it only lasts if the box is full by the
        // third frame, since Update clears it on any later not-full frame.
        firstTimeFull = PersistentDataManager.GetHasSetupStamper();
        if (activeGridSlot != null)
        {
            activeGridSlot.SetSlotState(GridSlotState.active);
        }
    }

    bool firstTimeFull;
    int framesSinceStart;
    private void Update()
    {

        // Counts to three and then stops; the not-full branch waits for it, so a box briefly
        // reported not full on its first frames keeps its persisted flag and glow card.
        if (framesSinceStart < 3)
        {
            framesSinceStart++;
        }

        if (IsFull())
        {
            // firstTimeFull is false on the first fill and again after any not-full stretch, so
            // the sweep replays on each refill; startThread keeps it from starting twice while it
            // runs.
            if (!firstTimeFull)
            {
                if (startThread == null)
                {
                    startThread = GlobalCoroutineContainer.AddThread(ActivateSequence(), this);
                    PersistentDataManager.OverwriteHasSetupStamper(true);
                }
            }

            else
            {

                // Reasserts the active state every frame, which also restores the slot after a
                // not-full stretch marked it inactive.
                if (activeGridSlot != null)
                {
                    activeGridSlot.SetSlotState(GridSlotState.active);
                }
                // A changed position is applied only when no print is running; the shown headset
                // is then retracted, since it was printed for an earlier slot.
                Vector2 gridPos = calculateGridPosition();
                if (gridPos != lastGridPos && printHeadsetCoroutine == null)
                {
                    lastGridPos = gridPos;
                    updateGridPosition(gridPos);
                    GlobalCoroutineContainer.AddThread(SuckHeadset(), this);
                }

                // The headset floats above the box unless it is the object grabbed through
                // EagerMaster's leash, a print is running or EagerHeadsetManager is adding a
                // headset; in those cases physics is switched back on.
                if (activeHeadset != null && EagerMaster.instance.leashGrabbed != activeHeadset.GetComponent<ObjectBase>() && printHeadsetCoroutine == null && !EagerHeadsetManager.instance.isAddingHeadset)
                {
                    activeHeadset.GetComponent<Rigidbody>().isKinematic = true;
                    // Frame-rate independent easing: the remaining gap shrinks to 20% per second.
                    // At deltaTime 0.5 the factor is 1 - 0.2^0.5 ≈ 0.55, and two such frames leave
                    // 0.45 × 0.45 ≈ 0.2 of the gap.
                    activeHeadset.transform.position = Vector3.Lerp(activeHeadset.transform.position, transform.position + Vector3.up * 1.1f, 1 - Mathf.Pow(0.2f, Time.deltaTime));

                }


                else if (activeHeadset != null)
                {
                    activeHeadset.GetComponent<Rigidbody>().isKinematic = false;
                }
            }
        }
        else
        {
            if (framesSinceStart >= 3)
            {
                // Marks the current slot inactive but keeps activeGridSlot, which the full branch
                // reactivates once the box fills again.
                firstTimeFull = false;
                if (activeGridSlot != null)
                {
                    activeGridSlot.SetSlotState(GridSlotState.inactive);
                }
                glowCard.gameObject.SetActive(false);
            }
            
        }
    }

    /// <summary>
    /// Ignored when no slot is selected yet or a print is already running, so repeated calls cannot
    /// overlap.
    /// </summary>
    public void PrintHeadset()
    {
        if (activeGridSlot != null && printHeadsetCoroutine == null)
        {
            printHeadsetCoroutine = GlobalCoroutineContainer.AddThread(PrintHeadsetCoroutine(), this);
        }
    }

    /// <summary>
    /// Non-null while a print runs; PrintHeadset and Update both check it.
    /// </summary>
    Edelweiss.Coroutine.SafeCoroutine printHeadsetCoroutine;


    /// <summary>
    /// When activeHeadset differs from oldHeadset, it is parented to the box, made kinematic,
    /// pulled from local height 1.1 to the origin over 0.5 s and hidden. Both references are then
    /// cleared, so the next print has nothing to retract. When the two references are equal,
    /// nothing happens.
    /// </summary>
    IEnumerator SuckHeadset()
    {
        if (oldHeadset != activeHeadset)
        {
            oldHeadset = activeHeadset;
            float lean = 0f;
            float timer = 0f;
            float moveDuration = 0.5f;
            if (oldHeadset != null)
            {
                oldHeadset.transform.parent = transform;
                oldHeadset.GetComponent<Rigidbody>().isKinematic = true;
                oldHeadset.SetActive(true);
                while (lean < 1)
                {
                    timer += Time.deltaTime;
                    lean = Mathf.Clamp01(timer / moveDuration);
                    // Cubic ease-in: at timer 0.25 the ratio is 0.5 and cubed gives 0.125, so the
                    // headset starts slowly and speeds into the box.
                    lean *= lean * lean;
                    oldHeadset.transform.localPosition = Vector3.Lerp(Vector3.up * 1.1f, Vector3.zero, lean);
                    yield return null;
                }
                oldHeadset.SetActive(false);
            }
            oldHeadset = null;
            activeHeadset = null;
        }
        yield break;
    }

    /// <summary>
    /// Retracts the old headset, pauses, lowers headsetClone from local height 6 to 4, then reveals
    /// the new headset. The new headset drops from 2 to 1.1 while turning from a random rotation to
    /// upright. After another pause headsetClone is placed at 9 and eased to 6, and the headset is
    /// handed back to physics.
    /// </summary>
    IEnumerator PrintHeadsetCoroutine()
    {
        dispenseHeadsetSound.Play();
        oldHeadset = activeHeadset;
        // activeGridSlot must be non-null here, which PrintHeadset checks before starting this
        // coroutine.
        activeHeadset = activeGridSlot.mHeadset;
        activeHeadset.SetActive(false);
        // Gravity is switched off here and is not turned back on anywhere in this class.
        activeHeadset.GetComponent<Rigidbody>().useGravity = false;
        activeHeadset.transform.parent = transform;

        float lean = 0f;
        float timer = 0f;
        float moveDuration = 0.5f;
        if (oldHeadset != null)
        {
            oldHeadset.transform.parent = transform;
            oldHeadset.GetComponent<Rigidbody>().isKinematic = true;
            oldHeadset.SetActive(true);
            while (lean < 1)
            {
                timer += Time.deltaTime;
                lean = Mathf.Clamp01(timer / moveDuration);
                lean *= lean * lean;
                oldHeadset.transform.localPosition = Vector3.Lerp(Vector3.up * 1.1f, Vector3.zero, lean);
                yield return null;
            }
            oldHeadset.SetActive(false);
        }
        else
        {
            // Waits as long as a retraction would, so the rest of the print keeps the same timing
            // whether or not there was an old headset.
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(0.5f);
        
        lean = 0f;
        timer = 0f;
        moveDuration = 0.5f;
        while (lean < 1)
        {
            timer += Time.deltaTime;
            lean = Mathf.Clamp01(timer / moveDuration);
            lean *= lean * lean;
            headsetClone.transform.localPosition = Vector3.Lerp(Vector3.up * 6, Vector3.up * 4, lean);
            yield return null;
        }

        activeHeadset.GetComponent<Rigidbody>().isKinematic = true;
        activeHeadset.SetActive(true);

       


        lean = 0f;
        timer = 0f;
        moveDuration = 0.5f;
        Quaternion startRotation = Random.rotationUniform;
        while (lean < 1)
        {
            timer += Time.deltaTime;
            lean = Mathf.Clamp01(timer / moveDuration);
            // Sine ease-out: at t = 0.5, sin(π/4) ≈ 0.71, so the drop and the turn do most of
            // their motion early and settle gently.
            lean = Mathf.Sin(lean * Mathf.PI * 0.5f);
            activeHeadset.transform.localPosition = Vector3.Lerp(Vector3.up * 2, Vector3.up * 1.1f, lean);
            activeHeadset.transform.rotation = Quaternion.Lerp(startRotation, Quaternion.identity, lean);
            yield return null;
        }
        // Clears velocity before the pause, so the headset has none left when isKinematic is
        // cleared at the end.
        activeHeadset.GetComponent<Rigidbody>().velocity = Vector3.zero;
        yield return new WaitForSeconds(0.5f);
        lean = 0f;
        timer = 0f;
        moveDuration = 0.5f;
        while (lean < 1)
        {
            timer += Time.deltaTime;
            lean = Mathf.Clamp01(timer / moveDuration);
            lean = Mathf.Sin(lean * Mathf.PI * 0.5f);
            headsetClone.transform.localPosition = Vector3.Lerp(Vector3.up * 9, Vector3.up * 6, lean);
            yield return null;
        }

        activeHeadset.GetComponent<Rigidbody>().isKinematic = false;
        // Clearing this reopens PrintHeadset and lets Update resume grid changes and the hover.
        printHeadsetCoroutine = null;
        yield break;
    }
    
   /// <summary>
   /// Non-null while ActivateSequence runs, which stops Update from starting a second one.
   /// </summary>
   Edelweiss.Coroutine.SafeCoroutine startThread;
    /// <summary>
    /// Lights each slot in turn, column by column, at 0.25 s per step with the glow card following,
    /// then lights the whole grid and the big glow card. It ends by settling on the slot chosen by
    /// the terminals. For a 3 × 3 grid the sweep takes 9 × 0.25 = 2.25 s. The direct indices 0 and
    /// 2 need at least three columns, and at least three rows in column 2.
    /// </summary>
    IEnumerator ActivateSequence()
    {
        fillSound.Play();
        buzz.Play();
        column[0].row[0].SetSlotState(GridSlotState.active);
        column[2].row[2].SetSlotState(GridSlotState.inactive);
        terminal.DistortHeadset();
        
        for(int i = 0; i < column.Length; i++)
        {
            for(int j = 0; j < column[i].row.Length; j++)
            {

                // Turns off the previously lit slot. At the start of a column that is the last row
                // of the column before, sized by column 0's row count; otherwise it is the
                // previous row. For i = 0 and j = 0 the clamp gives row 0, the slot about to be
                // lit.
                if(j == 0 && i != 0)
                {
                    column[Mathf.Clamp((i - 1), 0, 100)].row[column[0].row.Length - 1].SetSlotState(GridSlotState.inactive);
                }
                else
                {
                    column[i].row[Mathf.Clamp(j - 1, 0, 100)].SetSlotState(GridSlotState.inactive);
                }


                
                Vector3 blockPos = column[i].row[j].transform.position;
                
                // Takes only x and y from the slot and keeps the glow card's own depth.
                blockPos.z = glowCard.position.z;
                glowCard.position = blockPos;
                glowCard.gameObject.SetActive(true);
                column[i].row[j].SetSlotState(GridSlotState.active);
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
            }
        }

        for (int i = 0; i < column.Length; i++)
        {
            for (int j = 0; j < column[i].row.Length; j++)
            {
                column[i].row[j].SetSlotState(GridSlotState.active);
            }
        }
        bigGlowCard.SetActive(true);
        // Holds the fully lit grid for 0.5 s plus one frame before settling.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        yield return null;
        terminal.StopHeadsetDistortion();
        // Lets Update switch to normal grid handling. updateGridPosition then turns off every slot
        // except the selected one.
        firstTimeFull = true;
        updateGridPosition(calculateGridPosition());
        glowCard.gameObject.SetActive(false);
       
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.15f, this);
        bigGlowCard.SetActive(false);
        glowCard.gameObject.SetActive(true);

        // Cleared last, so the sweep can run again once firstTimeFull is reset.
        startThread = null;
    }
    /// <summary>
    /// Makes the slot at pos the only active one. It triggers the terminal's switch animation,
    /// marks every other slot inactive, moves the glow card over the slot at its own depth and
    /// activates the slot. pos is truncated to int indices.
    /// </summary>
    void updateGridPosition(Vector2 pos)
    {

        terminal.AnimateSwitch();
        activeGridSlot = column[(int)pos.x].row[(int)pos.y];
        for(int i = 0; i < column.Length; i++)
        {
            for(int j = 0; j < column[i].row.Length; j++)
            {
                if(column[i].row[j] != activeGridSlot)
                {
                    column[i].row[j].SetSlotState(GridSlotState.inactive);
                }
            }
        }
        Vector3 blockPos = new Vector3(activeGridSlot.transform.position.x, activeGridSlot.transform.position.y, glowCard.position.z);
        glowCard.position = blockPos;
        glowCard.gameObject.SetActive(true);
        column[(int)pos.x].row[(int)pos.y].SetSlotState(GridSlotState.active);
    }

    /// <summary>
    /// Starts at (2, 2) and moves each axis by one per terminal. A horizontal terminal that is On
    /// adds one to x and one that is Off subtracts one; a vertical terminal that is On subtracts
    /// one from y and one that is Off adds one. Other states change nothing. Example: horizontal
    /// On, On and vertical Off give (4, 3). The result indexes the grid directly, so the terminal
    /// counts must keep it inside the arrays.
    /// </summary>
    Vector2 calculateGridPosition()
    {
        int horizontal = 2;
        int vertical = 2;
        for(int i = 0; i < horizontalTerminals.Length; i++)
        {
            switch (horizontalTerminals[i].GetPowerState())
            {
                case OfficeTerminal.PowerState.Off:
                    horizontal--;
                    break;
                case OfficeTerminal.PowerState.On:
                    horizontal++;
                    break;
            }
        }
        for(int i = 0; i < verticalTerminals.Length; i++)
        {
            switch (verticalTerminals[i].GetPowerState())
            {
                case OfficeTerminal.PowerState.Off:
                    vertical++;
                    break;
                case OfficeTerminal.PowerState.On:
                    vertical--;
                    break;
            }
        }
        return new Vector2(horizontal, vertical);
    }

    /// <summary>
    /// Full only when each horizontal terminal and the vertical terminal at the same index report
    /// full; vertical terminals past horizontalTerminals.Length are not checked. It reports full
    /// before Start has set consumableComponents.
    /// </summary>
    public bool IsFull()
    {
        if (consumableComponents == null)
        { return true; }
        bool allOffice = true;
        for (int i = 0; i < horizontalTerminals.Length; i++)
        {
            if (!horizontalTerminals[i].IsFull() || !verticalTerminals[i].IsFull())
            {
                allOffice = false;
            }
        }
        return allOffice;
    }
}

/// <summary>
/// One column of the puzzle grid, indexed by PuzzleBox as column[x].row[y].
/// </summary>
[System.Serializable]
public class PuzzleGrid
{
    public GridSlot[] row;
}
