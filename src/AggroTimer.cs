using UnityEngine;

/// <summary>
/// Escalates a swarm over time: search, then chase, then one boid is placed at the player as a last
/// resort.
/// </summary>
public class AggroTimer : MonoBehaviour {

	public BoidController aggroSwarm;
	public float searchTimer = 30f; //when to initiate target searching phase
	public float chaseTimer = 120f; //when to initiate chase phase
	public float failsafeTimer = 200f; //when to place monster directly infront of player

	protected bool hasAdded = false;
	protected bool triggeredAggro = false;
	protected bool triggeredChase = false;
	protected bool triggeredFailsafe = false;
	// Update is called once per frame
	protected virtual void Update () {
		// Timers keep counting below zero; the triggered flags make each phase fire only once.
		searchTimer -= Time.deltaTime;
		failsafeTimer -= Time.deltaTime;
		chaseTimer -= Time.deltaTime;
		if(searchTimer < 0 && !triggeredAggro)
		{
			aggroSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.search);
			triggeredAggro = true;
		}
		if(chaseTimer < 0 && !triggeredChase)
		{
			aggroSwarm.SetSwarmBehavior(ObjectBoid.behaviorMode.chase);
			triggeredChase = true;
		}

		if(failsafeTimer < 0 && !triggeredFailsafe)
		{
			triggeredFailsafe = true;
			if(aggroSwarm.boidList[0] != null && !hasAdded)
			{
				hasAdded = true;
				// Places the boid one unit up and one along world forward from the camera, not the
				// camera's facing direction.
				aggroSwarm.boidList[0].transform.position = Camera.main.transform.position + Vector3.up + Vector3.forward;
				aggroSwarm.boidList[0].SetBehaviorMode(ObjectBoid.behaviorMode.chase);
			}
		}
	}
}
