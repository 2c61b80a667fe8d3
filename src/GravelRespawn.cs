/*
 * Recycles this object's children as falling gravel. In Start every child is hidden and put in a
 * pool. While spawning is on, one pooled piece is shown every respawnFrequency seconds, up to
 * activeGravelCount at a time, each with random mass and drag. Any active piece that falls below
 * respawnHeight is moved back here, hidden and appended to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravelRespawn : MonoBehaviour {

  public float respawnFrequency = 0.5f;
  public int activeGravelCount = 10;
  public float respawnHeight;

  private List<GameObject> spawnPool = new List<GameObject>();
  private List<GameObject> active = new List<GameObject>();
  public bool spawning = false;

  private float timer = 0f;

  Rigidbody rb;

  // Use this for initialization
  private void Start() {
    foreach (Transform t in transform) {
      spawnPool.Add(t.gameObject);
      t.gameObject.SetActive(false);
    }
  }

  // Update is called once per frame
  private void Update() {
    // The timer runs even while spawning is off or the cap is reached, so the next spawn after
    // that can happen on the very next frame.
    timer += Time.deltaTime;
    if (spawning) {
      if (timer > respawnFrequency) {
        if (active.Count < activeGravelCount) {
          if (spawnPool != null) {
            if (spawnPool.Count > 0) {
              timer = 0f;
              // Pieces without a Rigidbody are still spawned; only the random mass (0.05–0.9) and
              // drag (0–0.5) are skipped.
              rb = spawnPool[0].GetComponent<Rigidbody>();
              if (rb != null) {
                rb.mass = Random.Range(0.05f, 0.9f);
                rb.drag = Random.Range(0f, 0.5f);
              }
              spawnPool[0].SetActive(true);
              active.Add(spawnPool[0]);
              spawnPool.RemoveAt(0);
            }
          }
        }
      }
    }

    for (int i = 0; i < active.Count; i++) {
      if (active[i].transform.position.y < respawnHeight) {
        // The piece is moved home before it is hidden, so when it is drawn from the pool again it
        // reappears at the spawner.
        active[i].transform.position = this.transform.position;
        active[i].SetActive(false);
        spawnPool.Add(active[i]);
        active.RemoveAt(i);
      }
    }

  }

}
