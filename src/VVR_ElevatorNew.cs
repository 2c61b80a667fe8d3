/*
 * Moves an elevator between floor objects in two legs. The car travels from the origin to 90 units
 * up or down with the player carried along, the floors are swapped, and the car returns to the
 * origin from the opposite side, so each trip ends at Y zero. FloorButtonPressed checks a relative
 * move and starts ElevatorChangeFloor as a stored coroutine, while ResetElevatorScene stops it and
 * snaps everything to a given floor. Each activation compares the newest headset in EagerScenes
 * with the last one seen to choose between resetting and resuming. Teleport, grabbing and the
 * cursor are locked during a trip and released on arrival, reset or disable.
 */
using UnityEngine;
using System.Collections;

public class VVR_ElevatorNew : SceneBehaviorManager
{
    [SerializeField] private GameObject[] floors;
    [SerializeField] private GameObject elevator;
    [SerializeField] private ObjectTrigger playerTrigger;
    /// <summary>
    /// Index into floors, valid from 0 to floors.Length - 1; Start and ResetElevatorScene activate
    /// only this floor.
    /// </summary>
    public int currentFloor = 1;

    /// <summary>
    /// Length of one leg; a trip covers it twice, once away from the origin and once back to it.
    /// </summary>
    private Vector3 floorPos = new Vector3(0, 90, 0);
    [HideInInspector]
    public bool isMoving;
    /// <summary>
    /// Kept so ResetElevatorScene can stop a trip in progress.
    /// </summary>
    private Edelweiss.Coroutine.SafeCoroutine elevatorCoroutine;

    private bool goingUp;
    private int nextFloor;
    private int elevatorFloor;
	[SerializeField] private ElevatorDoorController elevatorDoors;

    /// <summary>
    /// Compared with lastHeadset on each activation; a change means the player came back through a
    /// different headset.
    /// </summary>
    private ElevatorHeadset currentHeadset;
    private ElevatorHeadset lastHeadset;
    private ObjectBoid goldBoid;

    [SerializeField] private GameObject elevatorShaftUp;
    [SerializeField] private GameObject elevatorShaftDown;
    [SerializeField] private ElizaEnvironmentProperties shaftEnvironment;
    [SerializeField] private ElevatorEnvironments envController;
    
    [SerializeField] private Material buttonOffMat;
    [SerializeField] private Material buttonOnMat;
    [SerializeField] private Renderer buttonUpRender;
    [SerializeField] private Renderer buttonDownRenderer;
    [SerializeField] private ElevatorButtonNew buttonUp;
    [SerializeField] private ElevatorButtonNew buttonDown;
    [SerializeField] private GvrAudioSource moveSound1;
    [SerializeField] private GvrAudioSource moveSound2;

    [SerializeField] private ElevatorKey goldKey;
    [SerializeField] private GameObject lockedSafe;
    [SerializeField] private Transform keyStartTransform;

    private float count;
    /// <summary>
    /// Seconds per leg, so a full trip takes about 9 seconds.
    /// </summary>
    private float elevatorMoveTime = 4.5f;
    private float lerp;
    /// <summary>
    /// Set to +1 going up or -1 going down; it scales floorPos, so the first leg ends at +90 or
    /// -90.
    /// </summary>
    private float direction;
    private float moveTotal;
    private Vector3 playerPos;
    private Vector3 nextPos;
    private Vector3 phonePos;
    private GVR.Gfx.EnvironmentProperties nextEnv;
    private bool animatedEnv;

    private void Start()
    {
        for(int a = 0; a < floors.Length; a++)
        {
            if(a == currentFloor)
            {
                floors[a].SetActive(true);
            }
            else
            {
                floors[a].SetActive(false);
            }
        }

        // Seeding lastHeadset here means a first activation through the same headset resumes
        // rather than resets.
        if(EagerScenes.instance.headsets.Count > 0)
        {   
            lastHeadset = EagerScenes.instance.headsets[EagerScenes.instance.headsets.Count - 1].GetComponent<ElevatorHeadset>();
        }
    }

    /// <summary>
    /// Controls are restored here because a trip interrupted by disabling the scene would otherwise
    /// leave them locked.
    /// </summary>
    private void OnDisable()
    {
        Teleporter.SetTeleportEnabled(true);

        if (Manipulator.instance != null)
        {
            Manipulator.SetCanGrab(true);
        }

        CursorReticle.instance.hideCursor = false;
    }

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        // A docked key is parented to the dock while keeping its world pose, snapped onto the
        // dock, and made ungrabbable, unsteered and kinematic so it stays there.
        if(PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Elevator)
        {
            goldKey.transform.SetParent(goldKey.elevatorDock, true);
            goldKey.transform.position = goldKey.elevatorDock.position;
            goldKey.transform.rotation = goldKey.elevatorDock.rotation;

            if(goldKey.GetComponent<ObjectBase>() != null)
            {
                goldKey.GetComponent<ObjectBase>().ungrabbable = true;
            }

            if (goldKey.GetComponent<ObjectBoid>() != null)
            {
                goldKey.GetComponent<ObjectBoid>().enabled = false;
            }

            if (goldKey.GetComponent<Rigidbody>() != null)
            {
                goldKey.GetComponent<Rigidbody>().useGravity = false;
                goldKey.GetComponent<Rigidbody>().isKinematic = true;
            }

            goldKey.angelicMusic.volume = 0.8f;
            goldKey.angelicMusic.Play();
            goldKey.dockedGlowCard.SetActive(true);
        }
        else if(PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Unlocked)
        {
            // Once the key is unlocked, the key is hidden and the safe is set to a -180 degree Y
            // rotation.
            goldKey.gameObject.SetActive(false);
            lockedSafe.transform.localRotation = Quaternion.Euler(0, -180, 0);
        }
    }

    protected override void OnSceneActivated()
    {
        base.OnSceneActivated();

        // If the list is empty, currentHeadset keeps whatever it held from the previous
        // activation.
        if(EagerScenes.instance.headsets.Count > 0)
        {
            currentHeadset = EagerScenes.instance.headsets[EagerScenes.instance.headsets.Count - 1].GetComponent<ElevatorHeadset>();
        }

        if(currentHeadset != null)
        {
            EagerMaster.instance.player.transform.position = currentHeadset.GetComponent<Headset>().spawnPos;
        }
        

        // With no headset component the elevator resets to its current floor and the headset
        // comparison after this is skipped.
        if (currentHeadset == null)
        {
            Debug.LogError("ALL ELEVATOR HEADSETS NEED A ElevatorHeadset SCRIPT");
            ResetElevatorScene(currentFloor);
        }
       
        else if(currentHeadset != lastHeadset)
        {
            ResetElevatorScene(currentHeadset.headsetFloor);
            Debug.Log("TRYING TO RESET ELEVATOR");
        }
        else
        {
            // With the same headset and isMoving still set, OnDisable has already released the
            // controls, so they are locked again here.
            if(isMoving)
            {
                Teleporter.SetTeleportEnabled(false);
                Manipulator.SetCanGrab(false);
                CursorReticle.instance.hideCursor = true;
            }
        }
        

        lastHeadset = currentHeadset;

        //RESET BOIDS
        if(PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Flying)
        {
            goldBoid = goldKey.GetComponent<ObjectBoid>();
            if(goldBoid != null)
            {
                if(goldBoid.Power == false)
                {
                    goldBoid.Power = true;
                }
            }

            goldKey.transform.position = keyStartTransform.position;
            goldKey.transform.rotation = keyStartTransform.rotation;
        }

    }
    
    public void FloorButtonPressed(int floor)
    {
        // The floor argument is an offset from the current floor: with 3 floors and currentFloor
        // 2, +1 gives 3 and is ignored, while -1 gives 1.
        int newFlr = currentFloor + floor;

        if(newFlr < 0 || newFlr > floors.Length-1)
        {
            return;
        }

        nextFloor = newFlr;


        // A trip starts only when the elevator is idle, the player is inside the car's trigger and
        // the doors are closed; otherwise only the sound plays.
        if (!isMoving && playerTrigger.playerInside && elevatorDoors.DoorsAreClosed())
        {
            if (nextFloor > currentFloor)
            {
                goingUp = true;
            }
            else
            {
                goingUp = false;
            }

            elevatorCoroutine = GlobalCoroutineContainer.AddThread(ElevatorChangeFloor(), this);
        }
        else
        {
            moveSound2.Play();
        }
        
    }

    public void ResetElevatorScene(int resetFloor)
    {
        Debug.Log("RESETING ELEVATOR");

        // Stopped whether running or paused, so no leg keeps moving the car after the snap.
        if (elevatorCoroutine != null)
        {
            if (elevatorCoroutine.IsRunning || elevatorCoroutine.IsPaused)
            {
                elevatorCoroutine.Stop();
            }
        }

        elevator.transform.position = Vector3.zero;
        currentFloor = resetFloor;
        // Only the player's height is reset; x and z are kept.
        EagerMaster.instance.player.transform.position = new Vector3(EagerMaster.instance.player.transform.position.x, 0, EagerMaster.instance.player.transform.position.z);

        for (int a = 0; a < floors.Length; a++)
        {
            if (a == currentFloor)
            {
                floors[a].SetActive(true);
            }
            else
            {
                floors[a].SetActive(false);
            }
        }

        envController.MatchEnvironment(0, currentFloor, true);
        elevatorDoors.AnimateDoors(false);

        isMoving = false;
        Teleporter.SetTeleportEnabled(true);
        Manipulator.SetCanGrab(true);
        CursorReticle.instance.hideCursor = false;

        if (currentFloor == floors.Length - 1)
        {
            elevatorShaftUp.SetActive(false);
        }
        else
        {
            elevatorShaftUp.SetActive(true);
        }

        CheckButtonStates() ;
    }

    public void CheckButtonStates()
    {
        // A button goes off, showing buttonOffMat and refusing grabs, at its end floor or while
        // the doors are open. With 3 floors, floor 2 disables up and floor 0 disables down.
        if(currentFloor == floors.Length-1 || elevatorDoors.DoorsAreClosed() == false)
        {   
            
            buttonUpRender.sharedMaterial = buttonOffMat;
            buttonUp.ungrabbable = true;
        }
        else
        {
            buttonUpRender.sharedMaterial = buttonOnMat;
            buttonUp.ungrabbable = false;
        }

        if (currentFloor == 0 || elevatorDoors.DoorsAreClosed() == false)
        {
            buttonDownRenderer.sharedMaterial = buttonOffMat;
            buttonDown.ungrabbable = true;
        }
        else
        {
            buttonDownRenderer.sharedMaterial = buttonOnMat;
            buttonDown.ungrabbable = false;
        }
    }

    private IEnumerator ElevatorChangeFloor()
    {
        // The archive offices scene is queued for loading at the start of every trip.
        EagerScenes.instance.LoadQueue("VVR_ARCHIVE_OFFICES");

        isMoving = true;
        Teleporter.SetTeleportEnabled(false);
        // Anything the player holds is dropped before grabbing is disabled.
        Manipulator.instance.Drop(true);
        Manipulator.SetCanGrab(false);

        direction = goingUp ? 1 : -1;

        if(currentHeadset != null)
        {
            // The headset records the destination before arrival, so a reset on return lands on
            // that floor.
            currentHeadset.headsetFloor = nextFloor;
        }
        moveSound2.Play();

        // Only the button for the travel direction is lit during the trip.
        if (direction == 1)
        {
            buttonUpRender.sharedMaterial = buttonOnMat;
            buttonDownRenderer.sharedMaterial = buttonOffMat;
        }
        else
        {
            buttonDownRenderer.sharedMaterial = buttonOnMat;
            buttonUpRender.sharedMaterial = buttonOffMat;
        }

        moveSound1.Play();
        count = 0;
        lerp = 0;
        animatedEnv = false;
        CursorReticle.instance.hideCursor = true;
        
        while (lerp < 1)
        {
            count += Time.deltaTime;
            // Clamping makes the last frame land exactly on 1. At count 2.25, lerp is 0.5 and the
            // car sits at y 45 going up or -45 going down.
            lerp = Mathf.Clamp01(count / elevatorMoveTime);
            elevator.transform.position = Vector3.Lerp(Vector3.zero, floorPos * direction, lerp);

            moveTotal = elevator.transform.position.y - EagerMaster.instance.player.transform.position.y;
            playerPos = EagerMaster.instance.player.transform.position;
            // Only the player's height follows the car, so they ride along without losing their x
            // and z.
            playerPos.y = elevator.transform.position.y;
            EagerMaster.instance.player.transform.position = playerPos;
            
            if(direction == 1)
            {
                // The shaft environment starts once the car passes y 9 going up (lerp 0.1, about
                // 0.45 s) or y -2.5 going down (about 0.125 s). The animatedEnv flag keeps this to
                // one call per leg.
                if(elevator.transform.position.y > 9.0f)
                {
                    if(!animatedEnv)
                    {
                        animatedEnv = true;
                        envController.MatchEnvironment(0.5f, shaftEnvironment, true);
                    }
                    
                }
            }
            else if(direction == -1)
            {
                if (elevator.transform.position.y < -2.5f)
                {
                    if (!animatedEnv)
                    {
                        animatedEnv = true;
                        envController.MatchEnvironment(0.5f, shaftEnvironment, true);
                    }
                    
                }
            }

            yield return null;
        }

        // Floors swap while the car is at the far end of the first leg.
        floors[currentFloor].SetActive(false);
        floors[nextFloor].SetActive(true);

        if (nextFloor == floors.Length - 1)
        {
            elevatorShaftUp.SetActive(false);
        }
        else
        {
            elevatorShaftUp.SetActive(true);
        }

        count = 0;
        lerp = 0;
        animatedEnv = false;

        while (lerp < 1)
        {
            count += Time.deltaTime;
            lerp = Mathf.Clamp01(count / elevatorMoveTime);
            // The second leg starts on the opposite side. Going up, the car moves from -90 to 0
            // and keeps rising; going down, it moves from 90 to 0.
            nextPos = Vector3.Lerp(-floorPos * direction, Vector3.zero, lerp);
            elevator.transform.position = nextPos;

            playerPos = EagerMaster.instance.player.transform.position;
            playerPos.y = nextPos.y;
            EagerMaster.instance.player.transform.position = playerPos;

            if (direction == 1)
            {
                // Going up, the next floor's environment starts when lerp passes 0.9, passing
                // elevatorMoveTime * 0.1, which equals the 0.45 s left in the leg.
                if (lerp > 0.9f)
                {
                    if (!animatedEnv)
                    {
                        animatedEnv = true;
                        envController.MatchEnvironment(elevatorMoveTime * 0.1f, nextFloor, true);
                    }
                        

                }
            }
            else if (direction == -1)
            {
                // Going down, the player's y is 90 * (1 - lerp), so it falls below 12.5 at a lerp
                // of about 0.86, which already satisfies the lerp > 0.5 test.
                if (EagerMaster.instance.player.transform.position.y < 12.5f)
                {
                    if (!animatedEnv)
                    {
                        if (lerp > 0.5f)
                        {
                            animatedEnv = true;
                            envController.MatchEnvironment(0.75f, nextFloor, true);
                        }
                    }


                }
            }

            yield return null;
        }

        moveSound1.Stop();
        moveSound2.Play();
        CursorReticle.instance.hideCursor = false;
        playerPos = EagerMaster.instance.player.transform.position;
        // Arrival puts the player back at y 0 and releases the controls that were locked at the
        // start.
        playerPos.y = 0;
        EagerMaster.instance.player.transform.position = playerPos;
        Teleporter.SetTeleportEnabled(true);
        Manipulator.SetCanGrab(true);

        // currentFloor is updated before CheckButtonStates so the buttons reflect the new floor,
        // and isMoving clears only after that.
        currentFloor = nextFloor;
        CheckButtonStates();
        isMoving = false;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.1f, this);

        // After a 0.1 s pause, arriving at floor 0 with the key docked and the doors closed
        // presses the door button automatically.
        if(currentFloor == 0 && elevatorDoors.DoorsAreClosed() && PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Elevator)
        {
            elevatorDoors.DoorButtonPressed();
        }
    }
}
