/*
 * Writes the name of every object whose collision with this one begins to the Unity console.
 */
using UnityEngine;

public class ColliderFinder : MonoBehaviour {

  private void OnCollisionEnter(Collision other) {
    Debug.Log("I hit " + other.gameObject.name);
  }
}
