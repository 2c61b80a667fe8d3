/*
 * Holds the whole saved game state as one serializable object that BinaryFormatter writes and
 * reads field by field. The constructor supplies the defaults for a new game: the login scene, the
 * intro tutorial state, new elevator data, and empty review, integer, consumable and coroutine
 * collections. arbitraryStringDictionary stays null and endGameTimerStart stays DateTime.MinValue.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VVR_SAVEDATA
{
	public StartingScene reloadScene;
	public TutorialLevelSequence.TutorialStates tutorialCompletion;
    public TutorialLevelSequence.AestheticObjects aestheticObject;
	public VVR_HUB.HubStates hubState;
	public VVR_HUB.JobStates jobState;
    public Backstage.BackstageStates backstageState;
	public bool hasBeenToOffice = false;
	public bool hasSetupStamper = false;
	public bool hasBeenToArchives = false;
    public VVR_Archive.ArchiveStates archiveState;
    public ElevatorSaveData elevatorData;
	public VVR_Hernandez.HernandezLevelState hernandezState;
	public int hernandezRestorationMonologueIndex;
    public VVR_Eliza.ElizaStates elizaState;
	public int lastHubInterruptIndex;
    public float savedVacuumValue;
    public bool hasVacuum;
    public bool hasInfoDesk;
    public int kitchenLoopCounter;
	public int backstageCaughtCounter;
	public SerializableDictionary<string, ConsumableSaveData[]> levelConsumableData;
    public SerializableDictionary<int, JobReview> jobReviews;
    public SerializableDictionary<string, int> arbitraryIntDictionary;
    public SerializableDictionary<string, string> arbitraryStringDictionary;
    /// <summary>
    /// This initializer and the constructor run only for newly created data; BinaryFormatter fills
    /// a deserialized object from the file without running them.
    /// </summary>
    public System.DateTime lastDayPlayed = System.DateTime.Today;
    public List<string> playedCoroutines;

	/// <summary>
	/// Header only groups fields in the Unity inspector and has no effect on the binary file.
	/// </summary>
	[Header("Hub Prejob Interactions")]
	public int HRCage = 0;
	public int chazAbuse = 0;
	public int saveButton = 0;

	[Header("Union Interactions")]
	public bool union3Completed = false;
	public bool stamperMessageHeard = false;
	public bool infoMessageHeard = false;
	public bool vacuumMessageHeard = false;
	public bool archiveMessageHeard = false;

	[Header("Meta Save Data")]
	public bool canActivateDebug = false;
	public DebugPanelType debugPanelType;
	public bool hasAdminAccess = false;

    [Header("Endgame Save Data")]
    public System.DateTime endGameTimerStart;

    public VVR_SAVEDATA()
	{
		reloadScene = StartingScene.VVR_LVL_LOGIN;
		tutorialCompletion = TutorialLevelSequence.TutorialStates.Intro;
		canActivateDebug = false;
        elevatorData = new ElevatorSaveData();
        savedVacuumValue = 0;
        jobReviews = new SerializableDictionary<int, JobReview>();
        arbitraryIntDictionary = new SerializableDictionary<string, int>();
        levelConsumableData = new SerializableDictionary<string, ConsumableSaveData[]>();
		playedCoroutines = new List<string>();
    }

	public void WipeConsumables()
	{
		// Assigns a new empty dictionary instead of clearing the old one, so a reference taken
		// earlier still holds the old entries.
		levelConsumableData = new SerializableDictionary<string, ConsumableSaveData[]>();
	}
}
