/*
 * Plays two dialogue clips through one source the first time the scene activates. The first clip
 * plays after one second, and the second plays ten seconds after the first has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Edelweiss.Coroutine;

public class GardenVignetteScript : SceneBehaviorManager {

    [SerializeField] public ChazController chazControl;
    [SerializeField] public VVRDialogueSource chazDialogueSource;

    [SerializeField] public NPCDialogueClip chazQuickMono;
    [SerializeField] public NPCDialogueClip timeToGo;

    SafeCoroutine quickMonoThread;

    protected override void OnFirstTimeSceneActivated()
    {
        // If the controller, the source or the first clip is unassigned, the whole sequence is
        // skipped.
        if(chazControl != null && chazDialogueSource != null && chazQuickMono != null)
        {
            quickMonoThread = GlobalCoroutineContainer.AddThread(quickMono(), this);
        }
    }

    /// <summary>
    /// Play a second after scene active, and again 10 seconds after the first.
    /// </summary>
    IEnumerator quickMono()
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
        
        // Say something here.
        chazDialogueSource.ForcePlayClipOverwrite(chazQuickMono);

        // Polling isPlaying makes the ten-second wait count from the end of the first clip rather
        // than from its start.
        while (chazDialogueSource.isPlaying)
        {
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(10f, this);

        chazDialogueSource.ForcePlayClipOverwrite(timeToGo);

        // After the second clip starts, the coroutine idles every frame instead of ending.
        while(true){
            yield return null;
        }
    }
}
