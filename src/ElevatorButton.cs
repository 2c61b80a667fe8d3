/*
 * An elevator button that can be disabled temporarily or permanently by toggling the inherited
 * isButton and ungrabbable flags. Permanent disabling also slides the button along world forward,
 * animated by a curve unless skipped. Awake caches the renderer, clears both disabled states and
 * records the start position that the retraction is measured from.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ElevatorButton : ObjectButton
{
    [SerializeField] private Material enabledMaterial;
    [SerializeField] private Material litUpMaterial;

    [SerializeField] private float retractTime     = 0.5f;
    [SerializeField] private float retractDistance = 0.025f;

    [SerializeField] private AnimationCurve retractAnimation;

    private MeshRenderer mRenderer;

    private bool litUp = false;
    public void LightUp()
    {
        litUp = true;
        setMaterialByStatus();
    }

    private bool tempDisabled;
    private bool permDisabled;

    /// <summary>
    /// A temporary enable restores interactivity only when no permanent disable is in force, so the
    /// permanent state wins.
    /// </summary>
    public void SetTempDisabled(bool isDisabled)
    {
        tempDisabled = isDisabled;
        if (tempDisabled)
        {
            isButton   = false;
            ungrabbable = true;
        }
        else if (!permDisabled)
        {
            isButton   = true;
            ungrabbable = false;
        }
        setMaterialByStatus();
    }

    private Vector3 startPosition;

    public void SetPermDisabled(bool isDisabled,bool skipAnimation = false)
    {
        bool prevPerm = permDisabled;
        permDisabled = isDisabled;
        // Retraction runs only on the transition into the permanently disabled state, so repeated
        // calls with true do not restart the animation.
        if (permDisabled && permDisabled != prevPerm)
        {
            isButton   = false;
            ungrabbable = true;
            if(!skipAnimation)
                StartCoroutine(retractInAnimation());
            else
            {
                transform.position = startPosition + Vector3.forward*retractDistance;
            }
        }
        else if (!permDisabled && !tempDisabled)
        {
            isButton   = true;
            ungrabbable = false;
        }
        setMaterialByStatus();

    }

    IEnumerator retractInAnimation()
    {
        float timer = 0;

        Vector3 retractedPosition = startPosition + Vector3.forward * retractDistance;

        while (timer < retractTime)
        {
            timer += Time.deltaTime;

            // The final assignment after the loop snaps to the exact retracted position, whatever
            // t reached on the last frame.
            float t = timer / retractTime;
            float animatedT = retractAnimation.Evaluate(t);

            transform.position = startPosition*(1 - animatedT) + retractedPosition*animatedT;

            yield return null;
        }

        transform.position = retractedPosition;
    }
    
    /// <summary>
    /// Only litUp chooses the material; the disabled flags do not affect it, and nothing in this
    /// class sets litUp back to false.
    /// </summary>
    private void setMaterialByStatus()
    {
        if(litUp){
            mRenderer.material = litUpMaterial;
        }
        else
        {
            mRenderer.material = enabledMaterial;
        }
    }


    protected override void Awake()
    {
        base.Awake();

        mRenderer = GetComponent<MeshRenderer>();

        SetTempDisabled(false);
        SetPermDisabled(false, false);

        startPosition = transform.position;
    }
}

/// <summary>
/// Adds no members to ObjectButton.
/// </summary>
public class ElevatorButtonNew : ObjectButton
{
    
}
