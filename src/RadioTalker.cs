/*
 * Drives two glow transforms, a VVRConsumer's rest range and power, and a light's intensity from
 * the smoothed loudness of an audio source, scaling each from the value it had at Start. Any of
 * the four targets may be left unassigned, but sourceMeter must be set whenever one of them is.
 */
using UnityEngine;

public class RadioTalker : MonoBehaviour {

    public  AudioSourceLoudness         sourceMeter;

    public Transform                    littleGlow;
    public Transform                    bigGlow;
    public VVR_Point                    vvrLight;

    public VVRConsumer                  shaker;

    Vector3                             initLGS = new Vector3();
    Vector3                             initBGS = new Vector3();
    float                               initRR;
    float                               initRP;
    float                               initIntensity = 0f;

    public float                        lightBase   = 0.5f;
    public float                        lightScalar = 2f;

    // Use this for initialization
    void Start() {
        if (littleGlow != null) {
            initLGS = littleGlow.localScale;
        }
        if (bigGlow != null) {
            initBGS = bigGlow.localScale;
        }
        // restRange and restPower are captured once; Update overwrites them each frame from these
        // base values.
        if (shaker != null) {
            initRR  = shaker.restRange;
        }
        if (shaker != null) {
            initRP = shaker.restPower;
        }
        if (vvrLight != null) {
            initIntensity = vvrLight.intensity;
        }
    }

    // Update is called once per frame
    void Update() {
        // With loudness 0, littleGlow shrinks to nothing, bigGlow sits at unit scale, the shaker
        // rests at range 1.8 and power 0.15, and the light drops to lightBase. With loudness 1 and
        // a starting range of 2, restRange becomes 2 × 1.5 + 1.8 = 4.8.
        if (littleGlow != null) {
            littleGlow.localScale = initLGS * sourceMeter.lerpLoudness * 2.0f;
        }
        if (bigGlow != null) {
            bigGlow.localScale = initBGS * sourceMeter.lerpLoudness + new Vector3(1f, 1f, 1f);
        }
        if (shaker != null) {
            shaker.restRange  = initRR * sourceMeter.lerpLoudness * 1.5f + 1.8f;
            shaker.restPower = initRP * sourceMeter.lerpLoudness * 3f + 0.15f;
        }
        if (vvrLight != null) {
            vvrLight.intensity = initIntensity * sourceMeter.lerpLoudness * lightScalar + lightBase;
        }
    }
}
