/*
 * Sets an object alight when the sun stays inside its trigger. Entry starts a timer and the
 * burning sound, and leaving resets both. After timeUntilBurnt seconds the combustion sounds play,
 * the particles are turned on 0.15 s later, and OnStartFire is raised. Unless perminantFire is
 * set, leaving hides the particles again.
 */
using UnityEngine;
using System.Collections;

public class SunsetCombustable : MonoBehaviour {
	public bool onFire = false;
	public ParticleSystem fireParticleSystem;

	bool counting = false;
	float counter = 0.0f;

	[SerializeField]
	bool perminantFire = false;
	[SerializeField]
	GvrAudioSource burningSound,combustionSound,burntSound;

	public float timeUntilBurnt = 1.0f;

	public event SunsetFireEventHandler OnStartFire;

	protected void Update() {
		if (counting) {
			counter += Time.deltaTime;
			// Clearing counting makes the event fire once per stay, and only a new entry restarts
			// the timer.
			if (counter > timeUntilBurnt) {
				if (fireParticleSystem != null) {

					if(combustionSound  != null){
						combustionSound.Play();
					}
					if (burntSound != null) {
						burntSound.Play ();
					}
					GlobalCoroutineContainer.AddThread(combustOnDelay(0.15f), this);
				}
				if (OnStartFire != null) {
					OnStartFire.Invoke ();
				}
				counting = false;
			}
		}
	}

	IEnumerator combustOnDelay(float s) {
		yield return GlobalCoroutineContainer.SafeWaitForSeconds (s, this);
		onFire = true;
		fireParticleSystem.gameObject.SetActive(true);
		if (!fireParticleSystem.isPlaying)
			fireParticleSystem.Play();
		
		if (burningSound != null) {
			burningSound.Pause();
		}
	}

	protected void OnTriggerEnter(Collider other){
		ObjectSun sun;
		if((sun = other.GetComponent<ObjectSun>()) != null){

			counting = true;

			if(burningSound != null){
				burningSound.Play();
			}
		}
	}

	protected void OnTriggerExit(Collider other){
		ObjectSun sun;
		if((sun = other.GetComponent<ObjectSun>()) != null){
			if(burningSound != null){
				burningSound.Pause();
			}
			if(fireParticleSystem != null && !perminantFire){
				fireParticleSystem.gameObject.SetActive(false);
				if (burntSound != null) {
					burntSound.Pause ();
				}
			}
			counting = false;
			onFire = false;
			counter = 0.0f;
		}
	}
}
