/*
 * Holds the floor number of a headset, default 1.
 */
using UnityEngine;

public class ElevatorHeadset : MonoBehaviour
{
    public int headsetFloor = 1;
}
