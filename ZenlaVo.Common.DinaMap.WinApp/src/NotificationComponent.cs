namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Collections.Generic;
	using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Keeps pending operations in a list whose last element is the one shown in the main window
	/// and the one Cancel flags.
	/// </summary>
	public class NotificationComponent : INotification
	{
		private readonly List<NotificationRegion> regions = new List<NotificationRegion>();
		private readonly object syncObject = new object();
		/// <summary>
		/// Ensures the main form's cancel event is hooked only once; only Begin(string) sets it.
		/// </summary>
		private bool atacchedToMainForm;

		#region INotification Members

		/// <summary>
		/// Begins an operation in the specified region. 
		/// </summary>
		/// <param name="msg">Status message for the operation</param>
		/// <returns>A region that must be disposed to complete the operation</returns>
		public NotificationRegion Begin(string msg)
		{
			if (!atacchedToMainForm)
			{
				// Requires FormMain.Instance to exist on the first Begin(string) call.
				FormMain.Instance.NotificationCancelled += delegate(object sender, EventArgs e)
					{
						Cancel();
					};
				atacchedToMainForm = true;
			}
			NotificationRegion ret = new NotificationRegion(this);
			ret.SendMessage(msg);
			return ret;
		}

		/// <summary>
		/// Begins an operation in the specified region. 
		/// It uses an id that belongs to the caller code.
		/// </summary>
		/// <remarks>
		/// You must specify a unique id for this operation because it's used
		/// to check if there is a pending operation with the same id, in which case
		/// ther previous operation will be cancelled and considered finished.
		/// </remarks>
		/// <param name="notifID">Integer id specified by the caller code</param>
		/// <returns>A region that must be disposed to complete the operation</returns>
		public NotificationRegion Begin(int notifID)
		{
			// No message is sent, so the region does not enter the queue until its first
			// SendMessage.
			NotificationRegion ret = new NotificationRegion(this);
			ret.ID = notifID;
			return ret;
		}

		/// <summary>
		/// Begins an operation in the specified region. 
		/// It uses an id that belongs to the caller code.
		/// </summary>
		/// <remarks>
		/// You must specify a unique id for this operation because it's used
		/// to check if there is a pending operation with the same id, in which case
		/// ther previous operation will be cancelled and considered finished.
		/// </remarks>
		/// <param name="notifID">Integer id specified by the caller code</param>
		/// <param name="msg">Status message for the operation</param>
		/// <returns>A region that must be disposed to complete the operation</returns>
		public NotificationRegion Begin(int notifID, string msg)
		{
			NotificationRegion ret = new NotificationRegion(this);
			ret.ID = notifID;
			ret.SendMessage(msg);
			return ret;
		}

		/// <summary>
		/// Enqueue a message
		/// </summary>
		/// <param name="region">The operation</param>
		public void SendMessage(NotificationRegion region)
		{
			lock (syncObject)
			{
				// An unknown region is appended; a known one is moved to the end so its message
				// becomes the shown one.
				int pos = regions.IndexOf(region);
				if (pos == -1)
				{
					// If not exists, add it
					regions.Add(region);
				}
				else if (pos < regions.Count - 1)
				{
					// If exists and is not the last, move it to the end
					regions.RemoveAt(pos);
					// Example: with [A, B, C], SendMessage(A) leaves [B, C, A].
					regions.Add(region);
				}
			}
			// It's always the last one
			ShowLast();
		}

		/// <summary>
		/// Completes a pending operation, it does nothing if the operation is not present in the message queue.
		/// </summary>
		/// <param name="region">The operation</param>
		public void End(NotificationRegion region)
		{
			lock (syncObject)
			{
				// Ending a region that is not queued changes nothing in the list, but the display
				// is still refreshed below.
				int pos = regions.IndexOf(region);
				if (pos != -1)
					regions.RemoveAt(pos);
			}
			ShowLast();
		}

		/// <summary>
		/// The queue is read on the main window's thread, when the bar changes: a change handed
		/// over from another thread reaches the window after those made on its own thread since.
		/// </summary>
		private void ShowLast()
		{
			if (FormMain.Instance.MainForm.InvokeRequired)
			{
				FormMain.Instance.MainForm.BeginInvoke((Action)ShowLast);
				return;
			}
			NotificationRegion last = null;
			lock (syncObject)
			{
				int count = regions.Count;
				if (count != 0)
					last = regions[count - 1];
			}
			// The UI is updated outside the lock. An empty queue ends the indicator; otherwise the
			// new last message shows. Example: ending B in [A, B] shows A's message.
			if (last == null)
			{
				FormMain.Instance.EndLengthlyOperation();
			}
			else
			{
				FormMain.Instance.BeginLengthlyOperation(last.Message);
			}
		}

		/// <summary>
		/// Sends a cancel request to the top operation in the queue.
		/// </summary>
		public void Cancel()
		{
			// Only sets a flag on the last operation; that operation has to check Cancelled
			// itself. An empty queue ignores the request.
			lock (syncObject)
			{
				int count = regions.Count;
				if (count != 0)
					regions[count - 1].Cancelled = true;
			}
		}

		#endregion

	}
}
