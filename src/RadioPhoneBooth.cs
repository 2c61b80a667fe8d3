/*
 * Runs a one-time phone booth sequence. The phone rings from Start until the player grabs it, and
 * then over five seconds the phone shrinks and distorts away while a headset grows and loses its
 * distortion. The headset script is switched on only after that morph finishes. Dropping stays
 * locked until the phone audio ends, five seconds pass and the hang-up clip starts, and then the
 * held object is dropped.
 */
using Edelweiss.Coroutine;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RadioPhoneBooth : SceneBehaviorManager {

    public ObjectBase radioHeadset;
    public ObjectBase phone;
    public GvrAudioSource phoneRingSound;
    public GvrAudioSource phoneSounds;

    public AudioClip phonePickUp;
    public AudioClip phoneDialTone;
    public AudioClip phonePutDown;

    [SerializeField] public Material phoneMat;
    [SerializeField] public Material headsetMat;

    [SerializeField] public GameObject headset;
    [SerializeField] public GameObject headsetEye;
    [SerializeField] public GameObject phoneGO;

    [SerializeField] public Headset headsetScript;

    private Vector3 phoneStartScale;
    private Vector3 headsetStartScale;
    private float flubberLerpMax = 5f;
    private float flubberLerp;
    private float flubberLerpCount;

    [SerializeField] public Vector4 flubberMaxIntensity;
    [SerializeField] public Vector3 flubberMaxIntensityV3;

    void Start()
    {
        phoneRingSound.Play();

        // The scales are saved before any change: the headset grows back to its saved size and the
        // phone shrinks from its saved size.
        headsetStartScale = headset.transform.localScale;
        phoneStartScale = phoneGO.transform.localScale;

        // The headset stays hidden and inactive until the phone is grabbed.
        headset.SetActive(false);
        headsetScript.isActivated = false;


        Debug.Log(flubberMaxIntensity);
        Debug.Log(flubberMaxIntensityV3);
        Debug.Log(Vector3.one);
        Debug.Log(Vector3.one * 0.5f);
        Debug.Log(Vector3.zero * 0.5f);
    }

    protected override void OnFirstTimeSceneActivated()
    {
        GlobalCoroutineContainer.AddThread(PhoneBoothSequence(), this);
    }

    IEnumerator PhoneBoothSequence()
    {
        // Wait for object to be grabbed.
        while(EagerMaster.instance.leashGrabbed != phone)
        {
            yield return null;
        }

        // Dropping is disabled here and re-enabled only at the end, so the phone stays held
        // through the whole morph and call.
        Manipulator.SetCanDrop(false);

        Debug.Log("Grabbed phone");

        phoneRingSound.Stop();
        phoneSounds.Play();

        headset.SetActive(true);

        while(flubberLerp < 1)
        {
            flubberLerpCount += Time.deltaTime;
            // The fraction is elapsed time over 5 seconds, clamped to 1. For example, after 2.5 s
            // it is 0.5, which leaves both objects at half their saved scale.
            flubberLerp = flubberLerpCount / flubberLerpMax;
            if(flubberLerp > 1)
            {
                flubberLerp = 1;
            }

            flubberMaxIntensity = Vector4.one * 0.01f;

            Debug.Log(flubberMaxIntensity);
            Debug.Log(flubberMaxIntensity.ToString());
            Debug.Log(flubberLerp);
            Debug.Log(Vector4.Lerp(flubberMaxIntensity, Vector4.zero, flubberLerp));
        
            headsetMat.SetVector("_Distortion", Vector4.Lerp(flubberMaxIntensity, Vector4.zero, flubberLerp));
            phoneMat.SetVector("_Distortion", Vector4.Lerp(Vector4.zero, flubberMaxIntensity, flubberLerp));

            headset.transform.localScale = Vector3.Lerp(Vector3.zero, headsetStartScale, flubberLerp);
            phoneGO.transform.localScale = Vector3.Lerp(phoneStartScale, Vector3.zero, flubberLerp);

            yield return null;
        }

        headsetScript.isActivated = true;

        // This waits for the audio started at the grab to end. If that clip is set to loop, the
        // wait does not end.
        while(phoneSounds.isPlaying)
        {
            yield return null;
        }

		yield return new WaitForSeconds(5f);

        phoneSounds.clip = phonePutDown;
        phoneSounds.loop = false;
        phoneSounds.Play();

        // Drop(true) releases the held object before dropping is allowed again.
        Manipulator.instance.Drop(true);
        Manipulator.SetCanDrop(true);
    }

}
