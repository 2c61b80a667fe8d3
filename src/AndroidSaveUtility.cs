using UnityEngine;
using SystemDiag = System.Diagnostics;

public class AndroidSaveUtility
{
    /// <summary>
    /// Each chunk is passed as one command-line argument to a batch script, so the encoded save is
    /// cut into pieces of at most this many characters.
    /// </summary>
    const int savePushChunkSize = 2047;

    /// <summary>
    /// Runs the cleaning batch script from the project's data folder and blocks until it exits. Its
    /// stdout and stderr lines are forwarded to the Unity console.
    /// </summary>
    public static void ScrubAndroidSave()
    {
        string filePath = Application.dataPath + "/VVR_Scripts/Systems/Save-Load/CleanAndroidSaveData.bat";
        Debug.Log("<color=green>Scrubbing Android Save using command " + filePath + "</color>");
        SystemDiag.ProcessStartInfo info = new SystemDiag.ProcessStartInfo(filePath, string.Empty);
        info.CreateNoWindow = true;
        info.UseShellExecute = false;
        info.RedirectStandardError = true;
        info.RedirectStandardOutput = true;
        SystemDiag.Process process = SystemDiag.Process.Start(info);
        // Handlers are attached before the asynchronous reads begin, because lines are only raised
        // as events once reading starts.
        process.OutputDataReceived += new SystemDiag.DataReceivedEventHandler(printProcessOutput);
        process.BeginOutputReadLine();
        process.ErrorDataReceived += new SystemDiag.DataReceivedEventHandler(printErrorOutput);
        process.BeginErrorReadLine();
        process.WaitForExit();
        process.Close();
    }

    /// <summary>
    /// Each chunk becomes one call to the batch script. The first call uses OVERWRITE and every
    /// later call uses APPEND, so the calls must run in order.
    /// </summary>
    public static void OverwriteAndroidSave(VVR_SAVEDATA dataIn)
    {
        string filePath = Application.dataPath + "/VVR_Scripts/Systems/Save-Load/";
        string command = filePath + "OverwriteAndroidSaveData.bat";
        Debug.Log("<color=green>Overwriting Adroid Save using command " + command + "</color>");

        //serialize the data we want to save using binary, and then convert that into a base64 string
        //the full save data ends too long to push through adb, so we will split it up here into smaller chunks
        //also, we need to replace any equal signs in the string with equivalent string text, because windows treats the "=" character as a unique command character, and hides it :(
        string saveData = string.Empty;
        using (System.IO.MemoryStream tempStream = new System.IO.MemoryStream())
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bin.Serialize(tempStream, dataIn);
            string tempDataInBase64 = System.Convert.ToBase64String(tempStream.ToArray());
            saveData = tempDataInBase64;
        }
        // Every "=" is wrapped in quotes so that it reaches the script intact. This lengthens the
        // string, so the chunk count must be computed after this step.
        saveData = saveData.Replace("=", "\"=\"");
        Debug.Log("<color=green>Pushing save data " + saveData + "</color>");

        //chunk split in smaller chunks
        int numberChunks = Mathf.CeilToInt(saveData.Length / (float)savePushChunkSize);
        string[] chunkedString = new string[numberChunks];
        int writeLength = savePushChunkSize;
        for (int i = 0; i < numberChunks; i++)
        {
            // Only the final chunk can be shorter than the chunk size.
            if (saveData.Length < writeLength)
            {
                writeLength = saveData.Length;
            }
            chunkedString[i] = saveData.Substring(0, writeLength);
            Debug.Log("<color=green>Chunk " + (i + 1) + ": " + chunkedString[i] + "</color>");
            saveData = saveData.Substring(writeLength, saveData.Length - writeLength);
        }
        //call batch scripts in order with the chunked data
        for (int i = 0; i < chunkedString.Length; i++)
        {
            // The argument order is data, then target file name, then write mode.
            string commandInput = chunkedString[i] + " playerInfo.dat " + (i == 0 ? "OVERWRITE" : "APPEND");
            SystemDiag.ProcessStartInfo info = new SystemDiag.ProcessStartInfo(command, commandInput);
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.RedirectStandardOutput = true;
            SystemDiag.Process process = SystemDiag.Process.Start(info);
            process.OutputDataReceived += new SystemDiag.DataReceivedEventHandler(printProcessOutput);
            process.BeginOutputReadLine();
            process.ErrorDataReceived += new SystemDiag.DataReceivedEventHandler(printErrorOutput);
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Close();
        }
    }
    static void printProcessOutput(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.Data) && e.Data.Trim().Length > 0) { Debug.Log("D>" + '`' + e.Data + '`'); }
    }
    static void printErrorOutput(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.Data) && e.Data.Trim().Length > 0) { Debug.LogError("E>" + '`' + e.Data + '`'); }
    }
}
