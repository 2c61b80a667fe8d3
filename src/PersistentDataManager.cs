/*
 * Keeps one VVR_SAVEDATA in a static cache and exposes typed getters and setters over its fields.
 * The first read of savedData loads it through SaveLoadUtility.Load, which falls back to fresh
 * default data when the file is missing or unreadable, so a read never yields null. Setters change
 * the cached object and then write the whole object to disk with SaveLoadUtility.Save; getters
 * only read the cache. ClearCoroutines and reactToSceneLoaded change the cache without saving, so
 * their changes reach disk only with the next setter call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class PersistentDataManager
{
	private const string saveFileName = "/playerInfo.dat";
	/// <summary>
	/// Backing field for savedData; null means nothing is cached, and the next read through
	/// savedData loads from disk again.
	/// </summary>
	private static VVR_SAVEDATA _savedDataInternal;



	private static VVR_SAVEDATA savedData
	{
		get
		{
			if (_savedDataInternal == null)
			{
				_savedDataInternal = SaveLoadUtility.Load();
			}
			return _savedDataInternal;
		}
		set
		{
			_savedDataInternal = value;
		}
	}

	public static void ResetAllSaveData()
	{
		// Builds a fresh default object and writes it at once, so the cache and the file both
		// start over.
		savedData = new VVR_SAVEDATA();
		SaveLoadUtility.Save(savedData);
	}

	public static void ReplaceAllSaveData(VVR_SAVEDATA newData)
	{
		// Passing null leaves nothing cached: Save skips a null object, and the next read loads
		// the file again.
		savedData = newData;
		SaveLoadUtility.Save(newData);
	}

	public static void OverwriteLastLoadedScene(string lastLoadedScene)
	{
		// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
		// StartingScene member, before the cache or the file change.
		StartingScene sceneMatch = (StartingScene)Enum.Parse(typeof(StartingScene), lastLoadedScene);
		savedData.reloadScene = sceneMatch;
		SaveLoadUtility.Save(savedData);
	}

	public static string GetLastLoadedScene()
	{
		return savedData.reloadScene.ToString();
	}

	#region LastDayPlayed

	public static DateTime GetLastDayPlayed()
	{
		return savedData.lastDayPlayed;
	}

	public static void SetLastDayPlayed()
	{
		// Stores today's local date with the time at midnight, so comparisons with
		// GetLastDayPlayed work in whole days.
		savedData.lastDayPlayed = DateTime.Now.Date;

		SaveLoadUtility.Save(savedData);
	}
	#endregion

	#region Tutorial
	public static TutorialLevelSequence.TutorialStates GetSavedTutorialState()
	{
		return savedData.tutorialCompletion;
	}

	public static void OverwriteTutorialState(TutorialLevelSequence.TutorialStates stateIn)
	{
		savedData.tutorialCompletion = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static VVR_HUB.HubStates GetSavedHubState()
	{
		return savedData.hubState;
	}

	public static void OverwriteHubState(VVR_HUB.HubStates stateIn)
	{
		savedData.hubState = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static TutorialLevelSequence.AestheticObjects GetAestheticObject()
	{
		return savedData.aestheticObject;
	}

	public static void OverwriteAestheticObject(TutorialLevelSequence.AestheticObjects stateIn)
	{
		savedData.aestheticObject = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static Backstage.BackstageStates GetBackstageState()
	{
		return savedData.backstageState;
	}

	public static void OverwriteBackstageState(Backstage.BackstageStates stateIn)
	{
		savedData.backstageState = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static VVR_HUB.JobStates GetJobState()
	{
		return savedData.jobState;
	}

	public static void OverwriteJobState(VVR_HUB.JobStates stateIn)
	{
		savedData.jobState = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static bool GetHasBeenToArchives()
	{
		return savedData.hasBeenToArchives;
	}

	public static void MarkHasBeenToArchives()
	{
		savedData.hasBeenToArchives = true;
		SaveLoadUtility.Save(savedData);
	}

	public static VVR_Archive.ArchiveStates GetArchiveState()
	{
		return savedData.archiveState;
	}

	public static void OverwriteArchiveState(VVR_Archive.ArchiveStates stateIn)
	{
		savedData.archiveState = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static VVR_Hernandez.HernandezLevelState GetHernandezState()
	{
		return savedData.hernandezState;
	}

	public static void OverwriteHernandezState(VVR_Hernandez.HernandezLevelState stateIn)
	{
		savedData.hernandezState = stateIn;
		SaveLoadUtility.Save(savedData);
	}

	public static int GetHernandezRestorationMonologueIndex()
	{
		return savedData.hernandezRestorationMonologueIndex;
	}

	public static void  SetHernandezRestorationMonologueIndex(int newIndex)
	{
		savedData.hernandezRestorationMonologueIndex = newIndex;
		SaveLoadUtility.Save(savedData);
	}

	public static bool GetVacuumState()
	{
		return savedData.hasVacuum;
	}

	public static void OverwriteInfoDeskState(bool gotInfoDesk)
	{
		savedData.hasInfoDesk = gotInfoDesk;
		SaveLoadUtility.Save(savedData);
	}

	public static bool GetInfoDeskState()
	{
		return savedData.hasInfoDesk;
	}
	public static void OverwriteElevatorData(ElevatorSaveData dataIn)
	{
		savedData.elevatorData = dataIn;
		SaveLoadUtility.Save(savedData);       
	}

	public static ElevatorSaveData GetElevatorData()
	{
		return savedData.elevatorData;
	}

	/// <summary>
	/// Changes one field inside the stored elevator data, yet the whole save is still rewritten.
	/// </summary>
	public static void SetElevatorKey(ElevatorSaveData.KeyStates state)
	{
		savedData.elevatorData.keyState = state;
		SaveLoadUtility.Save(savedData);
	}

	public static void OverwriteVacuumValue(float newValue)
	{
		savedData.savedVacuumValue = newValue;
		SaveLoadUtility.Save(savedData);
	}

	public static float GetSavedVacuumValue()
	{
		return savedData.savedVacuumValue;
	}
	public static void OverwriteKitchenLoopCounter(int counter)
	{
		savedData.kitchenLoopCounter = counter;
		SaveLoadUtility.Save(savedData);
	}

	public static void IncrementKitchenLoopCounter()
	{
		// Each call adds one and rewrites the whole file; for example, three calls starting from 0
		// leave 3 on disk.
		savedData.kitchenLoopCounter++;
		SaveLoadUtility.Save(savedData);
	}
	public static int GetKitchenLoopCounter()
	{
		return savedData.kitchenLoopCounter;
	}

	public static void IncrementBackstageCaughtCounter()
	{
		savedData.backstageCaughtCounter++;
		SaveLoadUtility.Save(savedData);
	}

	public static int GetBackstageCaughtCounter()
	{
		return savedData.backstageCaughtCounter;
	}
	public static void OverwriteElizaData(VVR_Eliza.ElizaStates newState)
	{
		savedData.elizaState = newState;
		SaveLoadUtility.Save(savedData);
	}
	#endregion

	#region Saving Job Stats & other gameplay stats
	/// <summary>
	/// Returns the cached dictionary itself, so edits made by the caller change the cache and reach
	/// disk only with the next save.
	/// </summary>
	public static SerializableDictionary<int, JobReview> GetJobReviews()
	{
		return savedData.jobReviews;
	}

	public static void OverwriteJobReviews(SerializableDictionary<int, JobReview> reviewsIn)
	{
		savedData.jobReviews = reviewsIn;
		SaveLoadUtility.Save(savedData);
	}
	#endregion

	#region Consumable save syncing
	public static ConsumableSaveData[] GetLevelConsumableData(string levelName)
	{
		// Loaded data may lack this dictionary. An empty one is then created in the cache but not
		// saved, and a level with no entry yields null rather than an empty array.
		if(savedData.levelConsumableData == null)
		{
			savedData.levelConsumableData = new SerializableDictionary<string, ConsumableSaveData[]>();
		}
		if (savedData.levelConsumableData.ContainsKey(levelName))
		{
			return savedData.levelConsumableData[levelName];
		}
		return null;
	}

	public static void PushConsumableData(string levelName, ConsumableSaveData[] consumableData)
	{
		if(savedData.levelConsumableData == null)
		{
			savedData.levelConsumableData = new SerializableDictionary<string, ConsumableSaveData[]>();
		}
		// Inserts the array for a new level or replaces the stored one for a known level, then
		// saves.
		if (savedData.levelConsumableData.ContainsKey(levelName))
		{
			savedData.levelConsumableData[levelName] = consumableData;
		}
		else
		{
			savedData.levelConsumableData.Add(levelName, consumableData);
		}
		SaveLoadUtility.Save(savedData);
	}
	#endregion

	#region Prejob
	public static void OverwriteHasVaccum(bool s)
	{
		savedData.hasVacuum = s;
		SaveLoadUtility.Save(savedData);
	}
	public static void OverwriteHasAdmin(bool hasAdminIn)
	{
		savedData.hasAdminAccess = hasAdminIn;
		// The flag is set in the cache before CheckLoadUnderhubScenes runs, so any GetHasAdmin
		// read during that call already returns true; revoking access skips the call.
		if (hasAdminIn)
		{
			EagerScenes.CheckLoadUnderhubScenes();
		}
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetHasAdmin()
	{
		return savedData.hasAdminAccess;
	}
	public static void MarkHasBeenToOffice()
	{
		savedData.hasBeenToOffice = true;
		SaveLoadUtility.Save(savedData);
	}

	public static bool GetHasBeenToOffice()
	{
		return savedData.hasBeenToOffice;
	}
	public static void MarkUnion3Completed()
	{
		savedData.union3Completed = true;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetUnion3Completed()
	{
		return savedData.union3Completed;
	}
	public static void MarkStamperMessageHeard()
	{
		savedData.stamperMessageHeard = true;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetStamperMessageHeard()
	{
		return savedData.stamperMessageHeard;
	}
	public static void MarkArchiveMessageHeard()
	{
		savedData.archiveMessageHeard = true;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetArchiveMessageHeard()
	{
		return savedData.archiveMessageHeard;
	}
	public static void MarkInfoMessageHeard()
	{
		savedData.infoMessageHeard = true;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetInfoMessageHeard()
	{
		return savedData.infoMessageHeard;
	}
	public static void MarkVacuumMessageHeard()
	{
		savedData.vacuumMessageHeard = true;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetVacuumMessageHeard()
	{
		return savedData.vacuumMessageHeard;
	}
	public static void OverwriteLastHubInterruptIndex(int s)
	{
		savedData.lastHubInterruptIndex = s;
		SaveLoadUtility.Save(savedData);
	}
	public static int GetLastHubInterruptIndex()
	{
		return savedData.lastHubInterruptIndex;
	}

	public static void OverwriteEndGameTimerStart(DateTime s)
	{
		savedData.endGameTimerStart = s;
		SaveLoadUtility.Save(savedData);
	}

	/// <summary>
	/// Returns DateTime.MinValue when no timer start was ever stored, since the VVR_SAVEDATA
	/// constructor does not set it.
	/// </summary>
	public static DateTime GetGetEndGameTimerStart()
	{
		return savedData.endGameTimerStart;
	}

	#endregion

	#region Setup Team City

	public static void OverwriteHasSetupStamper(bool s)
	{
		savedData.hasSetupStamper= s;
		SaveLoadUtility.Save(savedData);
	}
	public static bool GetHasSetupStamper()
	{
		return savedData.hasSetupStamper;
	}
	#endregion

	#region Handling Coroutines that have played

	public static void MarkCoroutinePlayed(IEnumerator routine)
	{
		// Records each routine name once; a repeat call leaves the list unchanged but still writes
		// the file.
		if (!savedData.playedCoroutines.Contains(IEnumeratorToString(routine)))
		{
			savedData.playedCoroutines.Add(IEnumeratorToString(routine));
		}
		SaveLoadUtility.Save(savedData);
	}

	public static void MarkCoroutinePlayed(string routine)
	{
		if (!savedData.playedCoroutines.Contains(routine))
		{
			savedData.playedCoroutines.Add(routine);
		}
		SaveLoadUtility.Save(savedData);
	}

	public static void ClearCoroutines()
	{
		// Empties the list in memory only; until a later setter saves, the file still holds the
		// old names.
		savedData.playedCoroutines.Clear();
	}

	public static bool HasPlayedCoroutine(IEnumerator routine)
	{
		// Matches by the key built from the routine's type name, so any routine whose type gives
		// the same key counts as played.
		return savedData.playedCoroutines.Contains(IEnumeratorToString(routine));
	}

	public static bool HasPlayedCoroutine(string routine)
	{
		return savedData.playedCoroutines.Contains(routine);
	}

	/// <summary>
	/// Returns the live list, so adding to it skips the duplicate check in MarkCoroutinePlayed and
	/// is not saved until the next setter call.
	/// </summary>
	public static List<string> GetPlayedCoroutines()
	{
		return savedData.playedCoroutines;
	}
	#endregion

	#region Aroace's Interactions
	public static void PrejobSetSaveButton()
	{
		// Each call adds one to the counter and saves, so the value counts calls across sessions.
		savedData.saveButton++;
		SaveLoadUtility.Save(savedData);
	}
	public static int PrejobGetSaveButton()
	{
		return savedData.saveButton;
	}
	public static void PrejobSetHRCage()
	{
		savedData.HRCage++;
		SaveLoadUtility.Save(savedData);
	}
	public static int PrejobGetHRCage()
	{
		return savedData.HRCage;
	}
	public static void PrejobSetChazAbuse()
	{
		savedData.chazAbuse++;
		SaveLoadUtility.Save(savedData);
	}
	public static int PrejobGetChazAbuse()
	{
		return savedData.chazAbuse;
	}
	#endregion

	#region Debug Panel
	public static bool GetCanActivateDebug()
	{
		return savedData.canActivateDebug;
	}
	public static DebugPanelType GetDebugPanelType()
	{
		return savedData.debugPanelType;
	}
	public static void OverwriteCanActivateDebug(bool s)
	{
		savedData.canActivateDebug = s;
		SaveLoadUtility.Save(savedData);
	}
	#endregion

	/// <summary>
	/// Only the two listed scene names are recorded, and only in the cache; each must name a
	/// StartingScene member, or Enum.Parse throws.
	/// </summary>
	private void reactToSceneLoaded(string newSceneName)
	{
		if ((newSceneName == "VVR_LVL__HUB" || newSceneName == "VVR_LVL__BACKSTAGE"))
		{
			savedData.reloadScene = (StartingScene)Enum.Parse(typeof(StartingScene), newSceneName);
		}
	}

	public static string IEnumeratorToString(IEnumerator routine)
	{
		// Takes the text between the first '<' and the next '>' of the routine's runtime type
		// name; for example, a type named Intro+<PlayIntro>d__5 yields PlayIntro. A name with no
		// '<' splits into one piece, so index 1 throws IndexOutOfRangeException.
		string routineString = string.Empty + routine.GetType();
		routineString = routineString.Split(new char[] { '<', '>' })[1];
		return routineString;
	}
}
