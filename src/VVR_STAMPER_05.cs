/*
 * Watches the water trigger each frame and, the first time it is satisfied, powers down all three
 * boid swarms.
 */
using UnityEngine;
using UnityEngine.UI;

public class VVR_STAMPER_05 : MonoBehaviour{

    public ObjectWater waterTrigger;

    public BoidController swarm1;
    public BoidController swarm2;
    public BoidController swarm3;

    /// <summary>
    /// Latch cleared on firing so the power-down happens only once.
    /// </summary>
    bool firstBool = true;
		
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if (waterTrigger.isSatisfied && firstBool)
        {
            firstBool = false;
            swarm1.PowerDownAll();
            swarm2.PowerDownAll();
            swarm3.PowerDownAll();
        }
	}
}
