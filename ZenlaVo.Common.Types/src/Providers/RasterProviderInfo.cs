namespace ZenlaVo.Common.Types.Providers
{
	public class RasterProviderInfo
	{
		#region Constructors

		/// <summary>
		/// Providers show in the open screen unless a caller turns this off.
		/// </summary>
		public RasterProviderInfo()
		{
			InteractiveUsage = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indica se el proveedor de datos se debe mostrar en la pantalla de apertura de datos.
		/// </summary>
		public bool InteractiveUsage { get; set; }

		/// <summary>
		/// Nombre interno del proveedor de datos.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Nombre visible del proveedor de datos.
		/// </summary>
		public string DisplayName { get; set; }

    /// <summary>
    /// Raster providers are not tiled unless a caller sets this.
    /// </summary>
    public bool Tiled { get; set; }

		#endregion
	}
}
