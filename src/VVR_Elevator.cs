/*
 * Holds inspector references for an elevator scene: its tweakables asset, floor manager, archive
 * headset panel, dialogue source, six floor buttons and door animator. It also has a private press
 * counter and flag, and no behaviour beyond what SceneBehaviorManager supplies.
 */
using UnityEngine;




//Behavior for working with the Elevator scene
public class VVR_Elevator : SceneBehaviorManager
{
    [SerializeField] private ElevatorTweakablesScriptableObject tweakables = null;
    [SerializeField] private ElevatorFloorManager floorManager = null;
    [SerializeField] private HeadsetArchivesHeadsetPanel archiveHeadsetPanel = null;
    [SerializeField] private VVRDialogueSource elevatorDialogueSource = null;

    [SerializeField] private ElevatorButton hrButton;
    [SerializeField] private ElevatorButton prButton;
    [SerializeField] private ElevatorButton cafeteriaButton;
    [SerializeField] private ElevatorButton cloudButton;
    [SerializeField] private ElevatorButton boidButton;
    [SerializeField] private ElevatorButton chazGameRoomButton;
    [SerializeField] private Animator elevatorDoorAnimator = null;

    private int numButtonsPressed = 0;
    private bool triedHRButton = false;
}
