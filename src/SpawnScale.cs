/*
 * Grows the object from zero to its original scale whenever it is enabled. Disable shrinks it back
 * to zero and then deactivates it. Awake records the starting scale and rotation once. Both
 * coroutines use those values. The scaleCor and scalingDown fields keep the two animations from
 * running at the same time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnScale : MonoBehaviour
{

    private Vector3 startScale;

    private Vector3 vanishScale;

    private float lerpVal;

    private float lerpSpeed = 8f;

    private Coroutine scaleCor;

    private bool scalingDown;

    public bool rotate;

    private Quaternion startRotation;

    private Quaternion twisted;

    void Awake()
    {
        this.startScale = this.gameObject.transform.localScale;
        this.startRotation = this.transform.rotation;
        this.twisted = this.startRotation * Quaternion.AngleAxis(-10f, Vector3.up);
    }

    void OnEnable()
    {
        if (!this.scalingDown)
        {
            // Skipped while a shrink is in progress, so that a scale-up cannot fight the shrink
            // over localScale.
            this.scaleCor = StartCoroutine(this.ScaleUp());
        }
    }

    private IEnumerator ScaleUp()
    {
        this.lerpVal = 0f;
        this.transform.rotation = this.startRotation;
        while (this.lerpVal < 1f)
        {
            // At lerpSpeed 8, lerpVal reaches 1 after about 1/8 s. Vector3.Lerp clamps t, so any
            // overshoot still gives startScale.
            this.lerpVal += Time.deltaTime * lerpSpeed;
            this.gameObject.transform.localScale = Vector3.Lerp(Vector3.zero, this.startScale, this.lerpVal);
            yield return null;
        }
        this.lerpVal = 0f;
        while (this.lerpVal < 1f)
        {
            // This second phase lasts about 1 / 0.08 = 12.5 s. When rotate is set, it turns the
            // object 2.5 degrees per second about its local up axis. That comes to roughly 31
            // degrees over the phase.
            this.lerpVal += Time.deltaTime * 0.04f * 2f;
            if (this.rotate)
            {
                if (Mathf.Abs(this.transform.rotation.y - this.startRotation.y) < 10)
                {
                    this.transform.Rotate(Vector3.up * 2.5f * Time.deltaTime);
                }
            }
            yield return null;
        }
        this.gameObject.transform.localScale = this.startScale;
        this.scaleCor = null;
    }

    private IEnumerator ScaleDown()
    {
        this.lerpVal = 0f;
        while (this.lerpVal < 1f)
        {
            this.lerpVal += Time.deltaTime * lerpSpeed;
            this.gameObject.transform.localScale = Vector3.Lerp(this.startScale, Vector3.zero, this.lerpVal);
            yield return null;
        }
        this.gameObject.transform.localScale = Vector3.zero;
        this.scaleCor = null;
        this.gameObject.SetActive(false);
        this.scalingDown = false;
    }

    /// <summary>
    /// Does nothing if the object is inactive or already at zero scale. Otherwise it stops any
    /// running scale coroutine first, so that only ScaleDown writes localScale.
    /// </summary>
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
