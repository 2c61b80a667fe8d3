/*
 * Each frame, while this side is the active reflector, copies this object's local position and
 * rotation onto a paired Reflector. SetReflector makes this side the driver and puts the partner's
 * rigidbody into kinematic mode.
 */
using UnityEngine;

public class Reflector : MonoBehaviour 
{
    public Reflector reflectObject;
    public GameObject reflectionPlane;

    [HideInInspector]
    public Rigidbody rb;
    [HideInInspector]
    public Collider[] childColliders;

    private bool reflector = true;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        childColliders = GetComponentsInChildren<Collider>();
    }

    private void Update()
    {
        if (reflector)
        {
            reflectObject.transform.localPosition = transform.localPosition;
            reflectObject.transform.localRotation = transform.localRotation;
        }
    }

    private void SetReflector(bool refl)
    {
        if (refl)
        {
            reflector = true;
            rb.isKinematic = false;
            reflectObject.rb.isKinematic = true;
            // Clearing the partner's flag stops it from copying back, so only one side of the pair
            // drives.
            reflectObject.reflector = false;
        }
    }
}
