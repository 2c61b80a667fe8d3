/*
 * Queues the turbine scene load once, on this component's first Update.
 */
using UnityEngine;

public class SceneLoadTest : MonoBehaviour {

    bool startedQueue;

    void Update()
    {
        if(!startedQueue)
        {
            startedQueue = true;
            EagerScenes.instance.LoadQueue("VVR_LVL_TURBINE");
        }
    }
}
