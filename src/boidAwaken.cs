/*
 * Plays a wake-up sequence. Half a second in, it plays the boid sound, then flickers the lens
 * material and the hugger's eye glow, with rising odds of being lit. After 2.2 seconds it enables
 * the hugger and starts a coroutine that switches the radio scene to its white environment.
 */
using UnityEngine;
using System.Collections;

public class boidAwaken : MonoBehaviour {

	public Material lensColor;
	public BoidController mainSwarm;
	public ObjectBoid hugger;
	public EagerScene radioScene;
	public Transform whiteSceneObjectParent;
	public GVR.Gfx.EnvironmentProperties whiteEnvironment;
	public MaterialUpdateController whiteMaterialProperties;
	public AudioClip lightsOn;
	public AudioClip boidOn;
	public AudioLoop radioAI;

	private bool soundPlayed;
	private bool flickering = true;
	private float flickerTime = -0.5f;


	void Update() {
		flickerTime += Time.deltaTime;

		if(flickering)
		{
			if(flickerTime > 0f && !soundPlayed) {
				GetComponent<GvrAudioSource>().PlayOneShot (boidOn, 1f);
				soundPlayed = true;
			}

			// A roll in [0,2) below flickerTime lights it, so at 1 second the chance is 50%, and
			// from 2 seconds on it is always lit.
			if(Random.Range (0f,2f) < flickerTime) {
				lensColor.SetColor ("_Color", Color.white);
				hugger.eyeGlow.SetActive (true);
			}
			else {
				lensColor.SetColor ("_Color", Color.black);
				hugger.eyeGlow.SetActive (false);
			}

			if(flickerTime > 2.2) {
                
				flickering = false;
				hugger.enabled = true;

				StartCoroutine (turnLightsOn());
			}
		}
	}

	IEnumerator turnLightsOn() {

		AudioSource.PlayClipAtPoint(lightsOn, transform.position);
		yield return new WaitForSeconds (0.3f);

		/// wham replace skybox and change environment properties
		whiteSceneObjectParent.gameObject.SetActive (true);
		whiteEnvironment.Activate ();
		whiteMaterialProperties.PushMaterials ();
		radioScene.defaultMaterialProperties = whiteMaterialProperties;
		radioScene.mEnvironmentProperties = whiteEnvironment;

		// Get rid of the AI talking
		if(radioAI)
			radioAI.Stop();

		yield return null;
	}

}
