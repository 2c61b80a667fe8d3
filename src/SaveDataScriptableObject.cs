using UnityEngine;

/// <summary>
/// Asset holding prepared save data that a narrative checkpoint button loads; each button works on
/// its own runtime copy.
/// </summary>
public class SaveDataScriptableObject : ScriptableObject
{
    public VVR_SAVEDATA saveData;

    public VacuumChargerSaveData vacuumChargerData;
    public float vacuumPower;

    public bool canActivateDebug;
}
