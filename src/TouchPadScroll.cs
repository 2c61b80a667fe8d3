/*
 * Bobs the object along its parent's z axis, 0.02 units either side of where it started. One full
 * cycle takes about 4.2 s.
 */
using UnityEngine;

public class TouchPadScroll : MonoBehaviour
{

    private Vector3 startPos;

    void Awake()
    {
        this.startPos = this.transform.localPosition;
    }

    void Update()
    {
        this.transform.localPosition = startPos + Vector3.forward * Mathf.Sin(Time.time * 1.5f) * .02f;
    }

}
