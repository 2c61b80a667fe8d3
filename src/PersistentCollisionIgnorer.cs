/*
 * Remembers which colliders this object's collider ignores and reapplies those pairs each time the
 * component is enabled. Each ignore call updates both the physics pair and the recorded list. The
 * pair overload does this on both objects, so each side records the other.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentCollisionIgnorer : MonoBehaviour
{
    bool initialized = false;
    public Collider mCollider { get; private set; }
    List<Collider> ignoredColliders = new List<Collider>();
    private void Start()
    {
        Initialize();
    }
    void Initialize()
    {
        if (!initialized)
        {
            mCollider = GetComponent<Collider>();
            initialized = true;
        }
    }
    public void SetIgnoreCollision(PersistentCollisionIgnorer other, bool ignore)
    {
        SetIgnoreCollision(new Collider[] { other.mCollider }, ignore);
        other.SetIgnoreCollision(new Collider[] { mCollider }, ignore);
    }
    public void SetIgnoreCollision(Collider[] collidersIn, bool ignore)
    {
        for(int i = 0; i < collidersIn.Length; i++)
        {
            Physics.IgnoreCollision(collidersIn[i], mCollider, ignore);
        }
        if (ignore)
        {
            for (int i = 0; i < collidersIn.Length; i++)
            {
                // Skips colliders already recorded, so the list holds each collider at most once.
                if (!ignoredColliders.Contains(collidersIn[i]))
                {
                    ignoredColliders.Add(collidersIn[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < collidersIn.Length; i++)
            {
                while (ignoredColliders.Contains(collidersIn[i]))
                {
                    ignoredColliders.Remove(collidersIn[i]);
                }
            }
        }
    }
    private void OnEnable()
    {
        // OnEnable runs before Start, so the collider is fetched here too, and the flag makes only
        // the first call do the fetch.
        Initialize();
        for (int i = 0; i < ignoredColliders.Count; i++)
        {
            // Reapplies every recorded pair using the default ignore value of true.
            Physics.IgnoreCollision(ignoredColliders[i], mCollider);
        }
    }
}
