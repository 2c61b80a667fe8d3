/*
 * Moves the object through the nodes waypoints at speed units per second, advancing to the next
 * node on arrival and wrapping back to the first. Without looping, it stops after the last node.
 * When the object is selected, gizmos draw the nodes, and the lines between them only if there are
 * more than two nodes.
 */
using UnityEngine;

public class TransformFollow : MonoBehaviour 
{
	private bool finished;
	
	public Vector3[] nodes;
	
	private int currentNode;
	
	[Range(0, 10)]
	public float speed = 4f;

	public bool looping = true;
		
		/// GIZMOS - Helps visualize the movement at runtime. Assign some nodes to make it work.
	void OnDrawGizmosSelected ()
	{
		if (nodes != null) 
		{
			for (int i = 0; i < nodes.Length; i++) 
			{
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere (nodes [i], 0.1f);
				if(nodes.Length > 2)
				{
					if (i + 1 >= nodes.Length && looping)
					{
						Gizmos.DrawLine (nodes [i], nodes [0]);
					} else if (i + 1 < nodes.Length)
					{
						Gizmos.DrawLine (nodes [i], nodes [i + 1]);
					}
				}
			}
		}
	}

	void Update () 
	{
		// MoveTowards the target position node.
		if(Vector3.Distance(transform.position, nodes[currentNode]) < speed * Time.deltaTime)
		{
			if(!looping && (currentNode + 1) >= nodes.Length)
			{
				finished = true;
			}
			currentNode = ((currentNode + 1) >= nodes.Length) ? 0 : (currentNode + 1);
			
		}

		if(looping || !finished){
		transform.position = Vector3.MoveTowards(transform.position, nodes[currentNode], speed * Time.deltaTime);
		}
	}
	
	public Vector3 destination()
	{
		return nodes[currentNode];	
	}
}
