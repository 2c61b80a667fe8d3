/*
 * Mirrors GvrController and headset state onto a panel of text meshes and small proxy objects each
 * frame. It shows orientation angles, acceleration, the click, app and touch flags, the touchpad
 * position and the main camera's rotation. Most readouts pair a number with a moved or rotated
 * object, so the value can be seen as well as read. Every value is polled fresh from
 * GvrController's static properties or the camera, and nothing carries over between frames.
 */
using UnityEngine;

public class FakeDebug : MonoBehaviour {

    [SerializeField] private TextMesh gyroX;
    [SerializeField] private TextMesh gyroY;
    [SerializeField] private TextMesh gyroZ;
    [SerializeField] private TextMesh accelX;
    [SerializeField] private TextMesh accelY;
    [SerializeField] private TextMesh accelZ;
    [SerializeField] private GameObject gX;
    [SerializeField] private GameObject gY;
    [SerializeField] private GameObject gZ;
    [SerializeField] private GameObject accelController;
    [SerializeField] private TextMesh app;
    [SerializeField] private TextMesh click;
    [SerializeField] private TextMesh touch;
    [SerializeField] private TextMesh touchX;
    [SerializeField] private TextMesh touchY;
    [SerializeField] private GameObject touchController;
    [SerializeField] private GameObject headset;
    [SerializeField] private TextMesh headsetX;
    [SerializeField] private TextMesh headsetY;
    [SerializeField] private TextMesh headsetZ;

    private float accelMult = 0.05f;

    private void Update() {
        gyroX.text = GvrController.Orientation.eulerAngles.x + "";
        gyroY.text = GvrController.Orientation.eulerAngles.y + "";
        gyroZ.text = GvrController.Orientation.eulerAngles.z + "";
        // Each of the three proxies turns about a single axis by only that Euler component, so x,
        // y and z can be watched apart.
        gX.transform.localRotation = Quaternion.Euler(Vector3.right * GvrController.Orientation.eulerAngles.x);
        gY.transform.localRotation = Quaternion.Euler(Vector3.up * GvrController.Orientation.eulerAngles.y);
        gZ.transform.localRotation = Quaternion.Euler(Vector3.forward * GvrController.Orientation.eulerAngles.z);
        accelX.text = GvrController.Accel.x + "";
        accelY.text = GvrController.Accel.y + "";
        accelZ.text = GvrController.Accel.z + "";
        accelController.transform.localPosition = new Vector3(Mathf.Clamp01(GvrController.Accel.x * accelMult), Mathf.Clamp01((GvrController.Accel.y - 9.8f) * accelMult), Mathf.Clamp01(GvrController.Accel.z * accelMult));
        // Subtracting 9.8 from Accel.y takes away resting gravity, and each axis is then scaled by
        // 0.05. For example, a reading of (0, 9.8, 0) leaves the proxy at the origin, and (2, 9.8,
        // 0) moves it 0.1 along x.
        accelController.transform.localPosition = new Vector3(GvrController.Accel.x * accelMult, (GvrController.Accel.y - 9.8f) * accelMult, GvrController.Accel.z * accelMult);
        accelController.transform.rotation = GvrController.Orientation;
        if(GvrController.ClickButton)
        {
            click.text = "1";
        }
        else
        {
            click.text = "0";
        }

        if(GvrController.AppButton)
        {
            app.text = "1";
        }
        else
        {
            app.text = "0";
        }

        if(GvrController.IsTouching)
        {
            touch.text = "1";
        }
        else
        {
            touch.text = "0";
        }

        touchX.text = GvrController.TouchPos.x + " ";
        touchY.text = GvrController.TouchPos.y + " ";
        // With TouchPos in 0..1, doubling it and subtracting (1,1) maps it to -1..1. The next line
        // then flips y, so the pad's (0,0) ends up at (-1, 1).
        touchController.transform.localPosition = GvrController.TouchPos * 2;
        touchController.transform.localPosition -= Vector3.up + Vector3.right;
        touchController.transform.localPosition = new Vector3(touchController.transform.localPosition.x, touchController.transform.localPosition.y * -1, touchController.transform.localPosition.z);
        // The headset proxy copies the camera's world rotation, and the three readouts below
        // report that copy.
        headset.transform.rotation = Camera.main.transform.rotation;
        headsetX.text = headset.transform.rotation.eulerAngles.x + "";
        headsetY.text = headset.transform.rotation.eulerAngles.y + "";
        headsetZ.text = headset.transform.rotation.eulerAngles.z + "";
    }
}
