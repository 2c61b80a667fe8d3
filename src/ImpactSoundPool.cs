//a collection of AudioSources that are pooled for effective dynamic playback / management.
using System.Collections.Generic;
using UnityEngine;

public class ImpactSoundPool : MonoBehaviour
{
	/// <summary>
	/// Set by the first pool to run Init; any later pool logs a warning and destroys its own
	/// GameObject.
	/// </summary>
	public static ImpactSoundPool instance;
	/// <summary>
	/// The emitter reserved for the held object; it is taken out of pool so ordinary impacts never
	/// pick it.
	/// </summary>
	protected ImpactSoundEmitter grabbedObjectSoundEmitter;
	/// <summary>
	/// The emitter of the previously held object, kept out of pool until the next release returns
	/// it.
	/// </summary>
	protected ImpactSoundEmitter lastGrabbedObjectSoundEmitter;
	protected List<ImpactSoundEmitter> pool;
	public int poolSize;
	public bool expandable = true;
	[SerializeField]
	private AudioEvent[] audioEvents; //to put in the sound pool list :)

	[SerializeField]
	private GvrAudioSource baseGVRAudioSource;

	protected void Start()
	{
		Init();
	}

	/// <summary>
	/// Routes an impact to an emitter in a fixed order. The grabbed object's emitter is tried first
	/// at 1.7 times vol, then the last grabbed object's at 1.3 times, then the first inactive
	/// pooled emitter at 0.7 times, then a new emitter if expandable. The last grabbed emitter is
	/// only checked while nothing is grabbed.
	/// </summary>
	public void PlayImpactSound(float vol, ObjectBase emitter)
	{
		if(emitter.soundType == ObjectSoundType.none)
			return;
		
		// The sound type's enum value indexes audioEvents directly, so the array order must match
		// the enum; randVolume is written on the shared AudioEvent before each play.
		int soundTypeIndex = (int)emitter.soundType;

		if(grabbedObjectSoundEmitter != null) //do a seperate instance for grabbed objects, in case of compounding useless sounds.
		{
			if(emitter == grabbedObjectSoundEmitter.GetAttachedObject()) 
			{
				audioEvents[soundTypeIndex].randVolume = vol*1.7f;
				grabbedObjectSoundEmitter.PlayImpactSound(audioEvents[soundTypeIndex]);
				return;
			}

		}
		else if(lastGrabbedObjectSoundEmitter != null)
		{
			if(emitter == lastGrabbedObjectSoundEmitter.GetAttachedObject())
			{
				audioEvents[soundTypeIndex].randVolume = vol*1.3f;
				lastGrabbedObjectSoundEmitter.PlayImpactSound(audioEvents[soundTypeIndex]);
				return;
			}

		}

		bool succesfulPlay = false;
		for(int i = 0; i < pool.Count; i ++) //first, play the sound through an available emitter in the pool
		{
			// Inactive means free, since emitters deactivate themselves once their clip finishes.
			if(pool[i] != null && !pool[i].gameObject.activeInHierarchy)
			{
				pool[i].gameObject.SetActive(true);
				pool[i].SetAttachedObject(emitter);
				audioEvents[soundTypeIndex].randVolume = vol*0.7f;
				pool[i].PlayImpactSound(audioEvents[soundTypeIndex]);
				succesfulPlay = true;
				return;
			}
		}

		if(!succesfulPlay) // we didnt find an open emitter? spawn a new one and play it through that.
		{
			if(expandable)
			{
				// A generated emitter joins the pool for good, and its GvrAudioSource comes from
				// RequireComponent without the settings copied from baseGVRAudioSource.
				GameObject newImpactEmitter = new GameObject();
				newImpactEmitter.name = "Generated Emitter";
				ImpactSoundEmitter newEmitter = newImpactEmitter.AddComponent<ImpactSoundEmitter>();
				newImpactEmitter.transform.SetParent(transform);
				newEmitter.SetAttachedObject(emitter);
				newEmitter.owner = this;
				pool.Add(newEmitter);
				newImpactEmitter.gameObject.SetActive(true);
				newEmitter.PlayImpactSound(audioEvents[soundTypeIndex]);
			}
		}
	}

	/// <summary>
	/// Reserves an emitter for a newly grabbed object by taking a free one out of pool. Any emitter
	/// still reserved is released first, so it becomes the last grabbed emitter.
	/// </summary>
	public void SetGrabbedObject(ObjectBase set)
	{
		if(grabbedObjectSoundEmitter != null) //special case, grabbing within 1 second after releasing.
		{
			ReleaseGrabbedObject();
		}


		if(pool.Count > 0)
		{
			for(int i = 0; i < pool.Count; i ++)
			{
				if(pool[i] != null && !pool[i].gameObject.activeSelf)
				{
					pool[i].SetAttachedObject(set);
					grabbedObjectSoundEmitter = pool[i];
					pool.Remove(pool[i]);
					grabbedObjectSoundEmitter.gameObject.SetActive(true);
					return;
				}

			}
		}
		else if(expandable)
		{
			// Reached only when pool holds no entries at all.
			GameObject newImpactEmitter = new GameObject();
			ImpactSoundEmitter newEmitter = newImpactEmitter.AddComponent<ImpactSoundEmitter>();
			newImpactEmitter.name = "Generated Emitter";
			grabbedObjectSoundEmitter = newEmitter;
			newEmitter.owner = this;
			newEmitter.owner = this;
			grabbedObjectSoundEmitter.gameObject.SetActive(true);
		}
		else //forcibly choose one from the pool. This should not happen.*not important*
		{
			if(pool[0] != null)
			{
				pool[0].SetAttachedObject(set);
				grabbedObjectSoundEmitter = pool[0];
				pool.Remove(pool[0]);
				grabbedObjectSoundEmitter.gameObject.SetActive(true);
				return;
			}

			Debug.LogWarning("The pool was fully used. forcibly reserving an emitter for the grabbed object");
		}

	}

	/// <summary>
	/// Returns the previous last-grabbed emitter to pool, hidden and detached. It then makes the
	/// current grabbed emitter the last grabbed one and clears the grabbed slot, so two releases in
	/// a row move a grabbed emitter back into pool.
	/// </summary>
	public void ReleaseGrabbedObject()
	{
		if(lastGrabbedObjectSoundEmitter != null)
		{
			lastGrabbedObjectSoundEmitter.gameObject.SetActive(false);
		}
		
		pool.Add(lastGrabbedObjectSoundEmitter);
		if(lastGrabbedObjectSoundEmitter != null)
		{
			lastGrabbedObjectSoundEmitter.SetAttachedObject(null);
		}
		

		lastGrabbedObjectSoundEmitter = grabbedObjectSoundEmitter; 
		grabbedObjectSoundEmitter = null;

	}

	public ImpactSoundEmitter GetLastGrabbedEmitter()
	{
		return lastGrabbedObjectSoundEmitter;
	}

	public ImpactSoundEmitter GetGrabbedEmitter()
	{
		return grabbedObjectSoundEmitter;
	}

	protected void Init()
	{
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.LogWarning("Impact Sound Pool already exists. Deleting myself");
			// Destroy takes effect at the end of the frame, so a duplicate still builds its pool
			// below.
			Destroy(gameObject);
		}

		if(baseGVRAudioSource == null)
			baseGVRAudioSource = GetComponent<GvrAudioSource>();

		pool = new List<ImpactSoundEmitter>();
		// The loop runs from 0 through poolSize, so poolSize 4 creates five emitters named
		// ImpactSoundEmitter0 to ImpactSoundEmitter4, each inactive and parented here.
		for(int i = 0; i <= poolSize; i ++) //create emitters
		{
			GameObject soundEmitter = new GameObject();
			GvrAudioSource gAudioSource = soundEmitter.AddComponent<GvrAudioSource>();
			if(gAudioSource == null)
			{
				Debug.LogError("WTF");
			}
			// Each emitter's source takes the template's settings except pitch, which starts at 1.
			CopyGVRAudioSource(ref gAudioSource, baseGVRAudioSource);
			ImpactSoundEmitter newEmitter = soundEmitter.AddComponent<ImpactSoundEmitter>();
			soundEmitter.transform.SetParent(transform);
			soundEmitter.gameObject.SetActive(false);
			soundEmitter.name = "ImpactSoundEmitter" + i;
			newEmitter.owner = this;
			pool.Add(newEmitter);
		}
		// Only when the field is null or empty, so audioEvents is then filled from child components in
		// hierarchy order.
		if(audioEvents == null || audioEvents.Length == 0)
		{
			//dont want to assign from the editor, just for the sake of time :)
			audioEvents = GetComponentsInChildren<AudioEvent>();
			Debug.LogWarning("Audio Events array wasn't assigned in editor. You may have issues, but its likely fine.");
		}

	}
	/// <summary>
	/// Copies volume, distance, directivity and priority settings field by field, logging an error
	/// first if either source is null.
	/// </summary>
	void CopyGVRAudioSource(ref GvrAudioSource newSource, GvrAudioSource originalSource)
	{
		if(originalSource == null)
		{

			Debug.LogError("Original source broken");
		}
		if(newSource == null)
		{
			Debug.LogError("New source broken");
		}
		newSource.volume = originalSource.volume;
		newSource.pitch = 1;
		newSource.mute = originalSource.mute;
		newSource.playOnAwake = originalSource.playOnAwake;
		newSource.bypassRoomEffects = originalSource.bypassRoomEffects;
		newSource.gainDb = originalSource.gainDb;
		newSource.dopplerLevel = originalSource.dopplerLevel;
		newSource.spread = originalSource.spread;
		newSource.rolloffMode = originalSource.rolloffMode;
		newSource.minDistance = originalSource.minDistance;
		newSource.maxDistance = originalSource.maxDistance;
		newSource.directivityAlpha = originalSource.directivityAlpha;
		newSource.directivitySharpness = originalSource.directivitySharpness;
		newSource.listenerDirectivityAlpha = originalSource.listenerDirectivityAlpha;
		newSource.listenerDirectivitySharpness = originalSource.listenerDirectivitySharpness;
		newSource.priority = originalSource.priority;
	}
}
