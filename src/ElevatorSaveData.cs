/// <summary>
/// Persisted elevator progress.
/// </summary>
[System.Serializable]
public class ElevatorSaveData
{
    /// <summary>
    /// Has the player ever tried the emergency phone
    /// </summary>
    public bool hasUsedPhone = false;
    /// <summary>
    /// How is the key key currently configured
    /// </summary>
    public KeyStates keyState = KeyStates.Flying;

    /// <summary>
    /// Stored in save data, so reordering these members changes the meaning of existing saves.
    /// </summary>
    public enum KeyStates
    {
        Flying, //Key is flying around
        Elevator, // Key is docked in the elevator
        Unlocked // Key button is pushed and the new parts of the elevator are accessible
    }
}
