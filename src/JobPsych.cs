/*
 * Single-instance scene job that, the first time its scene activates, starts a coroutine which
 * waits five seconds and then sends the player backstage.
 */
using System.Collections;
using UnityEngine;

public class JobPsych: SceneBehaviorJob
{
	public static JobPsych instance;
	
	private void Awake()
	{
		// A second instance throws here, so the static reference always points at the first one
		// created.
		if ( instance != null ) 
		{
			throw new UnityException( "Only one instance of JobPsych in a scene is allowed." );
		}
		
		instance = this;
	}

	protected override void OnFirstTimeSceneActivated()
	{
		base.OnFirstTimeSceneActivated();

		GlobalCoroutineContainer.AddThread( PsychCoroutine(), this );
	}

	IEnumerator PsychCoroutine()
	{
		yield return new WaitForSeconds( 5f );
		GoToBackstage();
	}
}
