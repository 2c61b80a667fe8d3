/*
 * Marks a trigger volume as one Eliza environment area and reacts when the collider tagged
 * MainCamera enters or leaves it. On entry it tells the shared ElizaEnvironments to switch area. A
 * finished area gets its own index and its music fades in, while an unfinished one gets index 11
 * and music fades out. Center and beach triggers also register themselves in Start, and
 * playerInRange exposes whether the camera is inside.
 */
using UnityEngine;

public class ElizaEnvironmentTrigger : MonoBehaviour {
    

	public ElizaEnvironments elizaEnviroReference;

    [Space]
	public bool isCenterTrigger;
	[Space]
	public bool isBeachTrigger;
	public bool isCanyonTrigger;
	public bool isVolcanoTrigger;
	public bool isCaveTrigger;
	public bool isSpaceTrigger;

    bool _playerInRange;

    public bool playerInRange { get { return _playerInRange; } }


    // Use this for initialization
    void Start () {
		// The flags are not exclusive. A trigger with several set registers or reacts once for
		// each, in the order they are checked.
		if(isCenterTrigger)
		{
			elizaEnviroReference.SetCenterTrigger(this);
		}
		if(isBeachTrigger)
		{
			elizaEnviroReference.SetEndingTrigger(this);
		}
	}


	void OnTriggerEnter(Collider other) {
		if(other.gameObject.tag == "MainCamera")
		{
            _playerInRange = true;
			if(isCenterTrigger)
			{
				elizaEnviroReference.SetUseCamera(true);
			}
			if(isBeachTrigger)
			{
				if(elizaEnviroReference.beachComplete)
				{
					elizaEnviroReference.SetNewArea(0, false);
					elizaEnviroReference.elizaReference.FadeInMusic();
				}
				else
				{
					elizaEnviroReference.SetNewArea(11, false);
					elizaEnviroReference.elizaReference.FadeOutMusic();
				}

                // Entering the beach while Eliza is looking at or walking to the sun starts the
                // sunset monologue, whether or not the beach is complete.
                if(VVR_Eliza.instance != null)
                {
                    if (VVR_Eliza.instance.currentElizaState == VVR_Eliza.ElizaStates.ElizaLookAtSun ||
                        VVR_Eliza.instance.currentElizaState == VVR_Eliza.ElizaStates.ElizaWalkToSun)
                    {
                        VVR_Eliza.instance.StartSunsetMonologue();
                    }
                }
			}
			if(isVolcanoTrigger)
			{
				if(elizaEnviroReference.volcanoComplete)
				{
					elizaEnviroReference.SetNewArea(1, false);
					elizaEnviroReference.elizaReference.FadeInMusic();
				}
				else
				{
					elizaEnviroReference.SetNewArea(11, false);
					elizaEnviroReference.elizaReference.FadeOutMusic();
				}
			}
			if(isCanyonTrigger)
			{
				if(elizaEnviroReference.canyonComplete)
				{
					elizaEnviroReference.SetNewArea(2, false);
					elizaEnviroReference.elizaReference.FadeInMusic();
				}
				else
				{
					elizaEnviroReference.SetNewArea(11, false);
					elizaEnviroReference.elizaReference.FadeOutMusic();
				}
			}
			if (isSpaceTrigger)
			{
				if( elizaEnviroReference.spaceComplete)
				{
					elizaEnviroReference.SetNewArea(3, false);
					elizaEnviroReference.elizaReference.FadeInMusic();
				}
				else
				{
					elizaEnviroReference.SetNewArea(11, false);
					elizaEnviroReference.elizaReference.FadeOutMusic();
				}
			}
			if(isCaveTrigger)
			{
				if( elizaEnviroReference.caveComplete)
				{
					elizaEnviroReference.SetNewArea(4, false);
					elizaEnviroReference.elizaReference.FadeInMusic();
				}
				else
				{
					elizaEnviroReference.SetNewArea(11, false);
					elizaEnviroReference.elizaReference.FadeOutMusic();
				}
			}
		}
	}

	/// <summary>
	/// Leaving only clears playerInRange. The active area and the camera flag set by the center
	/// trigger are not reset.
	/// </summary>
	void OnTriggerExit(Collider other) {
		if(other.gameObject.tag == "MainCamera")
		{
			_playerInRange = false;
		}
	}
}
