/*
 * Counts plugs as they are plugged in: the first starts the music, and the last shows the headset
 * and plays a success sound.
 */
using UnityEngine;

public class VVR_STAMPER_23_PLUGS : SceneBehaviorManager {

    [SerializeField]
    private DialUpPlugs [] plugs;

    [SerializeField]
    private GvrAudioSource music;
    [SerializeField]
    private GameObject headset;
    [SerializeField]
    private AudioSource successSound;

    /// <summary>
    /// As a float, this makes the volume division below produce a fraction.
    /// </summary>
    private float numberPlugged = 0f;

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
    }

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void PluggedIn()
    {
        numberPlugged++;

        if (numberPlugged == 1f)
        {
            music.Play();
        }
        else if (numberPlugged == plugs.Length)
        {
            headset.SetActive(true);
            successSound.Play();
        }

        // Volume is the plugged fraction; with four plugs it rises through 0.25, 0.5, 0.75 and 1.
        music.volume = numberPlugged / plugs.Length;
    }
}
