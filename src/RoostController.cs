/*
 * Keeps roost objects split between two lists; occupyRoost and vacateRoost move one object across,
 * and ignore any object not already in the source list.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoostController : MonoBehaviour {
	
	public List<GameObject> unoccupiedRoostPositions;
	public List<GameObject> occupiedRoostPositions;

	void onDisable() {
		unoccupiedRoostPositions.Clear();
		occupiedRoostPositions.Clear();
	}

	public void occupyRoost(GameObject roost) {
		// List.Remove drops only the first match, so a duplicate entry would stay in the source
		// list.
		if(unoccupiedRoostPositions.Contains(roost))
		{
			unoccupiedRoostPositions.Remove(roost);
			occupiedRoostPositions.Add(roost);
		}
	}
		
	public void vacateRoost(GameObject roost) {
		if(occupiedRoostPositions.Contains(roost))
		{	
			occupiedRoostPositions.Remove(roost);
			unoccupiedRoostPositions.Add(roost);
		}
	}
}
