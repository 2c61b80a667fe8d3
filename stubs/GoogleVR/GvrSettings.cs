// Stand-in for the Google VR SDK's GvrSettings: the user's handedness and the sustained performance mode, as state.
public static class GvrSettings
{
    public enum UserPrefsHandedness { Right, Left, Error }

    // Host-settable; the SDK reads it from the user's Daydream settings.
    public static UserPrefsHandedness Handedness { get; set; }
    public static bool SustainedPerformanceMode { get; set; }
}
