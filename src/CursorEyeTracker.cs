/*
 * Moves this object each frame to the reticle's world position, clamped into the box set by the
 * six public bounds.
 */
using UnityEngine;

public class CursorEyeTracker : MonoBehaviour
{

    public float xMin;

    public float xMax;

    public float yMin;

    public float yMax;

    public float zMin;

    public float zMax;

    void Start()
    {
    }

    void Update()
    {
        // Each axis is clamped separately, so the object slides along a face or edge of the box
        // when the reticle leaves it.
        this.transform.position = new Vector3(Mathf.Clamp(CursorReticle.instance.transform.position.x, xMin, xMax), Mathf.Clamp(CursorReticle.instance.transform.position.y, yMin, yMax), Mathf.Clamp(CursorReticle.instance.transform.position.z, zMin, zMax));
    }

}
