// The start: boots the first scene as the engine player does at launch (or, with --scene, a level on its own as
// the editor does), runs the frame loop, reads the controller
// from standard input (one action a line), and stops by itself a set game time after the input ends.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.Combine(Environment.CurrentDirectory, "playerdata");
        float after = 10f;
        string first = "VVR_LOGO";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--scene") first = args[i + 1];
            else if (args[i] == "--after") after = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
        }
        Directory.CreateDirectory(data);
        EngineHost.Reset();
        EngineHost.PersistentDataPath = data;
        BootScenes.Register();
        EngineHost.Boot(first);
        string line;
        while (!EngineHost.QuitRequested && (line = Console.In.ReadLine()) != null)
            if (!ControllerInput.Apply(line)) Console.Error.WriteLine("player: not understood: " + line);
        EngineHost.Seconds(after);
        string stack = EagerScenes.instance == null ? "-" : string.Join(" > ", EagerScenes.instance.sceneSequence);
        Console.WriteLine("player: stopped at game time " + Time.time.ToString("0.00") + "s; active scene " + SceneManager.GetActiveScene().name + "; headset stack " + stack);
        return 0;
    }
}
