using Edelweiss.Coroutine;
using UnityEngine;
using System.Collections;

// Holds all of the logic for the infinite tumball scene
public class InfiniteTumballSceneBehavior : SceneBehaviorManager
{
    /// <summary>
    /// Round and overtime lengths are in seconds: 180 and 60.
    /// </summary>
    private const float roundDuration = 3 * 60f; // it's a 3-minute round!
    private const float overtimeDuration = 1 * 60f; // sudden-death tie breaker is a minute long!
    private const int pointsToWin = 3; // how many points to win the round

	// target for the copy of the original reset
	[SerializeField] public GameObject resetObjectTemplate;
	private Headset returnHeadset;
    private GameObject cachedResetCopy;
    private GameObject oldCachedReset;

    // gates and tumbleweed for the tumbleweed football mode
    public TumballGate[] Gates;
    public Collider PlayerTumbleweed;
    public Collider OpponentTumbleweed;
    public float GateTriangleSideLength;
    public float GateScale;

    // screen for showing the score and other messages
    public TextMesh MessageTextMesh;
    public TextMesh ScoreTextMesh;

    // player and opponents scores
    private int playerScore;
    private int opponentScore;
    private float roundTimer; // the current time for the current round
    private bool isOvertime;

    // last gate the player and opponent tumbleweeds went through (to prevent points from being stolen,
    // or double-dipped (very easy to happen with the rigidbody trigger)
    [HideInInspector] public TumballGate lastPlayerGate;
    [HideInInspector] public TumballGate lastOpponentGate;

    private bool timeLimitOn; // whether the round has a time limit currently counting down

    // stuff for the leaf blower lighting
    public Light LeafBlowerLight; // light on the leaf blower
    public ObjectLeafBlower LeafBlower; // leaf blower
    public ElevatorEnvironments ScoreEnvironment; // environment blending structure
    public AnimationCurve GateAnimationCurve; // curve to follow when moving gates in and out of the scene to play/end rounds
    public float GateAnimationDuration; // time it takes for the gate rising/lowering animation to play out
    public float BlowbackThreshold; // the distance at which a tumball blows back into the center

    // states
    public bool gameOn; // whether the game is in play
    private bool showingMessage;
    private float messageTimer; // how long to show the current message for
    private float messageDuration; // how long to show the current message for
    private bool blowingPlayerBack; // whether the player tumbleweed is in the process of being blown back
    private bool blowingOpponentBack; // whether the opponent tumbleweed is in the process of being blown back

    // timing for shrinking away a redundant headset
    [SerializeField] private float destroyHeadsetDelay = 0.75f;
    [SerializeField] private float destroyHeadsetTime = 0.75f;

    /// <summary>
    /// - Checks if instance of the headset is null, and iff it is null, set the last removed headset to this instance.
    /// - Checks if instance has been removed, and iff it is removed, destroy (delete) it.
    /// - Finally, set a cache reset in order for the patron to reset back to the scene rotation.
    /// </summary>
    protected override void OnSceneActivated()
    {
		base.OnSceneActivated();
        EagerScenes.instance.LoadScenesUnderneathCurrentScene(new string[] { "VVR_UNDERHUB_07_INFINITETUMBALL" }, true);

        if (EagerScenes.instance.lastHeadsetRemoved != null)
        {
            // Keeps the first headset that still works; any later one is shrunk and destroyed
            // instead.
            if (returnHeadset == null || !returnHeadset.enabled)
            {
                returnHeadset = EagerScenes.instance.lastHeadsetRemoved;
            }
            else
            {
                GlobalCoroutineContainer.AddThread(destroyRedundantHeadsetSequence(EagerScenes.instance.lastHeadsetRemoved), this);
            } 
        }

        // Always keeps one hidden spare of the reset object: each activation shows the spare,
        // destroys the previous live one and clones a new spare from it.
        if (cachedResetCopy == null) {
            cachedResetCopy = Instantiate(resetObjectTemplate);
            cachedResetCopy.transform.parent = resetObjectTemplate.transform.parent;
            cachedResetCopy.SetActive(false);
            // On the first pass the template itself counts as the live copy, so the next
            // activation destroys the template.
            oldCachedReset = resetObjectTemplate;
        } else {
            if (oldCachedReset != null) {
                Destroy(oldCachedReset);
            }

            cachedResetCopy.SetActive(true);
            oldCachedReset = cachedResetCopy;
            cachedResetCopy = Instantiate(oldCachedReset);
            cachedResetCopy.SetActive(false);
            cachedResetCopy.transform.parent = oldCachedReset.transform.parent;
        }

        // Gates must be placed before ResetGame, which updates their indicator lights.
        SetUpGates();
        ResetGame();

        // dim the forest
        ScoreEnvironment.MatchEnvironment(0.1f, 3, true);

        MessageTextMesh.text = string.Empty;
        ScoreTextMesh.text = string.Empty;
    }

    // position the gates in a circle
    private void SetUpGates()
    {
        // since i'm placing the gates in the corners of a regular polygon, i need to compute the radius
        // of the polygon's circumcircle using tumCircRad = r/sqrt(3) for a triangle
        // given the length of the side triangle, r = (N*sidelen)/2pi for a polygon
        float gateCircRad = GateTriangleSideLength / Mathf.Sqrt(3f);
        for (int i = 0; i < Gates.Length; ++i)
        {
            // find the angle portion around the unit circle this gate should be in
            float gateRadValue = (float)i / (float)Gates.Length;
            gateRadValue *= Mathf.PI * 2f;
            // The 30 degree offset with three gates puts them at 30, 150 and 270 degrees.
            gateRadValue += Mathf.PI / 6f; // +30 degrees

            // reposition the gate to be on the circle
            TumballGate gate = Gates[i];
            gate.gameObject.SetActive(true);

            // position it around the circle
            gate.transform.localPosition = new Vector3(Mathf.Cos(gateRadValue) * gateCircRad, -2.5f, Mathf.Sin(gateRadValue) * gateCircRad);
            
            // set it to point at the patron
            Vector3 toFace = gate.transform.localPosition;
            // Flattened so the gates only turn about the vertical axis, even though they start 2.5
            // below.
            toFace.y = 0f;
            gate.transform.localRotation = Quaternion.LookRotation(toFace, Vector3.up);

            // scale ups
            gate.transform.localScale = Vector3.one * GateScale;

            // link the gate back to this scene
            gate.scene = this;
        }
    }

    // Set all of the fields to their initial values
    private void ResetGame()
    {
        playerScore = 0;
        opponentScore = 0;
        roundTimer = 0f;
        isOvertime = false;
        lastPlayerGate = null;
        lastOpponentGate = null;

        // reset all the lights
        foreach (TumballGate gate in Gates)
        {
            gate.UpdateIndicatorLights(false, false);
        }

        blowingPlayerBack = false;
        blowingOpponentBack = false;
    }

    private void StartNewRound()
    {
        gameOn = true;
        timeLimitOn = true;
        // ResetGame clears blowback flags but does not stop blowback coroutines already running.
        ResetGame();

        InitializeTumbleweedPositions();

        // tell everyone the game's afoot
        ShowMessage("ROUND\nBEGINS!", 5f);
        UpdateScoreText();

        // brighten the forest
        ScoreEnvironment.MatchEnvironment(0.5f, 0, true);

        // fire up the gates!!
        GlobalCoroutineContainer.AddThread(startRoundGateAnim(), this);
    }

    // initialize the tumbleweeds out of the way
    private void InitializeTumbleweedPositions()
    {
        // set the player tumbleweed above the player;s head
        PlayerTumbleweed.transform.position = UnityEngine.Camera.main.transform.position + Vector3.up * 10f + UnityEngine.Camera.main.transform.forward * 3f;

        // set the oppeonent tumbleweed randomly within the circle
        float randomAngle = Random.Range(0f, Mathf.PI * 2f);
        // Dropped between a quarter and three quarters of the blowback radius, so it starts inside
        // the playing circle.
        float randomRadius = Random.Range(0.25f, 0.75f) * BlowbackThreshold;
        OpponentTumbleweed.transform.position = new Vector3(Mathf.Cos(randomAngle) * randomRadius, 10f, Mathf.Sin(randomAngle) * randomRadius);
    }

    // set up the timer for overtime!
    private void StartOverTime()
    {
        roundTimer = 0f;
        isOvertime = true;
    }

    private void ShowMessage(string message, float duration)
    {
        messageTimer = 0f;
        messageDuration = duration;
        showingMessage = true;
        MessageTextMesh.text = message;
    }

    // self-explanatory
    private void UpdateScoreText()
    {
        ScoreTextMesh.text = playerScore + " - " + opponentScore;
    }

    // Updates lots of crap.
    private void Update()
    {
        // wait for the leaf blower to launch the game
        if (!gameOn)
        {
            // start a new round if the leaf blowers being used
            if(LeafBlower.isGrabbed)
            {
                StartNewRound();
            }
            return;
        }

        // bail the round if the guy swipes - hey, entertainment is entertainment
        // also tell the environment to go back to how it was before the game started
        if (EagerTouch.swipeLeftDetected || EagerTouch.swipeRightDetected)
        {
            OnRoundCompleted();
            ScoreEnvironment.MatchEnvironment(2f, 3, true);
            Manipulator.instance.SwitchTools(Manipulator.manipulatorMode.vacuum);
            return;
        }

        // blow the tumbleweeds back if they get far enough from the center, if necessary
        if (!blowingPlayerBack)
        {
            // Distance is measured from the world origin, including height, so a tumbleweed
            // dropped from above can trigger blowback.
            if (PlayerTumbleweed.transform.position.magnitude > BlowbackThreshold)
            {
                GlobalCoroutineContainer.AddThread(applyBlowbackForce(PlayerTumbleweed), this);
            }
        }

        if (!blowingOpponentBack)
        {
            if (OpponentTumbleweed.transform.position.magnitude > BlowbackThreshold)
            {
                GlobalCoroutineContainer.AddThread(applyBlowbackForce(OpponentTumbleweed), this);
            }
        }

        // change the messages accordingly
        if (showingMessage)
        {
            messageTimer += Time.deltaTime;
            if (messageTimer >= messageDuration)
            {
                MessageTextMesh.text = string.Empty;
                showingMessage = false;
            }
        }

        // if there's no time limit, the game must end through a point limit
        if (!timeLimitOn)
        {
            return;
        }

        // increment the round timer
        roundTimer += Time.deltaTime;

        // end the game if it's time; if the game ends in a tie, give one minute of sudden death
        if (!isOvertime && roundTimer >= roundDuration)
        {
            // A tie at time-up grants overtime instead of ending the round.
            if (playerScore == opponentScore)
            {
                StartOverTime();
            }
            else
            {
                OnRoundCompleted();
            }
            return;
        }

        // end the sudden death when it's time
        if (isOvertime && roundTimer >= overtimeDuration)
        {
            OnRoundCompleted();
            return;
        }
    }

    // scoring logic, called when a tumbleweed enters a gate
    public void OnGateEntered(TumballGate gate, bool playerTumball)
    {
        // check if the tumbleweed isn't the same one as last time (i.e. just bounced into it)
        TumballGate lastGate = playerTumball ? lastPlayerGate : lastOpponentGate;
        // True when the gate is different from the last one, despite the name.
        bool isSameGate = lastGate != gate;

        if (isSameGate)
        {
            // Environment index 1 marks a player score and 2 an opponent score; 0 is the playing
            // base and 3 the dimmed forest.
            int toEnvironment = -1;
            // hand out points!
            if (playerTumball)
            {
                lastPlayerGate = gate;
                ++playerScore;
                ShowMessage("PLAYER\nSCORES!", 5f);
                toEnvironment = 1;
            }
            else
            {
                lastOpponentGate = gate;
                ++opponentScore;
                ShowMessage("OPPONENT\nSCORES!", 5f);
                toEnvironment = 2;
            }

            // Knock out the other side's recent gate and score the new gate.
            for (int i = 0; i < Gates.Length; ++i)
            {
                Gates[i].UpdateIndicatorLights(Gates[i] == lastPlayerGate, Gates[i] == lastOpponentGate);
            }

            UpdateScoreText();

            // if you happen to win - whether it's sudden death or a win by points - end the round!
            if (isOvertime || playerScore == pointsToWin || opponentScore == pointsToWin)
            {
                OnRoundCompleted();
            }

            // Started after OnRoundCompleted, so on a winning goal the sequence sees gameOn false
            // and dims the forest.
            GlobalCoroutineContainer.AddThread(scoreEnvironmentSequence(toEnvironment),this);
        }
    }

    // when the round is won!
    private void OnRoundCompleted()
    {
        if (playerScore > opponentScore)
        {
            ShowMessage("PLAYER\nWINS!", 5f);
        }
        else if (playerScore == opponentScore)
        {
            ShowMessage("DRAW", 5f);
        }
        else
        {
            ShowMessage("OPPONENT\nWINS!", 5f);
        }

        // drop the leaf blower if it's grabbed
        Manipulator.instance.Drop(true);

        // move the leaf blower lights to the leaf blower
        LeafBlowerLight.transform.position = new Vector3(LeafBlower.transform.position.x, LeafBlowerLight.transform.position.y, LeafBlower.transform.position.z);

        // end the game!
        gameOn = false;

        // end the gates!
        GlobalCoroutineContainer.AddThread(endRoundGateAnim(), this);
    }

    // Destroys headset over time A[destroyHeadsetTime, destroyHeadsetDelay].
    IEnumerator destroyRedundantHeadsetSequence(Headset targetHeadset)
    {
        float timer = 0;
        Vector3 originalScale = targetHeadset.transform.localScale;

        // Waits destroyHeadsetDelay seconds, then shrinks over destroyHeadsetTime; with the 0.75
        // defaults it is gone after about 1.5s.
        while (timer < destroyHeadsetDelay)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        while (timer < destroyHeadsetTime)
        {
            timer += Time.deltaTime;
            float t = timer / destroyHeadsetTime;

            // t can run slightly past 1 on the last frame; Vector3.Lerp clamps it, so the scale
            // ends at zero.
            targetHeadset.transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, t);
            yield return null;
        }
        
        Destroy(targetHeadset.gameObject);
    }

    // wiggles the score environment when stuff happens
    private IEnumerator scoreEnvironmentSequence(int toEnvironmentIndex)
    {
        // manipulate the environment, and return back
        ScoreEnvironment.MatchEnvironment(0.35f, toEnvironmentIndex, false);
        // This is the scaled wait, while other waits here use SafeWaitForSeconds.
        yield return new WaitForSeconds(0.35f);

        // if still playing, go back to the base environment
        if (gameOn)
        {
            ScoreEnvironment.MatchEnvironment(2f, 0, false);
        }
        else
        {
            // dim the forest
            ScoreEnvironment.MatchEnvironment(2f, 3, true);
        }
    }

    // blows back a tumble weed over a specified duration
    // follows A[2s, 6f]
    private IEnumerator applyBlowbackForce(Collider c)
    {
        // set the flags accordingly
        if (c == PlayerTumbleweed)
        {
            blowingPlayerBack = true;
        }
        else
        {
            blowingOpponentBack = true;
        }

        // apply force for 2 second
        float timer = 0f;
        float blowTime = 2f;
        float blowForce = 6f;

        // get the direction to blow towards
        Vector3 toCenter = -c.transform.position;
        // Flattened so the push is only horizontal, toward the centre axis.
        toCenter.y = 0f;
        toCenter = toCenter.normalized;

        while (timer < blowTime)
        {
            timer += Time.deltaTime;
            // A continuous force of 6 is applied every frame for 2 seconds, so the total impulse
            // depends on frame rate.
            c.attachedRigidbody.AddForce(toCenter * blowForce);
            yield return null;
        }

        // unset the flags accordingly
        if (c == PlayerTumbleweed)
        {
            blowingPlayerBack = false;
        }
        else
        {
            blowingOpponentBack = false;
        }
    }

    private IEnumerator startRoundGateAnim()
    {
        float timer = 0f;

        while (timer < GateAnimationDuration)
        {
            timer += Time.deltaTime;

            // copy the pasta
            float yTarget = GateAnimationCurve.Evaluate(Mathf.Clamp01(timer / GateAnimationDuration));
            for(int i = 0; i < Gates.Length; ++i)
            {
                Gates[i].transform.position = new Vector3(Gates[i].transform.position.x, yTarget, Gates[i].transform.position.z);
            }
            yield return null;
        }
    }

    private IEnumerator endRoundGateAnim()
    {
        float timer = 0f;

        while (timer < GateAnimationDuration)
        {
            timer += Time.deltaTime;

            // copy the pasta
            float yTarget = GateAnimationCurve.Evaluate(1f - Mathf.Clamp01(timer / GateAnimationDuration));
            for (int i = 0; i < Gates.Length; ++i)
            {
                Gates[i].transform.position = new Vector3(Gates[i].transform.position.x, yTarget, Gates[i].transform.position.z);
            }
            yield return null;
        }
    }
}
