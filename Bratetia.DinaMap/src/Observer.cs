namespace Bratetia
{
	/// <summary>
	/// Watches an ObserverSubject: Update is called each time the subject notifies a change.
	/// </summary>
	public abstract class Observer
	{
		public abstract void Update(ObserverSubject subject);
	}
}
