using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;
using UnityEngine.UI;

//FULLY DOCUMENTED
public class JobTumbleweedTwo : JobTumbleweed
{
	[SerializeField, Header("Scene Two:")]
	private TumbleweedTwoScriptableObject tumbleTwoContent;
	[SerializeField]
	private ObjectTrigger startTrigger;
	public GameObject tumbleweed;
	public GameObject pete;
	public GameObject lilPete;
	[Header("Derail:")]
	public List<Collider> derailColliders;
	public List<Rigidbody> derailRB;
	public List<MeshRenderer> derailMesh;
	public Derailer derailer;
	[Header("Moon:")]
	public Rigidbody moon;
	public ParticleSystem moonSparks;
	public AudioEvent moonSparkSound;

	//Private internal vars
	VVRDialogueSource tumbleTalk;
	VVRDialogueSource peteTalk;
	VVRDialogueSource lilPeteTalk;
	SafeCoroutine jobThread;
	SafeCoroutine vacuumThread;
	float vacuumFillOnStart;
	float scoreFloat = 0;
	int tumbleFalls = 0;
	int lilFalls = 0;
	int whistleIndex = 0;
	bool respawn = true;

	/// <summary>
	/// Keeps a single active instance in the static slot; a second copy removes only this
	/// component and returns without taking the slot or running setup.
	/// </summary>
	protected override void OnFirstTimeSceneActivated()
    {
		if (instance != null)
		{
			Destroy(this);
			return;
		}
		instance = this;
		//Handle the JobTumbleWeed stuff here
		base.OnFirstTimeSceneActivated();
		vacuumFillOnStart = EagerMaster.instance.vacuumFill;
		tumbleTalk = tumbleweed.GetComponent<VVRDialogueSource>();
		peteTalk = pete.GetComponent<VVRDialogueSource>();
		lilPeteTalk = lilPete.GetComponent<VVRDialogueSource>();
		// Guards against starting a second copy of the main sequence if the scene is activated
		// again while it still runs.
		if (jobThread == null || !jobThread.IsRunning)
        {
			jobThread = this.AddThread(LeafblowerCoroutine());
        }
		moonSparks.Stop();
		EagerScenes.instance.LoadQueue("VVR_BACKSTAGE_ELEVATOR");
	}

	private void Update()
	{
		// Score accrues at the current conveyor speed per second, kept as a float so fractions add
		// up; at speed 4 for 2.5 s the score grows by 10.
		scoreFloat += currMaxSpeed * Time.deltaTime;
		score = Mathf.FloorToInt(scoreFloat);
		// Zero-padded to five digits, so 42 shows as 00042; values above 99999 show more digits.
		scoreText.text = score.ToString().PadLeft(5, '0');
		//If leafblower is held and click is pressed activate the thread for clearing out burrs 
		if (jobThread != null && vacuumThread == null && Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum && GvrController.ClickButtonDown)
		{
			JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Tumbleweed2, badReview.mReview);
			vacuumThread = this.AddThread(VacuumCoroutine());
		}
		//Respawn any tumbler that falls off
		if (respawn)
        {
			if (tumbleweed != null)
			{
				if (tumbleweed.transform.position.y < 0f)
				{
					Reset(tumbleweed);
				}
			}
			if (pete != null)
			{
				if (pete.transform.position.y < 0f)
				{
					// Pete respawns 1.5 units left of the respawn point and Lil' Pete 1.5 units
					// right, so the pair do not land on each other.
					Reset(pete, -1.5f); //60 traveled in 1.5s
				}
			}
			if (lilPete != null)
			{
				if (lilPete.transform.position.y < 0f)
				{
					Reset(lilPete, 1.5f); //60 traveled in 1.5s
				}
			}
		}
	}

	//Main coroutine for the JobTumbleTwo scene. Should set two tumbleweed/pete pairs in motion with camera shakes. Should also call up thread for destruction sequence.
	IEnumerator LeafblowerCoroutine()
    {
		whistling = false;
		leafblower.SetActive(false);
		pedestal.SetActive(false);

		//should be an ObjectTrigger that lets player approach the cubes, colliding with the player triggers starting coroutine
		while (!startTrigger.playerInside)
		{
			yield return null;
		}

		//Enable physics of the tumbleweed and pete
		tumbleweed.GetComponent<Rigidbody>().isKinematic = false;
		pete.GetComponent<Rigidbody>().isKinematic = false;
		lilPete.GetComponent<Rigidbody>().isKinematic = false;

		// Force-overwrite so the intro replaces anything already playing.
		tumbleTalk.ForcePlayClipOverwrite(tumbleTwoContent.dialogue.intro);
		yield return this.SafeWaitForSeconds(6f);
        //Attach the Blowerpad to the Tumbleweed (WhistlingOn);
        pedestal.SetActive(true);
		yield return this.SafeWaitForSeconds(.5f);
        //Make the leafblower turn on
        leafblower.SetActive(true);
		// Grabbing the leafblower during the intro cuts it short with the tooFast line; otherwise
		// this waits for the intro to finish.
		while(tumbleTalk.isPlaying)
        {
			//React if the player grabs the leafblower during the intro
			if (EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed == leafblower.GetComponent<ObjectBase>())
			{
				tumbleTalk.ForcePlayClipOverwrite(tumbleTwoContent.dialogue.tooFast);
				break;
			}
			yield return null;
        }
		//Talk intro
		tumbleTalk.PlayClip(tumbleTwoContent.dialogue.introductions);
		while(tumbleTalk.isPlaying)
        {
			yield return null;
        }
		lilPeteTalk.PlayClip(tumbleTwoContent.dialogue.howdy);
		while(lilPeteTalk.isPlaying)
        {
			yield return null;
        }
		//Speed up and talk.
		currMaxSpeed = easySpeed;
		conveyor.ChangeSpeed(currMaxSpeed, 5f);
		tumbleTalk.PlayClip(tumbleTwoContent.dialogue.letsGetTumblin);
		while(tumbleTalk.isPlaying)
        {
			yield return null;
        }
		//Queue the backstage scene
		EagerScenes.instance.LoadQueue("VVR_LVL__BACKSTAGE");
		// Whistling is enabled only after the speed-up dialogue, and the backstage scene is queued
		// at that same point.
		whistling = true;
		//Tumble for a bit
		yield return this.SafeWaitForSeconds(tumbleTwoContent.tumbleSectionOne);
		//Talk
		lilPeteTalk.PlayClip(tumbleTwoContent.dialogue.cantThisThing);
		//Speed up
		currMaxSpeed = mediumSpeed;
		conveyor.ChangeSpeed(currMaxSpeed, 5f);
		//Tumble for a bit
		yield return this.SafeWaitForSeconds(tumbleTwoContent.tumbleSectionTwo);
		//Talk
		lilPeteTalk.PlayClip(tumbleTwoContent.dialogue.speedErUp);
		//Speed up
		currMaxSpeed = hardSpeed;
		conveyor.ChangeSpeed(currMaxSpeed, 5f);
		//Tumble for a bit
		yield return this.SafeWaitForSeconds(tumbleTwoContent.tumbleSectionThree);
		//Talk
		lilPeteTalk.PlayClip(tumbleTwoContent.dialogue.faster);
		//Gotta make the conveyor FASTER
		conveyor.ChangeSpeed(8f, 5f);
		//Wait for dialogue to end
		while(lilPeteTalk.isPlaying)
        {
			yield return null;
        }
		//Play the conveyor motor sound
		conveyor.GetComponent<AudioEvent>().Play();
		//Wait for a few extra seconds.
		yield return this.SafeWaitForSeconds(4.5f);

		//Disable whistling, derail Pete and Tumbleweed, then shift over to the backstage (GoToBackstage disables this job, which pauses this coroutine)
		whistling = false;
		// Activating the derailer also stops Reset from respawning anything from here on.
		derailer.gameObject.SetActive(true);
		for (int i = 0; i < derailMesh.Count; i++)
		{
			derailMesh[i].enabled = false;
		}
		for (int i = 0; i < derailColliders.Count; i++)
		{
			derailColliders[i].enabled = false;
		}
		conveyor.GetComponent<AudioLoop>().Stop();
		moonSparks.Play();
		moonSparkSound.Play();
		// Derail bodies are released one by one, 0.75 s apart, so the total delay is 0.75 s times
		// the list count.
		for (int i = 0; i < derailRB.Count; i++)
		{
			yield return this.SafeWaitForSeconds(0.75f);
			derailRB[i].isKinematic = false;
			derailRB[i].useGravity = true;
		}
		moon.useGravity = true;
		moon.isKinematic = false;
		//Add some torque to the moon
		moon.AddTorque(5f, 10f, 15f);
		moonSparks.Stop();
		//Drop the leafblower if it is held
		if (EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed.transform.gameObject == leafblower)
		{
			Manipulator.instance.Drop(false);
		}
		leafblower.SetActive(false);
		yield return this.SafeWaitForSeconds(1.5f);
		lilPeteTalk.PlayClip(tumbleTwoContent.dialogue.groan);
		JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Tumbleweed2, goodReview.mReview);
		GoToBackstage();
		//Stop the respawn function that is no longer operational
		respawn = false;
		// Keeps the coroutine alive after the sequence ends instead of letting it finish.
		while (true)
		{
			yield return null;
		}
	}

	public void Whistle()
    {
		// Cycles through the whistle clips in order and wraps to the first; an empty list throws
		// here.
		tumbleTalk.ForcePlayClipOverwrite(tumbleTwoContent.dialogue.whistles[whistleIndex]);
		whistleIndex++;
		if (whistleIndex >= tumbleTwoContent.dialogue.whistles.Count)
        {
			whistleIndex = 0;
        }
    }

	public void Reset(GameObject tumbler, float xOffset = 0f)
	{
		// Only one reset runs at a time; a second tumbler that falls meanwhile is caught again on
		// a later frame while it is still below zero.
		if (!derailer.isActiveAndEnabled)
		{
			//copied this rest from toss scripts
			if (resetThread == null || !resetThread.IsRunning)
				resetThread = this.AddThread(resetCoroutine(tumbler, xOffset));
		}
	}

	IEnumerator resetCoroutine(GameObject tumbler, float xOffset)
	{
		if (tumbler == tumbleweed)
		{
			// Respawn lines rotate by fall count, so with three lines the fourth fall replays the
			// first. Pete has no line of his own.
			tumbleTalk.ForcePlayClipInterrupt(tumbleTwoContent.dialogue.mrWeedRespawn[tumbleFalls % tumbleTwoContent.dialogue.mrWeedRespawn.Count]);
			tumbleFalls++;
		}
		else if (tumbler == lilPete)
        {
			lilPeteTalk.ForcePlayClipInterrupt(tumbleTwoContent.dialogue.lilPeetRespawn[lilFalls % tumbleTwoContent.dialogue.lilPeetRespawn.Count]);
			lilFalls++;
        }
		yield return this.SafeWaitForSeconds(1f);
		falls++;
		fallText.text = falls.ToString();
		tumbler.GetComponent<Rigidbody>().velocity = Vector3.zero;
		tumbler.transform.position = respawnPoint + Vector3.right * xOffset;
		// Waits one frame after the teleport before the upward and backward push is applied.
		yield return null;
		tumbler.GetComponent<Rigidbody>().AddForce(Vector3.up * 800f + Vector3.back * 350f);
	}

	IEnumerator VacuumCoroutine()
    {
		tumbleTalk.ForcePlayClipOverwrite(tumbleTwoContent.dialogue.vacuumReaction);
		yield return null;
		//Wait until one of the tumblers has been destroyed
		while(lilPete != null && tumbleweed != null && pete != null)
        {
			yield return null;
        }
		//turn off respawn
		respawn = false;
		//shift to elevator
		GoToBackstage();
		//move the conveyor links to the teleport layer
		int layerTeleInt = LayerMask.NameToLayer("Teleport");
		for (int i = 0; i < conveyor.linkList.Count; i++)
		{
			conveyor.linkList[i].gameObject.layer = layerTeleInt;
		}
	}

	/// <summary>
	/// Frees the leafblower from the pedestal when it is grabbed and stops the pedestal's scaling.
	/// </summary>
	public void LeafblowerGrab()
    {
		leafblower.GetComponent<Rigidbody>().isKinematic = false;
		pedestal.GetComponent<SpawnScale>().Disable();
	}
}
