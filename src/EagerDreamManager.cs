/*
 * Each frame, shows a controller pivot that follows the Gvr controller's orientation, eases a ray
 * object toward that orientation while pushing it forward, and shows a colored status message
 * whenever the controller is not connected. UpdatePointer and UpdateStatusMessage each read
 * GvrController.State on their own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EagerDreamManager : MonoBehaviour {

    public GameObject controllerPivot;
    public GameObject messageCanvas;
    public Text messageText;
    public GameObject ray;
    public float moveSpeed;
    public float rotateLerp = 0.1f;

    void Awake() {
    }

    void Update() {
        UpdatePointer();
        UpdateStatusMessage();
    }

    void UpdatePointer() {
        // Update the pivot and visibility based on the controller state.

        if (GvrController.State != GvrConnectionState.Connected) {
            controllerPivot.SetActive(false);
        } else {
            controllerPivot.SetActive(true);
            controllerPivot.transform.rotation = GvrController.Orientation;
            // rotateLerp is a fixed fraction per frame: at 0.1 the ray closes a tenth of the
            // remaining angle each frame, so how fast it eases depends on the frame rate.
            ray.transform.rotation = Quaternion.Lerp(ray.transform.rotation, controllerPivot.transform.rotation, rotateLerp);
            Vector3 shootForward = ray.transform.position;
            shootForward += ray.transform.forward * moveSpeed;
            // The ray moves moveSpeed units along its own forward axis every frame without
            // deltaTime scaling, so it keeps travelling for as long as the controller stays
            // connected.
            ray.transform.position = shootForward;
        }
    }

    void UpdateStatusMessage() {
        // Update the text message to show details at the top.
        switch (GvrController.State) {
            case GvrConnectionState.Connected:
            // The canvas is hidden only while connected; every other state sets the text and color
            // before showing it.
            messageCanvas.SetActive(false);
            break;
            case GvrConnectionState.Disconnected:
            messageText.text = "Controller disconnected.";
            messageText.color = Color.white;
            messageCanvas.SetActive(true);
            break;
            case GvrConnectionState.Scanning:
            messageText.text = "Controller scanning...";
            messageText.color = Color.cyan;
            messageCanvas.SetActive(true);
            break;
            case GvrConnectionState.Connecting:
            messageText.text = "Controller connecting...";
            messageText.color = Color.yellow;
            messageCanvas.SetActive(true);
            break;
            case GvrConnectionState.Error:
            messageText.text = "ERROR: " + GvrController.ErrorDetails;
            messageText.color = Color.red;
            messageCanvas.SetActive(true);
            break;
            default:
            // Never happens.
            Debug.LogError("Invalid controller state: " + GvrController.State);
            break;
        }
    }
}
