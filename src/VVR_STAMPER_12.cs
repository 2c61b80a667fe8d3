/*
 * Runs an encounter with two chaz that walk toward the main camera and periodically present boids.
 * Update disables a chaz's parent once it falls below chazKillY, keeps re-aiming each chaz that
 * may not yet spawn, and ticks a shared spawn timer. The SetChaz...CanSpawn methods, called from
 * elsewhere, permit spawning, send that chaz to its root positioner and release any queued spawn.
 * The start loop plays on activation and stops on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class VVR_STAMPER_12 : SceneBehaviorManager{
    [Header("Chaz Reference")]
    public ChazController chazOne;
    public ChazController chazTwo;
    private bool chazOneCanSpawn = false;
    private bool chazTwoCanSpawn = false;
    /// <summary>
    /// These start true, so the first time a chaz is allowed to spawn it presents a boid at once.
    /// </summary>
    private bool chazOneQueueSpawn = true;
    private bool chazTwoQueueSpawn = true;



    [Header("Audio")]
    public AudioLoop startLoop;

    [Header("Timings")]
    public float spawnBoidTime = 9;
    private float spawnBoidCountdown = 9;

    public float chazKillY = -100;

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        chazOne.WalkTo(Camera.main.transform.position);
        chazTwo.WalkTo(Camera.main.transform.position);
        spawnBoidCountdown = spawnBoidTime;
    }

    private void Update()
    {
        if(chazOne.gameObject.activeSelf)
        {
            if(chazOne.transform.position.y < chazKillY)
            {
                chazOne.transform.parent.gameObject.SetActive(false);
            }
        }
        if (chazTwo.gameObject.activeSelf)
        {
            if (chazTwo.transform.position.y < chazKillY)
            {
                chazTwo.transform.parent.gameObject.SetActive(false);
            }
        }
        UpdateChazMovement();
        UpdateChazSpawns();
    }

    void UpdateChazMovement()
    {
        // Random.value above 0.6 gives about a 40% chance per frame of re-targeting the camera's
        // current position.
        if (chazOne.gameObject.activeSelf && !chazOneCanSpawn && Random.value > 0.6f)
        {
            chazOne.WalkTo(Camera.main.transform.position);
        }
        if (chazTwo.gameObject.activeSelf && !chazTwoCanSpawn && Random.value > 0.6f)
        {
            chazTwo.WalkTo(Camera.main.transform.position);
        }
    }

    void UpdateChazSpawns()
    {
        // On expiry, the countdown resets to spawnBoidTime rather than carrying over; with 9, it
        // fires about every 9 seconds.
        spawnBoidCountdown -= Time.deltaTime;
        if (spawnBoidCountdown <= 0)
        {
            spawnBoidCountdown = spawnBoidTime;
            // Each chaz has about a 60% chance per expiry; if it isn't allowed yet, the spawn is
            // queued for SetChazOneCanSpawn or SetChazTwoCanSpawn.
            if (chazOne.gameObject.activeSelf && Random.value < 0.6f)
            {
                if (chazOneCanSpawn)
                {
                    chazOne.PresentBoid();
                }
                else
                {
                    chazOneQueueSpawn = true;
                }
            }
            if (chazTwo.gameObject.activeSelf && Random.value < 0.6f)
            {
                if (chazTwoCanSpawn)
                {
                    chazTwo.PresentBoid();
                }
                else
                {
                    chazTwoQueueSpawn = true;
                }
            }
        }
    }

    public void SetChazOneCanSpawn(bool newSet)
    {
        chazOneCanSpawn = newSet;
        if (chazOneCanSpawn)
        {
            chazOne.WalkTo(chazOne.rootPositioner.transform.position);
            if (chazOneQueueSpawn)
            {
                chazOne.PresentBoid();
                chazOneQueueSpawn = false;
            }
        }
    }

    public void SetChazTwoCanSpawn(bool newSet)
    {
        chazTwoCanSpawn = newSet;
        if (chazTwoCanSpawn)
        {
            chazTwo.WalkTo(chazTwo.rootPositioner.transform.position);
            if (chazTwoQueueSpawn)
            {
                chazTwo.PresentBoid();
                chazTwoQueueSpawn = false;
            }
        }
    }

    protected override void OnSceneActivated()
    {
        if (startLoop != null)
        {
            startLoop.Play();
        }
    }

    private void OnDisable()
    {
        if (startLoop != null)
        {
            startLoop.Stop();
        }
    }
}
