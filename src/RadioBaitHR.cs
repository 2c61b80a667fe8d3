/*
 * Runs a timed reveal when the scene is first activated: after a 2.5 second delay it polls whether
 * neonVisible is in the main camera's view, then flickers the bee sign on and later the arrow
 * sign. Separately, Update watches for the player grabbing HRHeadset and starts a one-time ending
 * that plays two headset sounds and then takes all headsets off.
 */
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;

public class RadioBaitHR : SceneBehaviorManager
{
	public ObjectBase HRHeadset;
	public GameObject neonBee;
	public GameObject neonArrow;
	public GvrAudioSource headsetGlitch;
	public GvrAudioSource headsetMessage;

	public Transform neonVisible;

	SafeCoroutine endThread;

	/// <summary>
	/// One cached wait is reused for every flicker step, so each toggle lasts 0.02 seconds.
	/// </summary>
	WaitForSeconds flicker = new WaitForSeconds(0.02f);

    private void Start()
    {
		neonBee.SetActive(false);
		neonArrow.SetActive(false);
    }

    protected override void OnFirstTimeSceneActivated()
	{
		base.OnFirstTimeSceneActivated();

		this.AddThread(radioBaitSequence());
	}

    private void Update()
    {
		// endThread stays set after the first start, so holding the headset over many frames
		// starts the ending only once.
		if(EagerMaster.instance.leashGrabbed == HRHeadset && endThread == null)
        {
			endThread = this.AddThread(endRadioBaitSequence());
        }
    }

    IEnumerator endRadioBaitSequence()
    {
		// Dropping stays blocked while both clips start playing and is allowed again just before
		// the headsets are taken off.
		Manipulator.SetCanDrop(false);
		headsetGlitch.Play();
		yield return this.SafeWaitForSeconds(0.25f);
		headsetMessage.Play();
		yield return this.SafeWaitForSeconds(1.5f);
		Manipulator.SetCanDrop(true);
		EagerHeadsetManager.SetCanRemoveHeadset(true);
		EagerScenes.instance.TakeOffAllHeadsets();
	}

	IEnumerator radioBaitSequence()
    {
		yield return new WaitForSeconds(2.5f);
		bool onScreen = false;
		int halfSecondCounter = 0;

		// Checks every half second for at most 40 checks (about 20 seconds), so the bee still
		// appears if the player never looks that way.
		while (!onScreen && halfSecondCounter < 40)
        {
			yield return new WaitForSeconds(0.5f);

			halfSecondCounter++;
			Vector3 screenPoint = EagerMaster.instance.mainCamera.WorldToViewportPoint(neonVisible.position);
			//This calculation is from Unity's documentation page. The z variable is simply for the onscreen range check.
			onScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;
		}
		//visible it bee neon!
		yield return flicker;
		// Five on and four off steps alternate, so the bee ends in the on state.
		neonBee.SetActive(true);
		yield return flicker;
		neonBee.SetActive(false);
		yield return flicker;
		neonBee.SetActive(true);
		yield return flicker;
		neonBee.SetActive(false);
		yield return flicker;
		neonBee.SetActive(true);
		yield return flicker;
		neonBee.SetActive(false);
		yield return flicker;
		neonBee.SetActive(true);
		yield return flicker;
		neonBee.SetActive(false);
		yield return flicker;
		neonBee.SetActive(true);
		//visible it arrow neon!
		yield return new WaitForSeconds(1.5f);
		neonArrow.SetActive(true);
		yield return flicker;
		neonArrow.SetActive(false);
		yield return flicker;
		neonArrow.SetActive(true);
		yield return flicker;
		neonArrow.SetActive(false);
		yield return flicker;
		neonArrow.SetActive(true);
		yield return null;
    }
}
