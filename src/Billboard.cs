/*
 * Turns the object each frame so its forward axis points at the main camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void Update()
    {
        transform.LookAt(Camera.main.transform.position);
    }
}
