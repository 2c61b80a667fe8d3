using UnityEngine;

/// <summary>
/// Scatters sampleNumber objects, each a random pick from objects, at random points on a ring
/// around this transform. ChangeObjects swaps every one for a new random pick on the same point.
/// </summary>
public class ObjectSpawner : MonoBehaviour
{
	public GameObject[] objects;
	public int sampleNumber = 20;
	public float minRadius = 3f;
	public float maxRadius = 15f;

	[HideInInspector]
	public GameObject[] pointObjects = new GameObject[0];

	private Vector3[] points;

	private void Awake()
	{
		samplePoints();
		spawnObjects();
	}

	public void ChangeObjects()
	{
		for (int i = 0; i < pointObjects.Length; i++)
		{
			if (pointObjects[i] != null)
			{
				Destroy(pointObjects[i]);
			}
		}
		spawnObjects();
	}

	private void samplePoints()
	{
		points = new Vector3[Mathf.Max(0, sampleNumber)];
		for (int i = 0; i < points.Length; i++)
		{
			float angle = Random.Range(0f, Mathf.PI * 2f);
			float distance = Random.Range(minRadius, maxRadius);
			points[i] = new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance);
		}
	}

	// One object per point, kept in point order so index i always belongs to point i.
	private void spawnObjects()
	{
		var choices = new System.Collections.Generic.List<GameObject>();
		if (objects != null)
		{
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i] != null)
				{
					choices.Add(objects[i]);
				}
			}
		}
		if (choices.Count == 0)
		{
			pointObjects = new GameObject[0];
			return;
		}
		pointObjects = new GameObject[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			GameObject spawned = Instantiate(choices[Random.Range(0, choices.Count)], transform);
			spawned.transform.localPosition = points[i];
			spawned.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
			pointObjects[i] = spawned;
		}
	}
}
