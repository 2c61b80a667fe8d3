/*
 * Declares a private Rigidbody field alongside empty Start and Update methods.
 */
using UnityEngine;

public class FloatingObjectStabilizer : MonoBehaviour
{
    private Rigidbody rb;

    void Start()
    {
    }

    void Update()
    {

    }
}
