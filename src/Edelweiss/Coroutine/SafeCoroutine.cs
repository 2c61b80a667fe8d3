using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.Coroutine
{
	/// <summary>
	/// Handle for a coroutine that can be paused, resumed and stopped from outside. It is stepped
	/// by an engine coroutine on its host, so engine yield instructions work inside it, and another
	/// coroutine can yield it to wait until it has ended.
	/// </summary>
	public class SafeCoroutine : CustomYieldInstruction
	{
		private enum State { Running, Paused, Stopped, Finished }

		private State state;
		private MonoBehaviour host;
		private UnityEngine.Coroutine engineCoroutine;
		// Nested enumerators the routine yielded are stepped here, so Pause and Stop reach them too.
		private Stack<IEnumerator> routines = new Stack<IEnumerator>();
		private bool stepping;

		public SafeCoroutine(MonoBehaviour host, IEnumerator routine)
		{
			this.host = host;
			routines.Push(routine);
			state = State.Running;
			engineCoroutine = host.StartCoroutine(run());
		}

		public bool IsRunning { get { checkHost(); return state == State.Running; } }
		public bool IsPaused { get { checkHost(); return state == State.Paused; } }
		public bool IsStopped { get { checkHost(); return state == State.Stopped; } }
		public bool HasFinished { get { return state == State.Finished; } }

		// A coroutine yielding this handle waits while it is running or paused.
		public override bool keepWaiting { get { checkHost(); return state == State.Running || state == State.Paused; } }

		public void Pause()
		{
			if (state == State.Running)
			{
				state = State.Paused;
			}
		}

		public void Resume()
		{
			if (state == State.Paused)
			{
				state = State.Running;
			}
		}

		public void Stop()
		{
			if (state != State.Running && state != State.Paused)
			{
				return;
			}
			state = State.Stopped;
			routines.Clear();
			// While the routine itself is being stepped the runner ends on its own after the step.
			if (!stepping && engineCoroutine != null && host != null)
			{
				host.StopCoroutine(engineCoroutine);
			}
			engineCoroutine = null;
		}

		// The engine ends a host's coroutines when the host is destroyed or deactivated.
		private void checkHost()
		{
			if ((state == State.Running || state == State.Paused) && (host == null || !host.gameObject.activeInHierarchy))
			{
				state = State.Stopped;
				routines.Clear();
			}
		}

		private IEnumerator run()
		{
			while (true)
			{
				while (state == State.Paused)
				{
					yield return null;
				}
				if (state != State.Running || routines.Count == 0)
				{
					yield break;
				}

				IEnumerator top = routines.Peek();
				bool moved = false;
				Exception error = null;
				stepping = true;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					error = e;
				}
				stepping = false;

				if (error != null)
				{
					state = State.Stopped;
					routines.Clear();
					// Handed to the engine, which logs it and ends this coroutine as it would any other.
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
				}
				if (state != State.Running && state != State.Paused)
				{
					yield break;
				}
				if (!moved)
				{
					routines.Pop();
					if (routines.Count == 0)
					{
						state = State.Finished;
						yield break;
					}
					// The enclosing routine goes on at once, as after a finished nested coroutine.
					continue;
				}

				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction) && current.GetType().Assembly != typeof(MonoBehaviour).Assembly)
				{
					routines.Push(nested);
					continue;
				}
				// null, WaitForSeconds, WaitForFixedUpdate, a Coroutine or another SafeCoroutine: the engine waits.
				yield return current;
			}
		}
	}
}
