/*
 * On first activation, runs the base handling, then starts a coroutine on the global container
 * that yields one frame and ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VVR_DeadChaz : SceneBehaviorManager
{
	protected override void OnFirstTimeSceneActivated()
	{
		base.OnFirstTimeSceneActivated();
		GlobalCoroutineContainer.AddThread(DeadChazCoroutine(), this);
	}

	private IEnumerator DeadChazCoroutine()
	{
		yield return null;
	}
}
