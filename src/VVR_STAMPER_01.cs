/*
 * Plays the start loop whenever the scene activates and stops it when this component is disabled,
 * skipping both steps if no loop is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class VVR_STAMPER_01 : SceneBehaviorManager {

    public AudioLoop startLoop;

	protected override void OnSceneActivated()
	{
        if (startLoop != null)
        {
            startLoop.Play();
        }
    }

    void OnDisable()
    {
        if (startLoop != null)
        {
            startLoop.Stop();
        }
    }
}
