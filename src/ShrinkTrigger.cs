/*
 * Shrinks the spawner's point objects while they are inside this trigger and grows them back
 * otherwise. Start reparents the trigger under the main camera. The enter and exit callbacks set a
 * flag in shrinkObjects at the object's index in pointObjects. Update then eases each object's
 * scale toward zero or toward 4, according to its flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShrinkTrigger : MonoBehaviour
{
	public ObjectSpawner objSpawner;

	[HideInInspector]
	public List<bool> shrinkObjects;

	// Use this for initialization
	void Start ()
	{
		transform.parent = EagerMaster.instance.mainCamera.transform;
		shrinkObjects = new List<bool> ();

		for (int i = 0; i < objSpawner.sampleNumber; i++) {
			shrinkObjects.Add (false);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		HideWords ();
	}

	void HideWords()
	{
		for (int i = 0; i < objSpawner.pointObjects.Length; i++) {
			// Pads the flags when pointObjects outgrows the sampleNumber entries made in Start, so
			// each index read below exists.
			if (shrinkObjects.Count <= i) {
				shrinkObjects.Add (false);
			}

			if (shrinkObjects [i] == true) {
				// Lerping by 5 times deltaTime closes a share of the remaining gap each frame, for
				// example 0.25 at 20 fps, so the scale approaches its target gradually.
				objSpawner.pointObjects [i].transform.localScale = Vector3.Lerp (objSpawner.pointObjects [i].transform.localScale, Vector3.zero, 5f * Time.deltaTime);
			} else {
				objSpawner.pointObjects [i].transform.localScale = Vector3.Lerp (objSpawner.pointObjects [i].transform.localScale, Vector3.one * 4f, 5f * Time.deltaTime);
			}
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.tag == "ShrinkLookAt") {
			shrinkObjects [System.Array.IndexOf (objSpawner.pointObjects, other.gameObject)] = true;
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (other.tag == "ShrinkLookAt") {
			shrinkObjects [System.Array.IndexOf (objSpawner.pointObjects, other.gameObject)] = false;
		}
	}
}
