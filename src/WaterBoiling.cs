using UnityEngine;
using Edelweiss.Coroutine;

/// <summary>
/// Moves a boiling ring to the spot under the sun while the sun sits in this trigger, and shrinks
/// it as the sun moves away from the surface.
/// </summary>
public class WaterBoiling : MonoBehaviour
{
    [SerializeField] private ParticleSystem boilingWater;
    [SerializeField] private GameObject boilingPoint;
    [SerializeField] private ObjectSun sunObj;
    private float startY;
    private Transform sunPos;
    public bool boiling = false;
    [SerializeField] private ParticleSystem.ShapeModule mShape;
    public float radius;
    /// <summary>
    /// d is the vertical distance at which the ring reaches zero; o pads the radius beyond the
    /// sun's edge.
    /// </summary>
    private float d = 17f;
    private float o = 2f;
    public float distanceFromBottom;

    void Start ()
    {
        // Cached once, so moving this object later does not move the projected boiling point.
        startY = transform.position.y; //y pos of the water surface
        // ShapeModule is a struct wrapper, so it is fetched after the particle system reference is
        // assigned.
        mShape = boilingWater.shape;
    }
	
	void Update () {

        if(boiling) //sun is sitting in the trigger
        {
            Vector3 pos = sunPos.position; //pos of sun
            pos = new Vector3(pos.x, startY, pos.z); //pos of sun projected down to the water surface
            boilingPoint.transform.position = pos; //set boiling point pos to that location

            radius = Vector3.Distance(sunObj.middle.position, sunObj.rightEdge.position) + o; // get the distance between the middle of the sun and its edge and set that as the basis for the radius of the ring
            distanceFromBottom = Mathf.Abs(sunObj.middle.position.y - transform.position.y); //get the distance between the middle of the sun and the water surface, for if the sun is moving, when the sun passes over the water to make the ring get smaller
            // Example: edge distance 3 plus o 2 gives 5; 8.5 units from the surface gives 8.5/17 =
            // 0.5, so the radius is 2.5, and at 17 or more it is 0.
            radius = Mathf.Lerp(radius, 0f, Mathf.Clamp01(distanceFromBottom/d)); //lerp between the start radius and 0, clamp is there so the radius doesnt get smaller if the sun moves ABOVE the water level
            mShape.radius = radius; //set it
        }
	}

    protected void OnTriggerEnter(Collider other)
    {
        ObjectSun sunCheck = other.GetComponent<ObjectSun>();
        if (sunCheck != null)
        {
            // sunPos must be set before boiling turns on, because Update reads it whenever boiling
            // is true.
            sunPos = sunCheck.transform; //get the sun whee
            boiling = true;
            boilingWater.gameObject.SetActive(true);
            if (!boilingWater.isPlaying)
            {
                boilingWater.Play();
            }
        }
    }

    protected void OnTriggerExit(Collider other)
    {
        ObjectSun sunCheck = other.GetComponent<ObjectSun>();
        if (sunCheck != null)
        {
            boiling = false;
            sunPos = null;
            boilingWater.gameObject.SetActive(false);
            if (boilingWater.isPlaying)
            {
                boilingWater.Stop();
            }
        }
    }
}
