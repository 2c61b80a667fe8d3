/*
 * Builds a countdown clock out of consumable digit objects and keeps it in step with the time
 * string on HRMurder. Update waits until HRMurder.instance exists. Each frame it then calls
 * updateTimeText, which shows the digit object that matches each character and records it in an
 * active field, and then processVacuum, which reads those active fields. Zero digits are unlocked
 * for consumption from the left, starting with the minute tens. When an active digit is fully
 * consumed, the matching subtract call goes back to HRMurder. The colon is unlocked once the
 * minute characters read "00".
 */
using UnityEngine;

public class FakeNestingDoll : MonoBehaviour
{
    //arrays of each minuteTens string (0-5)
    public VVRConsumable[] minuteTens;

    //arrays of each minuteOnes string (0-9)
    public VVRConsumable[] minuteOnes;

    //arrays of each secondTens string (0-5)
    public VVRConsumable[] secondTens;

    //arrays of each secondOnes string (0-9)
    public VVRConsumable[] secondOnes;

    //the colon
    public VVRConsumable colon;

    //variables to represent the active VVRConsumable
    public VVRConsumable activeMinuteTens;
    public VVRConsumable activeMinuteOnes;
    public VVRConsumable activeSecondTens;
    public VVRConsumable activeSecondOnes;

    //the timeString read from HRMurder
    private string time;

    /// <summary>
    /// Set from HRMurder.instance in Start, or later in Update if there was no instance then. Every
    /// other method reads it as if it were already set.
    /// </summary>
    private HRMurder murderScene;

    void Start()
    {
        if (HRMurder.instance != null)
        {
            // murderScene stays null without an instance, and Update then looks for one each frame
            // before reading the time string.
            murderScene = HRMurder.instance;
        }   
    }

    void Update()
    {
        // Until an HRMurder instance appears, the frame is skipped, so time and the active fields
        // stay unset.
        if (murderScene == null)
        {
            murderScene = HRMurder.instance;
            if (murderScene == null) { return; }
        }

        // The order matters: processVacuum compares the active fields that updateTimeText has just
        // refreshed.
        updateTimeText();
        processVacuum();

        //once the minutes read 00 the colon becomes consumable
        if(time.Length > 2)
        {
            if(time.Substring(2, 2) == "00")
            {
                colon.unconsumable = false;
            }
        }
    }

    /// <summary>
    /// Copies the time string and splits out four digit characters. For each position it hides the
    /// digits that are not active and shows the one whose array index, written as text, equals that
    /// position's character. For example, a "7" at position 3 of the string shows minuteOnes[7] and
    /// stores it in activeMinuteOnes.
    /// </summary>
    private void updateTimeText()
    {
        //grab timeString from HRMurder
        time = murderScene.timeString;

        //the individual digit characters
        string[] ch = new string[4];

        //grab ch[x] from time
        if (time.Length > 6)
        {
            // Positions 2 and 3 hold the minute digits and positions 5 and 6 hold the second
            // digits. If the string has six characters or fewer, every entry stays null, no index
            // matches, and the active fields keep their old values.
            ch[0] = time.Substring(2, 1);
            ch[1] = time.Substring(3, 1);
            ch[2] = time.Substring(5, 1);
            ch[3] = time.Substring(6, 1);
        }

        //create a VVRConsumable array temporarily and use it as a placeholder until switch() makes a decision
        VVRConsumable[] array = new VVRConsumable[0];

        //loops through each individual ch[] string
        for (int j = 0; j < 4; j++)
        {
            //pick the digit array for this position
            switch (j)
            {
                case 0:
                    array = minuteTens;
                    break;
                case 1:
                    array = minuteOnes;
                    break;
                case 2:
                    array = secondTens;
                    break;
                case 3:
                    array = secondOnes;
                    break;
                default:
                    break;
            }

            for (int i = 0; i < array.Length; i++)
            {
                // A digit is spared if it is the active one for any position. When the new digit
                // has a higher index than the old one, the old one is still active when it is
                // reached, so it stays visible this frame and is hidden on the next frame's pass.
                if (array[i] != activeMinuteOnes && array[i] != activeMinuteTens && array[i] != activeSecondOnes && array[i] != activeSecondTens)
                {
                    array[i].gameObject.SetActive(false);
                }

                //activate the digit matching the current character and remember it as active
                if (i.ToString() == ch[j])
                {
                    array[i].gameObject.SetActive(true);

                    switch (j)
                    {
                        case 0:
                            activeMinuteTens = array[i];
                            break;
                        case 1:
                            activeMinuteOnes = array[i];
                            break;
                        case 2:
                            activeSecondTens = array[i];
                            break;
                        case 3:
                            activeSecondOnes = array[i];
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        
    }

    private void processVacuum()
    {
        // Nothing is done until updateTimeText has recorded a digit for all four positions.
        if (activeMinuteOnes == null || activeMinuteTens == null || activeSecondOnes == null || activeSecondTens == null || murderScene == null) { return; }
        
        //digits at zero become consumable, and are hidden once fully consumed
        if (activeMinuteOnes == minuteOnes[0] && activeMinuteTens == minuteTens[0])
        {
            activeMinuteOnes.unconsumable = false;

            if (activeMinuteOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeMinuteOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
            {
                activeMinuteOnes.gameObject.SetActive(false);
            }
        }
        // The minute tens digit unlocks by itself as soon as it reads zero.
        if (activeMinuteTens == minuteTens[0])
        {
            activeMinuteTens.unconsumable = false;

            if (activeMinuteTens.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeMinuteTens.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
            {
                activeMinuteTens.gameObject.SetActive(false);
            }
        }
        // The second ones digit unlocks only when all four digits are zero.
        if (activeSecondOnes == secondOnes[0] && activeSecondTens == secondTens[0] && activeMinuteOnes == minuteOnes[0] && activeMinuteTens == minuteTens[0])
        {
            activeSecondOnes.unconsumable = false;

            if (activeSecondOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeSecondOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
            {
                activeSecondOnes.gameObject.SetActive(false);
            }
        }
        // The second tens digit needs the minutes at 00 as well as its own zero.
        if (activeSecondTens == secondTens[0] && activeMinuteOnes == minuteOnes[0] && activeMinuteTens == minuteTens[0])
        {
            activeSecondTens.unconsumable = false;

            if (activeSecondTens.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeSecondTens.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
            {
                activeSecondTens.gameObject.SetActive(false);
            }
        }

        //consuming an active digit subtracts its amount from the remaining time
        if (activeMinuteOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeMinuteOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
        {
            if (activeMinuteOnes.isActiveAndEnabled)
            {
                murderScene.SubtractMinutesByOne();
            }
        }
        if (activeMinuteTens.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeMinuteTens.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
        {
            if (activeMinuteTens.isActiveAndEnabled)
            {
                murderScene.SubtractMinutesByTen();
            }
        }
        if (activeSecondTens.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeSecondTens.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
        {
            if (activeSecondTens.isActiveAndEnabled)
            {
                murderScene.SubtractSecondsByTen();
            }
        }
        if (activeSecondOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedGlimmer || activeSecondOnes.currentObjectState == VVRConsumable.objectState.fullyConsumedStatic)
        {
            if (activeSecondOnes.isActiveAndEnabled)
            {
                murderScene.SubtractSecondsByOne();
            }
        }
    }
}
