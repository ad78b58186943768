namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for IEditableCollection.
	/// </summary>
	public interface IEditableCollection
	{
		/// <summary>
		/// Returns the items picked for editing on behalf of the sender.
		/// </summary>
		object[] SelectItems(object sender);
	}
}
