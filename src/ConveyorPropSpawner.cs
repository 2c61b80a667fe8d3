using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places obstacles on flat conveyor links as they leave this trigger and pulls them back when they
/// enter it.
/// </summary>
public class ConveyorPropSpawner : MonoBehaviour {
    public List<GameObject> cactusList;
    public List<GameObject> fenceList;
    public List<GameObject> rockList;
    public GameObject grizzly;
    private bool spawnGrizzly;

    private float propRoll;
    private bool lastFlatHadProp = false;

    void OnTriggerEnter(Collider c)  //comes in gets destroyed
    {
        // Only pooled props are reset; they are parked hidden under the job object for reuse.
        if (cactusList.Contains(c.gameObject) || fenceList.Contains(c.gameObject) || rockList.Contains(c.gameObject) || c.gameObject == grizzly)
        {
            c.gameObject.SetActive(false);
            c.transform.SetParent(JobTumbleweed.instance.transform);
            c.transform.position = Vector3.zero;
        }
    }

    void OnTriggerExit(Collider c) //when you get to the end of the convey
    {
        // A requested grizzly takes priority over a normal prop and is used only when not already
        // in the scene.
        if (spawnGrizzly && !grizzly.activeInHierarchy)
        {
            Spawn(grizzly, c.transform, false);
            spawnGrizzly = false;
        }
        else if (!lastFlatHadProp)
        {
            // The lastFlatHadProp flag makes a flat that just got a prop skip the next one.
            if (c.gameObject.name == "Flat" && UnityEngine.Random.Range(0f, 1f) < JobTumbleweed.instance.spawnRate) //check what rate we are at for spawning a prop. normally 1 in 10
            {
                lastFlatHadProp = true; //this is just incase we visualizd it and it exploded forwards before spawninfg a prop
                propRoll = UnityEngine.Random.Range(0f, 1f); //get a random float for each prop
                // Rolls share one 0 to 1 range: with rates 0.3 each, each normalized rate is a
                // third, so below 0.33 is a cactus, below 0.67 a fence, else a rock.
                if (propRoll < JobTumbleweed.instance.cactusRateNormalized) //cactus roll
                {
                    Spawn(cactusList, c.transform, true);
                }
                else if (propRoll < JobTumbleweed.instance.fenceRateNormalized + JobTumbleweed.instance.cactusRateNormalized) //fence roll
                {
                    Spawn(fenceList, c.transform, false);
                }
                else //rock roll
                {
                    Spawn(rockList, c.transform, true);
                }
            }
        }
        else
        {
            lastFlatHadProp = false;//if the last flatwe passed had a prop then set this false and we can go again next flat
        }
    }

    public void SpawnGrizzly()
    {
        spawnGrizzly = true;
    }

    /// <summary>
    /// Searches the pool from a random point and spawns the first inactive object; if all are
    /// active, nothing spawns.
    /// </summary>
    public void Spawn(List<GameObject> list, Transform spawnPoint, bool shift)
    {

        // The exclusive upper bound and the increment before use make the first index checked 1 to
        // Count-1, reaching 0 only after wrapping.
        int startIndex = UnityEngine.Random.Range(0, list.Count - 1); //grab a random index from our list
        //it will start looking at the next object in the list
        for (int i = 0; i < list.Count; i++) //for each object in the list
        {
            startIndex++;
            if (startIndex >= list.Count) //if we are at the end of the list, start again at zero
            {
                startIndex = 0;
            }//if this current obj is not in the scene already, a fake death
            if (!list[startIndex].activeInHierarchy) //then spawn it and break the loop and stop looking
            {
                Spawn(list[startIndex], spawnPoint, shift);
                break;
            }
        }
    }

    //if shift is true laterally shift the object or not
    public void Spawn(GameObject obj, Transform spawnPoint, bool shift)
    {
        // World position is set before parenting, and SetParent keeps it, so the prop stays put
        // relative to the link.
        obj.transform.position = spawnPoint.position; //set spot
        if (shift)
        {
            obj.transform.position = new Vector3(obj.transform.position.x + UnityEngine.Random.Range(-2.3f, 2.3f), obj.transform.position.y, obj.transform.position.z); //lateral shift
        }
        obj.transform.SetParent(spawnPoint, true); //set parent so it moves with the convey
        obj.SetActive(true); //turn to true and on she goes
    }
}
