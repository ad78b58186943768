/*
 * Sets the wait cursor on construction and restores the previous cursor on Dispose.
 */
using System;
using System.Windows.Forms;

namespace Bratetia
{
	public class AutoWaitCursor: IDisposable
	{
		readonly Cursor oldCursor;

		public AutoWaitCursor ()
		{
			oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = oldCursor;
		}
	}
}
