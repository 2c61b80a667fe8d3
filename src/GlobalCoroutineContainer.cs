/*
 * Runs coroutines for other behaviours on one persistent container and ties each to an owner.
 * AddThread starts a SafeCoroutine here and records its owner. ManageThreads runs every frame and
 * on scene activation. It pauses a thread whose owner is disabled or inactive and resumes only the
 * threads it paused once the owner is active again. It stops and drops any thread whose owner is
 * destroyed or that has stopped or finished.
 */
using UnityEngine;
using System.Collections;
using Edelweiss.Coroutine;

public class GlobalCoroutineContainer : MonoBehaviour
{
	[System.Serializable]
	private class GlobalCoroutine
	{
		public SafeCoroutine thread;
		public MonoBehaviour owner;
		public bool pausedByGCC;
		public string threadName;

		public GlobalCoroutine(SafeCoroutine threadIn, MonoBehaviour ownerIn, string nameIn)
		{
			thread = threadIn;
			owner = ownerIn;
			pausedByGCC = false;
			threadName = nameIn;
		}
	}

	private static GlobalCoroutineContainer instance;
	private System.Collections.Generic.List<GlobalCoroutine> threads = new System.Collections.Generic.List<GlobalCoroutine>();
	
	private void Awake()
	{
		// The first instance to wake wins. Later ones destroy only this component, not their
		// GameObject.
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.LogWarning("Destroying duplicate GlobalCoroutineContainer!");
			Destroy(this);
		}
	}

	private void Start()
	{
		EagerScenes.instance.OnSceneActivated += reactToSceneActivated;
	}

	public static SafeCoroutine AddThread(IEnumerator newThread, MonoBehaviour owner)
	{
		if (instance != null)
		{
			var buffer = instance.StartSafeCoroutine(newThread);
			instance.threads.Add(new GlobalCoroutine(buffer, owner, newThread.ToString()));
			return buffer;
		}
		else
		{
			Debug.LogError("Trying to add coroutine thread before GlobalCoroutineContainer is instantiated!");
			return null;
		}
	}

	public static SafeCoroutine SafeWaitForSeconds(float time, MonoBehaviour owner)
	{
		// This wait is not added to threads, so ManageThreads never pauses or stops it; the loop
		// below handles the owner itself.
		return instance.StartSafeCoroutine(safeWaitForSecondsSequence(time, owner));
	}

	static IEnumerator safeWaitForSecondsSequence(float time, MonoBehaviour owner)
	{
		float t = 0;
		while (t < time)
		{
			// A destroyed owner ends the wait early. Time counts only on frames when the owner is
			// enabled and active, so a 1 s wait with 0.5 s of inactivity takes 1.5 s.
			if(owner == null) break;
			if(owner.enabled && owner.gameObject.activeInHierarchy) t += Time.deltaTime;
			yield return null;
		}
		yield break;
	}

	private void Update()
	{
		ManageThreads();
	}

	private void reactToSceneActivated(EagerScene oldScene, EagerScene newScene)
	{
		ManageThreads();
	}

	public void ManageThreads()
	{
		for (int i = 0; i < threads.Count; i++)
		{
			if (threads[i].owner != null && !threads[i].thread.IsStopped && !threads[i].thread.HasFinished)
			{
				if (!threads[i].owner.enabled || !threads[i].owner.gameObject.activeInHierarchy)
				{
					// pausedByGCC marks pauses made here, so the resume check below never undoes a
					// pause set by other code.
					if (!threads[i].pausedByGCC && threads[i].thread.IsRunning)
					{
						threads[i].pausedByGCC = true;
						threads[i].thread.Pause();
					}
				}

				if (threads[i].owner.enabled && threads[i].owner.gameObject.activeInHierarchy && threads[i].pausedByGCC && threads[i].thread.IsPaused)
				{
					threads[i].pausedByGCC = false;
					threads[i].thread.Resume();
				}
			}
			else
			{
				if (threads[i].thread.IsRunning)
				{
					threads[i].thread.Stop();
				}
				// i is stepped back after RemoveAt so the entry that shifts into this index is not
				// skipped.
				threads.RemoveAt(i);
				i--;
				continue;
			}
		}
	}
}
