/*
 * Runs one loop of a kitchen scene whose content depends on a persisted loop counter. First
 * activation picks the layout, locks the listed consumables, queues the elevator scene and starts
 * endlessCoroutine. That coroutine waits for the backstage scene, plays an intro line and leaves
 * once the butter object is gone. Update watches the butter for vacuum contact and replaces that
 * coroutine with VacuumCoroutine, which unlocks consumption in steps, increments the counter and
 * leaves. The static instance permits one such job per scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class VVR_JobEndlessDesire : SceneBehaviorJob
{

    public EndlessDesireSequenceScriptableObject tweakables;

    [SerializeField] private GameObject butter;
    [SerializeField] private ObjectToaster[] kitchenToasters;
    [SerializeField] private VVRDialogueSource butterDialogueSource = null;
    [SerializeField] private GVR.Gfx.EnvironmentProperties kitchenEnviroProperties;
    [SerializeField] private MaterialUpdateController kitchenMaterialProperties;
    [SerializeField] private GVR.Gfx.EnvironmentProperties[] otherEnviroProperties;
    [SerializeField] private MaterialUpdateController[] otherMaterialProperties;
    [SerializeField] private GameObject UI;
    [SerializeField] private VVRConsumable butterEatTrigger;
    public VVRConsumable[] invincibles;

    public GameObject butterToast;
    public GameObject butterCarrot;
    public GameObject[] randObj;
    public Transform[] randTrans;

    private Edelweiss.Coroutine.SafeCoroutine endlessThread;
    private int introIndex;
    public static VVR_JobEndlessDesire instance;

    protected override void OnFirstTimeSceneActivated()
    {
        // A second job activating while instance is set throws instead of replacing it.
        if (instance != null)
        {
            throw new UnityException("Only one instance of Endless Desire in a scene is allowed.");
        }

        instance = this;

        introIndex = PersistentDataManager.GetKitchenLoopCounter();

        // A counter of 0 shows the toast and 1 shows the carrot. From 2 on, five random objects
        // move to random spots (picks can repeat), and a random alternative environment replaces
        // the kitchen's and is registered on the EagerScene.
        switch (introIndex)
        {
            case 0:
                butterToast.SetActive(true);
                break;
            case 1:
                butterCarrot.SetActive(true);
                break;
            default:
                for (int i = 0; i < 5; i++)
                {
                    randObj[Random.Range(0, randObj.Length)].transform.position = randTrans[Random.Range(0, randTrans.Length)].position;
                }
                int t = Random.Range(0, otherEnviroProperties.Length);
                kitchenEnviroProperties.gameObject.SetActive(false);
                otherEnviroProperties[t].gameObject.SetActive(true);
                GetComponent<EagerScene>().mEnvironmentProperties = otherEnviroProperties[t];
                GetComponent<EagerScene>().defaultMaterialProperties = otherMaterialProperties[t];
                otherEnviroProperties[t].pushAllProperties();
                break;
        }

        UI.SetActive(false);
        for(int i = 0; i < kitchenToasters.Length;i++)
        {
            kitchenToasters[i].enabled = false;
        }

        for(int a = 0; a < invincibles.Length;a++)
        {
            if(invincibles[a] != null)
            {
                invincibles[a].unconsumable = true;
            }
        }

        base.OnFirstTimeSceneActivated();

        endlessThread = GlobalCoroutineContainer.AddThread(endlessCoroutine(), this);

        butterEatTrigger.unconsumable = true;
        EagerScenes.instance.LoadQueue("VVR_BACKSTAGE_ELEVATOR");
    }

    private void Update()
    {
        // Checked only while endlessThread runs; stopping it keeps this from starting a second
        // VacuumCoroutine.
        if (endlessThread != null && endlessThread.IsRunning)
        {
            if (butter.GetComponent<VVRConsumable>().isBeingAffectedByVacuum)
            {
                endlessThread.Stop();
                GlobalCoroutineContainer.AddThread(VacuumCoroutine(), this);
            }
        }
    }


    private IEnumerator endlessCoroutine()
    {
        float timer = 0.0f;

        // The timer keeps counting while backstage loads, so a 2 s load with waitBeforeFirstLine
        // at 3 leaves only 1 s more to wait.
        while (EagerScenes.instance.activeScene == null || !EagerScenes.SceneIsLoaded("VVR_LVL__BACKSTAGE"))
        {
            timer += Time.deltaTime;
            yield return null;
        }

        while (timer < tweakables.waitBeforeFirstLine)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        // With 2 FirstIntros and 3 StaminaIntros, counters 0-1 play FirstIntros, 2-4 play
        // StaminaIntros[counter - 2], and 5 or more play a random StaminaUpdate.
        if (introIndex < tweakables.dialogue.FirstIntros.Length)
        {
            Debug.Log(butterDialogueSource);
            Debug.Log(tweakables);
            butterDialogueSource.PlayClip(tweakables.dialogue.FirstIntros[introIndex]);
            while (butterDialogueSource.isPlaying)
            {
                yield return null;
            }
        }
        else if (introIndex - tweakables.dialogue.FirstIntros.Length < tweakables.dialogue.StaminaIntros.Length)
        {
            butterDialogueSource.PlayClip(tweakables.dialogue.StaminaIntros[introIndex - tweakables.dialogue.FirstIntros.Length]);
            while (butterDialogueSource.isPlaying)
            {
                yield return null;
            }
        }
        else
        {
            butterDialogueSource.PlayClip(tweakables.dialogue.StaminaUpdate[Random.Range(0, tweakables.dialogue.StaminaUpdate.Length)]);
            while (butterDialogueSource.isPlaying)
            {
                yield return null;
            }
        }
        // Unity's null check turns true once the butter object is destroyed.
        while (butter != null)
        {
            yield return null;
        }

        GoToBackstage();
    }

    private IEnumerator VacuumCoroutine()
    {
        butterDialogueSource.PlayClip(tweakables.dialogue.VacuumReaction[Random.Range(0, tweakables.dialogue.VacuumReaction.Length)]);

        // The eat trigger is made consumable, and the coroutine waits until that trigger is
        // destroyed before the yell.
        butterEatTrigger.unconsumable = false;
        while(butterEatTrigger != null)
        {
            yield return null;
        }

        butterDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.Yells[Random.Range(0, tweakables.dialogue.Yells.Length)]);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.4f, this);


        // After a 0.4 s pause, the butter and its mouth become consumable and the butter is sent
        // to the vacuum's consumer with a -5 argument.
        butter.GetComponent<VVRConsumable>().unconsumable = false;
        butter.GetComponent<ObjectButter>().mouth.unconsumable = false;
        butter.GetComponent<VVRConsumable>().OneShotTransfer(Manipulator.instance.blackHole.vacConsumer, -5.0f, true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.4f, this);

        for (int i = 0; i < invincibles.Length;i++)
        {
            if(invincibles[i] != null)
            {
                invincibles[i].unconsumable = false;
            }
        }
        // Incrementing the counter makes the next loop pick the next intro and layout.
        PersistentDataManager.IncrementKitchenLoopCounter();
        GoToBackstage();
    }
}
