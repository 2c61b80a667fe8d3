/*
 * Endlessly cycles through invasionObjects: after each random wait between spawnMin and spawnMax,
 * the next ungrabbed object is placed on a circle of invasionRadius around the world origin,
 * randomly rotated and activated. Listed ungrabbed objects that enter this trigger are moved to a
 * random spot in a square around this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelugeInvasion : MonoBehaviour {

    public List<GameObject> invasionObjects;
    public float invasionRadius;
    public float spawnMax,
        spawnMin;

    private int index;

    Vector3 spawnPoint;
    Vector2 spawnCircle;

    GameObject go;

	// Use this for initialization
	void Start () {
        StartCoroutine(SpawnSnails());
	}
	
	IEnumerator SpawnSnails()
    {
        for (int i = 0; i < invasionObjects.Count; ++i)
        {
            yield return new WaitForSeconds(Random.Range(spawnMin, spawnMax));
            if (!invasionObjects[i].GetComponent<ObjectBase>().isGrabbed)
            {
                // Normalizing the random point pushes it out to the circle's edge rather than
                // leaving it inside.
                spawnCircle = Random.insideUnitCircle.normalized * invasionRadius;
                // Abs keeps z non-negative, so a circle point of (-3, -4) becomes (-3, 0.1, 4).
                spawnPoint = new Vector3(spawnCircle.x, 0.1f, Mathf.Abs(spawnCircle.y));
                invasionObjects[i].transform.position = spawnPoint;
                invasionObjects[i].transform.rotation = Random.rotation;
                invasionObjects[i].SetActive(true);
            }
            // Setting i to -1 lets ++i wrap it to 0, so the cycle restarts at the first object.
            if (i == invasionObjects.Count - 1)
            {
                i = -1;
            }
        }
        yield return null;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(Vector3.zero, invasionRadius);
    }

    private void OnTriggerEnter(Collider other)
    {
        go = other.gameObject;
        if (invasionObjects.Contains(go) && !go.GetComponent<ObjectBase>().isGrabbed)
        {
            go.transform.position = transform.position + new Vector3((Random.Range(-invasionRadius, invasionRadius)), 0, (Random.Range(-invasionRadius, invasionRadius)));
            go.transform.rotation = Random.rotation;
        }
    }
}
