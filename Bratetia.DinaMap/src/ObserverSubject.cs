/*
 * Keeps a list of Observer objects and, when a subclass calls Notify, calls Update(this) on each
 * one in attach order.
 */
using System;
using System.Collections;

namespace Bratetia
{
	/// <summary>
	/// Summary description for ObserverSubject.
	/// </summary>
	public abstract class ObserverSubject
	{
		private ArrayList observers;
		public ObserverSubject()
		{
			observers = new ArrayList();
		}

		/// <summary>
		/// Null is ignored; attaching the same observer twice means two Update calls.
		/// </summary>
		public void Attach(Observer obsrvr)
		{
			if (obsrvr!=null)
				observers.Add(obsrvr);
		}
		public void Detach(Observer obsrvr)
		{
			if (observers.Contains(obsrvr))
				observers.Remove(obsrvr);
		}
		protected void Notify()
		{
			foreach (Observer item in observers)
			{
				item.Update(this);
			}
		}
	}
}
