using System.Collections;                                                       // Hashtable



namespace Bratetia.DataServer.Shape {
	/// <summary>
	/// Summary description for AsciiExtended.
	/// </summary>
	internal class AsciiExtended
	{
		/// <summary>
		/// The constructor does not assign this table, so it stays null.
		/// </summary>
		private Hashtable table;
		
		public AsciiExtended ()
		{
		}
	}
}
