/*
 * Runs a scene in which three chaz characters are sent toward a skull and drop out when their
 * heads fall below a height threshold. Every three seconds, each chaz that is still assigned may
 * be sent to the skull again. Each frame the survivor count picks the outcome: exactly one
 * survivor shows its own headset, none shows the death headset, and otherwise all headsets and the
 * platform stay hidden. The headset root is placed once, the first time an outcome appears.
 */
using UnityEngine;

public class VVR_STAMPER_13 : SceneBehaviorManager {

    // Defining the chaz controllers.
    public ChazController fishChaz;
    public ChazController plantChaz;
    public ChazController beachBallChaz;

    // Defining the headsets.
    public GameObject fishHeadset;
    public GameObject plantHeadset;
    public GameObject beachBallHeadset;
    public GameObject deathHeadset;

    // Defining the headset platform
    public GameObject headsetPlatform;

    // Root of the headset transforms.
    public GameObject headsetRoot;

    /// <summary>
    /// Height on the world y axis below which a chaz head counts as dead; with -10, a head at y =
    /// -10.5 eliminates that chaz.
    /// </summary>
    public float killThreshhold = -10f;

    /// <summary>
    /// During play these flags are only ever cleared; OnFirstTimeSceneActivated is the only place
    /// that sets them back to true.
    /// </summary>
    private bool fishAlive;
    private bool plantAlive;
    private bool beachBallAlive;

    public GameObject skull;

    /// <summary>
    /// Guards the one-time placement of headsetRoot, so later frames do not pull it back in front
    /// of the camera.
    /// </summary>
    private bool headsetSpawned = false;

    /// <summary>
    /// Seconds since the last goal update; it resets to 0 after passing 3.
    /// </summary>
    private float t = 0;


    void Update()
    {

        // No need to check chaz aliveness every frame.
        t += Time.deltaTime;
        if (t > 3)
        {
            t = 0;
            UpdateChazGoals();
        }

        // One chaz lives, and so enact the win state of the cutscene. Enact the win sequence.
        if (checkChazesAlive() == 1)
        {
            if (fishAlive)
            {
                fishHeadset.SetActive(true);
                headsetPlatform.SetActive(true);
                if (!headsetSpawned)
                {
                    // Moves at most 3 units from the camera toward the world point (0, 4, 0); a
                    // camera at (0, 1, 0) is exactly 3 away, so the root lands on (0, 4, 0).
                    headsetRoot.transform.position = Vector3.MoveTowards(Camera.main.transform.position, Vector3.up * 4.0f, 3.0f);
                    headsetSpawned = true;
                }
            }
            else if (plantAlive)
            {
                plantHeadset.SetActive(true);
                headsetPlatform.SetActive(true);
                if (!headsetSpawned)
                {
                    headsetRoot.transform.position = Vector3.MoveTowards(Camera.main.transform.position, Vector3.up * 4.0f, 3.0f);
                    headsetSpawned = true;
                }
            }
            else if(beachBallAlive)
            {
                beachBallHeadset.SetActive(true);
                headsetPlatform.SetActive(true);
                if (!headsetSpawned)
                {
                    headsetRoot.transform.position = Vector3.MoveTowards(Camera.main.transform.position, Vector3.up * 4.0f, 3.0f);
                    headsetSpawned = true;
                }
            }
        }

        // No chaz is alive, and the player has failed to win.
        else if (checkChazesAlive() < 1)
        {
            // Any single-survivor headset shown earlier is hidden here, since that survivor may
            // since have fallen.
            fishHeadset.SetActive(false);
            plantHeadset.SetActive(false);
            beachBallHeadset.SetActive(false);

            deathHeadset.SetActive(true);
            headsetPlatform.SetActive(true);
            if (!headsetSpawned)
            {
                headsetRoot.transform.position = Vector3.MoveTowards(Camera.main.transform.position, Vector3.up * 4.0f, 3.0f);
                headsetSpawned = true;
            }

        }

        // No one won, but the chazes are still alive and the game is being played.
        else
        {
            fishHeadset.SetActive(false);
            plantHeadset.SetActive(false);
            beachBallHeadset.SetActive(false);
            deathHeadset.SetActive(false);
            headsetPlatform.SetActive(false);
        }

    }

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        fishAlive = true;
        beachBallAlive = true;
        plantAlive = true;
        headsetSpawned = false;
        // Sends the first goals right away instead of waiting for the three-second timer.
        UpdateChazGoals();
    }

    public void UpdateChazGoals()
    {

        if (fishChaz != null)
        {
            // Each chaz independently walks to the skull with about a 67 percent chance per
            // update, while a missing chaz is marked dead instead.
            if (UnityEngine.Random.value > 0.33f)
            {
                fishChaz.WalkTo(skull.transform.position);
            }
        }
        else
        {
            fishAlive = false;
        }

        if (plantChaz != null)
        {
            if (UnityEngine.Random.value > 0.33f)
            {
                plantChaz.WalkTo(skull.transform.position);
            }
        }
        else
        {
            plantAlive = false;
        }

        if (beachBallChaz != null)
        {
            if (UnityEngine.Random.value > 0.33f)
            {
                beachBallChaz.WalkTo(skull.transform.position);
            }
        }
        else
        {
            beachBallAlive = false;
        }
    }

    // Returns the number of chazes alive.
    int checkChazesAlive()
    {

        // A cleared flag stays cleared, so a head that climbs back above the threshold does not
        // revive its chaz.
        if (fishChaz.head.transform.position.y < killThreshhold)
        {
            fishAlive = false;
        }

        if (plantChaz.head.transform.position.y < killThreshhold)
        {
            plantAlive = false;
        }

        if (beachBallChaz.head.transform.position.y < killThreshhold)
        {
            beachBallAlive = false;
        }

        // Counts the flags after they are updated, giving a value from 0 to 3.
        int result = 0;

        if (fishAlive)
        {
            result++;
        }

        if (plantAlive)
        {
            result++;
        }

        if (beachBallAlive)
        {
            result++;
        }

        return result;

    }
}
