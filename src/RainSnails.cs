/*
 * Rains rainObjects down in an endless cycle: after each random wait between rainMin and rainMax,
 * the next ungrabbed object is placed at a random point in a square around this object, randomly
 * rotated, activated and pushed along this object's down axis. Listed ungrabbed objects that enter
 * this trigger are moved back to a new random point in the same square.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RainSnails : MonoBehaviour {

    public List<GameObject> rainObjects;
    public float rainWidth;
    public float rainMax,
        rainMin;

    private int index;

    GameObject go;

    // Use this for initialization
    void Start () {
        StartCoroutine(SpawnSnails());
	}
	
	IEnumerator SpawnSnails()
    {
        for (int i = 0; i < rainObjects.Count; ++i)
        {
            yield return new WaitForSeconds(Random.Range(rainMin, rainMax));
            if (!rainObjects[i].GetComponent<ObjectBase>().isGrabbed)
            {
                // x and z each range over plus or minus rainWidth, so the square is 2·rainWidth
                // wide, centred on this transform at its height.
                rainObjects[i].transform.position = transform.position + new Vector3((Random.Range(-rainWidth, rainWidth)), 0, (Random.Range(-rainWidth, rainWidth)));
                rainObjects[i].transform.rotation = Random.rotation;
                rainObjects[i].SetActive(true);
                // The push uses -transform.up, so tilting the spawner tilts the throw.
                rainObjects[i].GetComponent<Rigidbody>().AddForce(transform.up * -100f);
            }
            if (i == rainObjects.Count - 1)
            {
                // With i at -1, ++i wraps it to 0, so the list repeats forever.
                i = -1;
            }
        }
        yield return null;
    }

    void OnDrawGizmos()
    {
        // The four lines outline the spawn square.
        Gizmos.DrawLine(transform.position + (Vector3.right * rainWidth) + (Vector3.forward * rainWidth), transform.position + (Vector3.left * rainWidth) + (Vector3.forward * rainWidth));
        Gizmos.DrawLine(transform.position + (Vector3.left * rainWidth) + (Vector3.forward * rainWidth), transform.position + (Vector3.left * rainWidth) + (Vector3.back * rainWidth));
        Gizmos.DrawLine(transform.position + (Vector3.right * rainWidth) + (Vector3.forward * rainWidth), transform.position + (Vector3.right * rainWidth) + (Vector3.back * rainWidth));
        Gizmos.DrawLine(transform.position + (Vector3.back * rainWidth) + (Vector3.right * rainWidth), transform.position + (Vector3.back * rainWidth) + (Vector3.left * rainWidth));
    }

    private void OnTriggerEnter(Collider other)
    {
        go = other.gameObject;
        if (rainObjects.Contains(go) && !go.GetComponent<ObjectBase>().isGrabbed)
        {
            go.transform.position = transform.position + new Vector3((Random.Range(-rainWidth, rainWidth)), 0, (Random.Range(-rainWidth, rainWidth)));
            go.transform.rotation = Random.rotation;
        }
    }
}
