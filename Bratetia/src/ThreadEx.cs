/*
 * Base for work run on a background thread at below-normal priority. Start runs the subclass's
 * DoWork, while Abort only clears the thread reference and sets Aborted, leaving the thread
 * running.
 */
using System.Threading;

namespace Bratetia
{
    public abstract class ThreadEx
	{
		private static int threadId;

		private string name;

		protected Thread thread;
		
        private bool aborted;
		public bool Aborted
		{
			get { return aborted; }
		}

		public Thread Thread
		{
			get { return thread; }
		}
		
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		protected abstract void DoWork();

		public void Start()
		{
			ThreadStart doWork = new ThreadStart(this.DoWork);
			thread = new Thread(doWork);
			// A counter shared by all instances prefixes the name, so the first thread named
			// Loader becomes "0-Loader".
			thread.Name = "" + threadId++ + "-" + name;
			thread.Priority = ThreadPriority.BelowNormal;
			thread.IsBackground = true;
			thread.Start();
		}

		public void Abort()
		{
			if (thread != null && thread.IsAlive && thread.ThreadState != System.Threading.ThreadState.Suspended)
			{
				thread = null;
				aborted = true;
			}
		}

		public void Join()
		{
			thread.Join();
		}
	}
}
