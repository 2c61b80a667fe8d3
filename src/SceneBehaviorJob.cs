/*
 * Coordinates a job scene. On its first activation it marks the hub job as started and, if the
 * player holds the vacuum, queues the backstage scene to load. GoToBackstage runs a coroutine that
 * waits for that load and locks headset removal. It then flickers between this scene's lighting
 * and the backstage lighting and switches to backstage. Next it shows and hides the configured
 * objects, destroys the listed ones, hands child consumables to the backstage swarm and merges the
 * scenes. Headset removal is unlocked and this component disabled only at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GVR.Gfx;

//Holds references to everything needed to carry out a specific job,
//can cleanup clutter and such and be the central area for hub-related operations during a job
public class SceneBehaviorJob : SceneBehaviorManager 
{
    [Header("Job to Backstage Variables:")]
    [SerializeField] GameObject hideOnBackstageLoad;
    [SerializeField] GameObject unhideOnBackstageLoad;
    [SerializeField] protected List<VVRConsumable> boidCleanup;
    [SerializeField] GameObject[] destroyList;
    EnvironmentProperties environmentScript;
    MaterialUpdateController materialUpdateScript;

    public override void ActivateSceneBehavior()
    {
        base.ActivateSceneBehavior();
    }

    /// <summary>
    /// Runs once per instance, guarded by the base class's hasBeenLoaded flag, before
    /// OnSceneActivated.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        if(VVR_HUB.instance != null)
        {
            VVR_HUB.instance.hasStartedJob = true;
        }
        else
        {
            Debug.LogError("User has launched from job scene, hub is not loaded");
        }

        Debug.Log("<color=blue>Job Started</color>");

        if (Manipulator.instance.hasVacuum == true)
        {
            EagerScenes.instance.LoadQueue("VVR_LVL__BACKSTAGE");
        }

    }

    public void CompleteJob()
    {
        VVR_HUB.instance.hasCompletedJob = true;
        EagerHeadsetManager.instance.RemoveHeadset(false);
    }


    public void GoToBackstage()
    {
        GlobalCoroutineContainer.AddThread(GoToBackstageCoroutine(), this);
    }

    IEnumerator GoToBackstageCoroutine()
    {
        //Wait until the backstage scene is loaded
        while (!EagerScenes.SceneIsLoaded("VVR_LVL__BACKSTAGE"))
        {
            yield return null;
        }
        // Locked here and released only after the merge, so the headset cannot be removed
        // mid-transition.
        EagerHeadsetManager.SetCanRemoveHeadset(false);
        VVR_HUB.instance.wasInBackstage = true;

        environmentScript = GetComponent<EagerScene>().mEnvironmentProperties;
        materialUpdateScript = GetComponent<EagerScene>().defaultMaterialProperties;

        EagerScene backstage = EagerScenes.StringToScene("VVR_LVL__BACKSTAGE");

        EagerMaster.instance.flatMixerSource.PlayOneShot(Backstage.instance.transitionSound);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        bool lightsFlipped = false;
        int lightFlickerCount = 7;

        // Seven one-frame iterations alternate environments. Iterations 1, 3, 5 and 7 apply this
        // scene's lighting and 2, 4 and 6 apply backstage, so the loop ends on this scene and the
        // lines below switch to backstage for good.
        while (lightFlickerCount > 0)
        {
            lightFlickerCount--;
            lightsFlipped = !lightsFlipped;
            if (lightsFlipped)
            {
                environmentScript.Activate();
                if (materialUpdateScript != null)
                {
                    materialUpdateScript.PushMaterials();
                }
            }

            else
            {
                backstage.mEnvironmentProperties.Activate();
                backstage.defaultMaterialProperties.PushMaterials();
            }

            yield return null;
        }


        backstage.mEnvironmentProperties.Activate();

        if (materialUpdateScript != null)
        {
            backstage.defaultMaterialProperties.PushMaterials();
        }
        
        Debug.Log("Broken out to backstage");

        if (unhideOnBackstageLoad)
        {
            unhideOnBackstageLoad.SetActive(true);
        }
        if (hideOnBackstageLoad)
        {
            hideOnBackstageLoad.SetActive(false);
        }

        if (destroyList != null)
        {

            for (int i = 0; i < destroyList.Length; i++)
            {
                if (destroyList[i] != null)
                {
                    Destroy(destroyList[i]);
                }
            }
        }

        List<VVRConsumable> cleanup = new List<VVRConsumable>();
        // The list overload collects only active child consumables. Destroy above is deferred to
        // the end of the frame, so destroyed children can still be collected here.
        GetComponentsInChildren<VVRConsumable>(cleanup);
        backstage.GetComponent<Backstage>().mainSwarmController.AddToConsumableList(false,cleanup,"JobCleanup");

        EagerScenes.instance.MergeScene("VVR_LVL__BACKSTAGE");

        EagerHeadsetManager.SetCanRemoveHeadset(true);


        this.enabled = false;

    }

}
