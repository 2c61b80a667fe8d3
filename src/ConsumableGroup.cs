/*
 * Measures how much of a fixed set of consumables is done, as a share of the entries that are
 * present and active, and can prune that set. Null and inactive entries are left out of both the
 * count and the divisor. CleanGroup removes them from the array for good, so an entry that becomes
 * active again later no longer counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConsumableGroup : MonoBehaviour
{
    [SerializeField]
    private VVRConsumable[] mConsumables;

    /// <summary>
    /// Checks each consumable group to see if it has been completely 'consumed'
    /// If there there are objects in the array that have not been 'consumed',
    /// return the percentage of objects that have been
    /// </summary>
    public float GetConsumableCompletionPercentage(bool countPartials)
    {
        // An unassigned or empty array returns 0 here, before the division further down.
        if(mConsumables == null || mConsumables.Length <= 0)
        {
            return 0;
        }

        int inactives = 0;
        float consumableCount = 0;
        for (int i = 0; i < mConsumables.Length; i++)
        {
            if (mConsumables[i] != null && mConsumables[i].gameObject.activeInHierarchy)
            {
                // Entries in either whole state add a full 1, the same as an entry whose total is
                // zero.
                if (mConsumables[i].currentObjectState == VVRConsumable.objectState.wholeShaking
                    || mConsumables[i].currentObjectState == VVRConsumable.objectState.wholeStatic)
                {
                    consumableCount += 1;
                }
                else if (mConsumables[i].totalVacuumValue == 0)
                {
                    //No want to divide by 0
                    consumableCount += 1;
                }
                else if (countPartials)
                {
                    // Example with countPartials true and four entries: one null, one whole, one
                    // at 3 of 6, and one with total 0. That gives 1 + 0.5 + 1 = 2.5 over 3 active
                    // entries, about 0.83. With countPartials false it gives 2/3.
                    consumableCount += mConsumables[i].currentVacuumValueCapped / mConsumables[i].totalVacuumValue;
                }
            }
            else
            {
                inactives += 1;
            }
        }

        // The divisor counts only the non-null, active entries, so skipped entries do not lower
        // the result.
        float completion = consumableCount / (mConsumables.Length - inactives);

        return completion;
    }

    public void CleanGroup()
    {
        int oldLength = mConsumables.Length;

        List<VVRConsumable> notNulls = new List<VVRConsumable>();
        for(int i = 0; i < mConsumables.Length; i++)
        {
            if (mConsumables[i] != null && mConsumables[i].gameObject.activeInHierarchy)
            {
                notNulls.Add(mConsumables[i]);
            }
        }

        // The kept entries stay in their original order in a new, shorter array that replaces the
        // serialized one.
        mConsumables = notNulls.ToArray();

        Debug.Log("Cleaned ConsumableList. Old length: " + oldLength + ", New length: " + mConsumables.Length);
    }
}
