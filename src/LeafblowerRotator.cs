/*
 * Eases a RotateObject's rotation between an off value and an on value. The blend depends on how
 * directly and how closely a blowing leaf blower aims at this object.
 */
using UnityEngine;

public class LeafblowerRotator : MonoBehaviour 
{
	public ObjectLeafBlower[] Leafblowers;
    public RotateObject Rotator;
    public Vector3 BlowerOffRotation;
    public Vector3 BlowerOnRotation;
    public float MinDot;
    public float MaxDot;
    public float FarDistance;
    public float CloseDistance;
    public float MaxSpeedChange = 10f;

	private void Update () 
	{
        float percentRotate = 0f;
        float percentClose = 1f;

        // Each blowing blower overwrites both percentages, so only the last one in the array
        // counts. With none blowing, percentRotate stays 0 and the target is the off rotation.
        for (int i = 0; i < Leafblowers.Length; ++i)
        {
            if (!Leafblowers[i].IsBlowing) continue;

            ObjectLeafBlower lb = Leafblowers[i];
            Vector3 toBlower = (lb.transform.position - transform.position).normalized;
            float dot = Vector3.Dot(toBlower, lb.transform.forward);
            percentRotate = Mathf.Clamp01((dot - MinDot) / (MaxDot - MinDot));

            float distance = Vector3.Distance(lb.transform.position, transform.position);
            percentClose = 1f - Mathf.Clamp01((distance - CloseDistance) / (FarDistance - CloseDistance));
        }

        Vector3 newRotation = Vector3.Lerp(BlowerOffRotation, BlowerOnRotation, percentRotate * percentClose);
        Vector3 diff = newRotation - Rotator.rotation;
        // The step is capped at MaxSpeedChange per second. For example, a gap of 30 with a cap of
        // 10 moves only 10 times deltaTime this frame.
        diff = Mathf.Min(diff.magnitude, MaxSpeedChange) * diff.normalized * Time.deltaTime;

        Rotator.rotation += diff;
    }
}
