/*
 * Keeps this object trailing a character at its starting offset while turning it to face along the
 * camera's view line, easing both by five percent per frame.
 */
using UnityEngine;

public class CreditsTitle : MonoBehaviour {

    Vector3 defaultLocalPos;

    public Transform CharacterTransform;

	// Use this for initialization
	void Start () {
        // The offset is taken once in world space, so the character turning does not swing this
        // object around it.
        defaultLocalPos = transform.position - CharacterTransform.position;
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 targetPosition = CharacterTransform.transform.position + defaultLocalPos;
        transform.position = Vector3.Lerp(transform.position, targetPosition, 0.05f);

        Quaternion rot = Quaternion.LookRotation(transform.position - Camera.main.transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, rot, 0.05f);
	}
}
