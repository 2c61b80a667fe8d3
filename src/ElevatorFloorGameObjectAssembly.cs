/*
 * Measures a spawned floor's vertical extent from its top and bottom renderers, so floors can be
 * stacked end to end.
 */
using UnityEngine;

public class ElevatorFloorGameObjectAssembly : MonoBehaviour {
    [SerializeField]
    Renderer floorTop;
    [SerializeField]
    Renderer floorBottom;
    public GvrAudioSource mAudioSource;

    public float GetFloorHeight() {
        if (floorTop != null && floorBottom != null) {
            // Height spans from the top renderer's highest point down to the bottom renderer's
            // lowest point; it is 0 if either renderer is unassigned.
            return floorTop.bounds.max.y - floorBottom.bounds.min.y;
        } else {
            return 0f;
        }
    }

    public Vector3 GetFloorTopPoint() {
        if (floorTop != null) {
            // The y is the top of the floorTop bounds, and that y is what the stacking uses.
            return new Vector3() {
                x = floorTop.bounds.min.x + (floorTop.bounds.max.x / 2f),
                y = floorTop.bounds.max.y,
                z = floorTop.bounds.min.z + (floorTop.bounds.max.z / 2f) };
        } else {
            // Vector2.zero converts to a zero Vector3.
            return Vector2.zero;
        }
    }

    public Vector3 GetFloorBottomPoint() {
        if (floorBottom != null) {
            return new Vector3() {
                x = floorBottom.bounds.min.x + (floorBottom.bounds.max.x / 2f),
                y = floorBottom.bounds.min.y,
                z = floorBottom.bounds.min.z + (floorBottom.bounds.max.z / 2f) };
        } else {
            return Vector2.zero;
        }
    }
}
