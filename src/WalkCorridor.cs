/*
 * Eases the object toward (0, 0.5, -0.2), closing 0.4·dt of the gap each frame.
 */
using UnityEngine;

public class WalkCorridor : MonoBehaviour
{
    bool walking = true;

    void Start()
    {
        
    }

    void Update()
    {
        if(walking)
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(0.0f, 0.5f, -.2f), .4f* Time.deltaTime);
            // Only z is checked, so movement stops once z passes -0.19, whatever x and y are.
            if(transform.position.z > -0.19f)
            {
                walking = false;
            }
        }
    }
}
