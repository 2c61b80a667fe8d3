/*
 * Fades one light to zero over lightLerpTime seconds in a coroutine that callers can wait on, and
 * can cancel the fade to restore the light's starting brightness.
 */
using Edelweiss.Coroutine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneSelectLightFadeout : MonoBehaviour
{
    [SerializeField]
    VVR_Point fadeoutLight;
    float lightStartIntensity;

    [SerializeField]
    float lightLerpTime = 3f;
    SafeCoroutine lightFadeThread;

    // Start is called before the first frame update
    void Start()
    {
        // Recorded once; the fade starts from this value and a cancel puts it back.
        lightStartIntensity = fadeoutLight.intensity;
    }

    //Start lighting fading stuff
    public SafeCoroutine StartLightFadeSequence()
    {
        lightFadeThread = GlobalCoroutineContainer.AddThread(lightFadeSequence(), this);
        return lightFadeThread;
    }

    //Cancel it
    public void CancelLightFadeSequence()
    {
        if (lightFadeThread.IsRunning)
        {
            lightFadeThread.Stop();
        }
        fadeoutLight.intensity = lightStartIntensity;
    }

    //Light fades away slowly over time
    IEnumerator lightFadeSequence()
    {
        float timer = 0f;
        while (timer < lightLerpTime)
        {
            timer += Time.deltaTime;

            // With lightLerpTime 3, after 1.5 s t is 0.5 and the intensity is half. On the last
            // step t passes 1, and Mathf.Lerp clamps it, so the light ends at 0.
            float t = timer / lightLerpTime;

            fadeoutLight.intensity = Mathf.Lerp(lightStartIntensity, 0f, t);
            yield return null;

        }
        // The returned coroutine keeps running half a second after the light is off.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
    }
}
