/*
 * Drives a 3D cursor that follows the manipulator's grab point each LateUpdate. It picks a target
 * colour from the grab state and eases the renderer's colour toward it. Scale eases between a
 * half-size grab scale and the starting scale, and shrinks toward zero while scenes switch or
 * hideCursor is set. Awake publishes the static instance so other scripts can reach this cursor.
 */
using UnityEngine;

public class CursorReticle : MonoBehaviour {

public static CursorReticle instance;

public Transform cursorTransform;
public bool objectNear;
public float scaleChangeSpeed = 0.25f;
public float colorChangeSpeed = 0.25f;
public float scaleConstant = 1;

public Color noGrabColor;
public Color airColor;
public Color grabColor;
public Color buttonColor;
Color cursorColor;
Color targetColor;

public Material outerCursorMaterial;
[HideInInspector]
public Vector3 originalScale;
[HideInInspector]
public Vector3 grabScale;
public Renderer stateRenderer;
bool canTeleport;
Vector3 workingScale;

public bool hideCursor;


void Awake () {
		cursorTransform = transform;
		instance = this;
	}

void Start () {
  scaleConstant = 1;
	// Captured in Start, so whatever scale the object has in the scene becomes the rest size;
	// grabScale is half of it.
	originalScale = transform.localScale;
	workingScale = originalScale;
	grabScale = originalScale * 0.5f;
}
	
void LateUpdate () {
	MoveCursor ();
	ChangeCursorColor ();
}

void MoveCursor() {
	if (Manipulator.instance.isGrabbing()) {
				if (targetColor != grabColor) {
					targetColor = grabColor;
				}
				transform.position = Manipulator.instance.grabLocation;
        workingScale = Vector3.Lerp (workingScale, grabScale, scaleChangeSpeed);
        transform.localScale = workingScale * scaleConstant;
		} 
	else {
			// Only the position lerp depends on this check, because the if has no braces; the
			// colour switch below runs on every non-grab frame. scaleChangeSpeed is a per-frame
			// fraction, so 0.25 closes a quarter of the remaining gap each frame.
			if(!Teleporter.instance.isLerpingToPosition)
				transform.position = Vector3.Lerp (transform.position, Manipulator.instance.grabLocation, scaleChangeSpeed);
				switch (Manipulator.instance.currentGrabbableStatus) {
				case Manipulator.grabbableStatus.grabbable:
					targetColor = grabColor;
					break;
				case Manipulator.grabbableStatus.button:
					targetColor = buttonColor;
					break;
				case Manipulator.grabbableStatus.neutral:
					targetColor = noGrabColor;
					break;
				case Manipulator.grabbableStatus.noHit:
					targetColor = airColor;
					break;
				default:
					targetColor = noGrabColor;
					break;
				}
		}
	
	// if scene switching, hide cursor
	if (EagerMaster.instance.isSwitchingScenes || hideCursor) {
    scaleConstant = 1;
    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.1f);
		}
	else {
		// Runs after either branch, so while grabbing it also pulls the grab-shrunk workingScale
		// back toward originalScale in the same frame.
		workingScale = Vector3.Lerp (workingScale, originalScale, 3 * Time.deltaTime);
		transform.localScale = workingScale * scaleConstant;
    }
  cursorTransform = transform;
}

void ChangeCursorColor() {
	cursorColor = Color.Lerp (cursorColor, targetColor, colorChangeSpeed);
	stateRenderer.material.SetColor ("_Color", cursorColor);
}

}
