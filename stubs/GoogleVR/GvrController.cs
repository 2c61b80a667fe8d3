// Stand-in for the Google VR SDK's GvrController: the Daydream controller's state, set by the host. Down/Up hold
// for the one frame in which the host's change is first seen.
using UnityEngine;

public enum GvrConnectionState { Disconnected, Scanning, Connecting, Connected, Error }

public static class GvrController
{
    static bool click, app, touching;
    static int clickFrame = -1, appFrame = -1, touchFrame = -1;

    static bool Changed(int frame) { return frame == Time.frameCount; }
    static void Set(ref bool held, ref int frame, bool value)
    {
        if (held == value) return;
        held = value;
        frame = Time.InputFrame;
    }

    public static GvrConnectionState State { get; set; }
    public static string ErrorDetails { get; set; }
    public static bool ClickButton { get { return click; } set { Set(ref click, ref clickFrame, value); } }
    public static bool ClickButtonDown { get { return click && Changed(clickFrame); } }
    public static bool ClickButtonUp { get { return !click && Changed(clickFrame); } }
    public static bool AppButton { get { return app; } set { Set(ref app, ref appFrame, value); } }
    public static bool AppButtonDown { get { return app && Changed(appFrame); } }
    public static bool AppButtonUp { get { return !app && Changed(appFrame); } }
    public static bool IsTouching { get { return touching; } set { Set(ref touching, ref touchFrame, value); } }
    public static bool TouchDown { get { return touching && Changed(touchFrame); } }
    public static bool TouchUp { get { return !touching && Changed(touchFrame); } }
    // 0..1 on both axes, (0.5, 0.5) at the centre of the touchpad.
    public static Vector2 TouchPos { get; set; }
    public static Quaternion Orientation { get; set; }
    public static Vector3 Accel { get; set; }
    public static Vector3 Gyro { get; set; }

    // Host-facing: every controller state (and the arm model's pose and GvrSettings) back to its default.
    public static void ResetState()
    {
        click = app = touching = false;
        clickFrame = appFrame = touchFrame = -1;
        State = GvrConnectionState.Connected;
        ErrorDetails = "";
        TouchPos = new Vector2(0.5f, 0.5f);
        Orientation = Quaternion.identity;
        Accel = Vector3.zero;
        Gyro = Vector3.zero;
        GvrArmModel.ResetPose();
        GvrSettings.Handedness = GvrSettings.UserPrefsHandedness.Right;
        GvrSettings.SustainedPerformanceMode = false;
    }

    static GvrController() { ResetState(); }
}
