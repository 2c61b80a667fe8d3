/*
 * Drives the helper's eye display through ElizaEyeStates from a coroutine running for the object's
 * life. Each frame the coroutine writes the open-eye strings: override strings if set, otherwise a
 * talking character while the audio loudness is above zero, or the default character. A countdown
 * timer, when enabled, swaps in a blink for blinkLength seconds.
 */
using UnityEngine;
using System.Collections;

public class HernandezHelperEyes : MonoBehaviour
{
	[SerializeField] AudioSourceLoudness mLoudness;

	ElizaEyeStates mEyes;

	char defaultEye = '0';
	char talkingEye = '@';
	char blinkEye = '_';

	public bool useOverrideEye = false;
	string overrideEyeL = string.Empty;
	string overrideEyeR = string.Empty;

	bool blinkEnabled = true;
	float blinkTimer = 0;
	float blinkIntervalMin = 0.8f;
	float blinkIntervalMax = 3f;
	float doubleBlinkChance = 0.1f;
	float blinkLength = 0.2f;
	
	void Start ()
	{
		mEyes = GetComponent<ElizaEyeStates>();
		mEyes.StartEyesOn();
		GlobalCoroutineContainer.AddThread(blinkSequence(), this);
	}

	IEnumerator blinkSequence()
	{
		while(true)
		{
			mEyes.SetEyes(""+getOpenEyeChar(true), getOpenEyeChar(false));
			// If blink is enabled...
			if(blinkEnabled)
			{
				// Tick down.
				blinkTimer -= Time.deltaTime;
				if(blinkTimer <= 0f)
				{
					// The blink character goes on the left eye with an empty string on the right,
					// and the coroutine holds this for blinkLength seconds.
					mEyes.SetEyes(""+blinkEye, string.Empty);
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(blinkLength, this);
					// Reset.
					blinkTimer = Random.Range(blinkIntervalMin, blinkIntervalMax);

					// Maybe do one extra really quick?
					if(Random.Range(0f, 1f) < doubleBlinkChance)
					{
						// With a 10% chance the interval is cut tenfold, to 0.08 to 0.3 s, which
						// gives a quick double blink.
						blinkTimer /= 10f;
					}
				}
			}
			yield return null;
		}
	}

	string getOpenEyeChar(bool left)
	{
		if(useOverrideEye)
			return left ? overrideEyeL : overrideEyeR;
		else
			return string.Empty + ((mLoudness.lerpLoudness > 0) ? talkingEye : defaultEye);
	}

	public void EnableBlink(bool enable)
	{
		blinkEnabled = enable;
	}

	public void ForceBlink()
	{
		// The next coroutine pass then blinks at once, but only while blinking is enabled.
		blinkTimer = 0f;
	}

	public void SetOverrideEye(string overrideLIn, string overrideRIn)
	{
		useOverrideEye = true;
		overrideEyeL = overrideLIn;
		overrideEyeR = overrideRIn;
	}

	public void ReleaseOverrideEye()
	{
		useOverrideEye = false;
	}
}
