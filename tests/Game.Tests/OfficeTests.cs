using UnityEngine;
using Xunit;
using static SceneKit;

public class OfficeTests : ArchiveWorld
{
    const string Offices = "VVR_ARCHIVE_OFFICES";
    PuzzleBox box;
    GridSlot[,] grid = new GridSlot[5, 5];
    ObjectPowerSwitch[] levers = new ObjectPowerSwitch[4];
    OfficeTerminal[] terminals = new OfficeTerminal[4];
    ObjectButton printButton;
    Transform glowCard;
    GameObject bigGlow;

    public OfficeTests()
    {
        Level(Offices, BuildOffices);
    }

    // The stapler; two horizontal and two vertical lever terminals with their batteries; the 5x5 grid of slots, each
    // with its stamper's headset kept in the puzzle box; the box's print button, clone, animations and glow cards.
    void BuildOffices(EagerScene scene)
    {
        Transform room = scene.transform, s = Make("PuzzleBox", room, new Vector3(0, -1.3f, 0.5f)).transform;
        Add<VVR_Offices>(scene.gameObject, "stapler", Stapler(room, new Vector3(2f, 0, 1f)), "message", Clip("StamperMessage", 3f));
        string[] stampers = System.Array.FindAll(System.Enum.GetNames(typeof(StartingScene)), n => n.StartsWith("VVR_STAMPER_"));
        PuzzleGrid[] columns = new PuzzleGrid[5];
        Material active = RootScene.Mat("SlotActive"), inactive = RootScene.Mat("SlotInactive");
        for (int i = 0; i < 5; i++)
        {
            columns[i] = new PuzzleGrid { row = new GridSlot[5] };
            for (int j = 0; j < 5; j++)
            {
                GameObject slot = Make("Slot" + i + j, room, new Vector3(-1f + 0.5f * i, 2f - 0.5f * j, 6f)), h = LyingHeadset(stampers[i * 5 + j], s, Vector3.zero).gameObject;
                RootScene.Visual(slot, "Slot");
                h.SetActive(false);
                grid[i, j] = columns[i].row[j] = Add<GridSlot>(slot, "mHeadset", h, "activeMat", active, "inactiveMat", inactive);
            }
        }
        for (int t = 0; t < 4; t++) terminals[t] = Terminal("Terminal" + t, room, new Vector3(-1.2f + 0.8f * t, 0, 2f), out levers[t]);
        Transform anim = Make("TerminalAnimations", s).transform;
        glowCard = Make("GlowCard", room, new Vector3(0, 0, 5.9f)).transform;
        (bigGlow = Make("BigGlowCard", room)).SetActive(false);
        printButton = Button<ObjectButton>("PrintButton", room, new Vector3(0.4f, -0.6f, 1.5f));
        box = Add<PuzzleBox>(s.gameObject, "horizontalTerminals", new[] { terminals[0], terminals[1] }, "verticalTerminals", new[] { terminals[2], terminals[3] },
            "column", columns, "headsetClone", Make("HeadsetClone", s, Vector3.up * 9),
            "dispenseHeadsetSound", RootScene.Speaker(Make("Dispense", s), "Dispense"), "fillSound", RootScene.Speaker(Make("Fill", s), "Fill"),
            "buzz", RootScene.Speaker(Make("Buzz", s), "Buzz"), "glowCard", glowCard, "bigGlowCard", bigGlow,
            "terminal", Add<TerminalAnimations>(anim.gameObject, "topPiston", Make("Piston", anim).transform, "leftWire", Make("WireL", anim).transform,
                "rightWire", Make("WireR", anim).transform, "distortHeadsetX", RootScene.Visual(Make("DistortHeadset", anim), "Headset")));
        printButton.onClickEvent.AddListener(box.PrintHeadset);
    }

    static OfficeTerminal Terminal(string name, Transform room, Vector3 localPos, out ObjectPowerSwitch lever)
    {
        Transform s = Make(name, room, localPos).transform;
        GameObject handle = Prop("Lever", s, new Vector3(0, -0.3f, 0), 0.2f);
        handle.AddComponent<HingeJoint>().axis = Vector3.right;
        RootScene.Speaker(handle, "LeverClunk", 0.3f);
        Make("LeverSparks", handle.transform).AddComponent<ParticleSystem>().playOnAwake = false;
        lever = Add<ObjectPowerSwitch>(handle);
        Consumable("Battery", s, new Vector3(0, 0.5f, 0.5f), VVRConsumable.objectState.wholeStatic);
        MeshFilter Mesh(string n) { return RootScene.Visual(Make(n, s)).GetComponent<MeshFilter>(); }
        ParticleSystem Sparks(string n) { ParticleSystem p = Make(n, s).AddComponent<ParticleSystem>(); p.playOnAwake = false; return p; }
        return Add<OfficeTerminal>(s.gameObject, "powerLight", RootScene.Visual(Make("PowerLight", s)), "powerSparks", Sparks("PowerSparks"),
            "deadSparks", Sparks("DeadSparks"), "lightOn", Mesh("LightOn"), "lightOff", Mesh("LightOff"), "lightIdle", Mesh("LightIdle"),
            "lightDead", Mesh("LightDead"), "realLight", Mesh("RealLight"), "fillSound", RootScene.Speaker(Make("FillSound", s), "TerminalFill"));
    }

    // The player pulls a lever up (on) or down (off) and lets go.
    static void Pull(ObjectPowerSwitch lever, float up)
    {
        Grab(lever.gameObject);
        PointAt(lever.transform.position + Vector3.up * up);
        EngineHost.Seconds(0.3f);
        Click();
    }

    GridSlot Chosen { get { return Get<GridSlot>(box, "activeGridSlot"); } }

    // Full terminals light the grid up once (saved); all levers idle pick the middle slot, a horizontal lever pulled
    // down moves it a column left; the print button prints that slot's headset, which the player puts on.
    [Fact]
    public void LeversPickTheSlotWhoseHeadsetIsPrinted()
    {
        StartIn(Offices);
        Assert.True(PersistentDataManager.GetHasBeenToOffice());
        Wait(() => PersistentDataManager.GetHasSetupStamper(), 2f);
        Wait(() => Chosen == grid[2, 2], 10f);
        Assert.True(EagerScenes.SceneIsLoaded("VVR_STAMPER_08_LASERS") && EagerScenes.SceneIsLoaded("VVR_ARCHIVE"));
        Pull(levers[0], -1.5f);
        Assert.Same(grid[1, 2], Chosen);
        Assert.Equal(grid[1, 2].transform.position.x, glowCard.position.x, 3);
        EngineHost.Seconds(0.5f);
        Assert.Equal("SlotActive", grid[1, 2].GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal("SlotInactive", grid[2, 2].GetComponent<Renderer>().sharedMaterial.name);
        Press(printButton);
        Headset printed = grid[1, 2].mHeadset.GetComponent<Headset>();
        Wait(() => Get<object>(box, "printHeadsetCoroutine") == null, 5f);
        Assert.Equal(box.transform.position + Vector3.up * 1.1f, printed.transform.position);
        PutOn(printed);
        Assert.Equal("VVR_STAMPER_08_LASERS", ActiveScene);
    }

    // A battery sucked out and blown back in, the lever untouched: the terminal's light leaves the dead mesh for the
    // lever's and its dead sparks stop.
    [Fact]
    public void ARefilledTerminalLightsUpAgain()
    {
        PersistentDataManager.OverwriteHasSetupStamper(true);
        PersistentDataManager.OverwriteHasVaccum(true);
        StartIn(Offices);
        VVRConsumable battery = terminals[0].GetComponentInChildren<VVRConsumable>();
        PointAt(battery.transform.position);
        EngineHost.Seconds(0.5f);
        Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        EngineHost.Seconds(1f);
        HoldVacuum(true, 1.5f);
        Assert.False(terminals[0].IsFull());
        HoldVacuum(false, 1.5f);
        Wait(() => terminals[0].IsFull(), 2f);
        EngineHost.Frame();
        Assert.Same(Get<MeshFilter>(terminals[0], "lightIdle").sharedMesh, Get<MeshFilter>(terminals[0], "realLight").sharedMesh);
        Assert.False(Get<ParticleSystem>(terminals[0], "deadSparks").isPlaying);
    }

    // A lever pulled while a headset prints moves the slot once the print is done, and the next print gives that
    // slot's headset.
    [Fact]
    public void ALeverPulledDuringAPrintLeavesThePrintingWorking()
    {
        PersistentDataManager.OverwriteHasSetupStamper(true);
        StartIn(Offices);
        EngineHost.Frame();
        Press(printButton);
        Pull(levers[1], 1.5f);
        Wait(() => Get<object>(box, "printHeadsetCoroutine") == null, 5f);
        Wait(() => Chosen == grid[3, 2], 1f);
        EngineHost.Seconds(1f);
        Press(printButton);
        Wait(() => Get<object>(box, "printHeadsetCoroutine") == null, 5f);
        Assert.True(grid[3, 2].mHeadset.activeSelf);
    }

    // Once set up, the slot is picked at once; a horizontal lever on moves it right, a vertical lever on up, off down.
    [Fact]
    public void EachLeverMovesTheSlotItsWay()
    {
        PersistentDataManager.OverwriteHasSetupStamper(true);
        StartIn(Offices);
        EngineHost.Frame();
        Assert.Same(grid[2, 2], Chosen);
        Pull(levers[1], 1.5f);
        Assert.Equal(OfficeTerminal.PowerState.On, terminals[1].GetPowerState());
        Assert.Same(grid[3, 2], Chosen);
        Pull(levers[2], 1.5f);
        Assert.Same(grid[3, 1], Chosen);
        Pull(levers[3], -1.5f);
        Assert.Equal(OfficeTerminal.PowerState.Off, terminals[3].GetPowerState());
        Assert.Same(grid[3, 2], Chosen);
        Assert.False(bigGlow.activeSelf);
    }
}
