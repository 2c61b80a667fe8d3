/*
 * Shows a slot as active or inactive by swapping its renderer's shared material. Activation
 * applies at once, while deactivation starts a short delayed coroutine on the global container, so
 * a slot switched back to active during that delay keeps its active material.
 */
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;

public class GridSlot : MonoBehaviour
{
    public GameObject mHeadset;

    private GridSlotState mState;
    private Renderer mRenderer;

    [SerializeField]
    private Material activeMat;
    [SerializeField]
    private Material inactiveMat;

    protected void Awake()
    {
        mRenderer = GetComponent<Renderer>();
    }

    protected void Start()
    {
        SetSlotState(GridSlotState.inactive);
    }

    public void SetSlotState(GridSlotState newState)
    {
        // The state is stored before the switch so a pending fade-out coroutine sees any later
        // change.
        mState = newState;

        switch (newState)
        {
            case GridSlotState.active:
                mRenderer.sharedMaterial = activeMat;
                break;
            case GridSlotState.inactive:
                GlobalCoroutineContainer.AddThread(FadeOutToInactive(), this);
                break;
        }
    }

    private IEnumerator FadeOutToInactive()
    {
        float time = Time.time;

        // Waits about 0.15 seconds of game time before applying the inactive material.
        while (Time.time - time < .15f)
        {
            yield return null;
        }
        if (mState == GridSlotState.inactive) mRenderer.sharedMaterial = inactiveMat;
    }

}
