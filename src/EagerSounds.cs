/*
 * Holds UI audio events assigned in the inspector and publishes itself through a static instance,
 * set in Start.
 */
using UnityEngine;
public class EagerSounds : MonoBehaviour {

    public static EagerSounds instance;

    #region Clips

#region UI
    [Header("UI")]
    [Space]
    public AudioEvent UI_Success;
    public AudioEvent UI_Wrong,
        UI_Spawn;
    #endregion

    #endregion

    // Use this for initialization
    void Start() {
        instance = this;

    }
}
