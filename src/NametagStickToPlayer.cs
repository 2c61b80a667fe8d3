/*
 * While sticking is true, each frame pins this object near the main camera at height 0.8, tilted
 * 23 degrees and turned to face the viewer.
 */
using UnityEngine;

public class NametagStickToPlayer : MonoBehaviour {

    public bool sticking;

    private void Update() {
        if(sticking) {
            transform.position = Camera.main.transform.position - Vector3.up * 0.4f + Camera.main.transform.forward.normalized * 0.1f;
            transform.position = new Vector3(transform.position.x - 0.2f, 0.8f, transform.position.z);
            transform.eulerAngles = new Vector3(23.0f, Camera.main.transform.eulerAngles.y - 180.0f, 0.0f);
        }
    }
}
