using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;

/// <summary>
/// Drives the two text-mesh eyes through on, off, blink and mood glyphs. At most one eye coroutine
/// is meant to run at a time: eyesCoroutine is non-null while one is active, and each coroutine
/// clears it on its last step.
/// </summary>
public class ElizaEyeStates : MonoBehaviour
{
	/// <summary>
	/// Update only writes text in EyeBlink, EyesOn and EyesTurningOff. The turning-on sequence owns
	/// the text by itself.
	/// </summary>
	public enum ElizaEyeState
	{
		EyesTurningOff=0,
		EyesTurningOn,
		EyeBlink,
		EyesOn,
		EyesOff
	}

	private ObjectBase elizaObject;
	public TextMesh rendererLeft;
	public TextMesh rendererRight;

	private int currentErrorToUse;
	private float changeErrorTime = 0.1f;
	private float changeErrorCount;
	public List<string> errorCharacters;
	
	private List<string> randomizedCharacters;

	private string currentEyeString = "0";
	private string currentEyeStringAlt = "0";
	private string currentErrorString = "~";
	private float blinkTime = 0.12f;
	
	[Header ("Effect Properties")]
	public float flickerTime;
	public float flickerTimeLong;
	public float timeBetweenFlickers;
	public float timeBetweenFlickersLong;

	private ElizaRotationFollow followReference;

	private ElizaEyeState _currentState;
	private int _currentFlicker;

	private SafeCoroutine eyesCoroutine;

	[Header ("On Properties")]
	public float onWaitTime = 1.0f;
	public int onFlickers = 3;
	public int onLongFlickers = 2;

	[Header ("Off Properties")]
	public float offWaitTime = 0.4f;
	public int offFlickers = 2;
	public int offLongFlickers = 2;

	[Header("Solo Eliza Controller")]
	public bool startBlinking;
	public float blinkTriggerTimeMin;
	public float blinkTriggerTimeMax;
	private float blinkTriggerCountdown;

	void Start()
	{
		// Requires a parent with an ObjectBase. Its grab state decides when the ">" "<" eyes are
		// shown.
		elizaObject = transform.parent.GetComponent<ObjectBase>();
		randomizedCharacters = new List<string>();

		//solo eliza intialize
		if(startBlinking)
		{
			//calling the eyes blink routine also sends the eyes to eyeson to prepare the blink
			_currentState = ElizaEyeState.EyesOn;
		}
	}

	public ElizaEyeState currentState
	{
		get {return _currentState;}
	}
	
	void Update()
	{
		//solo eliza blink routine overrules all blink requests and functions on its own
		if(startBlinking)
		{
			// Solo mode never reads grab state or followReference, so it works without
			// SetFollowReference being called.
			soloElizaBlinkController();

			//eyes on is the only state where it doesn't naturally set the text, so do that here
			if(_currentState != ElizaEyeState.EyeBlink)
			{
				rendererLeft.text = currentEyeString;
				rendererRight.text = currentEyeStringAlt;
			}
		}
		else
		{
			//handling the looking at speaker behavior here 
			if((_currentState == ElizaEyeState.EyeBlink || _currentState == ElizaEyeState.EyesOn))
			{
				// followReference must be set through SetFollowReference before the object can be
				// grabbed while the eyes are on.
				if(elizaObject != null && elizaObject.isGrabbed && followReference.sceneReference.elizaIsOn)
				{
					rendererLeft.text = ">";
					rendererRight.text = "<";
				}
				else
				{
					if(_currentState != ElizaEyeState.EyeBlink)
					{
						rendererLeft.text = currentEyeString;
						rendererRight.text = currentEyeStringAlt;
					}
				}
			}

			if(_currentState == ElizaEyeState.EyesTurningOff)
			{
				changeErrorCount -= Time.deltaTime;

				if(changeErrorCount <= 0.0f)
				{
					changeErrorCount = changeErrorTime;
					// Stepping past the last glyph reshuffles the list and starts again from index
					// 0.
					currentErrorToUse += 1;
					if(currentErrorToUse >= randomizedCharacters.Count)
					{
						randomizeErrorCharacters();
					}

					currentErrorString = randomizedCharacters[currentErrorToUse];
				}
				
				// The blank phases of the off flicker are left blank.
				if(rendererLeft.text != string.Empty)
				{
					rendererLeft.text = rendererRight.text = currentErrorString;
				}
			}
		}
	}

	void randomizeErrorCharacters()
	{
		// randomizedCharacters refers to the same list as errorCharacters, so the shuffle reorders
		// that list itself. errorCharacters needs at least one entry while turning off, or the
		// read after the reshuffle fails.
		randomizedCharacters = errorCharacters;
		currentErrorToUse = 0;
		changeErrorCount = 0.0f;

		//Randomizes the order of the characters to display the selected 
		//character to use when eliza's off
	        System.Random rand = new System.Random();
	        int n = randomizedCharacters.Count;
	        // Each position i swaps with a random index in i..n-1. For example, with n=4 and i=1,
	        // r is 1, 2 or 3. NextDouble is below 1, so r never reaches n.
	        for (int i = 0; i < n; i++)
	        {
	                // NextDouble returns a random number between 0 and 1.
	                int r = i + (int)(rand.NextDouble() * (n - i));
	                string temp = randomizedCharacters[r];
	                randomizedCharacters[r] = randomizedCharacters[i];
	                randomizedCharacters[i] = temp;
	        }
	}

	void soloElizaBlinkController()
	{
		if(currentState == ElizaEyeState.EyesOn)
		{
			blinkTriggerCountdown -= Time.deltaTime;

			if(blinkTriggerCountdown <= 0.0f)
			{
				// A fresh delay is drawn for every blink. The float Range includes both ends.
				blinkTriggerCountdown = UnityEngine.Random.Range(blinkTriggerTimeMin, blinkTriggerTimeMax);
				// ElizaBlink does nothing while another eye coroutine runs, so a blink skipped
				// that way waits for the whole new countdown.
				ElizaBlink("_", 0.1f);
			}
		}
	}

	public void TurnEyesOffInstant()
	{
		// This does not stop a running eye coroutine, which keeps writing text and state until it
		// ends.
		rendererLeft.text = rendererRight.text = string.Empty;
		_currentState = ElizaEyeState.EyesOff;
	}

	public void StartEyesOn()
	{
		// The call is ignored while any eye coroutine, including a blink, is running.
		if(eyesCoroutine == null)
		{
			eyesCoroutine = GlobalCoroutineContainer.AddThread(EyesOn(), this);
		}
	}

	public void StartEyesOff()
	{
		//clearing the overrideerror so that when the eyes turn off, the controller can then select the next error			
		randomizeErrorCharacters();

		// This starts even while another eye coroutine runs. The reference is replaced, and both
		// sequences write the eyes until each one ends.
		eyesCoroutine = GlobalCoroutineContainer.AddThread(EyesOff(), this);
	}

	public void SetElizaState(ElizaEyeState newState)
	{
		_currentState = newState;
	}

	public void ElizaBlink(string blinkString = "_", float nBlinkTime = 0.1f)
	{
		//eliza can only blink if his eyes are on and there's not another process fucking with the eye routine
		if(eyesCoroutine == null)
		{
			if(_currentState == ElizaEyeState.EyesOn)
			{
				eyesCoroutine = GlobalCoroutineContainer.AddThread(EyesBlink(blinkString, nBlinkTime), this);
			}
		}
	}

	public void SetFollowReference(ElizaRotationFollow newFollow)
	{
		followReference = newFollow;
	}

	/// <summary>
	/// An empty otherEye makes both eyes show newEye. The text is written at once in any state, so
	/// setting a mood while off shows the eyes until another state overwrites them.
	/// </summary>
	public void SetEyes(string newEye, string otherEye = "")
	{
		currentEyeString = newEye;

		if(otherEye != string.Empty)
		{
			rendererLeft.text = newEye;
			rendererRight.text = otherEye;
			currentEyeStringAlt = otherEye;
		}
		else
		{
			rendererLeft.text = rendererRight.text = currentEyeString;			
			currentEyeStringAlt = newEye;
		}
	}

	public void SetEyesResting()
	{
		SetEyes("0");
	}

	public void SetEyesMoney()
	{
		SetEyes("$");
	}

	public void SetEyesProcessing()
	{
		SetEyes(".");
	}

	public void SetEyesHappy()
	{
		SetEyes("^");
	}

	public void SetEyesMischievious()
	{
		SetEyes(";)");
	}

	public void SetEyesTrademark()
	{
		SetEyes("©");
	}

	public void SetEyesConfused()
	{
		SetEyes ("?");
	}

	public void SetEyesExcited()
	{
		SetEyes ("!");
	}

	public void SetEyesWide()
	{
		// The padding pushes each glyph toward opposite sides.
		SetEyes ("0 ", "  0");
	}

	public void SetEyesNarrow()
	{	
		SetEyes (" .", ". ");
	}

	public void SetEyesWink()
	{	
		SetEyes ("0", "_");
	}

	public void SetEyesRelaxed()
	{
		SetEyes ("V");
	}

	public void SetEyesLookLeft()
	{
		SetEyes ("<");
	}

	//^= happy		O,o = alert   0.0 = standard    .,~ processing   .,$ money    <.< distress  -.- idle 
	IEnumerator EyesOn()
	{
		_currentState = ElizaEyeState.EyesTurningOn;
		yield return new WaitForSeconds(onWaitTime);

		// The long on-flickers only wait. With the defaults, the eyes stay blank for onWaitTime
		// plus 2 × (flickerTimeLong + timeBetweenFlickersLong) before the short flickers.
		for(int i = 0; i < onLongFlickers; i++)
		{
			yield return new WaitForSeconds(flickerTimeLong);
			yield return new WaitForSeconds(timeBetweenFlickersLong);
		}

		for(int i = 0; i < onFlickers; i++)
		{
			rendererLeft.text = rendererRight.text = currentEyeString;
			yield return new WaitForSeconds(flickerTime);
			rendererLeft.text = rendererRight.text = string.Empty;
			yield return new WaitForSeconds(timeBetweenFlickers);
		}

		rendererLeft.text = rendererRight.text = currentEyeString;
		_currentState = ElizaEyeState.EyesOn;
		// Clearing this last lets StartEyesOn and ElizaBlink accept the next request.
		eyesCoroutine = null;
	}

	IEnumerator EyesOff()
	{
		_currentState = ElizaEyeState.EyesTurningOff;
		yield return new WaitForSeconds(offWaitTime);

		for(int i = 0; i < offLongFlickers; i++)
		{
			// Alternates between blank and currentErrorString, which Update keeps changing while
			// shown during EyesTurningOff.
			rendererLeft.text = rendererRight.text = string.Empty;
			yield return new WaitForSeconds(timeBetweenFlickersLong);
			rendererLeft.text = rendererRight.text = currentErrorString;
			yield return new WaitForSeconds(flickerTimeLong);
		}

		for(int i = 0; i < offFlickers; i++)
		{
			rendererLeft.text = rendererRight.text = string.Empty;
			yield return new WaitForSeconds(timeBetweenFlickers);
			rendererLeft.text = rendererRight.text = currentErrorString;
			yield return new WaitForSeconds(flickerTime);
		}

		// The state is set before the text is cleared, so Update stops writing error glyphs.
		_currentState = ElizaEyeState.EyesOff;
		rendererLeft.text = rendererRight.text = string.Empty;
		eyesCoroutine = null;
	}

	//unlike eyes ON, this one has minimal behind the scenes stuff since it must immediately 
	//do a little blink and then show eyes on
	IEnumerator EyesBlink(string nBlinkString, float nBlinkTime = 0.1f)
	{
		// Only the resting "0" eye blinks. Any other mood skips straight to the restore step,
		// which still sets EyesOn.
		if(currentEyeString == "0")
		{
			blinkTime = nBlinkTime;
			rendererLeft.text = rendererRight.text = nBlinkString;
			_currentState = ElizaEyeState.EyeBlink;
		
			yield return new WaitForSeconds(blinkTime);
		}

		eyesCoroutine = null;
		rendererLeft.text = rendererRight.text = currentEyeString;
		_currentState = ElizaEyeState.EyesOn;
	}
            
}
