/*
 * A toggle that stands for one story point on the scene-select panel: when switched on, it passes
 * its own copy of a preset save to the NarrativeSceneLoader. Empty label, subtitle and description
 * fields get defaults built from the object name in Awake.
 */
using UnityEngine;

public class NarrativeToggleButton : ObjectToggle
{
    [SerializeField]
    NarrativeSceneLoader loader;

    public string label;

    public string subTitle;

    [TextArea]
    public string description;
    
    public SaveDataScriptableObject mySaveState;

    static int lineLength = 55;
    protected override void Awake()
    {
        base.Awake();

        // Replaces the assigned asset with a runtime clone, so changes to its save data stay off
        // the shared asset.
        mySaveState = Instantiate<SaveDataScriptableObject>(mySaveState);

        onToggled += pushSave;

        if(label == string.Empty)
        {
            label = gameObject.name;
        }

        if(subTitle == string.Empty)
        {
            subTitle = label + " subtitle";
        }

        if(description == string.Empty)
        {
            description = label + " description content";
        } else
        {
            description = SetDescriptionText(description);
        }
    }

    /// <summary>
    /// Word-wraps at lineLength characters. Each word is appended with a leading space, and a line
    /// is broken before any word that would push it past the limit. The first character of the
    /// result is dropped, which removes the space before the first word, or the newline if that
    /// word alone is too long.
    /// </summary>
    string SetDescriptionText(string newResponse)
    {
        string[] responseSplit = newResponse.Split(' ');

        string lines = string.Empty;
        string lineBuffer = string.Empty;
        for (int i = 0; i < responseSplit.Length; i++)
        {
            string newLineBuffer = lineBuffer + " " + responseSplit[i];
            if (newLineBuffer.Length > lineLength)
            {
                lines += lineBuffer + "\n";
                lineBuffer = responseSplit[i];
            } else
            {
                lineBuffer = newLineBuffer;
            }
        }
        lines += lineBuffer;

        return lines.Substring(1, lines.Length-1);
    }

    void pushSave(ObjectToggle toggledObject, bool newValue, bool playerTriggered)
    {
        if (newValue)
        {
            loader.OverwriteSaveWithButton(mySaveState.saveData, this, playerTriggered);
        }
    }
}
