/// <summary>
/// Saved state of the vacuum charger, kept with a save state asset. Nothing reads it yet.
/// </summary>
[System.Serializable]
public class VacuumChargerSaveData
{
}
