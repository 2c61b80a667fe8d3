/*
 * Each BuoyantObject whose collider enters this trigger is added to floatingObjects and handed
 * this water through SetWater. The list is replaced with an empty one in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class SunsetWater : MonoBehaviour
{
    public List<BuoyantObject> floatingObjects;

    // Use this for initialization
    void Awake()
    {
        floatingObjects = new List<BuoyantObject>();
    }

    void FixedUpdate()
    {
    }

    void OnTriggerEnter(Collider obj)
    {
        BuoyantObject buoy = obj.GetComponent<BuoyantObject>();
        if (buoy != null)
        {
            floatingObjects.Add(buoy);
            buoy.SetWater(this);
        }
    }

    void OnTriggerExit(Collider obj)
    {
    }
}
