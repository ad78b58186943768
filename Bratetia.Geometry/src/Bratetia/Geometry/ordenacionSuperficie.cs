using System;
using System.Collections;


namespace Bratetia.Geometry
{
	/// <summary>
	/// Clase para ordenar de forma descendiente
	/// SArea describiendo mediante un anillo de forma poligonal.
	/// </summary>
	public class ordenacionSuperficie : IComparer 
	{
		public ordenacionSuperficie()
		{
		}  

		/// <summary>
		/// Sorts largest surface first: b's surface is compared with a's, so the usual order is
		/// inverted. Items that aren't GArea throw InvalidCastException.
		/// </summary>
		public Int32 Compare(Object a, Object b)
		{
			// Invierto el orden
			GArea ga = (GArea)a;
			GArea gb = (GArea)b;
			double pa = gb.Surface;
			return pa.CompareTo(ga.Surface);
		}
	}
}
