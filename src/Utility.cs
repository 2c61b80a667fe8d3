/*
 * Frame-rate-independent smoothing, where t is the percent of the gap closed per 1/60 s frame. For
 * example, t of 6 closes 10% per 1/60 s frame, and 19% over a 1/30 s frame (1 - 0.9²).
 */
using UnityEngine;

public class Utility {
	public static float TCVRLerp(float val, float target, float t) {
		return Mathf.Lerp (val, target, 1.0f-Mathf.Pow (1.0f-t/60.0f,  60.0f * Time.deltaTime));
	}
	
	public static Vector3 TCVRLerp(Vector3 val, Vector3 target, float t) {
		return Vector3.Lerp (val, target, 1.0f-Mathf.Pow (1.0f-t/60.0f,  60.0f * Time.deltaTime));
	}
	
	public static Quaternion TCVRLerp(Quaternion val, Quaternion target, float t) {
		return Quaternion.Lerp (val, target, 1.0f-Mathf.Pow (1.0f-t/60.0f,  60.0f * Time.deltaTime));
	}
}
