using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger volume watching a list of objects: hasObjectInside and ObjectInside tell whether one of
/// objectChecks is inside and which. A caller may clear hasObjectInside once it has handled the
/// object; another listed object still inside is then picked up again.
/// </summary>
public class MultiObjectTrigger : MonoBehaviour
{
	public List<GameObject> objectChecks = new List<GameObject>();
	public bool hasObjectInside;

	public GameObject ObjectInside { get; private set; }

	private void OnTriggerEnter(Collider other)
	{
		check(other);
	}

	private void OnTriggerStay(Collider other)
	{
		if (!hasObjectInside)
		{
			check(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		GameObject listed = listedObject(other);
		if (listed != null && listed == ObjectInside)
		{
			hasObjectInside = false;
			ObjectInside = null;
		}
	}

	private void Update()
	{
		// An object destroyed, deactivated or taken off the list no longer counts as inside.
		if (hasObjectInside && (ObjectInside == null || !ObjectInside.activeInHierarchy || !objectChecks.Contains(ObjectInside)))
		{
			hasObjectInside = false;
			ObjectInside = null;
		}
	}

	private void OnDisable()
	{
		hasObjectInside = false;
		ObjectInside = null;
	}

	private void check(Collider other)
	{
		GameObject listed = listedObject(other);
		if (listed != null)
		{
			hasObjectInside = true;
			ObjectInside = listed;
		}
	}

	private GameObject listedObject(Collider other)
	{
		if (objectChecks.Contains(other.gameObject))
		{
			return other.gameObject;
		}
		if (other.attachedRigidbody != null && objectChecks.Contains(other.attachedRigidbody.gameObject))
		{
			return other.attachedRigidbody.gameObject;
		}
		return null;
	}
}
