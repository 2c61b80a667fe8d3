/*
 * Counts down three timers each frame and switches the swarm to chase once. It uses
 * conditionalTimer when condition is true and searchTimer otherwise. When failsafeTimer expires,
 * it also places the first boid one unit up and one unit forward (world axes) from the main camera
 * and sets that boid chasing.
 */
using UnityEngine;

public class OfficeAggroTimer : AggroTimer {

public float conditionalTimer;
public bool condition = true;

void Start ()
{	
	
}
	
// Update is called once per frame
protected override void Update ()
	{	
		searchTimer -= Time.deltaTime;
		conditionalTimer -= Time.deltaTime;
		failsafeTimer -= Time.deltaTime;
		
		if(condition) {
			if(conditionalTimer < 0 && !triggeredAggro) {
				//start hugging the player
				aggroSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.chase);
				triggeredAggro = true;
			}
		}
		else if(searchTimer < 0 && !triggeredAggro) {
			//start hugging the player
			aggroSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.chase);
			triggeredAggro = true;
		}
		if(failsafeTimer < 0 && !triggeredFailsafe) {
			triggeredFailsafe = true;
			if(aggroSwarm.boidList[0] != null && !hasAdded)
			{
				hasAdded = true;
				aggroSwarm.boidList[0].transform.position = Camera.main.transform.position + Vector3.up + Vector3.forward;
				aggroSwarm.boidList[0].SetBehaviorMode(ObjectBoid.behaviorMode.chase);
			}
		}	
	}
}
