/*
 * Scales a mouth transform between its starting size and a multiple of that size, driven each
 * frame by the loudness value of an AudioSourceLoudness component.
 */
using UnityEngine;

public class ChazTalk : MonoBehaviour {

    public AudioSourceLoudness asl;

    private Vector3 startScale, maxScale;

    public Transform mouth;

    public float maxScaleVal = 1.25f;

    public float lerpSpeed = 4f;

    public bool invertTalk;

    void Awake() {
        startScale = mouth.localScale;
        maxScale = startScale * maxScaleVal;
        if(asl == null) {
            asl = GetComponentInParent<AudioSourceLoudness>();
        }
        if (invertTalk) {
            // With the default 1.25 this becomes 0.8, so loud audio shrinks the mouth instead of
            // enlarging it.
            maxScaleVal = 1 / maxScaleVal;
        }
        maxScale = startScale * maxScaleVal;
    }

    void Update() {
        if (mouth != null) {
            mouth.localScale = Vector3.Lerp(startScale, maxScale, asl.lerpLoudness*lerpSpeed);
        }
    }

}
