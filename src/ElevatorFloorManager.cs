/*
 * Simulates elevator travel by moving a stack of spawned floors past a fixed elevator, not by
 * moving the elevator. Start builds the stack from a runtime copy of the tweakables, placing each
 * floor's bottom on the previous floor's top under one parent. GoToFloor replaces any running
 * travel coroutine. That coroutine sets a signed velocity from acceleration and deceleration
 * curves, and FixedUpdate applies the velocity to the parent. Update shows the floor whose span
 * contains the elevator reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class ElevatorFloorManager : MonoBehaviour {
    public ElevatorTweakablesScriptableObject tweakables;
    [SerializeField] Transform insideElevatorReference;
    [SerializeField] TextMesh currentFloorIndicator;
    [SerializeField] float maxElevatorVelocity = 2f;
    [SerializeField] float elevatorAccelerationTime = 1f;
    [SerializeField] AnimationCurve elevatorAccelerationCurve;
    [SerializeField] AnimationCurve elevatorDecelerationCurve;
    [SerializeField] float slowdownDistance = 4f;
    [SerializeField] float slowdownTime = 1f;

    List<ElevatorFloor> constructedFloors;
    float velocity = 0f;
    SafeCoroutine goToFloorThread;
    Transform floorParent;
    ElevatorFloor targetElevatorFloor;
    ElevatorFloorSpecialPlace specialPlace;

    void Awake() {
        // Works on a clone of the tweakables asset, so the names, prefabs and spawned references
        // assigned during building go to the clone.
        tweakables = Instantiate(tweakables);
    }

    void Start() {
        constructedFloors = new List<ElevatorFloor>();
        buildFloors();
    }

    void buildFloors() {
        floorParent = new GameObject().transform;
        floorParent.name = "Floor Parent";
        floorParent.position = transform.position;
        floorParent.SetParent(gameObject.transform);

        for (int i = 0; i < tweakables.floors.floorList.Length; i++) {
            ElevatorFloor floor = tweakables.floors.floorList[i];
            constructedFloors.Add(floor);

            if (string.IsNullOrEmpty(floor.floorName)) {
                // Unnamed floors get a 1-based name, so index 2 becomes "Floor 3".
                floor.floorName = "Floor " + (i + 1);
            }

            if (floor.floorPrefab == null) {
                floor.floorPrefab = tweakables.floors.defaultElevatorFloorPrefab;
            }

            floor.spawned = Instantiate(floor.floorPrefab).GetComponent<ElevatorFloorGameObjectAssembly>();
            floor.spawned.name = floor.floorName + " Spawned Instance";

            if (i == 0) {
                floor.spawned.transform.position = transform.position;
            } else {
                // Move the Y of the current floor by connecting the Bottom of the new Floor to the Top of the previous floor.
                float yPosm = (floor.spawned.GetFloorBottomPoint() - constructedFloors[i - 1].spawned.GetFloorTopPoint()).y;
                floor.spawned.transform.position -= Vector3.up * yPosm;
            }

            // The first floor gets no ambiance clip assigned here.
            if (i != 0) {
                if (floor.customFloorAudio != null) {
                    // The Audio Source component is cached on prefab changing.
                    floor.spawned.mAudioSource.clip = floor.customFloorAudio;
                } else {
                    // The int overload of Random.Range excludes the upper bound, so the index
                    // stays within the array. The random start time keeps floors sharing a clip
                    // out of sync.
                    floor.spawned.mAudioSource.clip = tweakables.floors.defaultElevatorAmbiances[Random.Range(0, tweakables.floors.defaultElevatorAmbiances.Length)];
                    floor.spawned.mAudioSource.time = (float)Random.Range(0f, floor.spawned.mAudioSource.clip.length);
                }
            }
            floor.spawned.transform.parent = floorParent;

            ElevatorFloorSpecialPlace special = floor.spawned.GetComponent<ElevatorFloorSpecialPlace>();
            // If several floors have a special place, the last one built is kept.
            if (special != null) {
                specialPlace = special;
            }
        }
    }

    void Update() {
        currentFloorIndicator.text = getCurrentFloorByPosition().floorName.ToUpper();
    }

    void FixedUpdate() {
        // Downwards Translation on the floor stack.
        if (floorParent != null) {
            // A positive velocity raises the whole floor stack, which brings a floor below the
            // elevator up toward it.
            floorParent.position += Vector3.up * velocity * Time.fixedDeltaTime;
        }
    }

    public void GoToFloor(string floorName, bool succeed, float travelDuration) {
        int floorIndex = lookUpFloorIndexByName(floorName);
        GoToFloor(floorIndex, succeed, travelDuration);
    }

    public void GoToFloor(int targetFloorIndex, bool succeed, float travelDuration) {
        //Interrupt the moving floor stack if we are slow to the destination.
        if (goToFloorThread != null && goToFloorThread.IsRunning) {
            goToFloorThread.Stop();
            goToFloorThread = null;
        }
        goToFloorThread = GlobalCoroutineContainer.AddThread(GoToFloorSequence(targetFloorIndex, succeed, travelDuration), this);
    }

    IEnumerator GoToFloorSequence(int targetFloorIndex, bool mustArrive, float travelDuration) {
        targetElevatorFloor = constructedFloors[targetFloorIndex];

        // A positive distance means the target is below the elevator, so its sign makes the stack
        // move up.
        float originalDistance = insideElevatorReference.position.y - targetElevatorFloor.spawned.transform.position.y;
        float directionSign = Mathf.Sign(originalDistance);
        float travelTimer = 0f;
        // The loop runs until the target passes the elevator. When mustArrive is false, it also
        // stops once travelDuration has elapsed, even short of the target.
        while ((!hasMetDestination(directionSign) && mustArrive) || (!hasMetDestination(directionSign) && travelTimer <= travelDuration)) {
            travelTimer += Time.deltaTime;

            float dist = Mathf.Abs(insideElevatorReference.position.y - targetElevatorFloor.spawned.transform.position.y);
            // Deceleration starts when the target is within slowdownDistance, or, without
            // mustArrive, when less than slowdownTime remains.
            if ((!mustArrive && travelDuration - travelTimer <= slowdownTime) || (dist < slowdownDistance)) {
                float distanceT = 1f - Mathf.Clamp01(dist / slowdownDistance);
                float decelerationT = distanceT;
                if (!mustArrive) {
                    float durationT = 1f - Mathf.Clamp01((travelDuration - travelTimer) / slowdownTime);
                    // The stronger of the two slowdowns wins. With slowdownDistance 4 and dist 1,
                    // distanceT is 0.75; with slowdownTime 1 and 0.4 s left, durationT is 0.6, so
                    // 0.75 is used.
                    decelerationT = Mathf.Max(distanceT, durationT);
                }
                velocity = directionSign * maxElevatorVelocity * elevatorDecelerationCurve.Evaluate(decelerationT);
            } else {
                // The acceleration curve is sampled from 0 to 1 over elevatorAccelerationTime
                // seconds of travel.
                float accelerationT = Mathf.Clamp01(travelTimer / elevatorAccelerationTime);
                velocity = directionSign * maxElevatorVelocity * elevatorAccelerationCurve.Evaluate(accelerationT);
            }

            yield return null;
        }
        // Reached only when the loop ends normally; a stopped sequence leaves velocity as it was.
        velocity = 0f;
    }

    private bool hasMetDestination(float directionSign) {
        // The target counts as reached once it crosses the elevator reference from the side it
        // started on.
        return (directionSign > 0f && insideElevatorReference.position.y <= targetElevatorFloor.spawned.transform.position.y) || (directionSign <= 0f && insideElevatorReference.position.y >= targetElevatorFloor.spawned.transform.position.y);
    }

    public void OpenSpecialPlaceBarrier(bool open) {
        // The flag is inverted: opening the barrier disables the prop door collider.
        specialPlace.EnablePropDoor(!open);
    }

    public bool IsTraveling() {
        return (goToFloorThread != null && goToFloorThread.IsRunning);
    }

    int lookUpFloorIndexByName(string targetName) {
        for (int i = 0; i < constructedFloors.Count; i++) {
            // The match ignores case; an unknown name logs an error and falls back to floor 0.
            if (constructedFloors[i].floorName.Equals(targetName, System.StringComparison.InvariantCultureIgnoreCase)) {
                return i;
            }
        }
        Debug.LogError("You've requested an elevator floor that doesn't exist!");
        return 0;
    }

    ElevatorFloor getCurrentFloorByPosition() {
        for (int i = 0; i < constructedFloors.Count; i++) {
            // This returns the floor below the first floor whose bottom is at or above the
            // elevator. An elevator above every bottom is on the last floor, and one below the
            // first bottom is on floor 0.
            if (insideElevatorReference.position.y <= constructedFloors[i].spawned.GetFloorBottomPoint().y) {
                if (i == 0) {
                    return constructedFloors[0];
                }
                return constructedFloors[i - 1];
            }
        }
        return constructedFloors[constructedFloors.Count - 1];
    }
}
