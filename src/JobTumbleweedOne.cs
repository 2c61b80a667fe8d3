/*
 * Runs the first tumbleweed job. On first activation, one copy claims JobTumbleweed.instance and
 * starts LeafblowerCoroutine, a scripted timeline. The timeline plays dialogue, hands over the
 * leafblower, steps the conveyor through the easy, medium, hard and insane speeds, sends the
 * grizzly, and ends with a review chosen by the fall count. Meanwhile, Update plays the eagle
 * call, detects falls and adds score. Each fall runs resetCoroutine, which stops and restarts the
 * belt and respawns the tumbleweed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using System;
using System.Linq;

public class JobTumbleweedOne : JobTumbleweed
{
    protected override void OnFirstTimeSceneActivated()
    {
        // A second copy removes only this component and returns before base activation, so just
        // the first copy runs the job.
        if (JobTumbleweed.instance != null)
        {
            Destroy(this);
            return;
        }
        JobTumbleweed.instance = this;

        Debug.Log("Instance: " + JobTumbleweed.instance);
        wind.Play();

        base.OnFirstTimeSceneActivated();

        tumbleTalk = tumbleweed.GetComponent<VVRDialogueSource>();

        GlobalCoroutineContainer.AddThread(LeafblowerCoroutine(), this);
    }

    [SerializeField] [Header("Scene One:")] private TumbleweedOneScriptableObject tumbleOneContent;
    private bool intro = true;

    public GameObject tumbleweed;
    public GravelRespawn gravel;
    private VVRDialogueSource tumbleTalk;

    [Header("Audio:")]
    public AudioLoop wind;
    public AudioEvent eagle;
    public AudioLoop spacialMusic;
    public AudioLoop flatMusic;
    float eagleTimer = 0;
    float eagleThreshhold = 20;

    IEnumerator LeafblowerCoroutine()
    {
        leafblower.SetActive(false);
        pedestal.SetActive(false);
        whistling = false;
        // Set directly rather than through ChangeSpeed, so the belt starts stopped with no ramp
        // running.
        conveyor.speed = 0;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tumbleOneContent.firstWait, this);
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.Yeehaw);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        // From here on, Update checks for falls and adds score.
        intro = false;
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.Intro);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.StartOffGentle);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        leafblower.SetActive(true);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        
        pedestal.SetActive(true);

        tumbleTalk.PlayClip(tumbleOneContent.dialogue.WrapYerMitts);
        // Waits with no timeout until the grabbed leash is the leafblower's ObjectBase.
        while (EagerMaster.instance.leashGrabbed != leafblower.GetComponent<ObjectBase>())
        {
            yield return null;
        }
        leafblower.GetComponent<Rigidbody>().isKinematic = false;
        pedestal.GetComponent<SpawnScale>().Disable();
        spacialMusic.Play();
        flatMusic.Play();

        // If a line is still playing at pickup, TooFast overrides it and gets 4 seconds.
        if (tumbleTalk.isPlaying)
        {
            tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.TooFast); //override it in cases when they pickup the leafblower before the dor
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(4, this);
        }

        currMaxSpeed = easySpeed;
        // ChangeSpeed drops nonzero requests while a ramp runs, such as a fall's restore ramp, so
        // each stage waits for that ramp to end before asking.
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        conveyor.ChangeSpeed(currMaxSpeed, 5f);
        gravel.spawning = true;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.NowWereCookin);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        // whistling is true during play sections. While it is true, Scream and Grumble use
        // ForcePlayClipOverwrite; during scripted dialogue they use InterruptWithClip.
        whistling = true;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tumbleOneContent.tumbleSectionOne, this);
        currMaxSpeed = mediumSpeed;
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        conveyor.ChangeSpeed(currMaxSpeed, 5f);
        whistling = false;
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.GrizzlyTerritory);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tumbleOneContent.grizzlyWait, this);
        spawner.SpawnGrizzly();
        tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.GrizzlyAttack);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
        whistling = true;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tumbleOneContent.tumbleSectionTwo, this);
        whistling = false;
        tumbleTalk.PlayClip(tumbleOneContent.dialogue.ThatsTheTicket);
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }

        whistling = true;
        // spawnRate is 0.25 from here to the end of the job.
        spawnRate = 0.25f; //trying 25% chance
        currMaxSpeed = hardSpeed;
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        conveyor.ChangeSpeed(currMaxSpeed, 5f);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tumbleOneContent.tumbleSectionThree, this);
        currMaxSpeed = insaneSpeed;
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        conveyor.ChangeSpeed(currMaxSpeed, 5f);

        //wait for speed to change
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(10, this);
        // After the fixed 10 seconds, it also waits for the insane ramp to finish.
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        whistling = false;
        Debug.Log("time to end");

        gravel.spawning = false;
        // With currMaxSpeed at 0, Update adds no more score. ChangeSpeed always accepts a request
        // for 0.
        currMaxSpeed = 0;
        conveyor.ChangeSpeed(0, 5f);
        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        Manipulator.instance.Drop(true);

        leafblower.SetActive(false);
        // Seven or more falls earns the bad review; six or fewer earns the good one. Either review
        // is pushed before its line finishes.
        if (falls > 6)
        {
            tumbleTalk.PlayClip(tumbleOneContent.dialogue.BadReview);
            JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Tumbleweed1, badReview.mReview);
            while (tumbleTalk.isPlaying)
            {
                yield return null;
            }
        }
        else
        {
            tumbleTalk.PlayClip(tumbleOneContent.dialogue.GoodReview);
            JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Tumbleweed1, goodReview.mReview);
            while (tumbleTalk.isPlaying)
            {
                yield return null;
            }
        }
                    
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
        CompleteJob();
        yield return null;
    }

    int whistleIndex = 0;
    /// <summary>
    /// Plays the current clip, then advances and wraps, so with three clips the order is 0, 1, 2,
    /// 0. The list must not be empty.
    /// </summary>
    public void Whistle()
    {
        tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.whistles[whistleIndex]); //incase were running late for a joke we want him to just say something
        whistleIndex++;
        if (whistleIndex >= tumbleOneContent.dialogue.whistles.Count)
        {
            whistleIndex = 0;
        }
    }

    int warningFrontIndex = 0;
    /// <summary>
    /// Cycles warningsFront with its own index, in the same way as Whistle; WarnSide does the same
    /// with warningsSide.
    /// </summary>
    public void WarnFront()
    {
        tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.warningsFront[warningFrontIndex]); //incase were running late for a joke we want him to just say something
        warningFrontIndex++;
        if (warningFrontIndex >= tumbleOneContent.dialogue.warningsFront.Count)
        {
            warningFrontIndex = 0;
        }
    }

    int warningSideIndex = 0;
    public void WarnSide()
    {
        tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.warningsSide[warningSideIndex]); //incase were running late for a joke we want him to just say something
        warningSideIndex++;
        if (warningSideIndex >= tumbleOneContent.dialogue.warningsSide.Count)
        {
            warningSideIndex = 0;
        }
    }

    int screamIndex = 0;
    public void Scream()
    {
        // Wraps before indexing, so the index stays valid even if the list got shorter since the
        // last call.
        if (screamIndex >= tumbleOneContent.dialogue.screamClips.Count)
        {
            screamIndex = 0;
        }
        if (whistling)
        {
            tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.screamClips[screamIndex]); //incase were running late for a joke we want him to just say something
        }
        else
        {
            tumbleTalk.InterruptWithClip(tumbleOneContent.dialogue.screamClips[screamIndex]);
        }
        screamIndex++;
    }

    int grumbleIndex = 0;
    /// <summary>
    /// Runs as its own thread until the respawn line finishes. Its index handling matches Scream.
    /// </summary>
    IEnumerator Grumble()
    {
        if (grumbleIndex >= tumbleOneContent.dialogue.respawnLines.Count)
        {
            grumbleIndex = 0;
        }
        if (whistling)
        {
            tumbleTalk.ForcePlayClipOverwrite(tumbleOneContent.dialogue.respawnLines[grumbleIndex]); //incase were running late for a joke we want him to just say something
        }
        else
        {
            tumbleTalk.InterruptWithClip(tumbleOneContent.dialogue.respawnLines[grumbleIndex]);
        }
        grumbleIndex++;
        while (tumbleTalk.isPlaying)
        {
            yield return null;
        }
    }

    public void Reset()
    {
        // Update calls this every frame while the tumbleweed is out of bounds, and the guard makes
        // one running reset count as one fall.
        if (resetThread == null || !resetThread.IsRunning)
        {
            resetThread = GlobalCoroutineContainer.AddThread(resetCoroutine(), this);
        }
    }

    IEnumerator resetCoroutine()
    {
        // Captured before the stop, so the restart returns to the stage speed.
        float originalSpeed = currMaxSpeed;
        // A stop is always accepted and cancels any stage ramp that was running.
        JobTumbleweed.instance.conveyor.ChangeSpeed(0, 2f);
        Scream();
        falls++;
        fallText.text = falls.ToString();

        while (conveyor.changingSpeed)
        {
            yield return null;
        }
        // Accepted because no ramp runs now. The coroutine ends without waiting for it, so a new
        // fall can start another reset during the climb back.
        JobTumbleweed.instance.conveyor.ChangeSpeed(originalSpeed, 2f);
        
        tumbleweed.GetComponent<Rigidbody>().velocity = Vector3.zero;
        tumbleweed.transform.position = respawnPoint;
        // One frame passes after the teleport before the push of 800 up and 300 back.
        yield return null;
        tumbleweed.GetComponent<Rigidbody>().AddForce(Vector3.up * 800 + Vector3.back * 300);
        GlobalCoroutineContainer.AddThread(Grumble(), this);
    }

    void Update()
    {
        eagleTimer += Time.deltaTime;
        // The first call comes after 20 seconds; after that, each gap is random between 5 and 50
        // seconds.
        if (eagleTimer > eagleThreshhold)
        {
            eagle.Play();
            eagleThreshhold = UnityEngine.Random.Range(5f, 50f);
            eagleTimer = 0f;
        }
        if (!intro)
        {
            // Out of bounds means below y 0, or more than 3.5 from x 0.
            if (tumbleweed.transform.position.y < 0 || Mathf.Abs(tumbleweed.transform.position.x) > 3.5f) //fell off...
            {
                Reset();
            }
            else
            {
                // Score grows with the stage target, not the belt's current speed: 10 seconds at
                // 1.8 adds 18, and a score of 42 shows as "00042".
                scoreFloat += currMaxSpeed * Time.deltaTime;
                score = Mathf.FloorToInt(scoreFloat);
                scoreText.text = score.ToString().PadLeft(5, '0');
            }
        }
        tumblePosLastFrame = tumbleweed.transform.position;
    }

    float scoreFloat;
}
