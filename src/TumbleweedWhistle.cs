/*
 * Checks one tumbleweed against border each frame. Below border.y it resets; past border.z it
 * scores and whistles while moving forward; otherwise it warns while whistling is on. Reset runs
 * one coroutine that stops the shared conveyor, screams, restores the conveyor's speed and moves
 * the weed back to respawnPoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TumbleweedWhistle : MonoBehaviour
{
	[SerializeField]
	private TumbleweedOneScriptableObject tumbleOneContent;
	public Vector3 border = Vector3.zero;   //if the weed goes off the conveyorbelt make it respawn at the respawnpoint
	public Vector3 respawnPoint = Vector3.zero;
	public List<AudioClip> whistles = new List<AudioClip>();
	public List<AudioClip> warnings = new List<AudioClip>();
	public List<AudioClip> complaints = new List<AudioClip>();
	public bool whistling;

	public AudioClip screamClip;
	private VVRDialogueSource audioSource;
	private Vector3 positionLastFrame;
	private Edelweiss.Coroutine.SafeCoroutine resetThread;
	private int whIndex = 0;
	private int waIndex = 0;
	private void Start()
	{
		audioSource = GetComponent<VVRDialogueSource>();
		positionLastFrame = transform.position;
	}
	private void Update()
	{
		// The fall check comes first, so a weed below border.y never scores that frame.
		if (transform.position.y < border.y)
			Reset();
		else if (transform.position.z > border.z) //if the weed is past the apex of the ramp
		{
			//the weed is moving forward
			if (positionLastFrame.z - transform.position.z < -.0001f * Time.deltaTime)
			{
				//score points
				JobTumbleweed.instance.score += (int)Mathf.Clamp(1000f * (this.transform.position.z - positionLastFrame.z), 0f, 2f);
				//whistling if the weed is on the ramp
				if (!audioSource.isPlaying && whistling)
					Whistle();
			}
		}
		//if the player did not whistle for the tumble
		else if (!audioSource.isPlaying && whistling)
		{
			// Warnings start only when nothing is playing, so each one finishes before the next in
			// the cycle begins.
			Warn();
		}
		// The next frame's forward check and score use this value; moving 0.001 forward in z
		// scores 1 point.
		positionLastFrame = transform.position;
	}
	public void Whistle()
	{
		// Cycles through the whistle clips in order and wraps to the first after the last.
		audioSource.ForcePlayClipOverwrite(tumbleOneContent.dialogue.whistles[whIndex]);
		whIndex++;
		if (whIndex >= tumbleOneContent.dialogue.whistles.Count)
        {
			whIndex = 0;
        }
	}
	public void Warn()
	{
		audioSource.ForcePlayClipOverwrite(tumbleOneContent.dialogue.warningsFront[waIndex]);
		waIndex++;
		if (waIndex >= tumbleOneContent.dialogue.warningsFront.Count)
        {
			waIndex = 0;
        }
	}
	public void Scream()
	{
		audioSource.ForcePlayClipOverwrite(tumbleOneContent.dialogue.screamClips[0]);
	}
	public void Reset()
    {
		// While a reset is running, further calls start nothing, so repeated falls do not stack
		// resets.
		if (resetThread == null || !resetThread.IsRunning)
			resetThread = this.AddThread(resetCoroutine());
	}
	IEnumerator resetCoroutine()
    {
		// currMaxSpeed is read before the belt stops and is used to restart it about two seconds
		// later, after the scream.
		float originalSpeed = JobTumbleweed.instance.currMaxSpeed;
		JobTumbleweed.instance.conveyor.ChangeSpeed(0f, 2f);
		yield return new WaitForSeconds(1f);
		Scream();
		yield return new WaitForSeconds(1f);
		JobTumbleweed.instance.conveyor.ChangeSpeed(originalSpeed, 2f);
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		transform.position = respawnPoint;
	}
}
