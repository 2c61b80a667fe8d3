/*
 * Reads and writes the save object as BinaryFormatter data in playerInfo.dat under
 * Application.persistentDataPath. Load accepts either raw binary or base64 text of that binary.
 * When the file is missing, or neither form yields a VVR_SAVEDATA, it writes fresh default data
 * over the file and returns that, so Load never returns null.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class SaveLoadUtility 
{
	public const string saveFileName = "playerInfo.dat";
	static string saveFilePath = Application.persistentDataPath + "/playerInfo.dat";
	public static void Save(VVR_SAVEDATA saveData)
	{
		if (saveData != null)
		{
			BinaryFormatter bin = new BinaryFormatter();
			FileStream saveFile = File.Open(saveFilePath, FileMode.OpenOrCreate);
			bin.Serialize(saveFile, saveData);
			Debug.Log("<color=yellow>Saved data!</color>");
			saveFile.Close();
		}
	}

	public static VVR_SAVEDATA Load()
	{
		VVR_SAVEDATA obj = null;
		if (File.Exists(saveFilePath))
		{
			BinaryFormatter bin = new BinaryFormatter();
			MemoryStream tempStream = new MemoryStream();
			FileStream saveFile = File.Open(saveFilePath, FileMode.Open);
			try
			{
				obj = bin.Deserialize(saveFile) as VVR_SAVEDATA;
			}
			catch (System.Exception)
			{
				// The file must be closed before File.ReadAllText, since File.Open here holds it
				// without sharing; closing it again below is harmless.
				saveFile.Close();
				string saveData = File.ReadAllText(saveFilePath);
				try
				{
					byte[] intermediateData = System.Convert.FromBase64String(saveData);
					tempStream.Write(intermediateData, 0, intermediateData.Length);
					tempStream.Seek(0, SeekOrigin.Begin);
					obj = bin.Deserialize(tempStream) as VVR_SAVEDATA;
				}
				catch (System.Exception)
				{
				}
			}
			saveFile.Close();

			if (obj != null)
			{
				Debug.Log("<color=yellow>Loaded data!</color>");
			}
			else
			{
				Debug.Log("<color=magenta>Loaded data failed VVR_SAVEDATA cast! Replacing with default data</color>");
				obj = resetDataOnDisk();
			}
		}
		else
		{
			Debug.Log("<color=magenta>Tried to Load, but no file on disk! Saving and Loading default data</color>");
			obj = resetDataOnDisk();
		}
		return obj;
	}

	private static VVR_SAVEDATA resetDataOnDisk()
	{
		VVR_SAVEDATA newDefault = new VVR_SAVEDATA();
		Save(newDefault);
		return newDefault;
	}

	public static void WipeConsumables()
	{
		// Works on a fresh copy read from disk, separate from the object PersistentDataManager
		// keeps cached.
		VVR_SAVEDATA workingData = Load();
		workingData.WipeConsumables();
		Save(workingData);
	}
}
