/*
 * Destroys its game object once lifeTime seconds have counted down past zero.
 */
using UnityEngine;

public class KillSwitch : MonoBehaviour {
  public float lifeTime = 10f;

  private void Update() {
    lifeTime -= Time.deltaTime;
    if (lifeTime < 0f)
      Destroy(gameObject);
  }
}
