using UnityEngine;

/// <summary>
/// Clip set for scene two; the list fields are used with modulo or wraparound and must not be
/// empty.
/// </summary>
[System.Serializable]
public class TumbleweedTwoDialogue
{
	[Header("Tumbleweed")]
	public NPCDialogueClip intro;							//Tumbleweed intro without teaching leafblower
	public NPCDialogueClip grabLeafBlower;					//Uses thi to teach leafblower
	public NPCDialogueClip tooFast;							//Plays after playerAction
	public NPCDialogueClip introductions;					//Introductions
	public NPCDialogueClip letsGetTumblin;					//Leafblower up and tumble
	public NPCDialogueClip vacuumReaction;					//When destroying items with the vacuum
	public System.Collections.Generic.List<NPCDialogueClip> whistles;        //Whistle clips after left click released (tumbleAccelerate) 
	public System.Collections.Generic.List<NPCDialogueClip> mrWeedRespawn;   //Tumbleweed "hopefully I get some money for this"

	[Header("Lil' Pete")]
	public NPCDialogueClip howdy;							//Hello how are you
	public NPCDialogueClip cantThisThing;					//Whoa nelly slow down
	public NPCDialogueClip speedErUp;						//Can you get a little more more
	public NPCDialogueClip faster;							//This can't be your best
	public NPCDialogueClip groan;							//"Ehhhh..." after being destroyed
	public System.Collections.Generic.List<NPCDialogueClip> lilPeetRespawn;  //Lil' Pete respawn lines
}
//add the scriptable object itself
[CreateAssetMenu(fileName = "New Tumbleweed Two Sequence Content", menuName = "BrabeMex/Create Tumbleweed Two Sequence Content", order = 1)]
public class TumbleweedTwoScriptableObject : ScriptableObject
{
	[Header("Dialogue:")]
	public TumbleweedTwoDialogue dialogue;

	/// <summary>
	/// Seconds spent at each conveyor speed between Lil' Pete's lines.
	/// </summary>
	[Header("Tweakables:")]
	public float tumbleSectionOne = 15f;
	public float tumbleSectionTwo = 15f;
	public float tumbleSectionThree = 15f;
}
