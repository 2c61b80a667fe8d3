/*
 * Keeps a set of looping music tracks playing at once and crossfades between them by volume alone.
 * Every ad loop starts at volume zero, and each frame a loop whose play flag is set rises toward
 * its maximum while every other loop falls toward zero. Other code picks the music by setting the
 * public play flags, and ResetAdBools fades all ad loops out together. StopAllAds silences and
 * stops the ad loops and ends their fading for good, while the final loop fades on its own once
 * StartPlayingFinal has started it.
 */
using UnityEngine;

public class ElizaMusicHandler : MonoBehaviour 
{
	//This class fades in thematically appropriate music for each ad 
	//as Eliza reels them in. When they're destroyed or ejected, it fades
	//back to the ambience sample.	

	public AudioLoop vesuviusLoop;
	public AudioLoop vesuviusRumble;
	public AudioLoop cosmicLoop;
	public AudioLoop mermanLoop;
	public AudioLoop burrowsLoop;
	public AudioLoop centerLoop;
	public AudioLoop balloonLoop;
	public AudioLoop finalLoop;

	/// <summary>
	/// Other code sets these to choose which loops fade in. More than one can be set at a time, and
	/// each loop fades on its own.
	/// </summary>
	[HideInInspector]
	public bool playVesuviusLoop;
	[HideInInspector]
	public bool playCosmicLoop;
	[HideInInspector]
	public bool playMermanLoop;
	[HideInInspector]
	public bool playBalloonLoop;
	[HideInInspector]
	public bool playBurrowsLoop;
	[HideInInspector]
	public bool playCenterLoop;
	[HideInInspector]
	public bool playFinalLoop;

	/// <summary>
	/// These hold the last volume sent to each loop. volumeHandler steps these values rather than
	/// reading the sources back.
	/// </summary>
	private float currentVesuviusSourceVolume;
	private float currentCosmicSourceVolume;
	private float currentMermanSourceVolume;
	private float currentCenterSourceVolume;
	private float currentBalloonSourceVolume;
	private float currentBurrowsSourceVolume;
	private float currentFinalSourceVolume;

	private float vesuviusMaxVolume = 1.0f;
	private float cosmicMaxVolume = 1.0f;
	private float mermanMaxVolume = 1.0f;
	private float centerMaxVolume = 1.0f;
	private float balloonMaxVolume = 1.0f;
	private float burrowsMaxVolume = 1.0f;
	/// <summary>
	/// The final loop peaks lower than the ad loops. At a change rate of 1 per second it reaches
	/// 0.7 in about 0.7 s.
	/// </summary>
	private float finalMaxVolume = 0.7f;

	/// <summary>
	/// The rate is per second, since it is multiplied by Time.deltaTime, so a full fade from 0 to 1
	/// takes about one second.
	/// </summary>
	private float volumeChangeRate = 1.0f; // these are the increments we'll change the volumes by

	/// <summary>
	/// Only StopAllAds sets this, and it is never cleared here. After that call the ad loops no
	/// longer fade in, even if their flags are set again.
	/// </summary>
	private bool stoppedAds;
	/// <summary>
	/// Keeps volumeHandler from touching the final loop until StartPlayingFinal has begun playing
	/// it.
	/// </summary>
	private bool finalStartedPlaying;

	// Use this for initialization
	void Start () 
	{
		initialize();
		startPlaying();
	}
	
	// Update is called once per frame
	void Update () 
	{
		volumeHandler ();
	}

	void initialize()
	{
		currentVesuviusSourceVolume = currentCosmicSourceVolume = currentBalloonSourceVolume = currentBurrowsSourceVolume = currentMermanSourceVolume = currentCenterSourceVolume = 0.0f;

		playCenterLoop = playCosmicLoop = playMermanLoop = playVesuviusLoop = playBurrowsLoop = playBalloonLoop = false;
		currentFinalSourceVolume = 0.0f;
	}

	void startPlaying ()
	{
		// The rumble shares the Vesuvius loop's volume throughout and is only checked through
		// vesuviusLoop, so both are expected to be assigned together.
		if(vesuviusLoop)
		{
			vesuviusLoop.Play ();
			vesuviusRumble.Play();
			vesuviusLoop.SetSourceVolume ( 0.0f);
			vesuviusRumble.SetSourceVolume (0.0f);
		}

		if(cosmicLoop)
		{
			cosmicLoop.Play ();
			cosmicLoop.SetSourceVolume ( 0.0f);
		}

		if(centerLoop)
		{
			centerLoop.Play ();
			centerLoop.SetSourceVolume (0.0f);
		}

		if(balloonLoop)
		{
			balloonLoop.Play ();
			balloonLoop.SetSourceVolume (0.0f);
		}

		if(burrowsLoop)
		{
			burrowsLoop.Play ();
			burrowsLoop.SetSourceVolume (0.0f);
		}

		if(mermanLoop)
		{
			mermanLoop.Play ();
			mermanLoop.SetSourceVolume (0.0f);
		}
	}

	/// <summary>
	/// Starts the final loop silent and sets its flag so volumeHandler fades it up. Nothing happens
	/// if no final loop is assigned.
	/// </summary>
	public void StartPlayingFinal ()
	{
		if(finalLoop)
		{
			finalStartedPlaying = true;

			playFinalLoop = true;
			finalLoop.Play();
			finalLoop.SetSourceVolume ( 0.0f);
		}
	}

	/// <summary>
	/// Only clears the flag, so the final loop fades down to zero but keeps playing.
	/// </summary>
	public void StopPlayingFinal ()
	{
		if(finalLoop)
		{
			playFinalLoop = false;
		}
	}

	public void ResetAdBools ()
	{
		playCenterLoop = playCosmicLoop = playMermanLoop = playVesuviusLoop = playBurrowsLoop = playBalloonLoop = false;
	}

	/// <summary>
	/// Each ad loop is zeroed before Stop. The final loop is left untouched.
	/// </summary>
	public void StopAllAds ()
	{
		if(vesuviusLoop)
		{
			vesuviusLoop.SetSourceVolume ( 0.0f);
			vesuviusRumble.SetSourceVolume (0.0f);
			vesuviusLoop.Stop ();
			vesuviusRumble.Stop ();
		}

		if(cosmicLoop)
		{
			cosmicLoop.SetSourceVolume ( 0.0f);
			cosmicLoop.Stop ();
		}

		if(balloonLoop)
		{
			balloonLoop.SetSourceVolume (0.0f);
			balloonLoop.Stop ();
		}

		if(burrowsLoop)
		{
			burrowsLoop.SetSourceVolume (0.0f);
			burrowsLoop.Stop ();
		}

		if(mermanLoop)
		{
			mermanLoop.SetSourceVolume (0.0f);
			mermanLoop.Stop ();
		}

		if(centerLoop)
		{
			centerLoop.SetSourceVolume (0.0f);
			centerLoop.Stop ();
		}

		ResetAdBools ();

		stoppedAds = true;
	}

	void volumeHandler ()
	{
		if(!stoppedAds)
		{
			// Each block follows the same pattern. With its flag set, the volume rises by
			// Time.deltaTime times the rate until it reaches the maximum; otherwise it falls until
			// it reaches zero. Steps are not clamped, so the last one can land slightly past the
			// bound. At 60 frames per second a step is about 0.017.
			if(playCosmicLoop)
			{
				//only increase volume if it's less than the max value
				if(currentCosmicSourceVolume < cosmicMaxVolume)
				{
					currentCosmicSourceVolume += (Time.deltaTime * volumeChangeRate);
					cosmicLoop.SetSourceVolume (currentCosmicSourceVolume);
				}
			}
			else 
			{
				if(currentCosmicSourceVolume > 0.0f)
				{
					currentCosmicSourceVolume -= (Time.deltaTime * volumeChangeRate);
					cosmicLoop.SetSourceVolume (currentCosmicSourceVolume);
				}
			}

			if(playVesuviusLoop)
			{
				//only increase volume if it's less than the max value
				if(currentVesuviusSourceVolume < vesuviusMaxVolume)
				{
					currentVesuviusSourceVolume += (Time.deltaTime * volumeChangeRate);
					vesuviusLoop.SetSourceVolume (currentVesuviusSourceVolume);
					vesuviusRumble.SetSourceVolume (currentVesuviusSourceVolume);
				}
			}
			else 
			{
				if(currentVesuviusSourceVolume > 0.0f)
				{
					currentVesuviusSourceVolume -= (Time.deltaTime * volumeChangeRate);
					vesuviusLoop.SetSourceVolume (currentVesuviusSourceVolume);
					vesuviusRumble.SetSourceVolume (currentVesuviusSourceVolume);
				}
			}

			if(playBalloonLoop)
			{
				//only increase volume if it's less than the max value
				if(currentBalloonSourceVolume < balloonMaxVolume)
				{
					currentBalloonSourceVolume += (Time.deltaTime * volumeChangeRate);
					balloonLoop.SetSourceVolume (currentBalloonSourceVolume);
				}
			}
			else 
			{
				if(currentBalloonSourceVolume > 0.0f)
				{
					currentBalloonSourceVolume -= (Time.deltaTime * volumeChangeRate);
					balloonLoop.SetSourceVolume (currentBalloonSourceVolume);
				}
			}

			if(playBurrowsLoop)
			{
				//only increase volume if it's less than the max value
				if(currentBurrowsSourceVolume < burrowsMaxVolume)
				{
					currentBurrowsSourceVolume += (Time.deltaTime * volumeChangeRate);
					burrowsLoop.SetSourceVolume (currentBurrowsSourceVolume);
				}
			}
			else 
			{
				if(currentBurrowsSourceVolume > 0.0f)
				{
					currentBurrowsSourceVolume -= (Time.deltaTime * volumeChangeRate);
					burrowsLoop.SetSourceVolume (currentBurrowsSourceVolume);
				}
			}

			if(playMermanLoop)
			{
				//only increase volume if it's less than the max value
				if(currentMermanSourceVolume < mermanMaxVolume)
				{
					currentMermanSourceVolume += (Time.deltaTime * volumeChangeRate);
					mermanLoop.SetSourceVolume (currentMermanSourceVolume);
				}
			}
			else 
			{
				if(currentMermanSourceVolume > 0.0f)
				{
					currentMermanSourceVolume -= (Time.deltaTime * volumeChangeRate);
					mermanLoop.SetSourceVolume (currentMermanSourceVolume);
				}
			}

			if(playCenterLoop)
			{
				//only increase volume if it's less than the max value
				if(currentCenterSourceVolume < centerMaxVolume)
				{
					currentCenterSourceVolume += (Time.deltaTime * volumeChangeRate);
					centerLoop.SetSourceVolume (currentCenterSourceVolume);
				}
			}
			else 
			{
				if(currentCenterSourceVolume > 0.0f)
				{
					currentCenterSourceVolume -= (Time.deltaTime * volumeChangeRate);
					centerLoop.SetSourceVolume (currentCenterSourceVolume);
				}
			}
		}

		// This sits outside the stoppedAds check, so the final loop keeps fading after StopAllAds.
		if(finalStartedPlaying)
		{
			if(playFinalLoop)
			{
				//only increase volume if it's less than the max value
				if(currentFinalSourceVolume < finalMaxVolume)
				{
					currentFinalSourceVolume += (Time.deltaTime * volumeChangeRate);
					finalLoop.SetSourceVolume (currentFinalSourceVolume);
				}
			}
			else 
			{
				if(currentFinalSourceVolume > 0.0f)
				{
					currentFinalSourceVolume -= (Time.deltaTime * volumeChangeRate);
					finalLoop.SetSourceVolume (currentFinalSourceVolume);
				}
			}
		}
	}

}
