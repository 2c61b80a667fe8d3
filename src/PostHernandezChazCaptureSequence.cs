/*
 * Runs a scripted capture scene. BeginCaptureSequence activates this object, moves the player to
 * forcePosition and starts the coroutine with this component as owner. The coroutine sets jail,
 * teleport, headset and archive state, lazers the last removed headset, plays each clip in
 * chazChewsYouOut, waits three seconds, then powers up every boid and switches the swarm to chase.
 */
using UnityEngine;
using System.Collections;

public class PostHernandezChazCaptureSequence : MonoBehaviour {
	[SerializeField] private ChazController mChazController = null;
	[SerializeField] private VVRDialogueSource chazDialogueSource = null;
	[SerializeField] private NPCDialogueClip[] chazChewsYouOut = null;
	[SerializeField] private BoidController boidController = null;
	/// <summary>
	/// World-space point the player is placed at when the sequence begins.
	/// </summary>
	[SerializeField] private Vector3 forcePosition = Vector3.zero;
	
	/// <summary>
	/// Draws forcePosition in the editor so the teleport target can be placed visually.
	/// </summary>
	void OnDrawGizmos() {
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(forcePosition, 0.2f);
	}

	public void Deactivate(){
		gameObject.SetActive(false);
	}

	public void BeginCaptureSequence(){
		gameObject.SetActive(true);

		EagerMaster.instance.player.transform.position = forcePosition;

		GlobalCoroutineContainer.AddThread(chazCaptureSequence(), this);
	}

	IEnumerator chazCaptureSequence() {
		VVR_Jail.instance.postHernandez = true;
		Teleporter.SetTeleportEnabled(false);
		EagerHeadsetManager.SetCanRemoveHeadset(false);
		PersistentDataManager.OverwriteArchiveState(VVR_Archive.ArchiveStates.Eliza);
		
		//Chaz lazers the headset player.
		mChazController.LazerObject(EagerScenes.instance.lastHeadsetRemoved.gameObject, true);

		//Chaz yells at you.
		for (int i = 0; i < chazChewsYouOut.Length; i++){
			chazDialogueSource.PlayClip(chazChewsYouOut[i]);
			yield return null;
		}

		// Three-second pause between the dialogue calls and the boid chase.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);

		boidController.PowerUpAll ();
		boidController.SetSwarmBehavior (ObjectBoid.behaviorMode.chase);
		
		yield return null;
	}
}
