/*
 * Holds a named system mutex, derived from a path, while the object lives.
 */
using System;
using System.Threading;

namespace Bratetia
{
	/// <summary>
	/// FileLocker
	/// </summary>
	public class FileLocker: IDisposable
	{
		readonly Mutex	singleInstance;
		readonly bool	owned;

		public FileLocker(string path, int timeOut)
		{
			// Mutex can't contain backslashes or colons
			path						= path.Replace("\\", "_");
			path						= path.Replace(":", "_");

			singleInstance				= new Mutex (false, path);
			// WaitOne waits up to timeOut milliseconds. On timeout, owned is false and Dispose
			// does not release the mutex.
			owned						= singleInstance.WaitOne		(timeOut, true);
		}
	
		// IDisposable
		public void Dispose()
		{
			if (singleInstance != null && owned)
				singleInstance.ReleaseMutex ();
		}
	}
}
