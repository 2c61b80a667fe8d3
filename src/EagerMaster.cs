/*
 * Singleton MonoBehaviour that holds game-wide state: the player, the main camera, the audio
 * mixer, raycast layer masks, attack and scene-switch flags, the current tool and the vacuum fill
 * level. Awake publishes the instance, builds the layer masks, logs the device model and eye
 * texture size, and finds the tagged player and main camera. Update quits the application on
 * Escape. ToggleManipulator turns the headset-removal UI and the teleporter's parent object on or
 * off together and records the result in manipulatorDisabled.
 */
using UnityEngine;
using UnityEngine.Audio;

public class EagerMaster : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so it reads null until some EagerMaster has woken.
    /// </summary>
    public static EagerMaster instance;

    public GameObject player;
    public Camera mainCamera;

    public AudioMixer gvrMixer;

    public bool isSwitchingScenes;
    public int leashRayMask;
    public int edibleMask;

    public bool playerUnderAttack = false;
    public bool manipulatorDisabled = false;
    public Vector3 vacuuumPosition;

    public enum Tool { Leash, Teleporter };

    private float fill;
    public float vacuumFill {
        get {
            return fill;
        }
        set {
            // Clamps only the lower end: setting -3 stores 0, and there is no upper bound.
            fill = Mathf.Max(0f, value);
        }
    }

    public ObjectBase leashGrabbed;
    public ObjectBase leashHover;

    public Tool currentTool;

    public bool gameHasStarted = false;

    // Use this for initialization
    void Awake () {
        instance = this;

        // Mask of every layer except "Vacuumed". If that layer name is undefined, NameToLayer
        // returns -1 and C# masks the shift count to 31, so layer 31 is the one cleared instead.
        leashRayMask = ~(1 << LayerMask.NameToLayer("Vacuumed"));
        edibleMask = ~(1 << LayerMask.NameToLayer("FaceHugger"));

        if(SystemInfo.deviceModel == "Pixel") {
            Debug.Log("Yor device is a pixel, setting render scale ot 0.8");
        }
        else if(SystemInfo.deviceModel == "Google Pixel") {
            Debug.Log("Yor device is a google pixel, setting render scale ot 0.8");
        }
        else if(SystemInfo.deviceModel == "Google Pixel XL") {
            Debug.Log("Yor device is a google pixel XL");
        }
        else {
            Debug.Log("You are not on a pixel, setting render scale to default: Device is "+SystemInfo.deviceModel);
        }

        player = GameObject.FindGameObjectWithTag("Player");
        mainCamera = Camera.main;

        Debug.Log("EyeTextureWidth: "+UnityEngine.VR.VRSettings.eyeTextureWidth+" EyeTextureHeight: "+UnityEngine.VR.VRSettings.eyeTextureHeight);
        
    }

    public bool shouldRaycast = true;
    public AudioSource flatMixerSource;


    // Update is called once per frame
    void Update(){
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    public void ToggleManipulator(bool toggle) {

        HeadsetRemovalUIManager.instance.gameObject.SetActive(toggle);
        Teleporter.instance.transform.parent.gameObject.SetActive(toggle);

        if (!toggle) {
            // When disabling, moves the reticle 2 units straight below the player's position.
            CursorReticle.instance.transform.position = player.transform.position + Vector3.down * 2f;
        }

        // Stored inverted, so passing true clears the flag.
        manipulatorDisabled = !toggle;
    }
}
