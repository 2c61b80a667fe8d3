/*
 * While the assigned audio source is playing, this sets the object's local scale every frame from
 * the loudness of the attached AudioSourceLoudness. When the source stops, it restores the scale
 * captured in Start.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSourceLoudness))]
public class C4Talker : MonoBehaviour
{
    [SerializeField] private GvrAudioSource talkerAudioSource;

    private AudioSourceLoudness mLoudnessModule;
    private Vector3 referenceScale;

    [SerializeField] private float  quietestYScale      = 0.5f;
    [SerializeField] private float  loudestYScale       = 1.5f;
    [SerializeField] private float  quietestXZScale     = 0.9f;
    [SerializeField] private float  loudestXZScale      = 1.2f;
    [SerializeField]private float loudnessLerpScalar = 5;

    // Start is called before the first frame update
    void Start()
    {
        mLoudnessModule = GetComponent<AudioSourceLoudness>();
        referenceScale  = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        if (talkerAudioSource.isPlaying)
        {
            // The scales are absolute values, not multiples of referenceScale. lerpLoudness is
            // multiplied by loudnessLerpScalar and Mathf.Lerp clamps t to 0..1, so with the
            // default 5 any loudness of 0.2 or more already gives the loudest values.
            float yScaleOffset =
                Mathf.Lerp(quietestYScale, loudestYScale, mLoudnessModule.lerpLoudness * loudnessLerpScalar);
            float xzScaleOffset =
                Mathf.Lerp(quietestXZScale, loudestXZScale, mLoudnessModule.lerpLoudness * loudnessLerpScalar);
            transform.localScale = new Vector3(xzScaleOffset, yScaleOffset, xzScaleOffset);
        }
        else
        {
            transform.localScale = referenceScale;
        }
    }
}
