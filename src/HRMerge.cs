/*
 * Plays a one-time scripted cutscene in two stages, a "merge" stage followed by a "hub" stage.
 * OnFirstTimeSceneActivated hides both stage roots, applies the dark environment, empties the
 * loading bar and starts HRMergeCoroutine. That coroutine picks the caught or peaceful branch,
 * locks the player in, and runs HRMergeSequenceCoroutine. It then covers the eyes, switches to the
 * hub root and environment, and runs HRHubSequenceCoroutine. Update runs alongside both stages: it
 * keeps the manipulator off, drives the eye vignette and servo audio from head motion while the
 * hub is active, and sets the debugSpeedUp multiplier that the loading loop reads. Most motion is
 * per-frame interpolation on Time.deltaTime, usually eased with smoothstep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HRMerge : SceneBehaviorManager
{
    // References
    [SerializeField][Header("References:")]
    MergeScriptableObject mergeContent;
    [SerializeField] GameObject hubParent;
    [SerializeField] GameObject mergeParent;
    [SerializeField] GVR.Gfx.EnvironmentProperties envDark;
    [SerializeField] GVR.Gfx.EnvironmentProperties envHub;

    // Merge internal:
    [SerializeField] GvrAudioSource soundtrack;
    [SerializeField][Header("Merge:")]
    VVRDialogueSource chazCoreDialogue;
    [SerializeField] GvrAudioSource chazCoreDialogueSource;
    [SerializeField] GameObject chazCore;
    [SerializeField] ChazController chazLeft, chazRight;
    [SerializeField] GameObject loadingBar;
    [SerializeField] MergingObject[] loadObjects;
    [SerializeField] Transform floatingObjects;
    [SerializeField] Transform rotatingLights;
    [SerializeField] TextMesh fileText;
    [SerializeField] ChazController brainChaz;
    [SerializeField] GameObject brainLegRight;
    [SerializeField] GameObject brainLegLeft;
    [SerializeField] GameObject brainLegLeftLower;
    [SerializeField] GameObject brainLegRightLower;
    [SerializeField] GameObject brainBrain;
    [SerializeField] RootPositioner brainRootPositioner;
    [SerializeField] GvrAudioSource mergeSound;
    [SerializeField] GvrAudioSource corePlugInSound;
    [SerializeField] GvrAudioSource unplugSound;
    [SerializeField] GvrAudioSource dialupSound;
    [SerializeField] Rigidbody plugRB;
    [SerializeField] Transform beeCore;
    [SerializeField] Transform coreSwivelPos;
    [SerializeField] Transform coreRestPos;
    [SerializeField] GameObject beeLaserDummy;
    [SerializeField] GameObject beeLaserDummy2;
    [SerializeField] Transform mainCore;
    /// <summary>
    /// Multiplier on the loading-loop countdowns, written by Update only while mergeParent is
    /// active: 50 with Space held, otherwise 1. It starts at 0, so countdowns stand still until
    /// Update has run once with the merge root active.
    /// </summary>
    float debugSpeedUp;

    /// <summary>
    /// Duration of the file currently shown; the next file change adds it to loadingTime. It starts
    /// at 0, so the first pass adds nothing.
    /// </summary>
    float nextFileTime = 0f;
    /// <summary>
    /// Countdown until the next file change; the loop only switches files once this reaches 0 or
    /// below.
    /// </summary>
    float nextFileCount = 0f;
    float nextFileMin = 0.01f;
    float nextFileMax = 0.025f;
    /// <summary>
    /// Countdown until a name from uploadedFilesPause is shown with a longer hold. It only
    /// decreases while nextFileCount is positive.
    /// </summary>
    float nextLongFileCount = 0f;
    float nextLongFileMin = 0.5f;
    float nextLongFileMax = 2f;
    float loadingTime = 0f;
    float longFileLoadMin = 0.15f;
    float longFileLoadMax = 0.5f;
    /// <summary>
    /// Total of file durations, in loading-loop units, that ends the loading loop; the bar fills as
    /// loadingTime approaches it.
    /// </summary>
    float loadingTimeMax = 15f;
    float objectMoveSpeed = 10f;
    /// <summary>
    /// Next entry of uploadedFilesPause to show; once it reaches the array length, only random
    /// short files are shown.
    /// </summary>
    int longFilePauseIndex = 0;
    string[] uploadedFiles = { "BreakfastChoices.doc", "FavoriteMovies.rtf", "RegretsCrisisAndHurricanes.pdf", "ColorsClothesAndCatAllergies.doc", "14_Jokes.mp3", "SongsIWishISangAtRebeccasKaraokeParty.xls", "VoicemailfromMom.mp3", "Friends.zip", "Enemies.zip", "Frienemies.zip", "KittyToast.mpeg", "VacationwithPat.mpeg", "LeaseApp.pdf", "HateYou.doc", "Stuff.doc", "Stuff2.doc", "Morestuff.doc", "Stuffstuffymorestuff.doc" };
    string[] uploadedFilesPause = { "BreakfastChoices.doc", "FavoriteMovies.rtf", "RegretsCrisisAndHurricanes.pdf", "ColorsClothesAndCatAllergies.doc", "14_Jokes.mp3", "SongsIWishISangAtRebeccasKaraokeParty.xls", "VoicemailfromMom.mp3", "Friends.zip", "Enemies.zip", "Frienemies.zip", "KittyToast.mpeg", "VacationwithPat.mpeg", "LeaseApp.pdf", "HateYou.doc", "Stuff.doc", "Stuff2.doc", "Morestuff.doc", "Stuffstuffymorestuff.doc" };

    /// <summary>
    /// Overwritten at the start of HRMergeCoroutine from VVR_HR state, so the inspector value does
    /// not affect which welcome clip plays.
    /// </summary>
    public bool beeCaughtMerge = true;

    // Transition:
    [SerializeField][Header("Transition:")] GameObject pupilMask;
    /// <summary>
    /// Replaced every frame by the camera position while the hub is active.
    /// </summary>
    Vector3 eyePos = new Vector3(0f, -0.25f, 0.25f);

    // Login:
    [SerializeField] [Header("Login:")] VVRDialogueSource chazDialogue;
    [SerializeField] GvrAudioSource chazDialogueSource;
    [SerializeField] GameObject eyeVignette;
    [SerializeField] AudioSource servoSounds;
    [SerializeField] GameObject archiveHeadsets;
    [SerializeField] GameObject oldAestheticObjects;
    [SerializeField] GameObject newAestheticObjects;
    [SerializeField] VVR_Point hubLight;
    [SerializeField] GvrAudioSource lightsOnSound;
    [SerializeField] GvrAudioSource objectSpawnSound;
    [SerializeField] GvrAudioSource objectSwitchSound;
    [SerializeField] GvrAudioSource loginSoundtrack;
    [SerializeField] GvrAudioSource newUserSound;
    [SerializeField] GvrAudioSource logoFillSound;
    [SerializeField] GvrAudioSource loginSound;
    [SerializeField] GvrAudioSource flapSound;
    [SerializeField] VVRConsumable activitudeV;
    [SerializeField] VVRConsumable[] activitudeLetters;
    [SerializeField] VVRConsumer fakeConsumer;

    /// <summary>
    /// Head-motion state for the servo sound, updated in Update while the hub is active.
    /// </summary>
    Quaternion lastHeadRot;
    Quaternion headRot;
    float headVel;
    float targetPitch;
    float pitchMax = 0.9f;
    float pitchRandomAmount = 0.7f;
    float pitchRandomSpeed = 3f;
    float pitchShiftSpeed = 10f;
    /// <summary>
    /// Volume floor for soundtrack and chazCoreDialogueSource during the bee core slide, and the
    /// starting level of the later fade to silence.
    /// </summary>
    float loweredVolumeAmount = 0.75f;
    float currentVolume;
    float targetVolume;

    /// <summary>
    /// Runs once on first activation. It sets up the dark start state and hands the whole sequence
    /// to GlobalCoroutineContainer.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        hubParent.SetActive(false);
        mergeParent.SetActive(false);
        GetComponent<EagerScene>().mEnvironmentProperties = envDark;
        envDark.pushAllProperties();

        // Scale (0,1,1) makes the bar zero-width on x; the loading loop later sets x to
        // loadingTime / loadingTimeMax.
        loadingBar.transform.localScale = Vector3.up + Vector3.forward;
        loadingBar.transform.parent.gameObject.SetActive(false);
        fileText.text = string.Empty;

        GlobalCoroutineContainer.AddThread(HRMergeCoroutine(), this);
    }

    /// <summary>
    /// Top-level driver that runs the merge stage, switches to the hub, then runs the hub stage.
    /// </summary>
    IEnumerator HRMergeCoroutine()
    {
        // Waits one frame before reading VVR_HR state and changing scenes.
        yield return null;

        // A missing VVR_HR instance counts as not caught, which selects the peaceful welcome.
        if (VVR_HR.instance && VVR_HR.instance.battleHasBegun)
        {
            beeCaughtMerge = true;
        } else
        {
            beeCaughtMerge = false;
        }

        EagerHeadsetManager.SetLockPlayerInScene(true);
        EagerScenes.instance.DestroyAllScenesExcept("VVR_ENDING_MERGE");
        EagerMaster.instance.ToggleManipulator(false);

        // Yields on the merge thread before mergeParent is hidden below.
        yield return GlobalCoroutineContainer.AddThread(HRMergeSequenceCoroutine(), this);

        mergeParent.SetActive(false);
        
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

        // cover eyes mask
        pupilMask.transform.parent = Camera.main.transform;
        pupilMask.transform.localPosition = Vector3.forward * 0.2f;
        pupilMask.transform.localRotation = Quaternion.identity;
        pupilMask.SetActive(true);
        PauseMenu.instance.AnimateEyes(false, false);
        // set up the hub
        hubParent.SetActive(true);
        // Replaces the hub's point-light list with only hubLight, which the hub stage fades in
        // later through pushPointLights.
        envHub.pointLights = new List<VVR_Point>() { hubLight };
        GetComponent<EagerScene>().mEnvironmentProperties = envHub;
        envHub.pushAllProperties();
        // Places the player at (0,1,0) in the hub before the eyes are uncovered.
        EagerMaster.instance.player.transform.position = Vector3.up;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);

        yield return GlobalCoroutineContainer.AddThread(HRHubSequenceCoroutine(), this);
    }

    /// <summary>
    /// Merge stage: core arrival, welcome dialogue, simulated file loading, core swap, lift, then
    /// the two chazzes lasering the brain pieces.
    /// </summary>
    IEnumerator HRMergeSequenceCoroutine()
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

        // enter the merge
        loadingTime = 0f;
        mergeParent.SetActive(true);

        // slide the chaz core down into place first
        Vector3 startPos = chazCore.transform.position;
        float coreMoveCount = 0f;
        float coreMoveTime = 0.5f;
        float lerpVal;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            // Smoothstep easing 3t² − 2t³. For example t = 0.25 gives 0.0625 × 2.5 = 0.15625, and
            // t = 0.5 gives 0.5, so motion starts and ends slowly.
            lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);
            // Lowers the core 0.75 units over 0.5 seconds from where it stood when the loop began.
            chazCore.transform.position = Vector3.Lerp(startPos, startPos - Vector3.up * 0.75f, lerpVal);
            yield return null;
        }

        if (beeCaughtMerge)
        {
            chazCoreDialogue.PlayClip(mergeContent.dialogue.mCaughtWelcome);
        }
        else
        {
            chazCoreDialogue.PlayClip(mergeContent.dialogue.mPeacefulWelcome);
        }

        // Holds until the welcome clip finishes before the soundtrack and loading bar appear.
        while (chazCoreDialogue.isPlaying)
        {
            yield return null;
        }
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        // start helping the chaz core adjust
        soundtrack.Play();
        loadingBar.transform.parent.gameObject.SetActive(true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazCoreDialogue.PlayClip(mergeContent.dialogue.mMergeSpeech);
        chazCoreDialogue.PlayClip(mergeContent.dialogue.mPostMergeChatter);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        // loading loop...
        while (loadingTime < loadingTimeMax)
        {
            brainChaz.ReStraighten();

            // While a file is showing, both countdowns run down, scaled by debugSpeedUp.
            if (nextFileCount > 0)
            {
                nextFileCount -= Time.deltaTime * debugSpeedUp;
                nextLongFileCount -= Time.deltaTime * debugSpeedUp;

            } else
            {
                rotatingLights.Rotate(Vector3.up * 25f);

                floatingObjects.transform.position -= Vector3.forward * objectMoveSpeed * Time.deltaTime;

                loadingTime += nextFileTime;
                // Example: loadingTime 7.5 of 15 gives a half-filled bar with x = 0.5.
                loadingBar.transform.localScale = new Vector3(loadingTime / loadingTimeMax, 1f, 1f);

                for (int i = 0; i < loadObjects.Length; i++)
                {
                    loadObjects[i].NextGameObject();
                }

                // A long file is shown when its countdown has expired and unused names remain. Its
                // hold is 0.15–0.5, and the next long file is scheduled 0.5–2 after that hold
                // ends.
                if (nextLongFileCount < 0 && longFilePauseIndex < uploadedFilesPause.Length)
                {
                    fileText.text = uploadedFilesPause[longFilePauseIndex];
                    longFilePauseIndex = Mathf.Clamp(longFilePauseIndex + 1, 0, uploadedFilesPause.Length);

                    nextFileTime = Random.Range(longFileLoadMin, longFileLoadMax);
                    nextFileCount = nextFileTime;
                    nextLongFileCount = Random.Range(nextLongFileMin, nextLongFileMax) + nextFileTime;

                } else
                {
                    // Otherwise a random name is shown for 0.01–0.025; the same name may repeat.
                    fileText.text = uploadedFiles[Random.Range(0, uploadedFiles.Length)];
                    nextFileTime = Random.Range(nextFileMin, nextFileMax);
                    nextFileCount = nextFileTime;
                }
            }
            yield return null;
        }

        // Reparents the bee core to the merge root before it starts moving independently.
        beeCore.parent = mergeParent.transform;

        fileText.text = string.Empty;
        fileText.transform.parent.gameObject.SetActive(false);

        unplugSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        // all of the stuff the core downloaded explodes outward to create the new world
        mergeSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        // bee core shifts to the side
        coreMoveCount = 0f;
        coreMoveTime = 2f;
        startPos = beeCore.position;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);
            beeCore.transform.position = Vector3.Lerp(startPos, coreSwivelPos.position, lerpVal);
            yield return null;
        }

        // Removing the FixedJoint frees the plug body so the upward force can throw it.
        Destroy(plugRB.GetComponent<FixedJoint>());
        plugRB.AddForce(Vector3.up * 250);

        // bee core turns around to face inward
        coreMoveCount = 0f;
        coreMoveTime = 1f;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);
            // Writes an absolute rotation from (0,0,0) to (180,180,0), replacing whatever rotation
            // the core had.
            beeCore.transform.rotation = Quaternion.Euler(180 * lerpVal, 180 * lerpVal, 0f);
            yield return null;
        }

        // bee core slides back into place
        coreMoveCount = 0f;
        coreMoveTime = 4f;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);
            beeCore.transform.position = Vector3.Lerp(coreSwivelPos.position, coreRestPos.position, lerpVal);
            // 1 − lerp clamped to [0.75, 1]. At lerp 0.1 the volume is 0.9; from lerp 0.25 onward
            // it stays at 0.75.
            soundtrack.volume = Mathf.Clamp(1f - lerpVal, loweredVolumeAmount, 1f);
            chazCoreDialogueSource.volume = Mathf.Clamp(1f - lerpVal, loweredVolumeAmount, 1f);
            yield return null;
        }

        // chaz core moves up
        coreMoveCount = 0f;
        coreMoveTime = 1f;
        startPos = chazCore.transform.position;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);
            // The bee core rises 2.15 units from its rest point while the chaz core rises 1.5 from
            // its current position.
            beeCore.position = Vector3.Lerp(coreRestPos.position, coreRestPos.position + Vector3.up * 2.15f, lerpVal);
            chazCore.transform.position = Vector3.Lerp(startPos, startPos + Vector3.up * 1.5f, lerpVal);
            yield return null;
        }


        // make the main core the parent of the bee core
        beeCore.parent = mainCore;

        // move the entire core up once more
        coreMoveCount = 0f;
        coreMoveTime = 6f;
        startPos = mainCore.position;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            // Quadratic ease-in. Halfway through the 6 seconds, lerp is 0.25, so the core has
            // risen 1.875 of its 7.5 units.
            lerpVal *= lerpVal;
            mainCore.transform.position = Vector3.Lerp(startPos, startPos + Vector3.up * 7.5f, lerpVal);
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        // isolate the two chazzes and angrily have them walk towards you...
        chazLeft.transform.parent.gameObject.SetActive(true);
        chazLeft.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);
        chazRight.transform.parent.gameObject.SetActive(true);
        chazRight.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Angry, true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        // Each chaz walks 7.5 units along its parent's forward axis, the right one starting 0.5
        // seconds after the left.
        chazLeft.WalkTo(chazLeft.transform.position + chazLeft.transform.parent.forward * 7.5f);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazRight.WalkTo(chazRight.transform.position + chazRight.transform.parent.forward * 7.5f);

        // fade down the music as the chazzes fly in
        coreMoveCount = 0f;
        coreMoveTime = 5.5f;

        while (coreMoveCount < coreMoveTime)
        {
            coreMoveCount += Time.deltaTime;
            lerpVal = Mathf.Clamp01(coreMoveCount / coreMoveTime);
            lerpVal *= lerpVal;
            // Fades from 0.75 to 0 quadratically; at half time the volume is 0.75 × (1 − 0.25) =
            // 0.5625.
            soundtrack.volume = Mathf.Clamp((1f - lerpVal) * loweredVolumeAmount, 0f, loweredVolumeAmount);
            chazCoreDialogueSource.volume = Mathf.Clamp((1f - lerpVal) * loweredVolumeAmount, 0f, loweredVolumeAmount);
            yield return null;
        }

        // but first destroy all the rootpositioners
        Destroy(brainRootPositioner);
        Destroy(brainChaz);

        // Captured before the brain is lasered, to serve later as the explosion centre for the
        // legs.
        Vector3 brainPos = brainBrain.transform.position;

        // destroy all the brain pieces!
        chazLeft.LazerObject(brainLegLeftLower, true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
        chazRight.LazerObject(brainBrain, true);

        // The sequence only continues once brainBrain is inactive in the hierarchy.
        while (brainBrain.activeInHierarchy)
        {
            yield return null;
        }

        // Removing the hinges detaches the upper legs so the explosion forces and the opposite
        // torques can fling them apart.
        Destroy(brainLegRight.GetComponent<HingeJoint>());
        Destroy(brainLegLeft.GetComponent<HingeJoint>());
        brainLegLeft.GetComponent<Rigidbody>().AddExplosionForce(200f, brainPos, 25f);
        brainLegRight.GetComponent<Rigidbody>().AddExplosionForce(300f, brainPos, 25f);
        brainLegRight.GetComponent<Rigidbody>().AddTorque(Vector3.up * 300f);
        brainLegLeft.GetComponent<Rigidbody>().AddTorque(Vector3.up * -500f);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.15f, this);
        chazLeft.LazerObject(brainLegRightLower, true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.35f, this);
        chazRight.LazerObject(brainLegLeft, true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
        chazLeft.LazerObject(brainLegRight, true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazLeft.LazerObject(beeLaserDummy, false);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.1f, this);
        chazRight.LazerObject(beeLaserDummy2, false);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
    }

    /// <summary>
    /// Hub stage: a chain of dialogue clips, each usually awaited, with props, lighting, logo
    /// effects and soundtrack cued between them, ending with headset removal.
    /// </summary>
    IEnumerator HRHubSequenceCoroutine()
    {
        servoSounds.Play();

        // This wait uses Unity's WaitForSeconds directly rather than
        // GlobalCoroutineContainer.SafeWaitForSeconds.
        yield return new WaitForSeconds(1.5f);

        // Forces this line to play, overwriting anything already on chazDialogue.
        chazDialogue.ForcePlayClipOverwrite(mergeContent.dialogue.lPositionsEveryone);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

        // uncover the eyes mask
        pupilMask.SetActive(false);
        PauseMenu.instance.AnimateEyes(true, false);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }


        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        chazDialogue.PlayClip(mergeContent.dialogue.lElon);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        flapSound.Play();
        chazDialogue.PlayClip(mergeContent.dialogue.lHanPo);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        archiveHeadsets.SetActive(true);
        objectSpawnSound.Play();
        chazDialogue.PlayClip(mergeContent.dialogue.lLogo);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.25f, this);

        // The consumer is enabled only while the transfers are started, then disabled again. Each
        // letter gets its own random value from 0.1 to 0.5.
        fakeConsumer.gameObject.SetActive(true);
        fakeConsumer.isSucking = false;

        for (int i = 0; i < activitudeLetters.Length; i++)
        {
            activitudeLetters[i].OneShotTransfer(fakeConsumer, Random.Range(0.1f, 0.5f), true);
        }

        fakeConsumer.gameObject.SetActive(false);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        fakeConsumer.gameObject.SetActive(true);
        fakeConsumer.isSucking = false;
        // The V gets the same enable, transfer, disable pattern as the letters, with a fixed value
        // of 1.
        activitudeV.OneShotTransfer(fakeConsumer, 1f, true);
        fakeConsumer.gameObject.SetActive(false);

        chazDialogue.PlayClip(mergeContent.dialogue.lCarl);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        float lightLerp = 0f;
        lightsOnSound.Play();

        // Ramps hubLight intensity by frame time and re-pushes the point lights each frame. The
        // final value can slightly exceed 1, for example 1.01.
        while (lightLerp < 1f)
        {
            lightLerp += Time.deltaTime;
            hubLight.intensity = lightLerp;
            envHub.pushPointLights();
            yield return null;
        }

        chazDialogue.PlayClip(mergeContent.dialogue.lBeeHelp);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        oldAestheticObjects.SetActive(false);
        newAestheticObjects.SetActive(true);
        objectSwitchSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        chazDialogue.PlayClip(mergeContent.dialogue.lItsBeautiful);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);

        chazDialogue.PlayClip(mergeContent.dialogue.lGladToHaveYou);

        while (chazDialogue.isPlaying)
        {
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        newUserSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

        chazDialogue.PlayClip(mergeContent.dialogue.lGameFaces);

        float soundtrackLerp = 0f;
        float soundtrackMaxVolume = 0.2f;
        loginSoundtrack.Play();

        // Mathf.Lerp clamps its factor, so the soundtrack settles at exactly 0.2 after about one
        // second.
        while (soundtrackLerp < 1f)
        {
            soundtrackLerp += Time.deltaTime;
            loginSoundtrack.volume = Mathf.Lerp(0f, soundtrackMaxVolume, soundtrackLerp);
            yield return null;
        }

        // Login audio waits for newUserSound, which was started before this fade.
        while (newUserSound.isPlaying)
        {
            yield return null;
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        loginSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        chazDialogue.PlayClip(mergeContent.dialogue.lWelcome);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.75f, this);

        EagerHeadsetManager.instance.RemoveHeadset(false);


    }

    // Update is called once per frame
    void Update()
    {
        // Re-disables the manipulator every frame it is found enabled, not only once at the start.
        if (!EagerMaster.instance.manipulatorDisabled)
        {
            EagerMaster.instance.ToggleManipulator(false);
        }

        if (hubParent.activeInHierarchy)
        {
            // The vignette copies the camera's position and rotation so it stays locked to the
            // view.
            eyePos = EagerMaster.instance.mainCamera.transform.position;

            eyeVignette.transform.rotation = EagerMaster.instance.mainCamera.transform.rotation;
            eyeVignette.transform.position = eyePos;

            headRot = Camera.main.transform.rotation;
            // Degrees turned since last frame times deltaTime. Values under 0.0075 count as still,
            // and anything above is multiplied by 100000.
            headVel = Quaternion.Angle(headRot, lastHeadRot);
            headVel *= Time.deltaTime;
            headVel = headVel < 0.0075f ? 0f : headVel;
            headVel *= 100000f;
            lastHeadRot = headRot;

            // After the scaling, still heads clamp to 0.3, giving target volume 0. Any motion past
            // the threshold gives at least 750, which clamps to 1.25 and gives volume 1.
            headVel = Mathf.Clamp(headVel, 0.3f, 1.25f);
            targetVolume = headVel > 0.4f ? 1f : 0f;

            // With headVel 1.25 the target pitch is 1.25 × (0.3 + 0.7 × noise), which ranges from
            // 0.375 to 1.25 as the Perlin value moves between 0 and 1.
            targetPitch = Mathf.Lerp(headVel, headVel * Mathf.PerlinNoise(Time.time * pitchRandomSpeed, 0f), pitchRandomAmount);
            // Volume and pitch ease toward their targets through Utility.TCVRLerp at
            // pitchShiftSpeed instead of jumping.
            currentVolume = Utility.TCVRLerp(currentVolume, targetVolume, pitchShiftSpeed);
            servoSounds.volume = currentVolume;
            servoSounds.pitch = Utility.TCVRLerp(servoSounds.pitch, targetPitch, pitchShiftSpeed);

            targetVolume = 1f;
        }

        if (mergeParent.activeInHierarchy)
        {
            // Holding Space makes the loading countdowns run 50 times faster.
            if (Input.GetKey(KeyCode.Space))
            {
                debugSpeedUp = 50;
            } else
            {
                debugSpeedUp = 1;
            }
        }


    }
}
