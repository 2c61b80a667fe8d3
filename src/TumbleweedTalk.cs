/*
 * Animates a speaking mouth from AudioSourceLoudness: each frame it scales the mouth between its
 * start scale and maxScaleVal times that scale, and emits a particle burst when loudness rises
 * past a threshold.
 */
using UnityEngine;

public class TumbleweedTalk : MonoBehaviour
{
	public AudioSourceLoudness asl;
	private Vector3 startScale;
	public Transform mouth;
	public float particleEmitThreshold;
	public float minTimeBetweenParticleEmit;
	public ParticleSystem particleSystem;
	private float pLoudness;
	private float timeLastParticleEmit;
	private float loudness;

	public float maxScaleVal = 1.25f;
	public float LoudnessMult = 10f;

	private void Start()
	{
		if (mouth == null)
		{
			mouth = gameObject.transform;
		}

		if (asl == null)
		{
			asl = GetComponentInParent<AudioSourceLoudness>();
		}

		startScale = mouth.localScale;
	}
	private void Update()
	{
		loudness = asl.lerpLoudness * LoudnessMult;
		// A burst needs an upward crossing since last frame and at least
		// minTimeBetweenParticleEmit seconds since the previous burst.
		if (pLoudness < particleEmitThreshold && loudness > particleEmitThreshold && Time.time > timeLastParticleEmit + minTimeBetweenParticleEmit)
		{   //burst!
			// Alpha is six times loudness, clamped to 0.3–0.7; loudness 0.1 gives 0.6.
			particleSystem.startColor = new Color(particleSystem.startColor.r, particleSystem.startColor.g, particleSystem.startColor.b, Mathf.Clamp(loudness * 6, 0.3f, 0.7f));
			particleSystem.Play();
			timeLastParticleEmit = Time.time;
		}

		pLoudness = loudness;
		// Vector3.Lerp clamps loudness to 0–1, so the scale never exceeds startScale times
		// maxScaleVal.
		if (mouth != null)
			mouth.transform.localScale = Vector3.Lerp(startScale, startScale * maxScaleVal, loudness);
	}
}
