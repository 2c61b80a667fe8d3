/*
 * Shows a response on a button, word-wrapped to about eight characters a line in the same way
 * NarrativeToggleButton wraps its description.
 */
using UnityEngine;

public class SurveyButton : MonoBehaviour
{
    public ObjectButton responseButton;
    public TextMesh responseText;

    int responseLineLength = 8;

    public void SetResponseText(string newResponse)
    {
        string[] responseSplit = newResponse.Split(' ');

        string lines = string.Empty;
        string lineBuffer = string.Empty;
        for(int i = 0; i < responseSplit.Length; i++)
        {
            string newLineBuffer = lineBuffer + " " + responseSplit[i];
            if (newLineBuffer.Length > responseLineLength)
            {
                lines += lineBuffer + "\n";
                lineBuffer = responseSplit[i];
            } else
            {
                lineBuffer = newLineBuffer;
            }
        }
        lines += lineBuffer;

        responseText.text = lines.Substring(1, lines.Length - 1);

    }
}
