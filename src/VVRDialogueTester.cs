/*
 * Pressing A plays a random clip from testClipPool through the VVRDialogueSource on the same
 * object.
 */
using UnityEngine;

public class VVRDialogueTester : MonoBehaviour {
    private VVRDialogueSource mTalker;
    [SerializeField]
    private NPCDialogueClip[] testClipPool;
	void Start () {
        mTalker = GetComponent<VVRDialogueSource>();
    }
	
	void Update () {
        if(Input.GetKeyDown(KeyCode.A))
        {
            mTalker.PlayClip(getRandomAudioClip());
        }
	}
    NPCDialogueClip getRandomAudioClip()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1.
        return testClipPool[Random.Range(0, testClipPool.Length)];
    }
}
