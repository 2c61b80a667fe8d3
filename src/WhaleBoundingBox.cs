/*
 * When the headset leaves this trigger volume, the whale scene returns it to its starting pose.
 */
using UnityEngine;

public class WhaleBoundingBox : MonoBehaviour
{
    public VVR_Whale whaleSceneLogic;

    void OnTriggerExit(Collider other)
    {
        if(other.gameObject == whaleSceneLogic.headset.gameObject)
        {
            whaleSceneLogic.ResetHeadset();
        }
    }
}
