/*
 * Drives a terminal's light mesh, sparks and power state from its child consumables and a child
 * lever switch. While any consumable is not whole, the light shows the dead mesh and the dead
 * sparks loop. The first time all are whole, a fill sound plays, the handle moves to 0 and the
 * state becomes Idle. After that, each lever change is mirrored through changePowerState.
 */
using UnityEngine;

public class OfficeTerminal : MonoBehaviour
{
    [SerializeField]
    private PowerState powerState;
    private PowerState previousPowerState;
    /// <summary>
    /// The lever state last passed to changePowerState; Update compares it with the switch's
    /// current state.
    /// </summary>
    private ObjectPowerSwitch.leverState lastLeverState;

    [SerializeField]
    private Renderer powerLight;
    [SerializeField]
    private ParticleSystem powerSparks;
    [SerializeField]
    private ParticleSystem deadSparks;
    [SerializeField]
    private MeshFilter lightOn;
    [SerializeField]
    private MeshFilter lightOff;
    [SerializeField]
    private MeshFilter lightIdle;
    [SerializeField]
    private MeshFilter lightDead;
    [SerializeField]
    private MeshFilter realLight;
    [SerializeField]
    private VVRConsumable[] consumableComponents;
    private ObjectPowerSwitch mSwitch;
    /// <summary>
    /// Set once the terminal first becomes full and never cleared, so the fill sound and handle
    /// reset happen a single time.
    /// </summary>
    private bool firstTimeFull;
    [SerializeField]
    private GvrAudioSource fillSound;

    public enum PowerState
    {
        Off,
        Idle,
        On,
        Dead
    }

    private void Awake()
    {
        consumableComponents = GetComponentsInChildren<VVRConsumable>();
        mSwitch = GetComponentInChildren<ObjectPowerSwitch>();
    }

    private void Update()
    {
        // Checking for full..
        if (IsFull())
        {
            if (!firstTimeFull)
            {
                firstTimeFull = true;

                fillSound.Play();

                mSwitch.MoveHandle(0f);
                deadSparks.Stop();
                changePowerState(ObjectPowerSwitch.leverState.idle);
            }

            // Reacts only when the lever changes or the light still shows dead, so sparks do not replay every frame.
            if (mSwitch != null && (mSwitch.currentLeverState != lastLeverState || realLight.sharedMesh == lightDead.sharedMesh))
            {
                deadSparks.Stop();
                changePowerState(mSwitch.currentLeverState);
            }
        }
        else
        {
            // When not full, the dead mesh is enforced every frame and the dead sparks restart
            // whenever they are not playing.
            if (realLight.mesh != lightDead.mesh)
            {
                realLight.mesh = lightDead.mesh;
            }
            if (!deadSparks.isPlaying)
            {
                deadSparks.Play();
            }
        }
    }

    private void changePowerState(ObjectPowerSwitch.leverState handleState)
    {
        // Recorded before the switch, so even an unhandled lever value counts as seen and the
        // power sparks still play.
        lastLeverState = handleState;

        powerSparks.Play();
        switch (handleState)
        {
            case ObjectPowerSwitch.leverState.on:
                realLight.mesh = lightOn.mesh;
                powerState = PowerState.On;
                break;
            case ObjectPowerSwitch.leverState.idle:
                realLight.mesh = lightIdle.mesh;
                powerState = PowerState.Idle;
                break;
            case ObjectPowerSwitch.leverState.off:
                realLight.mesh = lightOff.mesh;
                powerState = PowerState.Off;
                break;
            default:
                break;
        }
    }

    public bool IsFull()
    {
        // A null array counts as full, and so does an empty one, because the loop never runs; only
        // wholeStatic and wholeShaking count as whole.
        if (consumableComponents == null)
            return true;

        bool isFull = true;

        for (int i = 0; i < consumableComponents.Length; i++)
        {
            if (consumableComponents[i].currentObjectState != VVRConsumable.objectState.wholeStatic && consumableComponents[i].currentObjectState != VVRConsumable.objectState.wholeShaking)
            {
                isFull = false;
                break;
            }
        }

        return isFull;
    }

    public PowerState GetPowerState()
    {
        // While not full, the stored state is hidden and Idle is reported; for example, a terminal
        // left On reports Idle once a consumable is no longer whole.
        if (IsFull())
            return powerState;
        return PowerState.Idle;
    }
}
