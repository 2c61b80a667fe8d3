/*
 * Like a grow-in effect, but once full size is reached the object keeps pulsing in scale until
 * Disable shrinks it away and deactivates it. The pulse runs on an endless loop. It ends only when
 * StopCoroutine is called or the object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnScalePulse : MonoBehaviour
{

    private Vector3 startScale;

    private Vector3 vanishScale;

    private float lerpVal;

    public float lerpSpeed = 8f;

    private Coroutine scaleCor;

    private bool scalingDown;

    private Quaternion startRotation;

    private Quaternion twisted;

    public float pulseSpeed = 1f;

    public float pulseScalar = 1.5f;

    private Vector3 pulseScale;

    void Awake()
    {
        this.startScale = this.gameObject.transform.localScale;
        // This is computed once in Awake. Changing pulseScalar afterwards does not change the
        // pulse size.
        this.pulseScale = this.startScale * pulseScalar;
    }

    void OnEnable()
    {
        if (!this.scalingDown)
        {
            this.scaleCor = StartCoroutine(this.ScaleUp());
        }
    }

    private IEnumerator ScaleUp()
    {
        this.lerpVal = 0f;

        while (this.lerpVal < 1f)
        {
            this.lerpVal += Time.deltaTime * lerpSpeed;
            this.gameObject.transform.localScale = Vector3.Lerp(Vector3.zero, this.startScale, this.lerpVal);
            yield return null;
        }

        while (true)
        {
            // Sin * 0.5 + 0.5 maps to the range 0 to 1. With the defaults, the scale swings
            // between startScale and 1.5 × startScale, with a period of 2π / pulseSpeed, about 6.3
            // s. Time.time ties the phase to the global clock, not to when the object was enabled.
            this.gameObject.transform.localScale = Vector3.Lerp(this.startScale, this.pulseScale, Mathf.Sin(Time.time * pulseSpeed) * 0.5f + 0.5f );

            yield return null;
        }
    }

    private IEnumerator ScaleDown()
    {
        this.lerpVal = 0f;
        while (this.lerpVal < 1f)
        {
            this.lerpVal += Time.deltaTime * lerpSpeed;
            // The shrink always starts from startScale, whatever size the pulse had reached.
            this.gameObject.transform.localScale = Vector3.Lerp(this.startScale, Vector3.zero, this.lerpVal);
            yield return null;
        }
        this.gameObject.transform.localScale = Vector3.zero;
        this.scaleCor = null;
        this.gameObject.SetActive(false);
        this.scalingDown = false;
    }

    public void Disable()
    {
        if (this.gameObject.activeInHierarchy && this.gameObject.transform.localScale != Vector3.zero)
        {
            if (this.scaleCor != null)
            {
                this.StopCoroutine(this.scaleCor);
            }
            this.scalingDown = true;
            this.scaleCor = StartCoroutine(this.ScaleDown());
        }
    }

}
