/*
 * Runs a two-step clear-save flow. Pressing the clear button reveals the confirm and cancel
 * buttons, and cancel hides them again. Confirm wipes all save data and resets the game.
 */
using UnityEngine;

public class HubClearDataController : MonoBehaviour {

    [SerializeField]
    private ObjectButton clearButton;

    [SerializeField]
    private Renderer clearButtonRenderer;

    [SerializeField]
    private Material clearButtonEnabledMat;
    [SerializeField]
    private Material clearButtonDisabledMat;

    [SerializeField]
    private ObjectButton cancelClearButton;
    [SerializeField]
    private ObjectButton confirmClearButton;

    private void Awake()
    {
        clearButton.onClickEvent.AddListener(clearDataButtonPressed);

        cancelClearButton.onClickEvent.AddListener(cancelPressed);
        confirmClearButton.onClickEvent.AddListener(confirmClearPressed);
    }

    // Use this for initialization
    void Start () {
        // Starts with the confirm menu hidden and the clear button grabbable.
        enableConfirmMenu(false);
	}

    
    
    private void clearDataButtonPressed()
    {
        enableConfirmMenu(true);
    }

    private void cancelPressed()
    {
        enableConfirmMenu(false);
    }

    /// <summary>
    /// While the menu is open, the clear button cannot be grabbed and shows the disabled material;
    /// closing the menu restores both.
    /// </summary>
    private void enableConfirmMenu(bool enable)
    {
        confirmClearButton.gameObject.SetActive(enable);
        cancelClearButton.gameObject.SetActive(enable);

        clearButton.ungrabbable = enable;

        clearButtonRenderer.sharedMaterial = enable ? clearButtonDisabledMat : clearButtonEnabledMat;
    }

    private void confirmClearPressed()
    {
        // Overwrites all saved progress with a freshly constructed save object before the game
        // reset runs.
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA());

        EagerScenes.ResetGame();
    }
}
