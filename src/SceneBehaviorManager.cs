using UnityEngine;

public class SceneBehaviorManager : MonoBehaviour {

    private bool hasBeenLoaded;

	//These are scene-specific behaviors that get called when the scene finishes loading
    public virtual void ActivateSceneBehavior()
    {
        if(!hasBeenLoaded)
        {
            OnFirstTimeSceneActivated();
            hasBeenLoaded = true;
        }
        OnSceneActivated();
    }

    protected virtual void OnFirstTimeSceneActivated()
    {

    }

    protected virtual void OnSceneActivated()
    {

    }

    public virtual void OnSceneDeactivated()
    {

    }

}
