/*
 * Plays the audio event once, in the first frame where the watched object compares equal to null,
 * as a destroyed Unity object does.
 */
using UnityEngine;

public class AudioEventOnObjectDestroy : MonoBehaviour {

    public AudioEvent eventToPlay;
    public GameObject objectTrigger;

    private bool eventTriggered;

	// Update is called once per frame
	private void Update () {
	    if (!eventTriggered && objectTrigger == null)
	    {
	        eventTriggered = true;
	        eventToPlay.Play();
	    }
	}
}
