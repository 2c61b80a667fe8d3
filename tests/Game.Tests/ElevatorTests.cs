using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;
using KeyStates = ElevatorSaveData.KeyStates;

public class ElevatorTests : ArchiveWorld
{
    const string Elevator = "VVR_BACKSTAGE_ELEVATOR";
    Headset elevatorHeadset, plainHeadset;
    VVR_ElevatorNew elevator;
    ElevatorDoorController doors;
    ObjectButton doorButton;
    ElevatorButtonNew upButton, downButton;
    GameObject[] floors = new GameObject[3], leftDoors, rightDoors;
    ElevatorKey key;
    GameObject safe, broomGlow, phone, shaftUp, trophy, table, ball;
    AudioSource grabMusic;
    ChazController chazA, chazB;
    AudioLoop gameroomMusic;
    PhysicMaterial kindaBouncy = new PhysicMaterial("KindaBouncy");

    public ElevatorTests() { Register(); }

    void Register()
    {
        // Backstage holds the elevator's headset (its scene is queued when the backstage intrudes on a job).
        Level(EagerScenes.backstageLevel, scene =>
        {
            elevatorHeadset = LyingHeadset(Elevator, scene.transform, new Vector3(0, 0, 0.8f));
            elevatorHeadset.gameObject.AddComponent<ElevatorHeadset>();
            plainHeadset = LyingHeadset(Elevator, scene.transform, new Vector3(0.6f, 0, 0.8f));
        });
        Level(Elevator, BuildElevator);
    }

    // The cabin (two door pairs, buttons, player trigger, key dock, emergency phone); floors: the safe below, the
    // panopticon where the gold key flies, the game room on top; shafts and lighting.
    void BuildElevator(EagerScene scene)
    {
        Transform root = scene.transform, cabin = Make("Cabin", root).transform;
        ObjectTrigger inside = Trigger("PlayerTrigger", cabin, Vector3.zero, Vector3.one * 3);
        GameObject doorGroup = Make("Doors", cabin, new Vector3(0, 0, 1.5f));
        leftDoors = new[] { Make("DoorL0", doorGroup.transform), Make("DoorL1", doorGroup.transform, Vector3.up) };
        rightDoors = new[] { Make("DoorR0", doorGroup.transform), Make("DoorR1", doorGroup.transform, Vector3.up) };
        doorButton = Button<ObjectButton>("DoorButton", cabin, new Vector3(0.6f, 0, 1.2f));
        upButton = Button<ElevatorButtonNew>("Up", cabin, new Vector3(-0.6f, 0.3f, 1.2f));
        downButton = Button<ElevatorButtonNew>("Down", cabin, new Vector3(-0.6f, -0.3f, 1.2f));
        Transform dock = Make("KeyDock", cabin, new Vector3(0.9f, -0.9f, 1.6f)).transform;
        ElizaEnvironmentProperties[] presets = new ElizaEnvironmentProperties[3];
        for (int i = 0; i < 3; i++) presets[i] = Env("FloorEnv" + i, (floors[i] = Make("Floor" + i, root)).transform, 10f * (i + 1));
        ElevatorEnvironments environments = Environments(scene, presets);

        Transform pan = floors[1].transform;
        BoidController flockA = Flock("FlockA", pan), flockB = Flock("FlockB", pan);
        flockA.transform.localPosition = new Vector3(0, 0, 2.5f);
        ObjectBoid keyBoid = Boid("GoldKey", pan, new Vector3(0, 0, 2f), flockA, false);
        keyBoid.noLeashBreak = true;
        GameObject keyGO = keyBoid.gameObject, glowCard = Make("DockedGlowCard", dock);
        keyGO.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("ElevatorKeyIdle", 1f), new AnimationClip("ElevatorKeyOpen", 1f));
        glowCard.SetActive(false);
        key = Add<ElevatorKey>(keyGO, "elevatorDock", dock, "angelicMusic", Music("AngelicMusic", keyGO.transform), "dockedGlowCard", glowCard);
        AggroTimer[] aggro = { Add<AggroTimer>(Make("AggroA", pan), "aggroSwarm", flockA), Add<AggroTimer>(Make("AggroB", pan), "aggroSwarm", flockB) };
        foreach (AggroTimer t in aggro) t.gameObject.SetActive(false);
        broomGlow = Make("BroomGlow", pan);
        broomGlow.SetActive(false);
        Add<PanopticonController>(pan.gameObject, "keyGO", key, "buzzAudio", new List<GvrAudioSource> { RootScene.Speaker(Make("Buzz", pan)) },
            "flockA", flockA, "flockB", flockB, "timerA", aggro[0], "timerB", aggro[1], "grabMusic", grabMusic = Music("GrabMusic", pan),
            "environmentController", environments, "keyEnv", Env("KeyEnv", pan, 5f), "noKeyEnv", Env("NoKeyEnv", pan, 8f), "broomGlow", broomGlow,
            "trigger", Trigger("DockTrigger", dock, Vector3.zero, Vector3.one * 0.6f, keyGO));

        safe = Make("LockedSafe", floors[0].transform, new Vector3(0, 0, 4f));
        doors = Add<ElevatorDoorController>(Make("DoorController", cabin), "doors", doorGroup, "playerTrigger", inside, "leftDoors", leftDoors,
            "rightDoors", rightDoors, "doorOpen", RootScene.Sfx(cabin, "DoorOpen"), "doorClose", RootScene.Sfx(cabin, "DoorClose"));
        Add<ElevatorDoorways>(Make("Doorway", floors[0].transform), "lockedSafe", safe, "keyGO", key, "doors", doors);
        elevator = Add<VVR_ElevatorNew>(scene.gameObject, "floors", floors, "elevator", cabin.gameObject, "playerTrigger", inside, "elevatorDoors", doors,
            "elevatorShaftUp", shaftUp = Make("ShaftUp", root), "elevatorShaftDown", Make("ShaftDown", root), "shaftEnvironment", Env("ShaftEnv", root, 2f),
            "envController", environments, "buttonOffMat", RootScene.Mat("ButtonOff"), "buttonOnMat", RootScene.Mat("ButtonOn"),
            "buttonUpRender", upButton.GetComponent<Renderer>(), "buttonDownRenderer", downButton.GetComponent<Renderer>(), "buttonUp", upButton,
            "buttonDown", downButton, "moveSound1", RootScene.Speaker(Make("Move", cabin), "Move", 9f), "moveSound2", RootScene.Speaker(Make("Ding", cabin), "Ding"),
            "goldKey", key, "lockedSafe", safe, "keyStartTransform", Make("KeyStart", pan, new Vector3(0, 0, 2f)).transform);
        Set(doors, "elevatorScript", elevator);
        doorButton.onClickEvent.AddListener(doors.DoorButtonPressed);
        upButton.onClickEvent.AddListener(() => elevator.FloorButtonPressed(1));
        downButton.onClickEvent.AddListener(() => elevator.FloorButtonPressed(-1));

        // The emergency phone morphs into a headset to the jail; Chaz's voice lights the receiver.
        phone = Morpher("EmergencyPhone", cabin, new Vector3(-0.5f, -0.5f, 1f), "VVR_LVL_JAIL").gameObject;
        RootScene.Speaker(phone, "Ring", 0.5f);
        ElevatorTweakablesScriptableObject content = ScriptableObject.CreateInstance<ElevatorTweakablesScriptableObject>();
        content.dialogue = new ElevatorDialogue { chazEmergencyPhone = new NPCDialogueClip { clip = Tone("ChazEmergencyPhone", 3f) } };
        VVRDialogueSource voice = Voice("ChazOnThePhone", phone.transform);
        Add<AudioSourceLoudness>(voice.gameObject);
        Add<VVR_Point>(voice.gameObject);
        Add<ElevatorTalker>(voice.gameObject);
        Add<ElevatorEmergencyPhone>(phone, "phoneDialogueSource", voice, "tweakables", content, "phoneToHeadsetMorpher", phone.GetComponent<ObjectMorphToHeadset>());

        // The game room: two robots at ping pong to music, a trophy by the lift.
        Transform room = floors[2].transform;
        chazA = Chaz("ChazA", room, new Vector3(-2, 0, 6));
        chazB = Chaz("ChazB", room, new Vector3(2, 0, 6));
        ball = Prop("Ball", room, new Vector3(0, 1, 6));
        table = Make("TableColliders", room);
        PingPongMatch match = Add<PingPongMatch>(Make("Match", room), "chazA", chazA, "chazB", chazB, "ball", ball,
            "serviceA", Make("ServiceA", room, new Vector3(-1.5f, 1, 6)).transform, "serviceB", Make("ServiceB", room, new Vector3(1.5f, 1, 6)).transform,
            "colliderParent", table, "paddleA", Prop("PaddleA", room, Vector3.zero).GetComponent<Rigidbody>(),
            "paddleB", Prop("PaddleB", room, Vector3.zero).GetComponent<Rigidbody>(), "superBouncy", new PhysicMaterial("SuperBouncy"), "kindaBouncy", kindaBouncy);
        Add<ObjectBase>(trophy = Prop("Trophy", room, new Vector3(0, -0.5f, 2f)));
        Add<ElevatorGameroom>(room.gameObject, "chazBoid", new List<ChazController> { chazA }, "chazWalk", new List<ChazController> { chazB },
            "music", gameroomMusic = RootScene.Loop(room, "GameroomMusic"), "matches", new List<PingPongMatch> { match });
    }

    static AudioSource Music(string name, Transform parent)
    {
        AudioSource a = Make(name, parent).AddComponent<AudioSource>();
        a.clip = Clip(name, 30f);
        a.playOnAwake = false;
        return a;
    }

    // From backstage the player puts on the elevator headset and lands on its floor.
    void EnterElevator()
    {
        StartIn(EagerScenes.backstageLevel);
        EagerScenes.instance.LoadQueue(Elevator);
        Wait(() => EagerScenes.SceneIsLoaded(Elevator), 5f);
        PutOn(elevatorHeadset);
        EngineHost.Seconds(2f);
    }

    void CloseDoors()
    {
        Press(doorButton);
        Wait(() => doors.DoorsAreClosed(), 3f);
    }

    void RideTo(int floor)
    {
        CloseDoors();
        Press(floor > elevator.currentFloor ? upButton : downButton);
        Assert.True(elevator.isMoving);
        Wait(() => !elevator.isMoving && elevator.currentFloor == floor, 12f);
    }

    static KeyStates SavedKey { get { return PersistentDataManager.GetElevatorData().keyState; } }

    // The doors start open, each left panel out with its right partner, the floor buttons dark and unpressable.
    // Doors shut, the player rides up: the floors swap at the turnaround, the player ends at floor level, the
    // offices are loaded, the headset remembers the floor; on the top floor the up button is dark, no shaft above.
    [Fact]
    public void RidingUpSwapsTheFloorAndLoadsTheOffices()
    {
        EnterElevator();
        for (int i = 0; i < 2; i++) Assert.True(leftDoors[i].transform.position.x == 1 && rightDoors[i].transform.position.x == -1);
        Assert.True(upButton.ungrabbable && downButton.ungrabbable && floors[1].activeSelf);
        CloseDoors();
        for (int i = 0; i < 2; i++) Assert.True(leftDoors[i].transform.position.x == 0 && rightDoors[i].transform.position.x == 0);
        Press(upButton);
        EngineHost.Seconds(4.6f);
        Assert.True(floors[2].activeSelf && !floors[1].activeSelf);
        Wait(() => !elevator.isMoving && elevator.currentFloor == 2, 5f);
        Assert.Equal(0f, EagerMaster.instance.player.transform.position.y, 3);
        Assert.True(EagerScenes.SceneIsLoaded("VVR_ARCHIVE_OFFICES"));
        Assert.Equal(2, elevatorHeadset.GetComponent<ElevatorHeadset>().headsetFloor);
        Assert.True(upButton.ungrabbable && !downButton.ungrabbable && !shaftUp.activeSelf);
        Assert.Equal("ButtonOff", upButton.GetComponent<Renderer>().sharedMaterial.name);
    }

    // The player carries the flying key to the dock (saved Elevator) and rides down; the doors part by themselves
    // and the key opens the safe (saved Unlocked).
    [Fact]
    public void KeyCarriedToTheDockOpensTheSafeBelow()
    {
        EnterElevator();
        Assert.Equal(KeyStates.Flying, SavedKey);
        Grab(key.gameObject);
        EngineHost.Frame();
        Assert.True(grabMusic.isPlaying && broomGlow.activeSelf);
        PointAt(key.elevatorDock.position);
        Wait(() => SavedKey == KeyStates.Elevator, 5f);
        Assert.False(Manipulator.instance.isGrabbing());
        Wait(() => (key.transform.position - key.elevatorDock.position).sqrMagnitude <= 0.01f, 15f);
        RideTo(0);
        Wait(() => SavedKey == KeyStates.Unlocked, 1f);
        Wait(() => Quaternion.Angle(safe.transform.localRotation, Quaternion.Euler(0, 180f, 0)) < 1f, 5f);
    }

    // Grabbed, the phone rings, Chaz speaks (the light brightening), and it morphs into a headset that takes the
    // player into the jail; the call is saved, and next time the phone is gone.
    [Fact]
    public void EmergencyPhoneBecomesAHeadsetOnlyOnce()
    {
        EnterElevator();
        Grab(phone);
        VVR_Point light = phone.GetComponentInChildren<VVR_Point>();
        Assert.True(phone.GetComponent<GvrAudioSource>().isPlaying);
        Assert.Equal(0.7f, light.intensity, 3);
        EngineHost.Seconds(2f);
        Assert.Equal(3.5f, light.intensity, 3);
        Wait(() => ActiveScene == "VVR_LVL_JAIL", 20f);
        Assert.True(PersistentDataManager.GetElevatorData().hasUsedPhone);
        NewRun();
        Register();
        EnterElevator();
        Assert.True(phone == null);
    }

    // Two robots play ping pong to music; once the player grabs something the music and match stop, and the robots
    // turn angry eyes on the player and walk toward them.
    [Fact]
    public void GameroomTurnsOnThePlayerWhoActs()
    {
        EnterElevator();
        RideTo(2);
        EngineHost.Seconds(3f);
        Assert.True(gameroomMusic.GetComponent<GvrAudioSource>().isPlaying);
        Assert.NotNull(GameObject.Find("LazerAshPile"));
        Grab(trophy);
        EngineHost.Seconds(2f);
        Assert.False(gameroomMusic.GetComponent<GvrAudioSource>().isPlaying || table.activeSelf);
        Assert.Same(kindaBouncy, ball.GetComponent<Collider>().material);
        Assert.True(chazA.eyeColorMat.color == Color.red && chazB.eyeColorMat.color == Color.red);
        Assert.True(chazB.GetWalking());
    }

    // Back in backstage, the player lets go of the elevator's headset and puts on another one to the elevator, one
    // with no floor of its own: the player gets in, and the elevator stays on the floor it was left on.
    [Fact]
    public void AnotherHeadsetToTheElevatorKeepsItsFloor()
    {
        EnterElevator();
        RideTo(2);
        TakeOff();
        Wait(() => ActiveScene == EagerScenes.backstageLevel, 5f);
        Click();
        PutOn(plainHeadset);
        EngineHost.Seconds(1f);
        Assert.True(floors[2].activeSelf && !floors[1].activeSelf);
    }

    // The key as the save left it: flying, docked (held still, glowing, to music), or gone with the safe open.
    [Theory]
    [InlineData(KeyStates.Flying)]
    [InlineData(KeyStates.Elevator)]
    [InlineData(KeyStates.Unlocked)]
    public void SavedKeyStateSetsTheKeyOnEntering(KeyStates state)
    {
        PersistentDataManager.SetElevatorKey(state);
        EnterElevator();
        bool docked = state == KeyStates.Elevator;
        Assert.Equal(state != KeyStates.Unlocked, key.gameObject.activeSelf);
        Assert.Equal(docked, key.transform.parent == key.elevatorDock);
        Assert.Equal(docked, key.GetComponent<ObjectBase>().ungrabbable);
        Assert.Equal(docked, key.dockedGlowCard.activeSelf && key.angelicMusic.isPlaying);
        Assert.Equal(!docked, key.GetComponent<ObjectBoid>().enabled);
        Assert.Equal(state == KeyStates.Unlocked ? 180f : 0f, Quaternion.Angle(safe.transform.localRotation, Quaternion.identity), 1);
        if (state == KeyStates.Flying) Assert.NotEqual(new Vector3(0, 0, 2f), key.transform.position);
    }
}
