/*
 * A press prints the headset and plays the click only when a puzzle is assigned and reports itself
 * full.
 */
using UnityEngine;

public class ObjectStampButton : ObjectBase
{

    [SerializeField]
    private PuzzleBox puzzle;
    [SerializeField]
    private GvrAudioSource buttonSound;

    public override void OnButtonPress()
    {
        if(puzzle != null && puzzle.IsFull())
        {
            puzzle.PrintHeadset();
            buttonSound.Play();
        }
    }
}
