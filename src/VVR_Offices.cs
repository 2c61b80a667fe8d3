/*
 * Scene manager for the offices scene. On its first activation it runs the base handling, then
 * queues each stamper headset scene and the archive scene for loading through EagerScenes. It also
 * records in PersistentDataManager that the office has been visited, and rings the stapler with a
 * message only if the stamper message has not been recorded as heard.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class VVR_Offices : SceneBehaviorManager
{
    public UnionStapler stapler;

    
    public AudioClip message;

    bool staplerSaveSet = false;
    

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

       loadAllOfficeHeadsets();
        PersistentDataManager.MarkHasBeenToOffice();

        if (!PersistentDataManager.GetStamperMessageHeard())
        {
            stapler.RingStapler(message, UnionStapler.StaplerLocation.Stamper, 5);
        }
    }

    /// <summary>
    /// Scenes are queued in this order, with the archive scene after all the stamper scenes.
    /// </summary>
    void loadAllOfficeHeadsets()
    {
        EagerScenes.instance.LoadQueue("VVR_STAMPER_01_FLAMINGOS");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_02_FISH");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_04_MINECRAFT");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_05_BEACH");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_06_TURBINE");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_08_LASERS");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_13_SOCCER");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_14_CTHULHU");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_15_SPOTLIGHTS");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_16_BOIDSWITCH");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_19_BAIT");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_20_SKULL");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_21_FAUST");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_23_PLUGS");
        EagerScenes.instance.LoadQueue("VVR_STAMPER_25_FIREWATCH");
        EagerScenes.instance.LoadQueue("VVR_ARCHIVE");
    }
}
