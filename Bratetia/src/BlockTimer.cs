/*
 * Exposes one shared StringCollection as Trace and a static Updated event that OnUpdated raises
 * with empty EventArgs.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;

namespace Bratetia
{
	public class BlockTimer : IDisposable
	{
		readonly static StringCollection trace = new StringCollection();
		public static StringCollection Trace	
		{
			get	{return trace;}
		}

		public BlockTimer () 
		{
		}

		public static void TraceTimes ()
		{
		}

		public void Dispose () 
		{
		}

		public static event EventHandler Updated;

		static void OnUpdated (object sender)
		{
			// Invoking an event with no subscribers would throw a NullReferenceException.
			if (null != Updated)
				Updated(sender, new EventArgs());
		}
	}
}
