/*
 * Queues ThreadEx requests. On each Application.Idle, it starts only the newest one, after
 * aborting the running thread and discarding the older queued requests.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Bratetia
{
	/// <summary>
	/// Summary description for FireAndForget.
	/// </summary>
	public  class FireAndForget
	{
		ThreadEx				currentThread	= null;
		readonly string				name			= "";
		readonly ArrayList			requests		= new ArrayList ();
		readonly object				locker			= new object ();
    
		public FireAndForget (string name)
		{
			this. name = name;
			// The handler runs on the UI thread each time the message loop goes idle.
			Application. Idle += new EventHandler (Application_Idle);
		}
  
		public void Add (ThreadEx tex)
		{
			lock (locker)
			{
				requests.Add (tex);
			}
		}
    
    public void CancelRequests ()
		{
			if (currentThread != null)
			{
				// Aborts the thread that Application_Idle started last.
				currentThread. Abort (); 
			}
 
      requests.Clear ();
    }
    
    // runs on main thread when idle
		void Application_Idle (object sender, EventArgs e)
		{      
			lock (locker)
			{
				if (requests.Count != 0)
				{
					// save request
					ThreadEx		lastrequest	= (ThreadEx) requests [requests. Count - 1];
					// cancel all the requests
					CancelRequests ();
					// start this request
					currentThread		= lastrequest;
					// Every thread started here gets the name passed to the constructor.
					currentThread. Name	= name;
					currentThread.Start ();
				}
			}
    }
	}
}
