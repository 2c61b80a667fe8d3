/*
 * Each frame, if follow is set, keeps swarm height units straight above follow's position.
 */
using Edelweiss.Coroutine;
using UnityEngine;

public class BaitScene : MonoBehaviour
{
	public GameObject follow;
	public GameObject swarm;
	public float height;

	void Update()
	{
		if (follow != null)
		{
			swarm.transform.position = follow.transform.position + Vector3.up * height;
		}
	}
}
