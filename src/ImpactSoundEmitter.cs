/*
 * Plays an impact AudioEvent through this object's GvrAudioSource at the position of its attached
 * object, then hides itself once the clip ends so the owning ImpactSoundPool can hand it out
 * again; the emitters reserved for grabbed objects are not hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(GvrAudioSource))]
public class ImpactSoundEmitter : MonoBehaviour
{
	GvrAudioSource mAudioSource;
	ObjectBase attachedObject;
	public ImpactSoundPool owner;
	// Use this for initialization
	protected void Start () {
		init();
	}

	void OnDisable()
	{
	}
	void OnEnable()
	{
		init();
	}

	IEnumerator Deactivate(float time)
	{	
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(time, this);
		gameObject.SetActive(false);
	}

	public void PlayImpactSound(AudioEvent aEvent)
	{
		// Pitch varies by up to half a percent on each play.
		mAudioSource.pitch = Random.Range(0.995f,1.005f);
		aEvent.spatializedSource = mAudioSource;
		// SetAttachedObject must have been given a non-null object before this is called.
		transform.position = attachedObject.transform.position;
		float clipLength = aEvent.Play();

		//dont deactivate if im the grabbed or lastgrabbed object.
		if(owner.GetGrabbedEmitter() != this && owner.GetLastGrabbedEmitter() != this)
		{
			// A clip length of zero or less falls back to a 0.15 second delay before deactivating.
			if(clipLength > 0)
				GlobalCoroutineContainer.AddThread(Deactivate(clipLength), this);
			else
				GlobalCoroutineContainer.AddThread(Deactivate(0.15f), this);
		}
	}

	public void SetAttachedObject(ObjectBase set)
	{
		if(set != null)
			attachedObject = set;
		else
			attachedObject = null;
	}

	public ObjectBase GetAttachedObject()
	{
		return attachedObject;
	}

	void init()
	{
		
		if(mAudioSource == null)
		{
			mAudioSource = GetComponent<GvrAudioSource>();
		}
		mAudioSource.playOnAwake = false;
	}
}
