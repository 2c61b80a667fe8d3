/*
 * Drives a mouth renderer's material in two ways: each frame it feeds audio loudness into the
 * shader's _Volume value, and on request it fades the _Color between an off and an on color. A
 * single coroutine handle keeps fades from overlapping, so any turn-on or turn-off request made
 * while a fade is running is dropped, even an instant one.
 */
using UnityEngine;
using System.Collections;
using Edelweiss.Coroutine;

public class ElizaMouth : MonoBehaviour
{
	[Header("Color Transition")]
	public Color mouthOnColor;
	public float onTransitionTime;
	public Color mouthOffColor;
	public float offTransitionTime;

	private Renderer _renderer;
	private float transitionTime;
	private float t;
	public AudioSourceLoudness Loudness;
	public float LoudnessMultiplier;
	public AnimationCurve LoudnessCurve;
	private SafeCoroutine mouthCoroutine;

	void Start ()
	{
		_renderer = GetComponent<Renderer>();
	}
	
	// Update mouth noise based on loudness
	void Update ()
	{
		// Loudness is scaled, clamped to 0..1 and then shaped by the curve. With a multiplier of
		// 3, a loudness of 0.2 gives 0.6, while 0.5 gives 1.5 and is clamped to 1.
		_renderer.material.SetFloat("_Volume", LoudnessCurve.Evaluate(Mathf.Clamp01(Loudness.lerpLoudness * LoudnessMultiplier)));
	}

	//this slowly turns the mouth on
	public void TurnMouthOn(bool instant = false)
	{
		if(_renderer == null)
		{
			_renderer = GetComponent<Renderer>();
		}

		if(mouthCoroutine == null)
		{
			if(instant)
			{
				_renderer.material.SetColor("_Color", mouthOnColor);
			}
			else
			{
				mouthCoroutine = GlobalCoroutineContainer.AddThread(mouthOn(), this);
			}
		}
	}

	//this slowly turns the mouth off 
	public void TurnMouthOff(bool instant = false)
	{
		if(_renderer == null)
		{
			_renderer = GetComponent<Renderer>();
		}
		if(mouthCoroutine == null)
		{
			if(instant)
			{
				_renderer.material.SetColor("_Color", mouthOffColor);
			}
			else
			{
				mouthCoroutine = GlobalCoroutineContainer.AddThread(mouthOff(), this);
			}
		}
	}
		
	IEnumerator mouthOff()
	{
		//start when the mouth color is on
		transitionTime = 0.0f;

		while(transitionTime < offTransitionTime)
		{
			transitionTime += Time.deltaTime;
			if(transitionTime > offTransitionTime)
			{
				transitionTime = offTransitionTime;
			}

			t = (transitionTime/offTransitionTime);
			// This is sine easing. At half the transition time t is 0.5, which becomes sin(π/4) ≈
			// 0.71, so the color changes quickly at first and settles toward the end.
			t = Mathf.Sin(t * Mathf.PI * 0.5f);
			if(_renderer == null)
			{
				_renderer = GetComponent<Renderer>();
			}
			_renderer.material.SetColor("_Color", Color.Lerp(mouthOnColor, mouthOffColor, t));
			yield return null;
		}

		mouthCoroutine = null;
	}

	IEnumerator mouthOn()
	{
		//start when the mouth color is off
		transitionTime = 0.0f;
		if(_renderer == null)
		{
			_renderer = GetComponent<Renderer>();
		}

		while(transitionTime < onTransitionTime)
		{
			transitionTime += Time.deltaTime;
			if(transitionTime > onTransitionTime)
			{
				transitionTime = onTransitionTime;
			}
					
			t = (transitionTime/onTransitionTime);
			t = Mathf.Sin(t * Mathf.PI * 0.5f);
			_renderer.material.SetColor("_Color", Color.Lerp(mouthOffColor, mouthOnColor, t));
			yield return null;
		}
		mouthCoroutine = null;
	}	
}
