/*
 * Serializable settings for one floor plus the instance spawned for it.
 */
using UnityEngine;

[System.Serializable]
public class ElevatorFloor {
    public string floorName = string.Empty;
    public AudioClip customFloorAudio;
    public GameObject floorPrefab;
    [HideInInspector]
    public ElevatorFloorGameObjectAssembly spawned;    
}
