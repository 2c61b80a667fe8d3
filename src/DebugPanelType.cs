/// <summary>
/// Which debug panel shows, kept in the save data.
/// </summary>
public enum DebugPanelType { Disabled, Log, Fps }
