/*
 * Drops a girder into place: it starts 5 to 25 units above its parent and sinks at a random 0.25
 * to 0.75 units per second. At the slowest speed, a girder starting 25 units up takes 100 seconds.
 */
using UnityEngine;

public class BackstageGlobeAnimations : MonoBehaviour
{
    [SerializeField] private GameObject girder;
    private float moveSpeed;
    private bool doneMoving;

	void Start ()
    {
        girder.transform.localPosition = Vector3.up * Random.Range(5f, 25f);
        moveSpeed = Random.Range(0.25f, 0.75f);
	}
	
	void Update ()
    {
        if (!doneMoving)
        {
            MoveGirderIntoPosition();
        }
	}

    private void MoveGirderIntoPosition()
    {
        girder.transform.localPosition = Vector3.up * (girder.transform.localPosition.y - moveSpeed * Time.deltaTime);
        // Movement stops on the first frame the girder falls below zero, so it can rest slightly
        // below its parent rather than exactly at zero.
        if (girder.transform.localPosition.y < 0)
        {
            doneMoving = true;
        }
    }
}
