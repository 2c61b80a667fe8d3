/*
 * Asset wrapping one preset save, created with a new VVR_SAVEDATA, plus vacuum charger data,
 * vacuum power and a debug flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Save State", menuName = "BrabeMex/Create Save State", order = 1)]
public class SaveDataScriptableObject : ScriptableObject
{
    public VVR_SAVEDATA saveData;

	public SaveDataScriptableObject()
	{
		saveData = new VVR_SAVEDATA();
	}

    public VacuumChargerSaveData vacuumChargerData;
    public float vacuumPower;

    public bool canActivateDebug;
}
