/*
 * Additively loads the VVR_ROOT scene if no EagerMaster exists yet, then deactivates and destroys
 * its own parent object.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class EagerMasterLoader : MonoBehaviour {

    void Awake() {
        if (EagerMaster.instance == null) {
            SceneManager.LoadScene("VVR_ROOT", LoadSceneMode.Additive);
        }
        transform.parent.gameObject.SetActive(false);
        Destroy(transform.parent.gameObject);
    }

}
