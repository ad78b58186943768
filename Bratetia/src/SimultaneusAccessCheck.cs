/*
 * Detects use of an object by two threads. SetThreadId claims it for the calling thread and throws
 * if another thread still holds it, and ReleaseThreadId clears the claim. Both lock on the type,
 * so all instances share one lock, and both do nothing while CheckActivate is false.
 */
using System;
using System.Threading;

namespace Bratetia
{
	public class SimultaneusAccessCheck
	{
		private bool checkActivate = true;
		public bool CheckActivate
		{
			get { return checkActivate; }
			set { checkActivate = value; }
		}

		private int threadId = -1;
		public	void SetThreadId()
		{
			if (checkActivate)
			{
				bool gotLock = false;

				try
				{
					Monitor.Enter(typeof(SimultaneusAccessCheck), ref gotLock);

					// A repeat call from the thread that already owns the claim passes.
					if (threadId != -1 && threadId != Thread.CurrentThread.ManagedThreadId)
						throw new Exception("¡¡Error!!, Se produjo un acceso simultaneo no permitido");

					threadId = Thread.CurrentThread.ManagedThreadId;
				}
				finally
				{
					if (gotLock) Monitor.Exit(typeof(SimultaneusAccessCheck));
				}
			}
		}

		public void ReleaseThreadId()
		{
			if (checkActivate)
			{
				bool gotLock = false;

				try
				{
					Monitor.Enter(typeof(SimultaneusAccessCheck), ref gotLock);

					threadId = -1;
				}
				finally
				{
					if (gotLock) Monitor.Exit(typeof(SimultaneusAccessCheck));
				}
			}
		}
	}
}
