/*
 * Reports whether one of the given colliders has entered this object's trigger. The result is
 * latched, so it stays true once set.
 */
using UnityEngine;

public class TutorialCoffeeTableSensor : MonoBehaviour
{

    private Collider[] targetObjectColliders;

    private bool playerPlacedObject;

    public TutorialCoffeeTableSensor()
    {
    }

    public void SetTargetObject( Collider[] obj )
    {
        // Setting a new set of colliders does not clear a result that was already latched.
        this.targetObjectColliders = obj;
    }

    void OnTriggerEnter( Collider c )
    {
        if( this.targetObjectColliders != null )
        {
            foreach( Collider col in this.targetObjectColliders )
            {
                if( c == col )
                {
                    // Nothing ever resets this flag, so removing the object later still reads as
                    // placed.
                    this.playerPlacedObject = true;
                }
            }
        }
    }

    public bool DidPlayerPutObjectOnCoffeeTable()
    {
        return this.playerPlacedObject;
    }

}
