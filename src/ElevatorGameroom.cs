/*
 * Plays gameroom music until the player acts, then turns the characters against the player. Update
 * starts the sequence once, since the thread field is never cleared. The sequence waits until the
 * vacuum fill changes, a leash is grabbed or a teleport starts. It then stops the music and
 * matches, makes each character glare with staggered delays, and sends them to present or walk
 * toward the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class ElevatorGameroom : MonoBehaviour {
    public List<ChazController> chazBoid;
    public List<ChazController> chazWalk;
    public AudioLoop music;
    public List<PingPongMatch> matches;
    SafeCoroutine pingPongThread;

    void Update() {
        if (pingPongThread == null) {
            pingPongThread = GlobalCoroutineContainer.AddThread(pingPongSequence(), this);
        }

        if (pingPongThread != null && pingPongThread.IsRunning) {
        }
    }

    IEnumerator pingPongSequence() {
        music.Play();
        // The starting fill is recorded so that any change from it, either way, ends the wait.
        float vacFill = Manipulator.instance.blackHole.vacConsumer.fill;
        while (Manipulator.instance.blackHole.vacConsumer.fill == vacFill && EagerMaster.instance.leashGrabbed == null && !Teleporter.instance.isLerpingToPosition) {
            yield return null;
        }
        if (Teleporter.instance.isLerpingToPosition) {
            // A teleport in progress gets 3 seconds before the reaction starts.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
        }
        music.Stop();
        for (int i = 0; i < matches.Count; i++) {
            if (matches[i] != null) {
                matches[i].EndMatch();
            }
        }
        for (int i = 0; i < chazBoid.Count; i++) {
            if (chazBoid[i] != null) {
                chazBoid[i].EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
            }
            // The stagger applies even when an entry is null, so the total delay depends only on
            // the list length.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.1f, 0.3f), this);
        }
        for (int i = 0; i < chazWalk.Count; i++) {
            if (chazWalk[i] != null) {
                chazWalk[i].EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
            }
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.1f, 0.3f), this);
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        for (int i = 0; i < chazBoid.Count; i++) {
            if (chazBoid[i] != null) {
                chazBoid[i].PresentBoid();
            }
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.3f, 0.4f), this);
        }
        for (int i = 0; i < chazWalk.Count; i++) {
            if (chazWalk[i] != null) {
                // The walk target is the midpoint between the character and the camera: a
                // character at (0,0,4) with the camera at the origin walks to (0,0,2).
                chazWalk[i].WalkTo(((Camera.main.transform.position - chazWalk[i].transform.position) / 2f) + chazWalk[i].transform.position);
            }
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.1f, 0.4f), this);
        }
        yield return null;
    }
}
