using UnityEngine;

public class RotateBoidFlock : MonoBehaviour {
	public Space relativeTo; //Determines if we are moving to global/local space
	public Vector3 rotation; //The x/y/z rotations per second to rotate the object
	Transform myTransform;
	public PanopticonController panoController;

	void Start() {
		myTransform = transform;
	}

	void Update() {
		// deltaTime makes this per second; 90 degrees/s at 60 fps turns 1.5 degrees per frame.
		myTransform.Rotate(rotation * panoController.rotationScalar * Time.deltaTime, relativeTo); //Apply a rotation every frame
	}
}
