using UnityEngine;

/// <summary>
/// Forwards each call to every block with the same duration. An empty array does nothing.
/// </summary>
public class ElizaTeleportEffect : MonoBehaviour 
{
	public ElizaBlockyCreation[] elizaBlocks;

	public void TeleportIn (float time = 0)
	{
		for(int i = 0; i < elizaBlocks.Length; i++) 
		{
			elizaBlocks[i].Reanimate(time);
		}
	}

	public void TeleportOut (float time)
	{
		for(int i = 0; i < elizaBlocks.Length; i++) 
		{
			elizaBlocks[i].ReanimateOut(time);
		}
	}

	public void StartAmbientBlocky (float time)
	{
		//only call after eliza has been turned on
		for(int i = 0; i < elizaBlocks.Length; i++) 
		{
			elizaBlocks[i].ReanimatePartial(time);
		}
	}

	public void CompleteAmbientBlocky (float time)
	{
		//only call after eliza has been turned on
		//and the player has ended grab on eliza
		for(int i = 0; i < elizaBlocks.Length; i++) 
		{
			elizaBlocks[i].ReanimateComplete(time);
		}
	}
}
