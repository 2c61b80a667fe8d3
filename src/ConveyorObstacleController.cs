using UnityEngine;
using Edelweiss.Coroutine;
using UnityEngine.Assertions;

/// <summary>
/// Holds the despawn and respawn colliders for conveyor obstacles.
/// </summary>
public class ConveyorObstacleController : MonoBehaviour {

    public Collider despawn;
    public Collider respawn;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
