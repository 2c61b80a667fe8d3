using UnityEngine;

// This 'tear' is spawned when the player's happiness tips to a negative and then relaunches toward them.
public class Tear : MonoBehaviour {
    private bool found;                     // It's found a collider that should deactivate it.
    private Vector3 startPosition;          // toward the player.
    private float t;                        // Piecewise AI count.


    void OnCollisionEnter (Collision collision) {
        // On first contact, physics is removed and the tear is driven by script toward the player.
        found = true;
        startPosition = transform.position;
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<Collider>());
	}
	
	// Update is called once per frame
	void Update () {
        if (found)
            AnimateTear();
	}
    private void AnimateTear () {
        t += 1f* Time.deltaTime;
        // The start point rises 4 units per second while t runs from 0 to 1 over one second. As a
        // result, the path arcs upward before reaching the player, and the tear is destroyed once
        // t passes 1.
        startPosition.y += 4 * Time.deltaTime;
        transform.position = Vector3.Lerp(startPosition, EagerMaster.instance.player.transform.position, t);
        if (t > 1f)
            Destroy(gameObject);
    }
}
