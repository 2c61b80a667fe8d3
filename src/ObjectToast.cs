/*
 * Marks a slice of toast, carries the cooking stage the toaster gave it, and removes it from
 * KitchenToastManager when its own consumable is vacuumed up.
 */
using UnityEngine;

public class  ObjectToast : ObjectBase {

    Coroutine                                   poolCoroutine;

    [HideInInspector]
    public ObjectToaster.Toast                  toastState;

    VVRConsumable mConsumable;
    protected override void Start() {
        base.Start();
        mConsumable = GetComponent<VVRConsumable>();
        VVRConsumable.OnVacuumedUpEvent += onConsumed;
    }

    private void onConsumed(VVRConsumable consumedObject)
    {
        // The vacuum event is static and fires for every consumable, so only this slice's own
        // consumable counts.
        if (consumedObject == mConsumable)
            KitchenToastManager.RemoveToast(this);
    }

    /// <summary>
    /// Unsubscribes so the static event no longer calls into a destroyed slice.
    /// </summary>
    void OnDestroy() {
        VVRConsumable.OnVacuumedUpEvent -= onConsumed;
    }

}
