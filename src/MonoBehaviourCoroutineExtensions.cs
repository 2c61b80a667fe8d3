using System.Collections;
using UnityEngine;

/// <summary>
/// Shorthands for GlobalCoroutineContainer with this behaviour as the owner.
/// </summary>
public static class MonoBehaviourCoroutineExtensions
{
	public static Edelweiss.Coroutine.SafeCoroutine AddThread(this MonoBehaviour owner, IEnumerator thread)
	{
		return GlobalCoroutineContainer.AddThread(thread, owner);
	}

	public static Edelweiss.Coroutine.SafeCoroutine SafeWaitForSeconds(this MonoBehaviour owner, float time)
	{
		return GlobalCoroutineContainer.SafeWaitForSeconds(time, owner);
	}
}
