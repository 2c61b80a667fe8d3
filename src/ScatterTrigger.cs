using UnityEngine;
using System;
using System.Collections.Generic;

public class ScatterTrigger : MonoBehaviour {
		
		public enum TriggerType
		{
			Swarm,
			Proximity
		}
	
		public TriggerType triggerType;
		public List<BoidController> swarms = new List<BoidController>();
		public bool onlyTriggerOnPlayerCollide; /// should this only trigger on player collide, or will it treat any inbound collider as an aggro event?
		[Range(0.1f,20)]
		public float distance = 5f;

		void OnTriggerEnter(Collider other){
			// Matches by object name, so with the flag set only an object named exactly "Camera"
			// counts as the player.
			if(!onlyTriggerOnPlayerCollide || other.gameObject.name == "Camera")
			{
				if(triggerType == TriggerType.Swarm)
				{
					foreach(BoidController swarm in swarms)
					{
						GlobalCoroutineContainer.AddThread(swarm.ScatterSwarm(4,3), swarm);
					}
				}
			
				else if(triggerType == TriggerType.Proximity)
				{
				
				}
			}

		}
		
}
