/*
 * Keeps one scene-wide registry of toast slices in two lists: slices loose in the kitchen and
 * slices stuck to the butter. Awake claims the static instance and destroys any later duplicate's
 * GameObject, and Start creates both lists, so the static add, remove and get methods work only
 * after that Start has run. A toaster registers slices as kitchen toast when it ejects them, the
 * butter moves a slice to the butter list when it sticks, and a vacuumed slice is removed from
 * both. Each frame, entries whose objects have been destroyed are pruned.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenToastManager : MonoBehaviour {

    private static KitchenToastManager      instance;

    private List<ObjectToast>               butterToast;
    private List<ObjectToast>               kitchenToast;

    //
    // Getting the instance of KitchenToastManager
    //
    private static KitchenToastManager      GetInstance() {
        // Returns null after logging an error, so the callers below skip their work when no
        // manager exists.
        if (instance != null) {
            return instance;
        } else {
            Debug.LogError("KitchenToastManager manager requested, but no instance exists!");
            return null;
        }
    }

    //
    // Standard initialization.
    //
    private void ensureOneInstance() {
        // The first manager to wake keeps the instance; later ones destroy their whole GameObject,
        // not just this component.
        if (instance == null) {
            instance = this;
        } else {
            Destroy(gameObject);
        }
    }

    void Awake() {
        ensureOneInstance();
    }

    //
    // Lists of toast instances
    //
    void Start() {
        butterToast     = new List<ObjectToast>();
        kitchenToast    = new List<ObjectToast>();
    }

    //
    // Public methods to add lists of toasts
    //
    public static void AddKitchenToast(ObjectToast newKitchenToast) {
        // Adds with no duplicate check; AddButterToast and RemoveToast remove every matching
        // entry.
        instance.kitchenToast.Add(newKitchenToast);
    }

    public static void AddButterToast(ObjectToast newButterToast) {
        if (GetInstance() != null) {
            // Every copy of the slice leaves the kitchen list as it joins the butter list. The i--
            // after RemoveAt keeps the loop from skipping the element that shifts into the freed
            // index.
            for (int   i = 0; i < instance.kitchenToast.Count; i++) {
                if (instance.kitchenToast[i] == newButterToast) {
                    instance.kitchenToast.RemoveAt(i);
                    i--;
                }
            }
            instance.butterToast.Add(newButterToast);
        }
    }

    public static void RemoveToast(ObjectToast removedToast) {
        if (GetInstance() != null) {
            for (int   i = 0; i < instance.kitchenToast.Count; i++) {
                if (instance.kitchenToast[i] == removedToast) {
                    instance.kitchenToast.RemoveAt(i);
                    i--;
                }
            }

            for (int  j = 0; j < instance.butterToast.Count; j++) {
                if (instance.butterToast[j] == removedToast) {
                    instance.butterToast.RemoveAt(j);
                    j--;
                }
            }
        }
    }

    //
    // Getter methods for toast lists
    //
    public static List<ObjectToast>         GetButterToast() {
        // Returns the live list rather than a copy, so callers see and can change the registry
        // directly.
        if (GetInstance() != null) {
            return instance.butterToast;
        } else {
            return null;
        }
    }

    public static List<ObjectToast>         GetKitchenToast() {
        if (GetInstance() != null) {
            return instance.kitchenToast;
        } else {
            return null;
        }
    }

    //
    // Clearing null references
    //
    private void checkForMissingToast() {
        // Unity's overloaded == reports destroyed objects as null, so this catches slices
        // destroyed elsewhere, such as by the butter after absorbing them.
        for (int i = 0; i < instance.kitchenToast.Count; i++) {
            if (instance.kitchenToast[i] == null) {
                instance.kitchenToast.RemoveAt(i);
                i--;
            }
        }

        for (int j = 0; j < instance.butterToast.Count; j++) {
            if (instance.butterToast[j] == null) {
                instance.butterToast.RemoveAt(j);
                j--;
            }
        }
    }

    void Update() {
        checkForMissingToast();
    }
}
