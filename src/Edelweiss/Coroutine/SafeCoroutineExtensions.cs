using System.Collections;
using UnityEngine;

namespace Edelweiss.Coroutine
{
	public static class SafeCoroutineExtensions
	{
		/// <summary>
		/// Starts the routine as a SafeCoroutine stepped by a coroutine on this behaviour.
		/// </summary>
		public static SafeCoroutine StartSafeCoroutine(this MonoBehaviour host, IEnumerator routine)
		{
			return new SafeCoroutine(host, routine);
		}
	}
}
