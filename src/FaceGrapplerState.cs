/// <summary>
/// Searching is the first member, so its value is 0 and any unset field of this type defaults to
/// it.
/// </summary>
public enum FaceGrapplerState { searching, grappling, disabled }
