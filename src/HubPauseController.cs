/*
 * Turns the ObjectButton on this GameObject into a pause button that opens the pause scene.
 */
using UnityEngine;

public class HubPauseController : MonoBehaviour {

    [SerializeField]
    ObjectButton mButton;
    
    private void Awake()
    {
        // Replaces any mButton assigned in the Inspector, so the button must sit on this same
        // object.
        mButton = gameObject.GetComponent<ObjectButton>();
        mButton.onClickEvent.AddListener(pauseGame); 
    }

    private void pauseGame()
    {
        EagerScenes.instance.GoToPauseScene();
    }
}
