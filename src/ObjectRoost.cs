/*
 * Registers this roost point as unoccupied with its RoostController when enabled, and draws a
 * gizmo for it.
 */
using UnityEngine;

public class ObjectRoost : MonoBehaviour 
{
  
	public RoostController roostController;

  	void OnDrawGizmos()
  	{
  		Gizmos.color = Color.green;
  		Gizmos.DrawSphere(transform.position, 0.05f);
  		Gizmos.DrawLine(transform.position, transform.position + (transform.forward * 0.3f));
  	}

  	void OnEnable()
  	{
		// Checking both lists keeps a re-enabled roost from being added twice or from being marked
		// free while occupied.
		if (!roostController.unoccupiedRoostPositions.Contains(gameObject) &&
			!roostController.occupiedRoostPositions.Contains(gameObject))
		{
			roostController.unoccupiedRoostPositions.Add(gameObject);
		}
  	}

}
