/*
 * Spawns a data pickup pushed backward, lowers EagerMaster's vacuumFill by dataValue, and destroys
 * itself on entering a trigger under a VVRConsumable.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ObjectData : MonoBehaviour {

    VVRConsumable dataBase;
    bool safetyStop;

    public float addTime = 2f;
    public float dataValue = 10f;

    private void Awake()
    {
    }

    void Start ()
    {
        GetComponent<Rigidbody>().AddForce(transform.forward * -2, ForceMode.Impulse);
        EagerMaster.instance.vacuumFill -= dataValue;
	}

    private void OnTriggerEnter(Collider col)
    {
        dataBase = col.GetComponentInParent<VVRConsumable>();

        if (dataBase != null && !safetyStop)
        {
            Destroy(this.gameObject);
            // Destroy is deferred, so this flag stops repeat destroys from further triggers.
            safetyStop = true;
        }
    }

}
