/*
 * Replaces this object with its broken pieces and a particle effect when a collision is fast
 * enough. The check compares squared speed with smashVelocityMin, so a minimum speed of 3 needs a
 * value of 9. Each piece spawns with a random rotation and takes this body's linear and angular
 * velocity before the object is destroyed.
 */
using UnityEngine;

public class SmashObject : MonoBehaviour
{
	public GameObject[] smashPieces;
	public GameObject smashParticles;
	public AudioClip[] smashAudio;
	public float smashVelocityMin;

	private void OnCollisionEnter (Collision collision)
	{
		if (GetComponent<Rigidbody> ().velocity.sqrMagnitude > smashVelocityMin) {
			foreach (var item in smashPieces) {
				var go = Instantiate (item, transform.position, Random.rotation);
				go.GetComponent<Rigidbody> ().velocity = GetComponent<Rigidbody> ().velocity;
				go.GetComponent<Rigidbody> ().angularVelocity = GetComponent<Rigidbody> ().angularVelocity;
			}
			Instantiate (smashParticles, transform.position, Quaternion.identity);
			Destroy (gameObject);
		}
	}
}
