/*
 * Animates a set of elevator doors open or shut over a fixed 1.5 seconds with an eased curve.
 * AnimateDoors sets the direction and resets the timers, and Update then moves the paired left and
 * right panels sideways while sliding the doors object between its raised and lowered positions.
 * The door button is ignored while the doors animate or while the elevator script reports
 * isMoving. Closed doors always open, but open doors close only when the player trigger reports
 * the player inside. When each animation ends, doorsClosed is updated and the elevator script
 * re-checks its buttons; Start begins with an opening animation.
 */
using UnityEngine;
using Edelweiss.Coroutine;

public class ElevatorDoorController: MonoBehaviour {

    // Use this for initialization
    void Start () {

        AnimateDoors(false);
    }
	
	// Update is called once per frame
	void Update () {
        if (animatingDoors)
        {
            lerpCount += Time.deltaTime;
            // Squaring lerp eases the motion in: at 0.75 s of 1.5 s, 0.5 becomes 0.25.
            lerp = Mathf.Clamp01(lerpCount/openTime);
            lerp *= lerp;
 
            if (closingDoors)
            {
                // The loop runs over leftDoors.Length and also indexes rightDoors, so rightDoors
                // needs at least as many entries.
                for (int i = 0; i < leftDoors.Length; i++)
                {
                    newPos = leftDoors[i].transform.position;
                    // X is set as an absolute world value. While closing, left panels go from x=1
                    // to 0 and right panels from -1 to 0; opening reverses this.
                    newPos.x = 1 - lerp;
                    leftDoors[i].transform.position = newPos;

                    newPos.x = -1 + lerp;
                    // newPos still holds the left panel's y and z, so each right panel is placed
                    // at its paired left panel's height and depth.
                    rightDoors[i].transform.position = newPos;

                }
                // While closing, the doors object drops from 2.25 units up to its zero position.
                doors.transform.position = Vector3.Lerp(openPos, closePos, lerp);
            }
            else
            {
                for (int i = 0; i < leftDoors.Length; i++)
                {
                    newPos = leftDoors[i].transform.position;
                    newPos.x = lerp;
                    leftDoors[i].transform.position = newPos;

                    newPos.x = -lerp;
                    rightDoors[i].transform.position = newPos;

                }
                doors.transform.position = Vector3.Lerp(closePos, openPos, lerp);
            }
            // Because the test is strictly greater than 1, the frame where lerp first reaches 1 is
            // still drawn, and the animation ends on a later frame.
            if(lerpCount / openTime > 1)
            {
                animatingDoors = false;
                if (closingDoors)
                {
                    doorsClosed = true;
                }
                else
                {
                    doorsClosed = false;
                    
                }
                elevatorScript.CheckButtonStates();
            }
        }
    }
    public void DoorButtonPressed()
    {

        // A press during an animation or while the elevator moves is ignored, not queued.
        if (!animatingDoors && !elevatorScript.isMoving)
        {
            if (doorsClosed)
            {
                AnimateDoors(false);                
                doorClose.Play();
            }
            else
            {

                if (playerTrigger.playerInside)
                {
                    AnimateDoors(true);
                    doorOpen.Play();
                }
            }
        }
    }

    public void AnimateDoors(bool closingDoors)
    {
        lerp = 0;
        lerpCount = 0;
        animatingDoors = true;
        this.closingDoors = closingDoors;
        if (closingDoors)
        {
        }
        else
        {
            elevatorScript.CheckButtonStates();
        }
    }

    public bool DoorsAreMoving()
    {
        return animatingDoors;
    }

    /// <summary>
    /// Doors count as closed only after a closing animation has fully finished.
    /// </summary>
    public bool DoorsAreClosed()
    {
        if(!animatingDoors && doorsClosed)
        {
            return true;
        }
        else
        {
            return false;
        }
    }


    [SerializeField]
    GameObject doors;
    [SerializeField]
    ObjectTrigger playerTrigger;
    [SerializeField]
    GameObject[] leftDoors;
    [SerializeField]
    GameObject[] rightDoors;
    [SerializeField]
    AudioEvent doorOpen;
    [SerializeField]
    AudioEvent doorClose;

    bool doorsClosed = false;
    bool closingDoors = false;
    bool animatingDoors = false;


    [SerializeField]
    VVR_ElevatorNew elevatorScript; 

    /// <summary>
    /// Eased progress from 0 to 1 of the current animation.
    /// </summary>
    float lerp = 0;
    /// <summary>
    /// Seconds elapsed since AnimateDoors last reset it.
    /// </summary>
    float lerpCount = 0;

    Vector3 newPos;
    Vector3 openPos = Vector3.up * 2.25f;
    Vector3  closePos = Vector3.zero;

    float openTime = 1.5f;
}
