// The player's controller, read from text: one action a line (see README), each applied to the controller and
// keyboard state that the engine stand-in reads, with frames run between them.
using System;
using System.Globalization;
using UnityEngine;

public static class ControllerInput
{
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // Applies one line; false when the line is not understood.
    public static bool Apply(string line)
    {
        string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        switch (w[0].ToLowerInvariant())
        {
            case "wait": EngineHost.Seconds(F(w[1])); return true;
            case "click": GvrController.ClickButton = true; EngineHost.Frame(); GvrController.ClickButton = false; break;
            case "app": GvrController.AppButton = true; EngineHost.Frame(); GvrController.AppButton = false; break;
            case "press":
            case "release":
                bool down = w[0] == "press";
                if (w[1] == "click") GvrController.ClickButton = down;
                else if (w[1] == "app") GvrController.AppButton = down;
                else return false;
                break;
            case "touch": GvrController.TouchPos = new Vector2(F(w[1]), F(w[2])); GvrController.IsTouching = true; break;
            case "untouch": GvrController.IsTouching = false; break;
            case "point": Point(F(w[1]), F(w[2])); break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                EngineHost.SetKey(key, true); EngineHost.Frame(); EngineHost.SetKey(key, false); break;
            default: return false;
        }
        EngineHost.Frame();
        return true;
    }

    // Turns the controller to a yaw and pitch in degrees (pitch up is positive).
    public static void Point(float yaw, float pitch)
    {
        Quaternion q = Quaternion.Euler(-pitch, yaw, 0);
        GvrController.Orientation = q;
        GvrArmModel.Instance.wristRotation = q;
        GvrArmModel.Instance.pointerRotation = q;
    }
}
