/*
 * Moves a platform between its start and a point height meters above it when the button has been
 * pressed and the player is inside the trigger, carrying the player's height along. The coroutine
 * clears isMoving on arrival.
 */
using UnityEngine;
using System.Collections;

public class Elevator : MonoBehaviour {

	public ObjectButton button;
	public ObjectTrigger playerTrigger;
	private bool goingUp;
	public float moveSpeed = 2;		// In seconds
	public float height = 6;		// In meters
	private float moveSpeedCounter;
	private bool isMoving;

	private Vector3 playerPosition;
	private Vector3 startPos, destination;

	void Awake(){
		startPos = transform.position;
	}
	
	void Update () {
		if(button.hasBeenPressed && playerTrigger.objectInside){
		Debug.Log ("UPDATE");
			MoveElevator();
		}
	}

	void MoveElevator(){
		Debug.Log ("TRYING TO MOVE ELEVATOR");
		// Presses during a move are ignored. goingUp starts false, so the first move goes up.
		if(isMoving == false){
			isMoving = true;
			goingUp = !goingUp;
			moveSpeedCounter = 0;
			StartCoroutine(UpdateElevator());
		}
	}

	IEnumerator UpdateElevator () {
		Debug.Log ("STARTING ELEVATOR");
		if(goingUp == true){
			destination = startPos + Vector3.up * height;
			while(transform.position.y < destination.y){
				moveSpeedCounter += Time.deltaTime;
				// moveSpeed is the trip time: with 2 s and height 6, after 1 s t is 0.5 and the
				// platform is 3 m up.
				transform.position = Vector3.Lerp(startPos, destination, moveSpeedCounter / moveSpeed);

				playerPosition = EagerMaster.instance.player.transform.position;
				// Only the player's y follows the platform, so x and z stay where the player is.
				playerPosition.y = transform.position.y;
				EagerMaster.instance.player.transform.position = playerPosition;

				yield return null;
			}
			transform.position = destination;
		}
		else{
			while(transform.position.y > startPos.y){
				moveSpeedCounter += Time.deltaTime;
				// The downward trip lerps from the destination saved on the last upward trip.
				transform.position = Vector3.Lerp(destination, startPos, moveSpeedCounter / moveSpeed);

				playerPosition = EagerMaster.instance.player.transform.position;
				playerPosition.y = transform.position.y;
				EagerMaster.instance.player.transform.position = playerPosition;

				yield return null;
			}
			transform.position = startPos;
		}
		isMoving = false;
	}


}
