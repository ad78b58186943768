/*
 * Keeps one static text log attached to System.Diagnostics.Trace, so other Trace output also
 * reaches the file. CreateLogFile opens the file for append and registers the listener. AddLine
 * writes and flushes, ReleaseLogFile detaches and closes it, and DeleteLogFile releases the file
 * before removing it.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Bratetia
{
	/// <summary>
	/// Summary description for SuccessfulLogTextFile.
	/// </summary>
	public class LogTextFile
	{
		static private string									logName			= "";
		static private TextWriterTraceListener					successListener	= null;

		public static void AddLine (string text)
		{
			if (successListener == null)
				return;

			lock (successListener)
			{
				successListener. WriteLine (text);
				// Flushing after each line keeps the file current without waiting for Close.
				successListener. Flush ();
			}
		}

		public static void CreateLogFile (string fileName)
		{
			// Names are compared in upper case, so asking for the same file in different case
			// keeps the current listener. A new name releases the old one first.
			if (!logName.Equals (fileName. ToUpper ()))
			{
				logName					= fileName. ToUpper ();
				ReleaseLogFile ();
			}
		
			// Returns if the listener is already registered, so repeated calls do not open a
			// second stream.
			if (Trace. Listeners. Contains (successListener))
				return;
		
			FileStream		outputStream	=
				new FileStream (logName, FileMode. OpenOrCreate);
			// OpenOrCreate followed by seeking to the end appends to the file instead of
			// overwriting it.
			outputStream. Position			= outputStream. Length;
			successListener					= new TextWriterTraceListener (outputStream);

			Trace. Listeners. Add (successListener);
		}

		public static void ReleaseLogFile ()
		{
			if (successListener == null)
				return;

			lock (successListener)
			{
				successListener. Close ();
				Trace. Listeners. Remove (successListener);
				successListener. Dispose ();
				// With the listener null, AddLine does nothing until CreateLogFile runs again.
				successListener				= null;
			}
		}

		public static void DeleteLogFile ()
		{
			ReleaseLogFile ();
			if (File. Exists (logName))
				File. Delete (logName);
		}
	}
}
