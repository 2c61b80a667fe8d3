/*
 * Offsets this icon each frame along local forward and up by the parent manager's value times
 * stretch or curve times index, so higher indexes move further.
 */
using UnityEngine;

public class HeasetRemovalIconStretch : MonoBehaviour 
{
    HeadsetRemovalUIManager manager;
    public int index;

    [Range(-10,10)]
    public float stretch;

    [Range(-5, 5)]
    public float curve;

    void Start()
    {
        manager = GetComponentInParent<HeadsetRemovalUIManager>();
    }

    void Update() 
    {
        var val = manager.value;
        transform.localPosition = new Vector3(0, 0, 0);
        // Example: index 2, stretch 1, value 0.5 puts the icon 1 unit forward.
        transform.localPosition += (Vector3.forward * val * stretch * index) + (Vector3.up * val * curve * index);
    }
}
