using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger volume that reports whether the player (the camera, tagged MainCamera, or the rig
/// tagged Player) or the objectCheck object is inside it.
/// </summary>
public class ObjectTrigger : MonoBehaviour
{
	public GameObject objectCheck;

	// Every collider inside, so an object with several colliders counts until the last one leaves
	// and a new objectCheck already inside is reported at once.
	private List<Collider> inside = new List<Collider>();

	public bool objectInside
	{
		get
		{
			if (objectCheck == null)
			{
				return false;
			}
			removeGone();
			for (int i = 0; i < inside.Count; i++)
			{
				if (inside[i].gameObject == objectCheck || (inside[i].attachedRigidbody != null && inside[i].attachedRigidbody.gameObject == objectCheck))
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool playerInside
	{
		get
		{
			removeGone();
			for (int i = 0; i < inside.Count; i++)
			{
				if (isPlayer(inside[i]))
				{
					return true;
				}
			}
			return false;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!inside.Contains(other))
		{
			inside.Add(other);
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (!inside.Contains(other))
		{
			inside.Add(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		inside.Remove(other);
	}

	// A trigger switched off gets fresh enter messages when it is switched on again.
	private void OnDisable()
	{
		inside.Clear();
	}

	private static bool isPlayer(Collider other)
	{
		if (other.gameObject.tag == "MainCamera" || other.gameObject.tag == "Player")
		{
			return true;
		}
		return other.attachedRigidbody != null && other.attachedRigidbody.gameObject.tag == "Player";
	}

	// Colliders destroyed, disabled or deactivated while inside send no exit message.
	private void removeGone()
	{
		for (int i = inside.Count - 1; i >= 0; i--)
		{
			if (inside[i] == null || !inside[i].enabled || !inside[i].gameObject.activeInHierarchy)
			{
				inside.RemoveAt(i);
			}
		}
	}
}
