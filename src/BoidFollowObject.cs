using UnityEngine;


public class BoidFollowObject : MonoBehaviour
{
    public VVRConsumable follow;//the object to follow
    public VVRConsumable follow2;//another object it could follow
    public float height;

    void Update()
    {
        if(follow != null)
        {
            // Keeps the object height units above follow; when follow is null it stays where it
            // is.
            transform.position = follow.transform.position + Vector3.up * height;
        }
    }
}
