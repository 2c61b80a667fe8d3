/*
 * Serializable floor list with a default prefab and default ambiance clips.
 */
using UnityEngine;

[System.Serializable]
public class ElevatorFloorCollection {
    public GameObject defaultElevatorFloorPrefab;
    public AudioClip[] defaultElevatorAmbiances;
    public ElevatorFloor[] floorList;

}
