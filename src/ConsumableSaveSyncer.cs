/*
 * Stores each kept consumable's fill ratio and state under the scene's name, and restores them
 * later by list index. GenerateConsumableList must build the list first. Save and load pair
 * entries only by their position in that list. Saving also runs when the application quits.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class ConsumableSaveData
{
    public float fillPercent;
    public VVRConsumable.objectState consumableState;

    public ConsumableSaveData(VVRConsumable obj)
    {
        // Fill as a fraction of the total, e.g. 30 of 120 gives 0.25.
        fillPercent = obj.currentVacuumValueCapped / obj.totalVacuumValue;
        consumableState = obj.currentObjectState;
    }
}

public class ConsumableSaveSyncer : MonoBehaviour
{
    [SerializeField]
    EagerScene mEagerScene;
    [SerializeField]
    List<VVRConsumable> mConsumables;

    public void GenerateConsumableList()
    {
        mConsumables = FindObjectsOfType<VVRConsumable>().ToList();
        for (int i = 0; i < mConsumables.Count; i++)
        {
            if (mConsumables[i].destroyOnConsume)
            {
                mConsumables.Remove(mConsumables[i]);
                // Removal shifts later items down one slot, so i is stepped back to check the item
                // now at i.
                i--;
                continue;
            }
        }
    }

    public void SaveConsumables()
    {
        ConsumableSaveData[] arrToPush = new ConsumableSaveData[mConsumables.Count];
        for (int i = 0; i < mConsumables.Count; i++)
        {
            if(mConsumables[i] != null && !mConsumables[i].destroyOnConsume)
            {
                // A null entry leaves its slot null, so the indices still line up with the list.
                arrToPush[i] = new ConsumableSaveData(mConsumables[i]);
            }
        }
        PersistentDataManager.PushConsumableData(mEagerScene.sceneName, arrToPush);
        Debug.Log("<color=green>Consumables Saved!</color>");
    }

    void OnApplicationQuit()
    {
        SaveConsumables();
    }

    public void LoadConsumables()
    {
        ConsumableSaveData[] loaded = PersistentDataManager.GetLevelConsumableData(mEagerScene.sceneName);
        if(loaded == null)
        {
            Debug.LogWarning("No saved data consumableData for level " + mEagerScene.sceneName);
            return;
        }
        // Entries are paired only by index, so a different length means they cannot be matched.
        if (loaded.Length != mConsumables.Count)
        {
            Debug.LogWarning("Saved Consumable List has a different count than the current scene's consumable list!");
            return;
        }
        for (int i = 0; i < mConsumables.Count; i++)
        {
            if(mConsumables[i] != null)
            {
                mConsumables[i].LoadFromSaveData(loaded[i]);
            }
            else
            {
                // A missing object is skipped, and the rest still load.
                Debug.LogError("Nullreference in consumable save syncing list! Please regenerate your list");
            }
        }
        Debug.Log("<color=green>Consumables Loaded!</color>");
    }
}
