/*
 * Every physics step, this places the object one unit along the main camera's up axis.
 */
using UnityEngine;

public class MergePlug : MonoBehaviour
{
    private void FixedUpdate()
    {
        transform.position = Camera.main.transform.position + (Camera.main.transform.up * 1);
    }
}
