/*
 * Runs the tutorial as one long coroutine that takes the player through the stages in order:
 * intro, grabbing and nourishing an object, teleporting, trying demo headsets, and graduation.
 * Chaz narrates each step through chazDialogueSource. The first activation of the scene reads the
 * saved stage, subscribes reactToSceneActivation to scene changes, hides the tutorial props, and
 * only then starts tutorialSequence. Each stage is an if-block that ends by calling
 * AdvanceAndSaveTutorialState, so the next block runs in the same pass and a resumed session skips
 * stages already done. Trips into the demo and kitchen scenes are reported by the scene-change
 * handler through returnedFrom flags that the coroutine polls every frame, and the handler also
 * starts the follow-up coroutines that chase the kitchen headset.
 */
using UnityEngine;
using Edelweiss.Coroutine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Overrides the two activation hooks of SceneBehaviorManager; the stage flow itself lives in the
/// tutorialSequence coroutine held in tutorialThread, with the flags below shared between it and
/// the scene-change handler.
/// </summary>
public class TutorialLevelSequence : SceneBehaviorManager
{
    /// <summary>
    /// Declaration order matters: tutorialSequence compares states with &lt;, so Intro, Grab, Move
    /// and Headset count as earlier than Graduation, and Finished comes last. A new stage must be
    /// inserted where it plays, or resumed saves will pick the wrong if-block.
    /// </summary>
    public enum TutorialStates { Intro, Grab, Move, Headset, Graduation, Finished };
    public enum AestheticObjects { Plant, Shoe, Fish };

    /// <summary>
    /// Any inspector value is replaced by the saved state in OnFirstTimeSceneActivated before the
    /// sequence starts; afterwards AdvanceAndSaveTutorialState keeps this field and the saved copy
    /// in step.
    /// </summary>
    [SerializeField] TutorialStates tutorialState;
    /// <summary>
    /// Supplies the dialogue clips and the tuning values the stages read: pour hurry-up and target
    /// completion times, lava contraction time and headset hurry-up delay.
    /// </summary>
    [SerializeField] LoginSequenceScriptableObject tweakables;

    [Header("Lava Sequence")]
    public bool demoPause;
    [Header("Lava Sequence")]
    public bool lavaAltVersion;

    [SerializeField,Header("References:")] VVRDialogueSource chazDialogueSource;
    
    /// <summary>
    /// buttonPress is swapped onto a controller renderer to mark the part the player should use
    /// now; buttonUp puts it back once that step is over.
    /// </summary>
    [SerializeField] Material buttonPress;
    [SerializeField] Material buttonUp;
    [SerializeField] Renderer controllerApp;
    [SerializeField] Renderer controllerTouch;
    [SerializeField] Renderer controllerTouchPos;
    /// <summary>
    /// The controller model is switched on for the grab, pour, move and headset steps and taken
    /// away again through its SpawnScale component rather than SetActive.
    /// </summary>
    [SerializeField] GameObject controller;
    [SerializeField] GameObject glowArrow;

    // For throwback tutorial step
    [SerializeField] Transform cursorEyeTracker;

    [SerializeField] GvrAudioSource successSound;

    //Intro Sequence Specific
    [SerializeField,Header("Intro Sequence References:")] GameObject activitudeUIMesh;
    [SerializeField] GameObject[] humansHelpingAIDrawings;
    [SerializeField] GameObject employeeNumber;
    [SerializeField] GameObject chazNametag;
    [SerializeField] GameObject finePrint;
    [SerializeField] GameObject boids;
    /// <summary>
    /// Switched to construct mode three seconds into the first intro line.
    /// </summary>
    [SerializeField] ObjectBoid eaterBoid;
    [SerializeField] AudioLoop employeeNumberTick;

    //Grab Sequence Specific
    [SerializeField,Header("Grab Sequence References:")] ChazController chazControl;
    [SerializeField] ObjectBase chazObj;
    [SerializeField] GameObject nervousEyeShaker;
    [SerializeField] ObjectBase shoeObj;
    [SerializeField] ObjectBase fishObj;
    [SerializeField] ObjectBase plantObj;
    [SerializeField] GameObject plantDiagram;
    [SerializeField] GameObject fishDiagram;
    [SerializeField] GameObject[] grabTutorialPedestals;
    [SerializeField] GameObject grabTutorialCoffeeTableStuff;
    [SerializeField] GameObject fishFoodObj;
    [SerializeField] GameObject wateringCanObj;
    [SerializeField] GameObject grabTutorialFishWaterPedestal;
    /// <summary>
    /// Given the chosen object's colliders, it reports when the player has set that object on the
    /// coffee table.
    /// </summary>
    [SerializeField] TutorialCoffeeTableSensor coffeeTableSensor;
    /// <summary>
    /// Inactive until the coffee-table step; their objectHasRespawned flags make Chaz scold the
    /// player while the object is not yet on the table.
    /// </summary>
    [SerializeField] ObjectRespawningDome[] objectCatchers;
    /// <summary>
    /// Set from whichever of plant, shoe or fish the player grabs first, then saved through
    /// PersistentDataManager.
    /// </summary>
    AestheticObjects aestheticChoice;
    /// <summary>
    /// Filled in setUpTutorialObjects as shoe, fish, plant and then every pedestal, so one
    /// setGameObjectsEnabled call toggles the whole grab set.
    /// </summary>
    GameObject[] grabTutorialObjects; 
    /// <summary>
    /// Fish food, watering can and their shared pedestal, hidden together when the pour step ends.
    /// </summary>
    GameObject[] pourTutorialObjects;

    //Move Sequence Specific
    [SerializeField,Header("Move Sequence References:")] GameObject teleportTarget;
    [SerializeField] SphereCollider lavaSafetyPlatform;
    [SerializeField] SphereCollider lavaPool;
    [SerializeField] GvrAudioSource lavaBurnSFX;
    /// <summary>
    /// Pool and safety platform, always toggled as a pair.
    /// </summary>
    GameObject[] lavaObjects;

    //Alternate tutorial timers
    private float nourishSelectionTimer = 0f;
    /// <summary>
    /// Raised during the lava countdown as soon as the player's position differs from where it
    /// began; cleared again after Chaz reacts.
    /// </summary>
    private bool newTeleport = false;
    
    //Headset Sequence Specific
    [SerializeField,Header("Headset Sequence References:")] List<GameObject> headsets;
    [SerializeField] GameObject headsetBox;
    /// <summary>
    /// Appears after the second demo, takes over the pose and motion of the last removed headset
    /// after the radio demo, and is then lasered by Chaz.
    /// </summary>
    [SerializeField] Headset headsetHacked;
    [SerializeField] AudioLoop headsetHackedSound;

    private int demoSceneVisitCount = 0;
    /// <summary>
    /// An activation of this scene counts as a return; reactToSceneActivation compares the scene
    /// that was left against the names below.
    /// </summary>
    string tutorialSceneName = "VVR_LVL_LOGIN";
    /// <summary>
    /// The four demo scenes are visited in this order; headsets are retargeted from one to the
    /// next, and each name maps to one returnedFrom flag.
    /// </summary>
    string demoScene1 = "VVR_LVL_TURBINE";
    string demoScene2 = "VVR_LVL_UNDERWATER"; //kelp
    string demoScene3 = "VVR_LVL_GARDEN_VIGNETTE";
    string demoScene4 = "VVR_LVL_RADIO";


    //Graduation Sequence Specific
    [SerializeField,Header("Graduation Sequence References:")] GameObject toKitchenHeadset;
    [SerializeField] GameObject confettiParticles;
    [SerializeField] GameObject gradGifts;
    /// <summary>
    /// Five units along world forward from the camera, not along the camera's facing; for example,
    /// a camera at (0, 1.6, 0) gives (0, 1.6, 5).
    /// </summary>
    Vector3 getNearPlayer => Camera.main.transform.position + Vector3.forward*5;


    /// <summary>
    /// The main tutorial coroutine, started once on the first activation of the scene.
    /// </summary>
    SafeCoroutine tutorialThread;
    /// <summary>
    /// Holds either the retrieve loop or the headsetAttack run started by the kitchen-return
    /// handler; the first is stopped before the second replaces it.
    /// </summary>
    SafeCoroutine retrieveCoroutine;

    /// <summary>
    /// Set only by reactToSceneActivation and never cleared; tutorialSequence waits on them frame
    /// by frame.
    /// </summary>
    bool returnedFromDemo1 = false;
    bool returnedFromDemo2 = false;
    bool returnedFromDemo3 = false;
    bool returnedFromDemo4 = false;
    bool returnedFromKitchen = false;

    /// <summary>
    /// False until the first return from the kitchen scene; a second return takes the headsetAttack
    /// branch instead.
    /// </summary>
    bool userExitedButter = false;


    //Chaz blocking!
    [SerializeField, Header("Chaz Blocking")]
    Transform RightDown;
    /// <summary>
    /// Walk targets for Chaz: LeftDown during the intro and the object reaction, RightDown while
    /// the employee number shows, CenterDown for the first grab, and CenterUp for both Move
    /// variants.
    /// </summary>
    [SerializeField]
    Transform CenterUp;
    [SerializeField]
    Transform CenterDown;
    [SerializeField]
    Transform LeftDown;

    /// <summary>
    /// Pushed on every activation of this scene and registered as the scene's default material
    /// properties.
    /// </summary>
    [Space]
    public MaterialUpdateController lightProperties;

    /// <summary>
    /// Order matters here. The saved state must be read before the thread starts, because the first
    /// if-block is chosen from it. The handler is subscribed before the thread starts, so no scene
    /// return is missed. The props are hidden before any stage enables its own.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        //Since we chanced scenes to what we're in, we need to recheck our tutorial state 
        //and make sure the UI knows we're a new level.
        tutorialState = PersistentDataManager.GetSavedTutorialState();
        EagerScenes.instance.OnSceneActivated += reactToSceneActivation;
        setUpTutorialObjects();
        tutorialThread = GlobalCoroutineContainer.AddThread(tutorialSequence(), this);
    }

    /// <summary>
    /// Runs on each activation, not just the first: it reapplies the lighting materials and stores
    /// them on this object's EagerScene as its defaults.
    /// </summary>
    protected override void OnSceneActivated()
    {
        lightProperties.PushMaterials();
        GetComponent<EagerScene>().defaultMaterialProperties = lightProperties;
    }

    /// <summary>
    /// Builds the grab, pour and lava arrays and then hides every prop a later stage shows. It must
    /// run before tutorialSequence, which toggles those arrays.
    /// </summary>
    void setUpTutorialObjects()
    {
        //Make list of tutorial objects
        List<GameObject> grabsTemp = new List<GameObject> { shoeObj.gameObject, fishObj.gameObject, plantObj.gameObject };
        // Pedestals go after the three objects, so hiding the array also removes their stands.
        foreach (GameObject pedestal in grabTutorialPedestals)
        {
            grabsTemp.Add(pedestal);
        }
        grabTutorialObjects = grabsTemp.ToArray();
        pourTutorialObjects = new[] { fishFoodObj, wateringCanObj,grabTutorialFishWaterPedestal};
        lavaObjects = new[] { lavaPool.gameObject, lavaSafetyPlatform.gameObject };
        // Catchers stay off until the coffee-table step turns them on.
        foreach(ObjectRespawningDome catcher in objectCatchers)
        {
            catcher.gameObject.SetActive(false);
        }
        activitudeUIMesh.SetActive(false);
        boids.SetActive(false);
        grabTutorialCoffeeTableStuff.SetActive(false);
        toKitchenHeadset.SetActive(false);
        gradGifts.SetActive(false);
        confettiParticles.SetActive(false);
        setGameObjectsEnabled(ref humansHelpingAIDrawings, false);
        employeeNumber.SetActive(false);
        finePrint.SetActive(false);
        setGameObjectsEnabled(ref grabTutorialObjects, false);
        setGameObjectsEnabled(ref pourTutorialObjects, false);
        setGameObjectsEnabled(ref lavaObjects, false);
        controller.SetActive(false);
        headsetBox.SetActive(false);
        glowArrow.SetActive(false);
        chazNametag.SetActive(false);
    }

    /// <summary>
    /// Each stage block runs only if tutorialState matches and ends by advancing the state, so a
    /// fresh start plays every stage in one pass, while a resume from a saved stage skips the
    /// earlier ones. The sequence waits on dialogue with isPlaying loops and on scene returns with
    /// the returnedFrom flags.
    /// </summary>
    IEnumerator tutorialSequence()
    {
        // Queues the four demo scenes and two others only when Graduation is still ahead; the
        // Headset stage destroys the same six once the player is done with them.
        if(tutorialState < TutorialStates.Graduation)
        {
            EagerScenes.instance.LoadQueue(demoScene1);
            EagerScenes.instance.LoadQueue(demoScene2);
            EagerScenes.instance.LoadQueue(demoScene3);
            EagerScenes.instance.LoadQueue(demoScene4);
            EagerScenes.instance.LoadQueue("VVR_LVL_PHONEBOOTH");
            EagerScenes.instance.LoadQueue("VVR_LVL_RADIOBAIT");
        }

        Debug.Log("Start of the coroutine");
        // Stop coroutine until ready to proceed
        if(demoPause)
        {
            // Debug activation is switched on only in demo-pause mode.
            PersistentDataManager.OverwriteCanActivateDebug(true);
        }
        // Polls the controller each frame; a held click or a fresh click ends the pause.
        while(demoPause)
        {
            if (GvrController.ClickButton || GvrController.ClickButtonDown)
                demoPause = false;
            yield return null;
        }

        // Teleporting stays off through Intro and Grab; the Move stage enables it, and it is
        // enabled again before the Headset stage even when Move was skipped on resume.
        Teleporter.SetTeleportEnabled(false);

        // Non-admin players cannot take the headset off until the Headset stage, or until the
        // re-enable before the Graduation stage when that stage is skipped on resume.
        if (!PersistentDataManager.GetHasAdmin())
        {
            HeadsetRemovalUIManager.instance.canRemove =false;
        }

        if (tutorialState == TutorialStates.Intro)
        {
            // Records this scene as the last loaded one at the start of a fresh tutorial.
            PersistentDataManager.OverwriteLastLoadedScene(tutorialSceneName);

            // Intro space station feel stuff
            activitudeUIMesh.SetActive(true);
            boids.SetActive(true);
            // Chaz walks for three seconds before locking eyes with the camera.
            chazControl.WalkTo(LeftDown.position);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);

            // Chaz introduces player to activitude, space station, /walks over
            chazDialogueSource.PlayClip(tweakables.dialogue.iSequenceIntro);
            // The boid change is timed three seconds into the intro line; the loop after it then
            // waits out the rest of the clip.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);
            eaterBoid.SetBehaviorMode(ObjectBoid.behaviorMode.construct);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            chazDialogueSource.PlayClip(tweakables.dialogue.iHereAtActivitude);
            // Nine seconds into this line Chaz walks to RightDown while still speaking.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(9, this);
            chazControl.WalkTo(RightDown.position);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            // Gets player's employee number, removes eater boid font music/high activity mapping
            activitudeUIMesh.SetActive(false);
            boids.SetActive(false);
            chazDialogueSource.PlayClip(tweakables.dialogue.iEmployeeNumber);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
            // Chaz looks at the number for 2.5 seconds as it appears.
            chazControl.EyeLookAt(employeeNumber.transform, 2.5f, ChazController.eyeColor.Default, false);
            employeeNumber.SetActive(true);
            var employeeNumberText = employeeNumber.GetComponent<TextMesh>();
            // Target of the count-up below; the text is padded to eight digits inside a fixed
            // prefix and suffix.
            var employeeNumberVal = 73472303;
            var tickCount = 0;
            employeeNumberTick.Play();

            var tickWait = new WaitForSeconds(.025f);
            // Counts up in steps of 774382, one step per 0.025 seconds. The shown values run 0,
            // 774382, … up to 72791908 (the 95th value); the next step, 73566290, passes the
            // target and ends the loop, so the target itself is never displayed and the count
            // lasts about 2.4 seconds. Example text: "0-HN-00774382-R1".
            while (tickCount < employeeNumberVal)
            {
                employeeNumberText.text = "0-HN-" + tickCount.ToString("00000000") + "-R1";
                tickCount += 774382;
                yield return tickWait;
            }
            // The tick sound stops as soon as counting ends, even if the line is still playing.
            employeeNumberTick.Stop();
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            // Chaz gives player a nickname, leaves
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
            chazDialogueSource.PlayClip(tweakables.dialogue.iLetsCallYouBee);
            // Timed against the clip: 2.55 seconds in, the text becomes BEE at double size, and
            // 2.2 seconds later the nametag appears.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.55f, this);
            employeeNumberText.characterSize *= 2;
            employeeNumberText.text = "BEE";
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.20f, this);
            chazNametag.SetActive(true);
            Debug.Log("<Color=green>Let's call you Bee</color>");
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            chazDialogueSource.PlayClip(tweakables.dialogue.iLetsStartTraining);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            // Number and nametag are hidden only after the last intro line has finished.
            employeeNumber.SetActive(false);
            chazNametag.SetActive(false);
            //endState:
            AdvanceAndSaveTutorialState(TutorialStates.Grab);
        }

        // Grabbing is blocked while the stage intro plays and unlocked eight seconds later, once
        // the controller has appeared.
        if (tutorialState == TutorialStates.Grab)
        {
            Debug.Log("<Color=green>Let's start training, spawn grab tutorial objects</color>");
            Manipulator.SetCanGrab(false);
            setGameObjectsEnabled(ref grabTutorialObjects, true);
            //Intro:
            chazDialogueSource.PlayClip(tweakables.dialogue.gSequenceIntro);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);
            chazControl.WalkTo(CenterDown.position);
            chazControl.EyeLookAt(cursorEyeTracker, 0, ChazController.eyeColor.Default, true);
            controller.SetActive(true);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(5, this);

            //Grab object
            Manipulator.SetCanGrab(true);
            // Highlights the touch surface to prompt the first grab.
            controllerTouch.material = buttonPress;

            //Dialogue line for grabbing Chaz. If player waits to long for others, Chaz will have dialogue responses to being squeezed about 5.5 seconds in
            bool firedFlatteredLine = false;
            bool letGoLine = false;
            float chazHoldTimer = 0;
            // Keeps looping while nothing is held or the held object is none of the three choices.
            // && binds tighter than ||, so the test reads: null, or (not plant and not shoe and
            // not fish).
            while (EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed != plantObj && EagerMaster.instance.leashGrabbed != shoeObj && EagerMaster.instance.leashGrabbed != fishObj)
            {
                // Holding Chaz's leg does not end the loop; it only triggers his reactions.
                if (EagerMaster.instance.leashGrabbed is ObjectChazLeg)
                {
                    if (!firedFlatteredLine)
                    {
                        chazControl.EyeLookAt(Camera.main.transform, 3, ChazController.eyeColor.Happy, true);
                        chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gChazFlattered);
                        firedFlatteredLine = true;
                        // This wait blocks the outer check, so an object grabbed during the
                        // flattered line is noticed only after the line ends.
                        while(chazDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        // The hold time adds up across separate grabs of the leg and is never
                        // reset, so the let-go line plays once the leg has been held for 4.5
                        // seconds in total after the flattered line.
                        chazHoldTimer += Time.deltaTime;
                        if(letGoLine == false && chazHoldTimer >4.5f)
                        {
                            chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gChazLetGo);
                            letGoLine = true;
                        }

                    }
                }
                yield return null;
            }
            //Remove all joints in the grab tutorial objects to prevent jitteriness
            if (plantObj.GetComponent<SpringJoint>() != null)
            {
                Destroy(plantObj.GetComponent<SpringJoint>());
            }
            if (shoeObj.GetComponent<SpringJoint>() != null)
            {
                Destroy(shoeObj.GetComponent<SpringJoint>());
            }
            if (fishObj.GetComponent<SpringJoint>() != null)
            {
                Destroy(fishObj.GetComponent<SpringJoint>());
            }
            // Drop and scroll are locked so the chosen object stays held through Chaz's reaction.
            controller.GetComponent<SpawnScale>().Disable();
            controllerTouch.material = buttonUp;
            Manipulator.SetCanDrop(false);
            Manipulator.SetCanScroll(false);

            // Grabbed object is now aesthetic!
            ObjectBase selectedObj = null;
            // The object that ended the loop becomes the choice; everything in the grab set is
            // hidden and then only the chosen object is shown again.
            selectedObj = EagerMaster.instance.leashGrabbed;
            setGameObjectsEnabled(ref grabTutorialObjects, false);
            selectedObj.gameObject.SetActive(true);

            chazControl.EyeLookAt(selectedObj.transform, 1f, ChazController.eyeColor.Angry, false);

            chazControl.WalkTo(LeftDown.position);
    
            // Choosing the plant shows the fish diagram; choosing shoe or fish shows the plant
            // diagram. The same split decides between fish food and watering can later on.
            if (selectedObj == plantObj)
            {
                aestheticChoice = AestheticObjects.Plant;
                chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gPlant);
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

                //Spawn next object to grab
                fishDiagram.gameObject.SetActive(true);
                chazControl.EyeLookAt(fishDiagram.transform, 2, ChazController.eyeColor.Default, false);
            }
            else if (selectedObj == shoeObj || selectedObj == fishObj)
            {
                if (selectedObj == shoeObj)
                {
                    aestheticChoice = AestheticObjects.Shoe;
                }
                else
                {
                    aestheticChoice = AestheticObjects.Fish;
                }
                chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gShoeOrFish);
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

                //Spawn next object to grab
                plantDiagram.gameObject.SetActive(true);
                chazControl.EyeLookAt(plantDiagram.transform, 2, ChazController.eyeColor.Default, false);


            }
            else
            {
                Debug.LogError("Tutorial Error: GrabbedObject should be plant, shoe, or fish, nothing else!");
            }
            PersistentDataManager.OverwriteAestheticObject(aestheticChoice); //save the aestheitc choice of the player in case they quit

            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            // Both diagrams are dismissed through SpawnScale, whichever one was shown.
            plantDiagram.GetComponent<SpawnScale>().Disable();
            fishDiagram.GetComponent<SpawnScale>().Disable();

            //Setup object diagram to view in grab mode
            foreach (ObjectRespawningDome catcher in objectCatchers)
            {
                catcher.gameObject.SetActive(true);
            }
            Manipulator.SetCanDrop(true);

            grabTutorialCoffeeTableStuff.SetActive(true);
            // The sensor watches only the chosen object's colliders.
            coffeeTableSensor.SetTargetObject(selectedObj.colliders);
            chazControl.EyeLookAt(selectedObj.transform, 0, ChazController.eyeColor.Default, true);

            chazDialogueSource.PlayClip(tweakables.dialogue.gPutOnCoffeeTable);

            //When player drops
            while (EagerMaster.instance.leashGrabbed != null)
            {
                yield return null;
            }

            //Check to see if hes yelling at player or not, proceed and cheer as such
            if (chazDialogueSource.isPlaying)
            {
                chazControl.EyeLookAt(Camera.main.transform, .5f, ChazController.eyeColor.Happy, false);
                chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.gThereYouGo);
            }
            // Grabbing stays off until the supply step, while scrolling is allowed.
            Manipulator.SetCanGrab(false); //chaz cutscene controls manipulators in real-time. Grabbing object is prevented until next object.
            Manipulator.SetCanScroll(true);
            successSound.Play();
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);

            //Until player puts object on table, chaz can be mean
            while (!coffeeTableSensor.DidPlayerPutObjectOnCoffeeTable())
            {
                for (int i = 0; i < objectCatchers.Length; i++)
                {
                    if (objectCatchers[i].objectHasRespawned)
                    {
                        chazControl.EyeLookAt(Camera.main.transform, .5f, ChazController.eyeColor.Angry, false);
                        chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gRespectTrainingMaterials);
                        break;
                    }
                }
                yield return null;
            }
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            //Now grab the right supplies
            //Spawn nourishment supplies
            grabTutorialFishWaterPedestal.SetActive(true);
            if (selectedObj == plantObj) //then spawn fish food
            {
                fishFoodObj.SetActive(true);
                chazControl.EyeLookAt(fishFoodObj.transform, 0, ChazController.eyeColor.Default, true);

                chazDialogueSource.PlayClip(tweakables.dialogue.gPlantChastise);
                while (chazDialogueSource.isPlaying)
                {
                    yield return null;
                }

                //Begin pedestal functionality
                controller.SetActive(true);
                controllerTouch.material = buttonPress;
                Manipulator.SetCanGrab(true);
                chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
                chazDialogueSource.PlayClip(tweakables.dialogue.gPickUpFishFood);
            }
            //Spawn both the watering can and fish supplies 
            else if (selectedObj == shoeObj || selectedObj == fishObj)
            {
                wateringCanObj.SetActive(true);
                chazControl.EyeLookAt(wateringCanObj.transform, 0, ChazController.eyeColor.Default, true);
                chazDialogueSource.PlayClip(tweakables.dialogue.gFishShoeChastise);
                while (chazDialogueSource.isPlaying)
                {
                    yield return null;
                }
                //Begin pedestal functionality
                controller.SetActive(true);
                controllerTouch.material = buttonPress;
                Manipulator.SetCanGrab(true);
                chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
                chazDialogueSource.PlayClip(tweakables.dialogue.gPickUpWateringCan);
            }
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            // The highlight moves from the touch surface to the touch-position renderer for the
            // pour step.
            controllerTouch.material = buttonUp;
            controllerTouchPos.material = buttonPress;
            controllerTouchPos.gameObject.SetActive(true);
            // Accepts either supply, but only the one spawned for this choice is active, so in
            // practice the loop waits for that one.
            while (EagerMaster.instance.leashGrabbed == null || (EagerMaster.instance.leashGrabbed != wateringCanObj.GetComponent<ObjectBase>() && EagerMaster.instance.leashGrabbed != fishFoodObj.GetComponent<ObjectBase>()))
            {
                yield return null;
            }
            // Dropping is locked so the supply stays in hand until the chosen object is satisfied.
            Manipulator.SetCanDrop(false);
            Manipulator.SetCanScroll(true);

            //Dialogue explains how to nourish the item
            if (selectedObj == plantObj)
            {
                chazControl.EyeLookAt(fishFoodObj.transform, 0, ChazController.eyeColor.Default, true);
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.0f, this);
                chazDialogueSource.PlayClip(tweakables.dialogue.gPlantNourish);
            }
            else if (selectedObj == shoeObj || selectedObj == fishObj)
            {
                chazControl.EyeLookAt(wateringCanObj.transform, 0, ChazController.eyeColor.Default, true);
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.0f, this);
                chazDialogueSource.PlayClip(tweakables.dialogue.gFishShoeNourish);
            }

            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            bool firedNourishHurryUp = false;
            bool nourishLimit = false;
            //Will end when object is nourished.
            while (!selectedObj.isSatisfied)
            {
                //If time reaches a second point, time to encourage the player
                nourishSelectionTimer += Time.deltaTime;

                // The hurry-up fires once. For example, with a hurry-up delay of 20 and a target
                // time of 40, the three reminder clips are requested 20 seconds in.
                if (!firedNourishHurryUp && nourishSelectionTimer > tweakables.pourSequenceHurryUpDelay)
                {
                    firedNourishHurryUp = true;
                    if (selectedObj == plantObj)
                    {
                        chazDialogueSource.PlayClip(tweakables.dialogue.gTakingTooLongToFeed);
                        chazDialogueSource.PlayClip(tweakables.dialogue.gLeashLength);
                        chazDialogueSource.PlayClip(tweakables.dialogue.gFishFoodUpsideDown);
                    }
                    else
                    {
                        chazDialogueSource.PlayClip(tweakables.dialogue.gTakingTooLongToWater);
                        chazDialogueSource.PlayClip(tweakables.dialogue.gLeashLength);
                        chazDialogueSource.PlayClip(tweakables.dialogue.gFishShoeNourish);
                    }
                }

                // nourishLimit can only be set after the hurry-up has fired and the timer has
                // passed the target time.
                if (firedNourishHurryUp && nourishSelectionTimer > tweakables.pourSequenceTargetCompletionTime)
                {
                    nourishLimit = true;
                }
                yield return null;
            }

            successSound.Play();
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
            // If reminder clips are still playing when the object is satisfied, they are
            // overwritten by the got-it line and the sequence waits for it.
            if (chazDialogueSource.isPlaying)
            {
                //forcefully play nowYouveGotIt clip
                chazControl.EyeLookAt(Camera.main.transform, .5f, ChazController.eyeColor.Happy, false);
                chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.gNowYouveGotIt);
                while (chazDialogueSource.isPlaying)
                {
                    yield return null;
                }
            }
            //Play dialogue based on completion speed!
            if (nourishLimit)
            {
                chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gSlowCompletion);
            }
            else if (!firedNourishHurryUp)
            {
                chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.gFastCompletion);
            }

            controllerTouchPos.gameObject.SetActive(false);
            // After two seconds, drop and scroll are unlocked and the held supply is force-dropped
            // before the grab and pour props are hidden.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);
            Manipulator.SetCanDrop(true);
            Manipulator.SetCanScroll(true);
            Manipulator.instance.Drop(true);
            setGameObjectsEnabled(ref grabTutorialObjects, false);
            grabTutorialCoffeeTableStuff.SetActive(false);
            setGameObjectsEnabled(ref pourTutorialObjects, false);

            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            //endState:
            AdvanceAndSaveTutorialState(TutorialStates.Move);
        }

        if (tutorialState == TutorialStates.Move)
        {

            /** PREVIOUS LAVA/TP TIMING STEP **/
            //The following is an alternate version of the below sequence...
            if (lavaAltVersion)
            {
                // Chaz walks to CenterUp while the two intro lines are requested back to back.
                chazControl.WalkTo(CenterUp.position);
                //Intro to teleporters! Tells to open a emptyhole to prep for lava
                chazDialogueSource.PlayClip(tweakables.dialogue.mSequenceIntro);
                chazDialogueSource.PlayClip(tweakables.dialogue.mOpeningLavaPit);

                //Empty holes are opened
                while (chazDialogueSource.isPlaying)
                {
                    yield return null;
                }
                // Teleport and the lava props come on only after those lines finish.
                Teleporter.SetTeleportEnabled(true);
                setGameObjectsEnabled(ref lavaObjects, true);

                chazDialogueSource.PlayClip(tweakables.dialogue.mLavaCountdown);
                controller.SetActive(true);
                controllerApp.material = buttonPress;

                //Lava tick down
                newTeleport = false;
                // The countdown starts from the full contraction time and remembers the platform
                // scale and the player's position at the start.
                var lavaTimer = tweakables.lavaContractTime;
                var originalPlatformScale = lavaSafetyPlatform.transform.localScale;
                var originalPlayerPos = EagerMaster.instance.player.transform.position;
                // World radius of the pool: collider radius times the lossy x scale; for example,
                // radius 0.5 under a scale of 20 gives 10.
                var lavaRadius = lavaPool.radius * lavaPool.transform.lossyScale.x;
                bool teleportedIntoLavaFlag = false;
                float platformRadius = 0;
                // The platform's x and z scale shrink linearly with the remaining time. For
                // example, with a contraction time of 10, after 4 seconds lavaT is 0.6 and the
                // platform is at 60 percent width. platformRadius keeps the value from the last
                // frame before the loop ends.
                do
                {
                    lavaTimer -= Time.deltaTime;
                    float lavaT = lavaTimer / tweakables.lavaContractTime;
                    lavaSafetyPlatform.transform.localScale = new Vector3(lavaT * originalPlatformScale.x, originalPlatformScale.y, lavaT * originalPlatformScale.z);
                    platformRadius = lavaSafetyPlatform.radius * lavaSafetyPlatform.transform.lossyScale.x;
                    // Any change of position counts as a teleport; the comparison is exact, so
                    // nothing else should move the player during the countdown.
                    if (EagerMaster.instance.player.transform.position != originalPlayerPos)
                        newTeleport = true;
                    yield return null;
                } while (lavaTimer > 0 && !newTeleport);

                //If the player teleports before timer completion...
                if (newTeleport)
                {
                    // Compares the distance from the start point with both radii. With a platform
                    // radius of 2 at that moment and a lava radius of 10, landing 5 away plays the
                    // burn, landing 12 away plays the cheer, and landing 1.5 away plays neither
                    // line.
                    var playerDisplacement = Vector3.Distance(originalPlayerPos, EagerMaster.instance.player.transform.position);
                    /*Chaz gives dialogue for different results of the player's teleport: failure
                     * to land in the safety zone, succeeding and landing outside the lava, and
                     * late timing such that they land within the acceptable margin during collapse*/
                    if (!teleportedIntoLavaFlag && playerDisplacement > platformRadius && playerDisplacement < lavaRadius)
                    {
                        teleportedIntoLavaFlag = true;
                        lavaBurnSFX.Play();
                        chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.mTeleportedIntoLava);
                        while (chazDialogueSource.isPlaying)
                            yield return null;
                    }
                    else if (playerDisplacement > lavaRadius)
                    {
                        chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.mTeleportedSucessCheer);
                        while (chazDialogueSource.isPlaying)
                            yield return null;
                    }
                    newTeleport = false;
                }
                //If the timer expires...
                else if (lavaTimer <= 0)
                {
                    chazDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.mLavaTimerExpired);
                    while (chazDialogueSource.isPlaying)
                        yield return null;
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
                }
                // Both outcomes end the same way: the controller is hidden, a success sound plays,
                // Chaz comes near, and the lava props are hidden.
                controller.GetComponent<SpawnScale>().Disable();
                controllerApp.material = buttonUp;

                successSound.Play();
                chazControl.WalkTo(getNearPlayer);
                chazControl.EyeLookAt(Camera.main.transform, true);
                setGameObjectsEnabled(ref lavaObjects, false);

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
            }
            else
            {
                //Save player's original teleport hold time cooldown and set it to a rapid rate for the tutorial
                var originalHoldTime = Teleporter.instance.minHoldTime;
                // The original value is restored near the end of this branch; the stages below
                // only break out of loops and never return, so that restore is always reached.
                Teleporter.instance.minHoldTime = 0.4f;
                //Save player's original position, for checking against in the upcoming teleport

                var originalPos = EagerMaster.instance.player.transform.position;

                // Chaz walks to player
                chazControl.WalkTo(CenterUp.position);
                chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);

                //Initiate tutorial contiguous bool variables
                //They are used to pass states in and out of the teleport sequence
                bool early = true;
                // Outcome flags. A teleport during the favourite-part or key monologue leaves
                // early true and finished false, which plays the angry figured-it-out line. A
                // teleport during the final instructions leaves early false and finished false,
                // which plays the rough-in-the-middle line. A teleport during the button stage, or
                // reaching the last stage at all, sets finished and skips both closing lines.
                bool finished = false;
                bool gtfo = false;

                //Chaz narrates the player holding down the teleportation button until the timing is right (updates to provide the basic instruction)
                chazDialogueSource.PlayClip(tweakables.dialogue.mPracticeTeleporting);
                while (chazDialogueSource.isPlaying)
                    yield return null;

                //Enable teleporting and display teleport target
                Teleporter.SetTeleportEnabled(true);
                teleportTarget.SetActive(true);

                //Chaz praises the player for navigating so well and goes into more details on the basic instruction
                if (!gtfo)
                {
                    chazControl.EyeLookAt(Camera.main.transform, 2, ChazController.eyeColor.Happy, false);
                    chazDialogueSource.PlayClip(tweakables.dialogue.mFavoritePartMonologue);
                    while (chazDialogueSource.isPlaying)
                    {
                        if (originalPos != EagerMaster.instance.player.transform.position)
                        {
                            gtfo = true;
                            break;
                        }
                        yield return null;
                    }
                }

                //Chaz then goes on to explain how to use the app button as a sort of hack to teleport earlier than normal
                if (!gtfo)
                {
                    chazDialogueSource.PlayClip(tweakables.dialogue.mTheKeyMonologue);
                    var timer = 0f;
                    while (chazDialogueSource.isPlaying)
                    {
                        // The controller appears once the key monologue has run for six seconds.
                        timer += Time.deltaTime;
                        if (timer > 6f)
                            controller.SetActive(true);
                        if (originalPos != EagerMaster.instance.player.transform.position)
                        {
                            gtfo = true;
                            break;
                        }
                        yield return null;
                    }
                }

                //Chaz continues to instruct, while also monitoring the app button state
                //If the player presses, he lets them know if the timing was right
                if (!gtfo)
                {
                    controllerApp.material = buttonPress;
                    chazDialogueSource.PlayClip(tweakables.dialogue.mDoYouFeelIt);
                    chazDialogueSource.PlayClip(tweakables.dialogue.mThereItIs);
                    bool thereYouGo = false;
                    bool keepHolding = false;
                    while (chazDialogueSource.isPlaying)
                    {
                        // On a fresh app-button press the loop pauses half a second and then
                        // checks whether the button is still held. Still held the first time gives
                        // the pressed line; released early, or held again after that line, gives
                        // the keep-holding line, which also plays only once.
                        if (GvrController.AppButtonDown)
                        {
                            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
                            if (GvrController.AppButton && !thereYouGo)
                            {
                                chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.mButtonPressed);
                                thereYouGo = true;
                            }
                            else if (!keepHolding)
                            {
                                chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.mKeepHolding);
                                keepHolding = true;
                            }
                        }

                        //If the player succeeds on their effort, they can break out of the proceeding dialogue
                        //to proceed to the next step of the tutorial
                        if (originalPos != EagerMaster.instance.player.transform.position)
                        {
                            // A teleport here plays the proud line and sets finished, so the
                            // closing reaction below is skipped.
                            successSound.Play();
                            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
                            chazControl.EyeLookAt(Camera.main.transform, 2, ChazController.eyeColor.Happy, false);
                            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.mSoProud);
                            while (chazDialogueSource.isPlaying)
                                yield return null;
                            finished = true;
                            gtfo = true;
                            break;
                        }

                        yield return null;
                    }
                    //Chaz gives some final details about teleportation, and "practice"
                    early = false;
                }
                if (!gtfo)
                {
                    chazDialogueSource.PlayClip(tweakables.dialogue.mFinalInstructions);
                    while (chazDialogueSource.isPlaying)
                    {
                        if (originalPos != EagerMaster.instance.player.transform.position)
                        {
                            gtfo = true;
                            break;
                        }
                        yield return null;
                    }
                }
                // The last stage sets finished even when a teleport breaks out of it, so no
                // closing reaction line follows it.
                if (!gtfo)
                {
                    chazControl.EyeLookAt(nervousEyeShaker.transform, 4, ChazController.eyeColor.Thinking, false);
                    chazDialogueSource.PlayClip(tweakables.dialogue.mFearOfLava);
                    chazDialogueSource.PlayClip(tweakables.dialogue.mStandingInLava);
                    while (chazDialogueSource.isPlaying)
                    {
                        if (originalPos != EagerMaster.instance.player.transform.position)
                        {
                            gtfo = true;
                            break;
                        }
                        yield return null;
                    }
                    finished = true;
                }

                //At the conclusion of the tutorial, Chaz reflects on how the player dealt with the tutorial
                //messages are different if the player findt the right time early vs. if they found it on the first try
                //after holding down the button from the beginning
                controller.GetComponent<SpawnScale>().Disable();
                controllerApp.material = buttonUp;
                Teleporter.instance.minHoldTime = originalHoldTime;
                // Reached only when the player teleported during the monologue or the final
                // instructions; early tells the two apart, as described for the outcome flags.
                if(!finished)
                {
                    successSound.Play();
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(.5f, this);
                    teleportTarget.GetComponent<SpawnScale>().Disable();
                    if(early)
                    {
                        chazControl.EyeLookAt(Camera.main.transform, 4, ChazController.eyeColor.Angry, false);
                        chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.mFiguredItOut);
                        while (chazDialogueSource.isPlaying)
                            yield return null;
                    }
                    else
                    {
                        chazControl.EyeLookAt(Camera.main.transform, 2, ChazController.eyeColor.Happy, false);
                        chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.mRoughInTheMiddle);
                        while (chazDialogueSource.isPlaying)
                            yield return null;
                    }
                }
                // The target may still be showing if no closing line ran, so it is dismissed here.
                if(teleportTarget.GetComponent<SpawnScale>().enabled)
                {
                    teleportTarget.GetComponent<SpawnScale>().Disable();
                }
                chazControl.WalkTo(getNearPlayer);
                //    endState:
            }
            // Both Move variants advance to Headset at the same point.
            AdvanceAndSaveTutorialState(TutorialStates.Headset);
        }
        //  Unlocking the headset instructions start here
        Teleporter.SetTeleportEnabled(true);
        if (tutorialState == TutorialStates.Headset)
        {
            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
           
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hSequenceIntro);
            while(chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            // Headset removal becomes possible only after the headset intro line has finished.
            HeadsetRemovalUIManager.instance.canRemove = true;
            //  This one is a little convoluted but here's how the following code works
            //  Chaz will present a headset. He waits... gets bored... if the leash hasn't grabbed...
            //  He grabs the headset. If it hasn't been delivered, he'll give a warning and grab it after a bit

            int spawnedHeadsets = 0;

            // The first headset is handed over by Chaz's presentation, and its activation is
            // toggled around SetActive.
            chazControl.PresentObject(headsets[spawnedHeadsets]);
            headsets[spawnedHeadsets].GetComponent<Headset>().isActivated = false; //turn off the headset right here at the start of presentation, regardless of where it came from/should be reset by setting it back to hte main menu (i.e this one)
            headsets[spawnedHeadsets].SetActive(true);
            headsets[spawnedHeadsets].GetComponent<Headset>().isActivated = true;
            spawnedHeadsets++;
            //Chaz turns away now so he doesn't notice the player takes a peek at their controller.
            //This change adds a bit of a delay time because we want him talking rather than him
            //coming back.
            chazControl.WalkTo(getNearPlayer);
            chazDialogueSource.PlayClip(tweakables.dialogue.hPleaseSelectAnAccessPoint);



            controller.SetActive(true);
            controllerTouch.material = buttonPress;
            glowArrow.SetActive(true);
            Debug.Log("WAITING FOR HEADSET SELECTION");
            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);

            // If player dally... remind them ... or use them as a joke
            float headsetWaitTimer = 0;
            bool hurryUpFlag = false;
            bool inMyMouthFlag = false;
            bool furtherInstruction = false;

            // This checks to see if Chaz drops the headset without eating it
            float waitTimer = 0f;
            while (!returnedFromDemo1)
            {
                // The first time the player holds headset 0, the highlight moves to the
                // touch-position renderer and the further-instruction line plays once. This also
                // sets inMyMouthFlag, so that joke never follows.
                if (EagerMaster.instance.leashGrabbed == headsets[0].GetComponent<ObjectBase>() && furtherInstruction == false)
                {
                    controllerTouch.material = buttonUp;
                    controllerTouchPos.gameObject.SetActive(true);
                    glowArrow.SetActive(false);
                    chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hFurtherInstruction);
                    furtherInstruction = true;
                    inMyMouthFlag = true; 
                }
                // Counts only while Chaz is not presenting and the player is not holding the
                // headset; any other frame resets it. The first time it passes 2 seconds, Chaz
                // takes the headset back with the fail line and hurryUpFlag is set; after that, he
                // takes it back every 3.5 seconds of neglect.
                if (!chazControl.isPresenting && EagerMaster.instance.leashGrabbed != headsets[0].GetComponent<ObjectBase>())
                {
                    waitTimer += Time.deltaTime;
                    if (hurryUpFlag)
                    {
                        if (waitTimer > 3.5f && EagerMaster.instance.leashGrabbed != headsets[0].GetComponent<ObjectBase>())
                        {
                            chazControl.GrabObject(headsets[0]);
                            waitTimer = 0;
                        }
                    }
                    else if (waitTimer > 2f && EagerMaster.instance.leashGrabbed != headsets[0].GetComponent<ObjectBase>())
                    {
                        //give dialogue about how plucky slip-ups are here.
                        chazControl.GrabObject(headsets[0]);
                        chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hFailToSelectAccessPoint);
                        hurryUpFlag = true;
                        waitTimer = 0;
                    }
                }
                else
                {
                    waitTimer = 0;
                }

                // Only frames where Chaz is silent count towards the reminders.
                if (!chazDialogueSource.isPlaying)
                {
                    headsetWaitTimer += Time.deltaTime;
                }

                // With a hurry-up delay of 10, the fail line plays after 10 silent seconds if the
                // headset is not held. The mouth joke follows once 18 silent seconds have passed,
                // provided the further-instruction line never played.
                if (headsetWaitTimer > tweakables.headsetHurryUpDelay && hurryUpFlag == false && EagerMaster.instance.leashGrabbed != headsets[0].GetComponent<ObjectBase>())
                {
                    hurryUpFlag = true;
                    chazDialogueSource.PlayClip(tweakables.dialogue.hFailToSelectAccessPoint);
                }
                else if (!inMyMouthFlag && hurryUpFlag && headsetWaitTimer > 18 && EagerMaster.instance.leashGrabbed != headsets[0].GetComponent<ObjectBase>())
                {
                    inMyMouthFlag = true;
                    chazDialogueSource.PlayClip(tweakables.dialogue.hItsInMyMouth);
                }
                yield return null;
            }

            // The loop ends only when the first demo scene hands back to this one.
            controller.GetComponent<SpawnScale>().Disable();
            controllerTouchPos.gameObject.SetActive(false);

            // returned from Demo neuro mode
            Debug.Log("BACK FROM TURBINE");
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hWelcomeBack1);
            Debug.Log("BACK FROM TURBINE AND Played clip");
            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

            // The box appears 2 units ahead along the camera's facing, 1.5 to the right and 4 up
            // from the player.
            headsetBox.SetActive(true);
            headsetBox.transform.position = EagerMaster.instance.player.transform.position+
                Camera.main.transform.forward*2
                +Camera.main.transform.right*1.5f
                +Vector3.up*4;
            // The boxed headsets are enabled first and, a quarter second later, activated and
            // pointed at the second demo scene.
            for (int i = 1; i < headsets.Count; i++)
            {
                headsets[i].SetActive(true);
            }
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(.25f, this);
            for (int i = 1; i < headsets.Count; i++)
            {
                headsets[i].GetComponent<Headset>().isActivated = true;
                headsets[i].GetComponent<Headset>().sceneName = demoScene2;
            }

            //wait until special headset has been used
            while (!returnedFromDemo2)
            {
                yield return null;
            }
            //We record the chosen headset in the array by where we are right now
            //This can be used to later find the index
            int secondHeadsetIndex = headsets.IndexOf(EagerHeadsetManager.instance.activeHeadset.gameObject);

            // returned from Demo2 kelp mode
            Debug.Log("BACK FROM THE DEEP");
            headsetHacked.gameObject.SetActive(true);
            // Within 5 units of the box, the hacked headset is placed 60 percent of the way from
            // the player to the box. Otherwise it goes 1.4 units ahead along the camera's facing.
            // Both placements then drop 1.4 units and shift 0.3 to the camera's left.
            if (Vector3.Distance(headsetBox.transform.position, EagerMaster.instance.player.transform.position) < 5)
            {
                headsetHacked.transform.position = (headsetBox.transform.position - EagerMaster.instance.player.transform.position) * .6f + EagerMaster.instance.player.transform.position - Vector3.up * 1.4f - Camera.main.transform.right * .3f;
            }
            else
            {
                headsetHacked.transform.position = EagerMaster.instance.player.transform.position + Camera.main.transform.forward * 1.4f - Vector3.up * 1.4f - Camera.main.transform.right * .3f;
            }
            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hWelcomeBack2);
           
            // Every boxed headset except the one just used now points at the third demo; IndexOf
            // gives -1 when the active headset is not in the list, and then none is left out.
            for (int i = 1; i < headsets.Count; i++)
            {
                if (i != secondHeadsetIndex)
                {
                    headsets[i].GetComponent<Headset>().sceneName = demoScene3;
                }
            }

            bool skippedToRadio = false;
            // A return from either the third or the fourth demo ends this wait; coming back from
            // the fourth first skips the garden reaction block.
            while (!returnedFromDemo3 && ! returnedFromDemo4)
            {
                yield return null;
            }
            if(returnedFromDemo4)
            {
                skippedToRadio = true;
            }

            if (!skippedToRadio)
            {
                // returned from Demo3 garden mode
                int thirdHeadsetIndex = headsets.IndexOf(EagerHeadsetManager.instance.activeHeadset.gameObject);

                // The hacked headset starts shaking with its sound as Chaz plays the first entry
                // of hAnother.
                Debug.Log("BACK FROM GARDEN");
                chazControl.WalkTo(getNearPlayer);
                chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
                headsetHackedSound.Play();

                // shake the second headset, muh magick sword!
                TransformShaker hackShake = headsetHacked.GetComponent<TransformShaker>();
                hackShake.rotation.amount = 10;
                hackShake.rotation.frequency = 8;
                chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hAnother[0]);


                // Headsets not used for the second or third demo are pointed at the fourth.
                for (int i = 1; i < headsets.Count; i++)
                {
                    if (i != secondHeadsetIndex && i != thirdHeadsetIndex)
                    {
                        headsets[i].GetComponent<Headset>().sceneName = demoScene4;
                    }
                }
                // Every 5 seconds the next hAnother entry interrupts, starting from index 1 and
                // wrapping to 0. With three entries the order is 0 (already played), 1, 2, 0, 1,
                // and so on, until the fourth demo returns.
                float anotherTimer = 0f;
                int anotherIndex = 1;
                while (!returnedFromDemo4)
                {
                    anotherTimer += Time.deltaTime;
                    if (anotherTimer > 5f)
                    {
                        chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hAnother[anotherIndex]);
                        anotherTimer = 0f;
                        anotherIndex++;
                        if (anotherIndex >= tweakables.dialogue.hAnother.Length)
                            anotherIndex = 0;
                    }
                    yield return null;
                }
            }

            //returned from Demo4 neuro backstreets mode
            Debug.Log("BACK FROM RADIO");
            ObjectBlackHole.instance = Manipulator.instance.blackHole; //Reassign the backstreets black hole just in case
            // If a different headset was removed last, the hacked headset takes over its position,
            // rotation and velocities, and that headset is hidden, so the motion continues on the
            // hacked one.
            if (EagerScenes.instance.lastHeadsetRemoved != headsetHacked)
            {
                headsetHacked.transform.position = EagerScenes.instance.lastHeadsetRemoved.transform.position;
                headsetHacked.transform.rotation = EagerScenes.instance.lastHeadsetRemoved.transform.rotation;
                headsetHacked.rb.velocity = EagerScenes.instance.lastHeadsetRemoved.rb.velocity;
                headsetHacked.rb.angularVelocity = EagerScenes.instance.lastHeadsetRemoved.rb.angularVelocity;
                EagerScenes.instance.lastHeadsetRemoved.gameObject.SetActive(false);
            }
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hReactToBackstageSlipUp);

            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);
            headsetHacked.isActivated = false;
            // Each headset is pointed back at the active scene and switched off, so none can send
            // the player away again.
            for (int i = 0; i < headsets.Count; i++)
            {
                headsets[i].GetComponent<Headset>().sceneName = EagerScenes.instance.activeScene.sceneName; ;
                headsets[i].GetComponent<Headset>().isActivated = false;
            }
            // Frees the same six scenes that were queued at the start.
            EagerScenes.instance.DestroyScene(demoScene1);
            EagerScenes.instance.DestroyScene(demoScene2);
            EagerScenes.instance.DestroyScene(demoScene3);
            EagerScenes.instance.DestroyScene(demoScene4);
            EagerScenes.instance.DestroyScene("VVR_LVL_PHONEBOOTH");
            EagerScenes.instance.DestroyScene("VVR_LVL_RADIOBAIT");
            //Wait a moment before laser barage
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.7f, this);
            // Chaz lasers the hacked headset 1.7 seconds after the reaction line starts; the line
            // keeps playing during this.
            chazControl.LazerObject(headsetHacked.gameObject);
            //Chaz still talks despite laser barage. He turns to the player with a nervous eye to reveal the skip blessing
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            chazControl.EyeLookAt(nervousEyeShaker.transform, 2, ChazController.eyeColor.Thinking, false);
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.hSkipAheadToGraduation);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }

            //Delete all other headsets, update tutorial step, callout saving your status in tutorial
            Manipulator.instance.Drop(true);
            // Once the skip line ends and the player's grip is forced open, every headset and the
            // box are hidden before the state is saved.
            for (int i = 0; i < headsets.Count; i++)
            {
                headsets[i].gameObject.SetActive(false);
            }
            headsetBox.SetActive(false);
            AdvanceAndSaveTutorialState(TutorialStates.Graduation);
            //enter next state
        }

        HeadsetRemovalUIManager.instance.canRemove = true;

        // Also the entry point for sessions resumed at Graduation, which is why teleport is
        // enabled again here.
        if (tutorialState == TutorialStates.Graduation)
        {
            Teleporter.SetTeleportEnabled(true);
            //Preload in the kitchen scene
            EagerScenes.instance.LoadQueue("VVR_LVL_JOBKITCHEN");

            chazControl.WalkTo(getNearPlayer);
            chazControl.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, true);

            // Grad party of Chaz
            chazDialogueSource.PlayClip(tweakables.dialogue.gCongratulationsFirstClient);
            // Confetti is parented to Chaz 0.2 units up so it follows him, and the gifts appear
            // 1.5 units above him.
            confettiParticles.transform.parent = chazObj.transform;
            confettiParticles.transform.localPosition = Vector3.zero+Vector3.up*.2f;
            confettiParticles.transform.localRotation = Quaternion.identity;
            confettiParticles.SetActive(true);
            gradGifts.transform.position = chazObj.transform.position + Vector3.up * 1.5f;
            gradGifts.SetActive(true);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            // Sound and particles are stopped before the object is hidden.
            confettiParticles.GetComponent<GvrAudioSource>().Stop();
            foreach (ParticleSystem ps in confettiParticles.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Stop();
            }
            confettiParticles.SetActive(false);
           

            // ToClean/kitchen headset delivered
            chazDialogueSource.PlayClip(tweakables.dialogue.gFirstTask1);
            chazDialogueSource.PlayClip(tweakables.dialogue.gFirstTask2);
            chazDialogueSource.PlayClip(tweakables.dialogue.gFirstTask3);
            while (chazDialogueSource.isPlaying)
            {
                yield return null;
            }
            // Chaz presents the kitchen headset and the loop below waits for the kitchen return.
            chazControl.PresentObject(toKitchenHeadset);

            float hurryTimer = 0f;
            bool hurryUpFired = false;
            // When the headset is left alone, the first wait is 2 seconds, after which Chaz grabs
            // it back with the hurry-up line; later waits are 5 seconds. These waits block the
            // loop, and hurryTimer adds only each pass's frame delta, so the time spent inside
            // them is not counted towards its 10 second reminder.
            while (!returnedFromKitchen)
            {
                if (!chazControl.isPresenting && EagerMaster.instance.leashGrabbed != toKitchenHeadset.GetComponent<ObjectBase>())
                {
                    if (hurryUpFired)
                    {
                        yield return GlobalCoroutineContainer.SafeWaitForSeconds(5.0f, this);
                        if (!returnedFromKitchen && EagerMaster.instance.leashGrabbed != toKitchenHeadset.GetComponent<ObjectBase>())
                        {
                            chazControl.GrabObject(toKitchenHeadset);
                        }
                    }
                    else
                    {
                        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.0f, this);
                        if (!returnedFromKitchen && EagerMaster.instance.leashGrabbed != toKitchenHeadset.GetComponent<ObjectBase>())
                        {
                            chazControl.GrabObject(toKitchenHeadset);
                            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.gHurryUp);
                            hurryUpFired = true;
                        }
                    }
                }

                hurryTimer += Time.deltaTime;
                if(!hurryUpFired && hurryTimer > 10)
                {
                    chazDialogueSource.PlayClip(tweakables.dialogue.gHurryUp);
                    hurryUpFired = true;
                }

                yield return null;
            } 

            //NextState
            tutorialState = TutorialStates.Finished;
        }

    }

    IEnumerator retrieveUntilTrigger(GameObject toRetrieve, NPCDialogueClip clip, bool trigger)
    {
        bool dialogueTriggered = false;
        while(!trigger)
        {
            Debug.Log("Retrieve coroutine iteration.");
            if (!chazControl.isPresenting && EagerMaster.instance.leashGrabbed != toRetrieve.GetComponent<ObjectBase>())
            {
                if (dialogueTriggered)
                {
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(5.0f,this);
                    if (!returnedFromDemo1 && EagerMaster.instance.leashGrabbed != toRetrieve.GetComponent<ObjectBase>())
                        chazControl.GrabObject(headsets[0]);
                    
                }
                else
                {
                    dialogueTriggered = true;
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.0f, this);
                    chazDialogueSource.ForcePlayClipOverwrite(clip);
                    if (!returnedFromDemo1 && EagerMaster.instance.leashGrabbed != toRetrieve.GetComponent<ObjectBase>())
                        chazControl.GrabObject(toRetrieve);
                }
            }

            yield return null;
        }
        Debug.Log("Retrieve coroutine completed");
        yield return null;
    }

    /// <summary>
    /// Fires on every scene activation. A switch into the tutorial scene from a known scene sets
    /// the matching return flag; a first activation with no previous scene and a Finished state
    /// puts the kitchen headset back in play.
    /// </summary>
    void reactToSceneActivation(EagerScene newActiveScene, EagerScene oldActiveScene)
    {
        Debug.Log(oldActiveScene);
        // Returns count only when this tutorial scene becomes active and a previous scene exists.
        if (newActiveScene.sceneName == tutorialSceneName && oldActiveScene != null)
        {
            if (oldActiveScene.sceneName == demoScene1)
            {
                returnedFromDemo1 = true;
            }
            else if (oldActiveScene.sceneName == demoScene2)
            {
                returnedFromDemo2 = true;
            }
            else if (oldActiveScene.sceneName == demoScene3)
            {
                returnedFromDemo3 = true;
            }
            else if (oldActiveScene.sceneName == demoScene4)
            {
                returnedFromDemo4 = true;
            }
            else if (oldActiveScene.sceneName == "VVR_LVL_JOBKITCHEN")
            {
                returnedFromKitchen = true;
                // If the kitchen headset object is no longer active, the last removed headset
                // takes its place for every later grab.
                if (!toKitchenHeadset.activeInHierarchy)
                {
                    toKitchenHeadset = EagerScenes.instance.lastHeadsetRemoved.gameObject;
                }
                Manipulator.SetCanGrab(true);
                // The first kitchen return starts the gentle retrieve loop; a later return stops
                // it, blocks headset removal and runs headsetAttack.
                if(!userExitedButter)
                {
                    chazControl.GrabObject(toKitchenHeadset);
                    chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.eUserExitedButter1);
                    userExitedButter = true;
                    retrieveCoroutine = GlobalCoroutineContainer.AddThread(retrieve(), this);
                }
                else
                {
                    // The retrieve loop is stopped before headsetAttack starts, so only one of
                    // them drives the headset.
                    if(retrieveCoroutine.IsRunning)
                    {
                        retrieveCoroutine.Stop();
                    }
                    chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.eUserExitedButter2);
                    EagerHeadsetManager.SetCanRemoveHeadset(false);
                    retrieveCoroutine = GlobalCoroutineContainer.AddThread(headsetAttack(), this);
                }
            }
        }
        //This exists so the player returns to the "desk" where Chaz left the headset for them
        //after returning from kitchen sequence
        //Theyndil lose their job for going too crazy if they dont clean up right away
        else if (oldActiveScene == null && tutorialState == TutorialStates.Finished)
        {
            // Puts the kitchen headset back, has Chaz grab it and repeats the hurry-up line.
            toKitchenHeadset.SetActive(true);
            chazControl.GrabObject(toKitchenHeadset);
            chazDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.gHurryUp);
        }
    }

    /// <summary>
    /// Runs until stopped. Starting the timer at 3 lets the first grab come after about one second
    /// of the headset being left alone. After that, Chaz grabs it every 4 seconds, and any frame
    /// where he is presenting or the player holds it resets the count.
    /// </summary>
    IEnumerator retrieve()
    {
        float timer = 3f;
        while(true)
        {
            if(!chazControl.isPresenting && EagerMaster.instance.leashGrabbed!= toKitchenHeadset.GetComponent<ObjectBase>())
            {
                timer += Time.deltaTime;
                if(timer >= 4f)
                {
                    chazControl.GrabObject(toKitchenHeadset);
                    timer = 0f;
                }
            }
            else
            {
                timer = 0f;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Waits for the current line to end. It then forces the player to drop the kitchen headset,
    /// or, if the player is not holding it and Chaz holds it by a fixed joint, lowers that joint's
    /// break force and torque to 10. In either case the headset is sent off at the end.
    /// </summary>
    IEnumerator headsetAttack()
    {
        //While the dialogue plays play normal
        while(chazDialogueSource.isPlaying)
        {
            yield return null;
        }
        //if the player holds ontothr eadset, remove them, otherwise just reduce force
        if (EagerMaster.instance.leashGrabbed == toKitchenHeadset.GetComponent<ObjectBase>())
        {
            Manipulator.instance.Drop(true);
        }
        else if (chazControl.GetComponentInChildren<FixedJoint>() != null)
        {
            chazControl.GetComponentInChildren<FixedJoint>().breakForce = 10f;
            chazControl.GetComponentInChildren<FixedJoint>().breakTorque = 10f;
        }
        //Send the leash far away when the dialogue finishes
        toKitchenHeadset.GetComponent<Headset>().SendToEagerHeadset();
    }

   /// <summary>
   /// Updates the in-memory state first, so the next stage block in tutorialSequence matches in the
   /// same pass, and then saves it so a restart resumes from this stage.
   /// </summary>
   public void AdvanceAndSaveTutorialState(TutorialStates newState)
    {
        tutorialState = newState;
        PersistentDataManager.OverwriteTutorialState(newState);
    }

    /// <summary>
    /// Utility function to enable/disable multiple gameobjects in a single line.
    /// </summary>
    /// <param name="objList">Array of gameObjects to enable/disable.</param>
    /// <param name="enable">true: to enable array of gameObjects, false: to disable array of gameObjects.</param>
    void setGameObjectsEnabled(ref GameObject[] objList, bool enable)
    {
        // Walks the array in order; an empty array does nothing, and a null entry throws partway,
        // leaving earlier entries already changed.
        for (int i = 0; i < objList.Length; i++)
        {
            objList[i].SetActive(enable);
        }
    }
}
