/*
 * Links a three-way power lever to a boid display. Each lever change sets the environment, spinner
 * speed, music pitch target, indicator light and boid behaviour for on, idle or off. Update forces
 * idle on its first frame, then polls the switch and applies any new lever state with a click
 * sound, while the music pitch eases toward the target. lastLeverState is the shared record that
 * keeps each change from being applied twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoidTerminal : MonoBehaviour {

    [SerializeField]
    private BoidTerminal.PowerState powerState;
    private BoidTerminal.PowerState previousPowerState;

    private ObjectPowerSwitch.leverState lastLeverState;

    //For VFX
    [Header("FX")]
    [SerializeField]
	private Renderer	powerLight;
	[SerializeField]
	private ParticleSystem powerSparks;
	[SerializeField]
	private Material lightOn, lightOff, lightIdle, lightDead;

    private ObjectPowerSwitch mSwitch;
    private bool firstTimeFull = false;

    [Header("SFX")]
    public AudioEvent switchSound;
    public GvrAudioSource music;

    [Header("MOVEMENT")]
    public List<BoidController> boidz;
    public RotateObject spinner;

    [Header("ENIRONMENTS")]
    public ElevatorEnvironments environmentController;
    public ElizaEnvironmentProperties onEnvironment, idleEnvironment, offEnvironment;

    private float currPitch = 1;

    public enum PowerState {
        Off,
        Idle,
        On,
        Dead
    }

    void Awake(){
        mSwitch = GetComponentInChildren<ObjectPowerSwitch>();
    }

    void Update() {

        if (!firstTimeFull) {
            // Runs once, on the first Update, so the terminal starts idle with the handle moved to
            // 0 whatever its lever reported.
            firstTimeFull = true;
            changePowerState(ObjectPowerSwitch.leverState.idle);
            mSwitch.MoveHandle(0);
        }
        if (mSwitch != null && mSwitch.currentLeverState != lastLeverState) {
            changePowerState(mSwitch.currentLeverState);
            switchSound.Play();
        }

        if(Mathf.Abs(music.pitch - currPitch) > 0.01f)
        {
            // Each frame closes deltaTime of the remaining gap, about 1.7% at 60 frames per
            // second, and stops once within 0.01.
            music.pitch = Mathf.Lerp(music.pitch, currPitch, 1.0f * Time.deltaTime);
        }
    }

    private void changePowerState(ObjectPowerSwitch.leverState handleState) {
        // Recorded first so the next Update sees no difference and does not repeat the change.
        lastLeverState = handleState;
        powerSparks.Play ();
        switch (handleState)
        {
            case ObjectPowerSwitch.leverState.on:
                environmentController.MatchEnvironment(1f, onEnvironment);
                spinner.rotation.y = 50;
                currPitch = 2;
                powerState = PowerState.On;
                powerLight.sharedMaterial = lightOn;
                for(int i = 0; i < boidz.Count; i++)
                {
                    boidz[i].velocity = 8;
                }
				break;
            case ObjectPowerSwitch.leverState.idle:
                environmentController.MatchEnvironment(1f, idleEnvironment);
                spinner.rotation.y = 20;
                currPitch = 1;
                // Read before powerState is overwritten below: leaving Off powers the boids back
                // up, while coming down from On only slows them to 4.
                if(powerState == PowerState.Off)
                {
                    for (int i = 0; i < boidz.Count; i++)
                    {
                        boidz[i].PowerUpAll();
                    }
                }
                else
                {
                    for (int i = 0; i < boidz.Count; i++)
                    {
                        boidz[i].velocity = 4;
                    }
                }
                powerState = PowerState.Idle;
                powerLight.sharedMaterial = lightIdle;
                break;
			case ObjectPowerSwitch.leverState.off:
                environmentController.MatchEnvironment(1f, offEnvironment);
                spinner.rotation.y = 0;
                currPitch = 0.5f;
                powerLight.sharedMaterial = lightOff;
                powerState = PowerState.Off;
				for(int i = 0; i < boidz.Count; i++)
                {
                    boidz[i].PowerDownAll();
                }
                break;
		default:
			break;
		}
	}
}
