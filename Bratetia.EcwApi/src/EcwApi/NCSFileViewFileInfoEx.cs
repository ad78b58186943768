namespace Bratetia.EcwApi
{
	#region Espacios de nombres
	using System;
	using System.Runtime.InteropServices;
	#endregion
	
	#region Estructura FileViewFileInfoEx --------------------------------
	/// <summary>
    /// M‚todos de bajo nivel tomados de API nativa NCSEcw.dll tratando de
    /// emular su homŽlogo FileViewFileInfoEx
    /// </summary>
    /// <remarks>
    /// Propiedades tomadas de la secci—n "File Information" de la documentaci—n 
    /// en:
    /// http://www.safl.umn.edu/SnakeRiver/sdk/NCSEcwAPI.Chm::/reference/c-cpp/pages/fileview_page.html
    /// </remarks>
    #if _M_X64
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	#else
	[StructLayout(LayoutKind.Sequential, Pack=4, CharSet=CharSet.Ansi)]
	#endif
	public struct NcsFileViewFileInfoEx // Equivalente en C
	{
		/// <summary>
		/// N§mero de columnas
		/// </summary>
		public uint nSizeX;
		/// <summary>
		/// N§mero de filas
		/// </summary>
		public uint nSizeY;
		
		/// <summary>
		/// N§mero de bandas
		/// </summary>
		public UInt16 nBands;
		/// <summary>
		/// Tasa de compresi—n
		/// </summary>
		public UInt16 nCompressionRate;
		
		/// <summary>
		/// Unidades de tama–o en el terreno
		/// </summary>
		/// <remarks>
		/// 0 - Metros, 1 - Pies, 2 - Yardas, 3 - millas (land mile 5280 ft),
		/// 4 - millas (nautical 6076 ft), 5 - millas (s.mile 6080 ft), 
		/// 6 - Grados (dec·simales)
		/// </remarks>
		public byte eCellSizeUnits;
		
		/// <summary>
		/// Rendimiento del pixel en X
		/// </summary>
		public double fCellIncrementX;
		/// <summary>
		/// Rendimiento del pixel en Y
		/// </summary>
		public double fCellIncrementY;
		/// <summary>
		/// X en el terreno de la esquina superior izquierda
		/// </summary>
		public double fOriginX;
		/// <summary>
		/// Y en el terreno de la esquina superior izquierda
		/// </summary>
		public double fOriginY;
		
		/// <summary>
		/// Cadena: nombre de la terna de referencia del mapa
		/// </summary>
		public IntPtr szDatum;
		/// <summary>
		/// Cadena: nombre de la proyecci—n del mapa
		/// </summary>
		public IntPtr szProjection;
		
		/// <summary>
		/// Rotaci—n hacia la derecha del mapa en grados
		/// </summary>
		public double fCWRotationDegrees;

		/// <summary>
		/// Espacio de color (no utilizado)
		/// </summary>
		byte eColorSpace;
		
		/// <summary>
		/// Profundiddad del pixel (no utilizado)
		/// </summary>
		byte eCellType;
		/// <summary>
		/// Bandas (no utilizado)
		/// </summary>
		byte pBands;
	}
	#endregion
}
