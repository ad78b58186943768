/*
 * Holds a set of integer codes parsed from a comma-separated string or from a row's "incidencias"
 * column. A SortedList with each key equal to its value keeps the codes unique and ascending. The
 * AND, OR and Minus methods change the set in place, and ToString and ToDataColumnValue write it
 * back as text or DBNull.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Bratetia
{
	/// <summary>
	/// Description résumée de IncidenciasSigpac.
	/// </summary>
	public class IncidenciasSigpac
	{
		readonly SortedList<int, int>	srt;

		public IncidenciasSigpac (string cadena)
		{
			srt				= ToSortedList (cadena);
		}

		public IncidenciasSigpac (DataRow dr)
		{
			string				cadena	= "";
			// A DBNull column leaves the string empty, which gives an empty set.
			if (dr ["incidencias"] != System. DBNull. Value)
				cadena			        = dr ["incidencias"]. ToString ();
			srt				= ToSortedList (cadena);
		}

		static SortedList<int, int> ToSortedList (string cadena)
		{
			SortedList<int, int>	sortedlist = new SortedList<int, int>();
			// Spaces are removed and items that are not integers are skipped. For example, " 3,
			// 1,x,3" becomes "3,1,x,3" and then {1,3}. An empty string splits into one empty item,
			// which fails TryParse.
			string			sinEspacios	= cadena. Replace (" ", "");
			foreach (string incidencia in sinEspacios. Split (','))
			{	 
				int			codigo;
				if (Int32. TryParse (incidencia, out codigo) && !sortedlist. ContainsKey(codigo))
				{
					sortedlist.Add(codigo, codigo);
				}
			}
			return sortedlist;
		}

		public bool ContainsIncidencia (int incidencia)
		{
			if (srt. ContainsKey (incidencia))
				return true;
			
			return false;
		}

		public void LogicalAND (IncidenciasSigpac otro)
		{
			// Goes backwards so that RemoveAt(i) never shifts an index still to be visited. For
			// example, {1,3,5} AND {3} leaves {3}.
			for (int i = srt. Keys. Count - 1; i >= 0; i--)
			{
				int		incidencia		= srt. Keys [i];
				if (!otro. ContainsIncidencia (incidencia))
					srt. RemoveAt (i);
			}
		}


		public void LogicalAND (string cadena)
		{
			IncidenciasSigpac		otro	= new IncidenciasSigpac (cadena);
			LogicalAND (otro);
		}

		public void LogicalOR (IncidenciasSigpac otro)
		{
			// Values equal keys, so iterating otro.Values visits its codes.
			foreach (int incidencia in otro. Values)
			{
				if (!srt. ContainsKey (incidencia))
					srt. Add (incidencia, incidencia);
			}
		}

		public void LogicalOR (string cadena)
		{
			IncidenciasSigpac		otro	= new IncidenciasSigpac (cadena);
			LogicalOR (otro);
		}

		public void LogicalOR (int incidencia)
		{
			if (!srt. ContainsKey (incidencia))
				srt. Add (incidencia, incidencia);
		}

		public void LogicalMinus (IncidenciasSigpac otro)
		{
			foreach (int incidencia in otro. Values)
			{
				if (srt. ContainsKey (incidencia))
					srt. Remove (incidencia);
			}
		}
		
		public void LogicalMinus (string cadena)
		{
			IncidenciasSigpac		otro	= new IncidenciasSigpac (cadena);
			LogicalMinus (otro);
		}
	
		public void LogicalMinus (int incidencia)
		{
			if (srt. ContainsKey (incidencia))
				srt. Remove (incidencia);
		}

		/// <summary>
		/// This is SortedList's live value view, in ascending order, not a copy.
		/// </summary>
		public IList<int> Values
		{
			get
			{
				return srt. Values;
			}
		}

		public override string ToString()
		{
			string		cadena		= "";
			// Keys come out ascending and comma-joined with no spaces, for example "1,3", which
			// the constructor parses back to the same set.
			foreach (int codigo in srt. Keys)
			{
				if (cadena. Length > 0)
					cadena	+= ",";

				cadena		+= codigo. ToString ();
			}
			return cadena;
		}

		public object ToDataColumnValue ()
		{
			// An empty set is written as DBNull rather than as an empty string.
			if (srt. Keys. Count == 0)
				return DBNull. Value;
			
			return ToString ();
		}
	}
}
