using UnityEngine;

/// <summary>
/// The save-state half of the debug panel: shows the selected prepared save and loads it.
/// </summary>
public partial class VVRDebugInterface
{
    /// <summary>
    /// Shows the asset name of the selected save; an empty or missing list shows "-".
    /// </summary>
    void drawSave()
    {
        if (saveSelectionDisplay == null) return;
        if (loadableSaveStates == null || loadableSaveStates.Length == 0 || loadableSaveStates[saveStateIndexSelection] == null)
        {
            saveSelectionDisplay.text = "-";
            return;
        }
        saveSelectionDisplay.text = loadableSaveStates[saveStateIndexSelection].name;
    }

    /// <summary>
    /// Loads a copy of the selected save, so the asset stays unchanged (as NarrativeToggleButton
    /// does), then resets the game as resetToWipedSave does and keeps the debug permission.
    /// </summary>
    void resetToSelectedSave()
    {
        if (loadableSaveStates == null || loadableSaveStates.Length == 0 || loadableSaveStates[saveStateIndexSelection] == null)
        {
            return;
        }
        PersistentDataManager.ReplaceAllSaveData(Instantiate<SaveDataScriptableObject>(loadableSaveStates[saveStateIndexSelection]).saveData);
        EagerScenes.ResetGame();
        PersistentDataManager.OverwriteCanActivateDebug(true);
    }
}
