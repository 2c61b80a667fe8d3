/*
 * Runs the snack scene as two coroutines sharing state. On first activation it disables the
 * toasters, protects listed consumables and records the vacuum fill; the snack coroutine then
 * plays the butter's intro, enables the toasters, cycles critiques with toast feedback, ejects and
 * freezes toast, and waits for the butter to be gone. Update watches for vacuum use and, once it
 * sees it, stops the snack coroutine and starts the vacuum coroutine, which plays reaction lines,
 * lets the butter be consumed and goes backstage. NewToastAttachedToButter feeds the latest toast
 * state to the critique loop.
 */
using UnityEngine;
using System.Collections;

public class VVR_JobSnack : SceneBehaviorJob
{
	public SnackSequenceScriptableObject tweakables;

	[SerializeField] GameObject butter;
	[SerializeField] ObjectToaster[] kitchenToasters;
	[SerializeField] VVRDialogueSource butterDialogueSource;
	[SerializeField] GVR.Gfx.EnvironmentProperties kitchenEnviroProperties;
	[SerializeField] MaterialUpdateController kitchenMaterialProperties;
	[SerializeField] GameObject UI;
	[SerializeField] VVRConsumable butterEatTrigger;
	public VVRConsumable[] invincibles;

	/// <summary>
	/// Counts of toast attached to the butter: index 0 uncooked, 1 toasted, 2 burning; SOS toast is
	/// judged but not counted.
	/// </summary>
	[HideInInspector] public int[] toastCount = new int[3];

	Edelweiss.Coroutine.SafeCoroutine snackThread;
	Edelweiss.Coroutine.SafeCoroutine vacuumThread;
	/// <summary>
	/// Set when toast is attached and cleared once feedback is played; only the latest state is
	/// kept, so several toasts between checks get a single line.
	/// </summary>
	bool toastPendingJudgment;
	/// <summary>
	/// Changes what Update treats as vacuum use: before the stop line, any rise in fill;
	/// afterwards, the black hole just being active and enabled.
	/// </summary>
	bool vacuumDetect;
	ObjectToaster.Toast lastToastEvaluation;
	public static VVR_JobSnack instance;
	/// <summary>
	/// Vacuum fill at activation, the baseline for detecting early vacuuming.
	/// </summary>
	float initialFill;

	protected override void OnFirstTimeSceneActivated()
	{
		if ( instance != null ) 
		{
			throw new UnityException( "Only one instance of Snack in a scene is allowed." );
		}
		
		instance = this;

		UI.SetActive( false );
		for ( int i = 0; i < kitchenToasters.Length; ++i )
		{
			kitchenToasters[ i ].enabled = false;
		}
		for ( int i = 0; i < invincibles.Length; ++i )
		{
			if ( invincibles[ i ] != null )
			{
				invincibles[ i ].unconsumable = true;
			}
		}

		// Taken before the snack coroutine starts, so only fill gained afterwards triggers the
		// vacuum sequence.
		initialFill = Manipulator.instance.blackHole.vacConsumer.fill;

		base.OnFirstTimeSceneActivated();

		snackThread = GlobalCoroutineContainer.AddThread( SnackCoroutine(), this );

		// Stays unconsumable until the vacuum coroutine has played its lines.
		butterEatTrigger.unconsumable = true;

		EagerScenes.instance.LoadQueue( "VVR_BACKSTAGE_ELEVATOR" );
	}

	void Update()
	{
		if ( snackThread != null && snackThread.IsRunning )
		{
			// Either condition stops the snack coroutine and hands control to the vacuum
			// coroutine.
			if ( ( !vacuumDetect && Manipulator.instance.blackHole.vacConsumer.fill > initialFill ) || ( vacuumDetect && Manipulator.instance.blackHole.isActiveAndEnabled ) )
			{
				snackThread.Stop();
				vacuumThread = GlobalCoroutineContainer.AddThread( VacuumCoroutine(), this );
			}
		}
	}

	IEnumerator SnackCoroutine()
	{
		yield return new WaitForSeconds( tweakables.waitBeforeFirstLine );

		butterDialogueSource.PlayClip( tweakables.dialogue.OhItsYou );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		for ( int i = 0; i < kitchenToasters.Length; ++i )
		{
			kitchenToasters[ i ].enabled = true;
		}

		yield return new WaitForSeconds( tweakables.beat );

		butterDialogueSource.PlayClip( tweakables.dialogue.LetsGetStarted );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		yield return new WaitForSeconds( tweakables.beat );

		butterDialogueSource.PlayClip( tweakables.dialogue.PutThemOnMe );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		yield return new WaitForSeconds( tweakables.beat );

		butterDialogueSource.PlayClip( tweakables.dialogue.HopeForImprovement );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		yield return new WaitForSeconds( tweakables.beat );

		toastPendingJudgment = false;

		// Each critique plays to its end; a pending judgment cuts in with feedback only if that
		// critique allows interruption.
		for ( int i = 0; i < tweakables.dialogue.Critiques.Length; ++i )
		{
			butterDialogueSource.PlayClip( tweakables.dialogue.Critiques[ i ] );
			while ( butterDialogueSource.isPlaying )
			{
				if ( toastPendingJudgment && tweakables.dialogue.Critiques[ i ].mInterruptability != Interruptability.None )
				{
					butterDialogueSource.InterruptWithClip( getToastFeedbackLine( lastToastEvaluation ), true, false );
					toastPendingJudgment = false;
				}

				// Checks run once per beat, so feedback can trail the toast by up to one beat.
				yield return new WaitForSeconds( tweakables.beat );
			}
		}
			
		butterDialogueSource.PlayClip( tweakables.dialogue.Stop );
		// Ejects toast from each toaster that has started but not made its final toast, with a
		// short random gap between ejections.
		for ( int i = 0; i < kitchenToasters.Length; ++i )
		{
			ObjectToaster toaster = kitchenToasters[ i ];
			if ( !toaster.finalToast && toaster.startedToasting )
			{
				toaster.EjectToast( true );
				yield return new WaitForSeconds( Random.Range( 0.02f, 0.1f ) );
			}
		}
			
		// Only the last 30 kitchen toasts are frozen: with 45 toasts the loop starts at index 15,
		// and with fewer than 30 it starts at 0.
		int freezeToastStart = Mathf.Max( 0, KitchenToastManager.GetKitchenToast().Count - 30 );
		for ( int i = freezeToastStart; i < KitchenToastManager.GetKitchenToast().Count; ++i )
		{
			Rigidbody toastFloatRB = KitchenToastManager.GetKitchenToast()[ i ].GetComponent<Rigidbody>();
			if ( (bool)toastFloatRB )
			{
				toastFloatRB.useGravity = false;
				// Gravity is turned off and the velocities scaled down so the toast drifts in the
				// air.
				toastFloatRB.velocity *= 0.03f;
				toastFloatRB.angularVelocity *= 0.06f;
			}
		}

		while ( butterDialogueSource.isPlaying ) { yield return null; }

		// From here Update looks for an active black hole instead of a rise in fill.
		vacuumDetect = true;

		for ( int i = 0; i < tweakables.dialogue.VacuumMonologue.Length; ++i )
		{
			butterDialogueSource.PlayClip( tweakables.dialogue.VacuumMonologue[ i ] );
			while ( butterDialogueSource.isPlaying ) { yield return null; }
		}

		float t = 0f;
		// Waits until the butter object is destroyed, replaying the fifth monologue clip every 20
		// seconds while no vacuum coroutine has started.
		while ( butter != null )
		{
			t += Time.deltaTime;
			if ( t > 20f && vacuumThread == null )
			{
				butterDialogueSource.PlayClip( tweakables.dialogue.VacuumMonologue[ 4 ] );
				t = 0f;
			}

			yield return null;
		}
		GoToBackstage();
	}

	IEnumerator VacuumCoroutine()
	{
		// Overwrites any line in progress, since the snack coroutine may have been stopped
		// mid-clip.
		butterDialogueSource.ForcePlayClipOverwrite( tweakables.dialogue.WhatsThis );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		butterDialogueSource.PlayClip( tweakables.dialogue.YesItIs );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		butterDialogueSource.PlayClip( tweakables.dialogue.NoWordOfThis );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		butterDialogueSource.PlayClip( tweakables.dialogue.ImReady );
		while ( butterDialogueSource.isPlaying ) { yield return null; }

		// Only now can the trigger be eaten; the loop waits until its object is destroyed.
		butterEatTrigger.unconsumable = false;
		while ( butterEatTrigger != null )
		{
			yield return null;
		}

		butterDialogueSource.PlayClip( tweakables.dialogue.Yells[ 3 ] );
		yield return GlobalCoroutineContainer.SafeWaitForSeconds( 0.4f, this );

		// Both the butter and its mouth must be unlocked before the butter is transferred into the
		// vacuum.
		butter.GetComponent<VVRConsumable>().unconsumable = false;
		butter.GetComponent<ObjectButter>().mouth.unconsumable = false;
		butter.GetComponent<VVRConsumable>().OneShotTransfer( Manipulator.instance.blackHole.vacConsumer, -5f, true );

		yield return GlobalCoroutineContainer.SafeWaitForSeconds( 0.4f, this );
		// Lets the protected objects be consumed again before leaving the scene.
		for ( int i = 0; i < invincibles.Length; ++i )
		{
			if ( invincibles[ i ] != null )
			{
				invincibles[ i ].unconsumable = false;
			}
		}
		GoToBackstage();
	}

	/// <summary>
	/// Stores the toast's state for the critique loop and adds it to the matching count.
	/// </summary>
	public void NewToastAttachedToButter( ObjectToast toastIn )
	{
		lastToastEvaluation = toastIn.toastState;
		toastPendingJudgment = true;

		if ( lastToastEvaluation == ObjectToaster.Toast.Uncooked )
		{
			toastCount[ 0 ]++;
		}
		else if ( lastToastEvaluation == ObjectToaster.Toast.Toasted )
		{
			toastCount[ 1 ]++;
		}
		else if ( lastToastEvaluation == ObjectToaster.Toast.Burning )
		{
			toastCount[ 2 ]++;
		}
	}

	/// <summary>
	/// Picks a clip from the feedback group for the toast state; SOS reuses the burnt group and any
	/// other state returns null.
	/// </summary>
	AudioClip getToastFeedbackLine( ObjectToaster.Toast toastIn )
	{
		switch( toastIn )
		{
		case ObjectToaster.Toast.Uncooked:
			return tweakables.dialogue.Underdone.FireFeedbackClip();
		case ObjectToaster.Toast.Toasted:
			return tweakables.dialogue.Perfect.FireFeedbackClip();
		case ObjectToaster.Toast.Burning:
			return tweakables.dialogue.Burnt.FireFeedbackClip();
		case ObjectToaster.Toast.SOS:
			return tweakables.dialogue.Burnt.FireFeedbackClip();
		default:
			return null;
		}
	}
}
