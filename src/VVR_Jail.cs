/*
 * Runs the jail cutscene in which the character driven by chazController lectures the player, then
 * sends them to the hub scene. On first activation one sequence is chosen: the intro when the
 * saved job is Garden and the saved hub state is Intro; the Hernandez lines when postHernandez was
 * set beforehand; otherwise a capture sequence picked by the backstage caught counter after it has
 * been incremented. Each sequence is a coroutine handed to GlobalCoroutineContainer that switches
 * eye targets, starts walks and plays clips from tweakables, waiting on SafeWaitForSeconds or on
 * the dialogue source. Every sequence except the intro ends in ExitToHub, which waits for the hub
 * to load and then takes off all headsets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VVR_Jail : SceneBehaviorManager {
    public static VVR_Jail instance;

    VVR_HUB.JobStates jobState;

    [Header("References:")]
    [SerializeField] ChazController chazController;
    [SerializeField] GameObject nervousEyeShaker;
    [SerializeField] VVRDialogueSource chazDialogueSource;
    /// <summary>
    /// Source of every clip the sequences play, through its dialogue field.
    /// </summary>
    [SerializeField] JailScriptableObject tweakables;

    [Header("Blocking:")]
    public Transform start;
    public Transform downCenter;
    public Transform downRight;
    public Transform downLeft;

    [Space]
    public MaterialUpdateController lightProperties;

    [HideInInspector]
    public bool postHernandez = false;

    /// <summary>
    /// Filled in CaptureThree from the saved choice and used only to pick that sequence's closing
    /// clip.
    /// </summary>
    TutorialLevelSequence.AestheticObjects aestheticObject;

    protected override void OnSceneActivated() {
        // Runs on every activation: pushes this scene's material values and registers them as the
        // EagerScene's defaults.
        lightProperties.PushMaterials();
        GetComponent<EagerScene>().defaultMaterialProperties = lightProperties;
    }

    private void Awake() {
        // A second VVR_Jail throws here instead of replacing instance.
        if (instance != null) {
            throw new UnityException("Only one instance of VVR_Jail in a scene is allowed.");
        }

        instance = this;
    }

    protected override void OnFirstTimeSceneActivated() {
        // Cached from saved data once, on first activation; only the intro check below reads it.
        jobState = PersistentDataManager.GetJobState();

        // Applied before the branch, so it covers every sequence; nothing in this class turns it
        // back on.
        EagerHeadsetManager.SetCanRemoveHeadset(false);

        // Both conditions are needed: a Garden job state alone, with the hub past Intro, falls
        // through to the capture or Hernandez branch.
        if (jobState == VVR_HUB.JobStates.Garden && PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.Intro) {
            JailIntro();
        }
        else {
            if (postHernandez) {
                // The hub flag and the saved Hernandez state are written before the sequence
                // starts, not when it ends. This branch does not touch the caught counter.
                VVR_HUB.instance.postHernandez = true;
                PersistentDataManager.OverwriteHernandezState(VVR_Hernandez.HernandezLevelState.done);
                Hernandez();
            }
            else {
                // Incremented before it is read, so the first capture reads 1 and plays
                // CaptureOne.
                PersistentDataManager.IncrementBackstageCaughtCounter();
                Debug.Log("Jail capture number " + PersistentDataManager.GetBackstageCaughtCounter());

                // VVR_HUB.instance is dereferenced here at scene start, without waiting for the
                // hub scene, so it must already be set. ExitToHub writes the same three flags
                // again after the hub has loaded.
                VVR_HUB.instance.wasInJail = true;
                VVR_HUB.instance.hasCompletedJob = true;
                VVR_HUB.instance.wasInBackstage = true;

                // Counts 1 to 12 each map to their own sequence; any other value falls to the
                // random default.
                switch (PersistentDataManager.GetBackstageCaughtCounter()) {
                    case 1:
                        CaptureOne();
                        break;
                    case 2:
                        CaptureTwo();
                        break;
                    case 3:
                        CaptureThree();
                        break; 
                    case 4:
                        CaptureFour();
                        break;
                    case 5:
                        CaptureFive();
                        break;
                    case 6:
                        CaptureSix();
                        break;
                    case 7:
                        CaptureSeven();
                        break;
                    case 8:
                        CaptureEight();
                        break;
                    case 9:
                        CaptureNine();
                        break;
                    case 10:
                        CaptureTen();
                        break;
                    case 11:
                        CaptureEleven();
                        break;
                    case 12:
                        CaptureTwelve();
                        break;
                    default:
                        // With int arguments Random.Range excludes the upper bound, so randCapture
                        // is 1 to 4. Each of captures four, six, ten and eleven is equally likely,
                        // and one always runs.
                        int randCapture = Random.Range(1, 5);

                        if (randCapture == 1) {
                            CaptureFour();
                        }
                        else if (randCapture == 2) {
                            CaptureSix();
                        }
                        else if (randCapture == 3) {
                            CaptureTen();
                        }
                        else if (randCapture == 4) {
                            CaptureEleven();
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Like every sequence starter here, this only hands the coroutine to GlobalCoroutineContainer
    /// with this as owner; the class never calls StartCoroutine itself.
    /// </summary>
    void JailIntro() {
        GlobalCoroutineContainer.AddThread(JailIntroCoroutine(), this);
    }

    System.Collections.IEnumerator JailIntroCoroutine() {
        // Defers the sequence to a later frame than the activation call that queued it; each
        // sequence coroutine except ExitToHub's opens this way.
        yield return null;

        EagerHeadsetManager.SetCanRemoveHeadset(false);

        // Queues the hub and adds a headset for it at index 0 only if it is not already loaded, so
        // repeated entry does not queue it twice.
        if (!EagerScenes.SceneIsLoaded("VVR_LVL__HUB")) {
            EagerScenes.instance.LoadQueue("VVR_LVL__HUB");
            EagerScenes.instance.AddHeadsetAtIndex(EagerScenes.instance.CreateNewHeadset("VVR_LVL__HUB"), 0, true);
        }

        // Timeline: the clip starts 1 second in; the eyes turn angry 5 seconds into the clip and
        // return to default 3 seconds later, at 8 seconds into the clip.
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
        chazDialogueSource.PlayClip(tweakables.dialogue.helloAgain);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(5f, this);
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);

        // The headsets come off only after both the greeting has finished and the hub has loaded,
        // in that order.
        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        while (!EagerScenes.SceneIsLoaded("VVR_LVL__HUB")) {
            yield return null;
        }

        // The last scene and the backstage state are saved before the headsets come off.
        PersistentDataManager.OverwriteLastLoadedScene("VVR_LVL__HUB");
        PersistentDataManager.OverwriteBackstageState(Backstage.BackstageStates.JobIntrusion);
        EagerScenes.instance.TakeOffAllHeadsets();
    }

    void CaptureOne() {
        GlobalCoroutineContainer.AddThread(CaptureOneCoroutine(), this);
    }

    /// <summary>
    /// Chains ten clips, each started only after the previous one stops playing, and switches the
    /// eye target and colour for each. The walks to downRight and back to start begin with their
    /// clips, and the coroutine does not wait for them to finish.
    /// </summary>
    System.Collections.IEnumerator CaptureOneCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.umBee);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(6f, this);
        // Fires 6 seconds into umBee while that clip is still playing; the wait loop below then
        // holds until it ends.
        chazController.EyeLookAt(Camera.main.transform, 1.5f, ChazController.eyeColor.Angry, true);

        while(chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.breakingJobCycle);
        chazController.WalkTo(downRight.position);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.isThisPersonal);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.honestlyIDK);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.uberSupportive);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.tooDifficult);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.entryLevel);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.reinventTheWheel);
        chazController.WalkTo(start.position);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.interestsYou);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.dontAnswerThat);
        // ReStraighten is called as the final clip starts; the scene then exits once the clip
        // ends.
        chazController.ReStraighten();

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureTwo() {
        GlobalCoroutineContainer.AddThread(CaptureTwoCoroutine(), this);
    }

    /// <summary>
    /// Shortest sequence: one angry clip during a walk to downCenter, then exit.
    /// </summary>
    System.Collections.IEnumerator CaptureTwoCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.noNoNo);
        chazController.WalkTo(downCenter.position);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureThree() {
        GlobalCoroutineContainer.AddThread(CaptureThreeCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureThreeCoroutine() {
        yield return null;
        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.iveBeenThining);
        // The saved choice picks the closing clip: Fish gets aFish, and any other value gets
        // aPlant.
        aestheticObject = PersistentDataManager.GetAestheticObject();


        if (aestheticObject == TutorialLevelSequence.AestheticObjects.Fish) {
            chazDialogueSource.PlayClip(tweakables.dialogue.aFish);
        }
        else {
            chazDialogueSource.PlayClip(tweakables.dialogue.aPlant);
        }

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureFour() {
        GlobalCoroutineContainer.AddThread(CaptureFourCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureFourCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture4);
        // The walk and the look toward downLeft start 4 seconds into capture4, while the clip
        // keeps playing.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(4f, this);
        chazController.WalkTo(downLeft.position);

        chazController.EyeLookAt(downLeft, 0f, ChazController.eyeColor.Default, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureFive() {
        GlobalCoroutineContainer.AddThread(CaptureFiveCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureFiveCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture5);

        // Timeline from the clip start: ReStraighten at 2, 4, 4.7 and 5.4 seconds, the walk to
        // downCenter at 7.9 seconds, then the wait for the clip to end.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.7f, this);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.7f, this);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

        chazController.WalkTo(downCenter.position);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        // The eyes are reset to default only after the clip ends, just before exit.
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);

        ExitToHub();
    }

    void CaptureSix() {
        GlobalCoroutineContainer.AddThread(CaptureSixCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureSixCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture6);

        // The look turns angry 4.5 seconds into capture6; the only other change is the exit after
        // the clip.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(4.5f, this);

        chazController.EyeLookAt(Camera.main.transform, 1f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureSeven() {
        GlobalCoroutineContainer.AddThread(CaptureSevenCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureSevenCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture7);
        // Same shape as CaptureSix, with the angry look 4 seconds in.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(4f, this);
        chazController.EyeLookAt(Camera.main.transform, 1f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureEight() {
        GlobalCoroutineContainer.AddThread(CaptureEightCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureEightCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture8);
        // Timeline: the walk to downRight starts 1 second into capture8 and the angry look 5
        // seconds after that, at 6 seconds.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazController.WalkTo(downRight.position);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(5f, this);
        chazController.EyeLookAt(Camera.main.transform, 1f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureNine() {
        GlobalCoroutineContainer.AddThread(CaptureNineCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureNineCoroutine() {
        yield return null;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture9);

        // Timeline: the angry look and the first ReStraighten at 2 seconds, more ReStraighten
        // calls at 3 and 4 seconds, then at 8 seconds a walk to downCenter with a second angry
        // look.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        chazController.EyeLookAt(Camera.main.transform, 3f, ChazController.eyeColor.Angry, true);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazController.ReStraighten();
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazController.ReStraighten();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(4f, this);

        chazController.WalkTo(downCenter.position);

        chazController.EyeLookAt(Camera.main.transform, 4f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureTen() {
        GlobalCoroutineContainer.AddThread(CaptureTenCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureTenCoroutine() {
        yield return null;
        // Opens already angry at nervousEyeShaker, and the walk to downLeft starts 1 second into
        // the clip.
        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture10);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazController.WalkTo(downLeft.position);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureEleven() {
        GlobalCoroutineContainer.AddThread(CaptureElevenCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureElevenCoroutine() {
        yield return null;

        // No delays: the walk, the angry look and the clip all start in the same frame.
        chazController.WalkTo(downCenter.position);
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture11);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void CaptureTwelve() {
        GlobalCoroutineContainer.AddThread(CaptureTwelveCoroutine(), this);
    }

    System.Collections.IEnumerator CaptureTwelveCoroutine() {
        yield return null;
        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);
        chazDialogueSource.PlayClip(tweakables.dialogue.capture12);

        // Timeline: looks at the camera 6 seconds into capture12, then turns angry at 12.5
        // seconds.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(6f, this);

        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(6.5f, this);

        chazController.EyeLookAt(Camera.main.transform, 2f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void Hernandez() {
        GlobalCoroutineContainer.AddThread(HernandezCoroutine(), this);
    }

    /// <summary>
    /// Three clips in a row, each started before its eye change and awaited before the next one
    /// plays.
    /// </summary>
    System.Collections.IEnumerator HernandezCoroutine() {
        yield return null;

        chazDialogueSource.PlayClip(tweakables.dialogue.iMeanBig);
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazDialogueSource.PlayClip(tweakables.dialogue.forHisOwnGood);
        chazController.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        chazDialogueSource.PlayClip(tweakables.dialogue.nevermind);
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);

        while (chazDialogueSource.isPlaying) {
            yield return null;
        }

        ExitToHub();
    }

    void ExitToHub() {
        GlobalCoroutineContainer.AddThread(ExitToHubCoroutine(), this);
    }

    /// <summary>
    /// Unlike the sequences, this starts work at once without a one-frame yield, and repeats the
    /// load-if-missing step so it also works when the intro did not queue the hub.
    /// </summary>
    System.Collections.IEnumerator ExitToHubCoroutine() {
        if (!EagerScenes.SceneIsLoaded("VVR_LVL__HUB")) {
            EagerScenes.instance.LoadQueue("VVR_LVL__HUB");
            EagerScenes.instance.AddHeadsetAtIndex(EagerScenes.instance.CreateNewHeadset("VVR_LVL__HUB"), 0, true);
        }

        while (!EagerScenes.SceneIsLoaded("VVR_LVL__HUB")) {
            yield return null;
        }

        // These flags are written only after the hub scene reports loaded; capture runs have
        // already set them once at scene start.
        VVR_HUB.instance.wasInJail = true;
        VVR_HUB.instance.hasCompletedJob = true;
        VVR_HUB.instance.wasInBackstage = true;
        chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);

        // The hub is saved as the last loaded scene before the headsets come off.
        PersistentDataManager.OverwriteLastLoadedScene("VVR_LVL__HUB");
        EagerScenes.instance.TakeOffAllHeadsets();
    }
}
