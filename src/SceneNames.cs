/// <summary>
/// Scene names for code that refers to a scene by value; ToString gives the scene name.
/// </summary>
public enum SceneNames { VVR_ENDING_MURDER }
