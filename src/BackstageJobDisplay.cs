/*
 * Fills one backstage job monitor with a randomly picked fake AI and operator, a blank offline
 * screen, or an error screen that shows the real AI tied to the saved job state. The static index
 * lists are shared by every display, so ResetDisplayList must run before a batch of InUse setups.
 * Within a batch, no two displays then show the same fake AI or operator name. SetupDisplay
 * chooses the content and turns on one status light. After an InUse setup, Update keeps advancing
 * a fake elapsed-time clock.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackstageJobDisplay : MonoBehaviour
{
    /// <summary>
    /// Indices already taken in fakeAINames during the current batch; the list is static so that
    /// all displays avoid repeats.
    /// </summary>
    private static List<int> AIDisplayList;
    private static List<int> humanDisplayList;

    /// <summary>
    /// Indexed 0 to 11 by SetupDisplay, so its length must stay 12 to match the Random.Range bound
    /// used there.
    /// </summary>
    private static string[] humanNames = { "Alex", "Jordan", "Casey", "Morgan", "Riley", "Taylor", "Jamie", "Quinn",
        "Robin", "Sasha", "Dana", "Kim" };
    /// <summary>
    /// Nine entries, matching the exclusive bound of Random.Range(0, 9), and indexed in step with
    /// fakeAIModels.
    /// </summary>
    private static string[] fakeAINames = { "Wet Cement", "Fish", "Snail", "Possum", "Toad", "Kite", "Owl",
        "Ralph", "Glove" };
    /// <summary>
    /// Indexed 0 to 3 by the error branch, in step with AIModels.
    /// </summary>
    private static string[] realAINames = { "Butter", "Boat", "Sprinkletooth", "Tumbleweed" };

    /// <summary>
    /// Set only by an InUse setup; while it is false Update returns at once, so offline and error
    /// screens keep their fixed timer text.
    /// </summary>
    private bool useTimer;

    public enum DisplayState { InUse, Error, Offline };

    [SerializeField]
    private GameObject AIDisplayParent;
    [SerializeField]
    private GameObject lightError;
    [SerializeField]
    private GameObject lightOnline;
    [SerializeField]
    private GameObject lightOffline;
    [SerializeField]
    private TextMesh AIName;
    [SerializeField]
    private TextMesh humanName;
    [SerializeField]
    private TextMesh rating;
    [SerializeField]
    private TextMesh timer;

    [SerializeField]
    private GameObject[] fakeAIModels;
    [SerializeField]
    private GameObject[] AIModels;

    private GameObject displayedAI;

    /// <summary>
    /// Seconds since the timer text was last redrawn.
    /// </summary>
    float ticker;
    float minutes;
    float seconds;
    /// <summary>
    /// Fake job duration in seconds, seeded between 30 and 300 and advanced every frame.
    /// </summary>
    float timeElapsed;

    public static void ResetDisplayList()
    {
        AIDisplayList = new List<int>();
        humanDisplayList = new List<int>();
    }

    public void SetupDisplay(DisplayState displayState)
    {
        if (displayState == DisplayState.InUse)
        {
            // Integer Random.Range excludes its upper bound, giving 0 to 8, and the loop retries
            // until an index unused in this batch comes up; the lists start null until
            // ResetDisplayList runs.
            int AIDisplayIndex = Random.Range(0, 9);
            while (AIDisplayList.Contains(AIDisplayIndex))
            {
                AIDisplayIndex = Random.Range(0, 9);
            }
            AIDisplayList.Add(AIDisplayIndex);

            AIName.text = fakeAINames[AIDisplayIndex];
            fakeAIModels[AIDisplayIndex].SetActive(true);
            displayedAI = fakeAIModels[AIDisplayIndex];

            int humanDisplayIndex = Random.Range(0, 12);
            while (humanDisplayList.Contains(humanDisplayIndex))
            {
                humanDisplayIndex = Random.Range(0, 12);
            }
            humanDisplayList.Add(humanDisplayIndex);

            humanName.text = humanNames[humanDisplayIndex];
            // The integer range 4 to 6 excludes 6, so the rating is 4 or 5.
            rating.text = Random.Range(4, 6).ToString();

            lightOnline.SetActive(true);

            useTimer = true;
            // Starts the clock partway through a job; for example, 125.7 seconds shows as 2:05 on
            // the first redraw.
            timeElapsed = Random.Range(30f, 300f);
        }
        else if (displayState == DisplayState.Offline)
        {
            lightOffline.SetActive(true);
            AIName.text = "-";
            humanName.text = "-";
            rating.text = "-";
            timer.text = "-";
        }
        else
        {
            // Maps the saved job state to a shared index into AIModels and realAINames; any state
            // not listed keeps index 0.
            VVR_HUB.JobStates state = PersistentDataManager.GetJobState();
            int index = 0;
            switch (state)
            {
                case VVR_HUB.JobStates.Garden:
                    // The Garden state shows index 0 while the saved hub state is Intro, and index
                    // 2 otherwise.
                    if (PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.Intro)
                    {
                        index = 0;
                    }
                    else
                    {
                        index = 2;
                    }
                    break;
                case VVR_HUB.JobStates.Sunset:
                    index = 1;
                    break;
                case VVR_HUB.JobStates.Tumbleweed1:
                    index = 3;
                    break;
                case VVR_HUB.JobStates.ButterSnack:
                    index = 0;
                    break;
                case VVR_HUB.JobStates.GardenNight:
                    index = 2;
                    break;
                case VVR_HUB.JobStates.Tumbleweed2:
                    index = 3;
                    break;
                case VVR_HUB.JobStates.LOOP:
                    index = 0;
                    break;
            }
            AIModels[index].SetActive(true);
            displayedAI = AIModels[index];
            AIName.text = realAINames[index];
            humanName.text = "Bee";
            rating.text = "ERROR";
            timer.text = "ERROR";
            lightError.SetActive(true);
        }

        // An offline setup never assigns displayedAI, so only InUse and error screens reparent a
        // model under AIDisplayParent.
        if (displayedAI != null)
        {
            displayedAI.transform.parent = AIDisplayParent.transform;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!useTimer)
        {
            return;
        }

        ticker += Time.deltaTime;
        timeElapsed += Time.deltaTime;

        // Redraws about once per second; resetting ticker to 0 drops any overshoot past 1, while
        // timeElapsed keeps the exact time.
        if (ticker >= 1)
        {
            minutes = Mathf.FloorToInt(timeElapsed / 60);
            seconds = Mathf.FloorToInt(timeElapsed % 60);

            // Pads single-digit seconds, so 65 seconds reads 1:05 rather than 1:5.
            if (seconds < 10)
            {
                timer.text = minutes + ":0" + seconds;
            }
            else
            {
                timer.text = minutes + ":" + seconds;
            }

            ticker = 0;
        }
    }
}
