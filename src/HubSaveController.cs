/*
 * On each press of the ObjectButton on this object, fires the Save animation trigger. The first
 * time the dialogue source is free, it also plays a one-off save line.
 */
using UnityEngine;

public class HubSaveController : MonoBehaviour
{

    [SerializeField]
    private Animator saveAnimator;

    [SerializeField]
    private VVRDialogueSource chazDialogueSource;

    [SerializeField]
    private NPCDialogueClip chazSaveLine;

    ObjectButton mButton;

    bool firedSaveDialogue;

    void Start()
    {
        mButton = GetComponent<ObjectButton>();
        mButton.onClickEvent.AddListener(saveButtonAction);
    }

    void saveButtonAction()
    {
        saveAnimator.SetTrigger("Save");
        
        // If the source is missing, disabled or busy, nothing is queued, and the flag stays false
        // so a later press can still play the line.
        if(chazDialogueSource != null && chazDialogueSource.isActiveAndEnabled && !chazDialogueSource.isPlaying && !firedSaveDialogue)
        {
            chazDialogueSource.PlayClip(chazSaveLine);
            firedSaveDialogue = true;
        }
    }
}
