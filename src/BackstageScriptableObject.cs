using UnityEngine;

/// <summary>
/// Asset container for backstage content. BackstageDialogue has no fields yet.
/// </summary>
[CreateAssetMenu(fileName = "New Backstage Sequence Content", menuName = "BrabeMex/Create Backstage Sequence Content", order = 1)]
public class BackstageScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    // Add all dialogue clips here

    [Header("Tweakables:")]
    // Add any floats you want to tweak here
    public BackstageDialogue dialogue;
}

[System.Serializable]
public class BackstageDialogue
{
}
