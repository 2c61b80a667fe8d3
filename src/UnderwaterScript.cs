/*
 * The first time this scene activates, it queues VVR_BOID_DREAM for loading. If a dialogue source
 * is set, it plays one clip after 1 s and another 8 s after the first stops.
 */
using System.Collections;
using UnityEngine;

public class UnderwaterScript : SceneBehaviorManager {

	public VVRDialogueSource chazDialogueSource;
	public NPCDialogueClip bernice, surface;
    Edelweiss.Coroutine.SafeCoroutine quickMonoThread;

    protected override void OnFirstTimeSceneActivated() {
		EagerScenes.instance.LoadQueue("VVR_BOID_DREAM");
        if (chazDialogueSource != null)
            quickMonoThread = GlobalCoroutineContainer.AddThread(quickMono(), this);



    }

    IEnumerator quickMono() {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);
        chazDialogueSource.ForcePlayClipOverwrite(bernice);
        while (chazDialogueSource.isPlaying) {
            yield return null;
        }
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(8, this);
        chazDialogueSource.ForcePlayClipOverwrite(surface);
        // The coroutine then idles every frame instead of ending.
        while (true) {
            yield return null;
        }
    }
}
