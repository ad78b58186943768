namespace ZenlaVo.Common.DinaMap.WinApp
{
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.DinaMap.Interfaces;

	/// <summary>
	/// Interface that must implement a class for displaying information in a status strip
	/// </summary>
	public interface IDisplayStatusInfo
	{
		/// <summary>
		/// Initialize the provider
		/// </summary>
		/// <param name="framework">Framework to which this provider belongs</param>
		void Initialize(IFramework framework);

		#region IDisplayStatusInfo Members

		/// <summary>
		/// Displays a message
		/// </summary>
		/// <param name="msg">Message string</param>
		void DisplayMessage(string msg);

		/// <summary>
		/// Displays the specifie point in ground units
		/// </summary>
		/// <param name="visualization">Visualization to translate point from view to world</param>
		/// <param name="pt">Point in view units</param>
		void DisplayPosition(Visualization visualization, DoublePoint pt);

		/// <summary>
		/// Displays current visible extension in ground units
		/// </summary>
		/// <param name="visualization">Visualization</param>
		void DisplayExtension(Visualization visualization);

		/// <summary>
		/// Displays current selection statistics
		/// </summary>
		/// <param name="selection">Selection manager</param>
		void DisplaySelection(Selection selection);

		#endregion
	}
}
