/*
 * Drives the debug panel. Awake hides it, wires the four buttons to their actions and shows the
 * current save selection. The left and right buttons cycle an index over loadableSaveStates with
 * wraparound. Activate sets the shown state and re-places the grab handle in front of the camera.
 */
using UnityEngine;

using Edelweiss.Coroutine;

public partial class VVRDebugInterface : MonoBehaviour
{
    public bool activated{private set; get;}

    [UnityEngine.SerializeField] private ObjectButton saveNavLButton;
    [UnityEngine.SerializeField] private ObjectButton saveNavRButton;
    [UnityEngine.SerializeField] private ObjectButton saveAndResetButton;
    [UnityEngine.SerializeField] private ObjectButton wipeAndResetButton;

    [UnityEngine.SerializeField] private TextMesh saveSelectionDisplay;
    [UnityEngine.SerializeField] private GameObject interfaceParent;

    [SerializeField] private SaveDataScriptableObject[] loadableSaveStates; 
    private int saveStateIndexSelection = 0;

    [UnityEngine.SerializeField] public DebugInterfaceHandle debugHandle;

    void Awake()
    {
        Activate(false);

        saveNavLButton.onClickEvent.AddListener(navLeft);
        saveNavRButton.onClickEvent.AddListener(navRight);
        saveAndResetButton.onClickEvent.AddListener(resetToSelectedSave);
        wipeAndResetButton.onClickEvent.AddListener(resetToWipedSave);
        drawSave();
    }

    public void ToggleActive()
    {
        Activate(!activated);
    }

    public void Activate(bool activeIn)
    {
        // The handle is repositioned on every call, including when hiding, so it appears in front
        // of the camera when the panel next opens.
        activated = activeIn;
        interfaceParent.SetActive(activated);
        debugHandle.ResetPosition();
    }

    void resetToWipedSave()
	{
        // Save data is wiped, the game is reset, and the debug-activation flag is then set back to
        // true so the wiped state still allows debug access.
        PersistentDataManager.ResetAllSaveData();
		EagerScenes.ResetGame();
        PersistentDataManager.OverwriteCanActivateDebug(true);
	}

    void navLeft()
    {
        if(loadableSaveStates != null && loadableSaveStates.Length > 0)
        {
            // With three states, index 0 wraps to 2. A null or empty array leaves the index
            // unchanged, but the selection is still redrawn.
            saveStateIndexSelection--;
            if (saveStateIndexSelection < 0) saveStateIndexSelection = loadableSaveStates.Length - 1;
        }
        drawSave();
    }

    void navRight()
    {
        if (loadableSaveStates != null && loadableSaveStates.Length > 0)
        {
            // Stepping past the last state wraps to 0, so with three states index 2 goes to 0.
            saveStateIndexSelection++;
            if (saveStateIndexSelection >= loadableSaveStates.Length) saveStateIndexSelection = 0;
        }
        drawSave();
    }
}
