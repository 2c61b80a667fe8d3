using UnityEngine;

[CreateAssetMenu(fileName = "New Save State", menuName = "BrabeMex/Create Save State", order = 1)]
public class SaveDataScriptableObject : ScriptableObject
{
	public VVR_SAVEDATA saveData;

	public SaveDataScriptableObject()
	{
		saveData = new VVR_SAVEDATA();
	}
}
