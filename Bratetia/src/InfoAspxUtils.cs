/*
 * Keeps process-wide statistics, a version string, extra key/value pairs and the latest errors in
 * static fields. Callers set the figures through the properties. GetInfoTable turns them into a
 * two-column Descripción/Valor table in a fixed order: time, version, dispatcher count, request
 * statistics, extra info, then errors. Fields still at their initial values count as not set, and
 * their rows are left out.
 */
using System;
using System.Collections;
using System.Data;

namespace Bratetia
{
	/// <summary>
	/// Description résumée de SigitAspxInfo.
	/// </summary>
	public class InfoAspxUtils
	{
		/// <summary>
		/// Holds at most the ten most recent messages, trimmed by AddError.
		/// </summary>
		static readonly ArrayList ErrorsA			= new ArrayList();

		static string version						= null;
		static TimeSpan averageTime					= TimeSpan. Zero;
		static long requestNumber					= 0;
		static string lastName						= "";
		static string minName						= "";
		static string maxName						= "";
		static TimeSpan lastTime					= TimeSpan. Zero;
		/// <summary>
		/// The extreme starting values mark "no minimum or maximum yet" and are tested in
		/// AddLastRequestRow.
		/// </summary>
		static TimeSpan minTime						= TimeSpan. MaxValue;
		static TimeSpan maxTime						= TimeSpan. MinValue;
		static long dispatcherNum					= 0; 
		static readonly SortedList furtherInfo		= new SortedList();

		public static string Version
		{
			get{return version;}
			set{version = value;}
		}

		public static long RequestNumber
		{
			get{return requestNumber;}
			set{requestNumber = value;}
		}

		public static TimeSpan AverageTime
		{
			get{return averageTime;}
			set{averageTime = value;}
		}
		public static string LastName
		{
			get{return lastName;}
			set{lastName = value;}
		}

		public static string MinName
		{
			get{return minName;}
			set{minName = value;}
		}

		public static string MaxName
		{
			get{return maxName;}
			set{maxName = value;}
		}

		public static TimeSpan LastTime
		{
			get{return lastTime;}
			set{lastTime = value;}
		}

		public static TimeSpan MinTime
		{
			get{return minTime;}
			set{minTime = value;}
		}

		public static TimeSpan MaxTime
		{
			get{return maxTime;}
			set{maxTime = value;}
		}

		public static long DispatcherNum
		{
			get{return dispatcherNum;}
			set{dispatcherNum = value;}
		} 

		public static DataTable GetInfoTable()
		{
			DataTable resultTable	= CreateDataTable();

			AddDateTimeRow (resultTable);
			AddVersionRow(resultTable);
			AddDispatcherRow(resultTable);
			AddLastRequestRow(resultTable);
			AddAditionalInfo(resultTable);
			AddErrorsRow(resultTable);

			return resultTable;
		}

		public static void AddFurtherInfo (string key, string val)
		{
			// Removing first lets Add replace an existing key, and removing a missing key does
			// nothing. Rows come out in sorted key order.
			furtherInfo.Remove (key);   
			furtherInfo.Add (key, val);
		}

		public static void AddError(string errorMessage)
		{
			// Drops the oldest entries first. With ten stored, adding an eleventh removes index 0
			// and leaves ten.
			while (ErrorsA.Count >= 10)
			{
				ErrorsA.RemoveAt (0);
			}
			ErrorsA.Add (errorMessage);
		}
		#region Private members

		private static DataTable CreateDataTable()
		{
			DataTable resultTable		= new DataTable ("Información");
			resultTable.Columns.Add ("Descripción", typeof (string));
			resultTable.Columns.Add ("Valor", typeof (string));
			return resultTable;
		}

		private static void AddVersionRow(DataTable table)
		{
			// No version row appears until Version has been set.
			if (version == null)				{ return;}
			DataRow	newRow					= table.NewRow ();
			newRow ["Descripción"]	= "Versión: ";
			newRow ["Valor"]			= version;
			table.Rows.Add (newRow);
		}

		private static void AddDispatcherRow(DataTable table)
		{
			DataRow	newRow					= table.NewRow ();
			newRow ["Descripción"]	= "Máximo número de constructores usados: ";
			// This row is always present, even when the count is 0.
			newRow ["Valor"]			= DispatcherNum.ToString ();
			table.Rows.Add (newRow);
		}


		private static void AddDateTimeRow(DataTable table)
		{
			DataRow	newRow					= table.NewRow ();
			newRow ["Descripción"]	= "Hora: ";
			newRow ["Valor"]			= DateTime. Now. ToString ();
			table.Rows.Add (newRow);
		}

		private static void AddLastRequestRow(DataTable table)
		{
			DataRow	newRow;

			// Name and time rows share a label, so a recorded last request gives two "Última
			// petición: " rows, one for the name and one for the time.
			if ((LastName!= null) && (!LastName.Equals("")))
			{
				newRow= table.NewRow();
				newRow ["Descripción"]	= "Última petición: ";
				newRow ["Valor"]			= LastName;
				table.Rows.Add(newRow);
			}

			if (LastTime != TimeSpan.Zero)
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Última petición: ";
				newRow ["Valor"]			= LastTime;
				table.Rows.Add(newRow);
			}

			if ((MaxName!= null) && (!MaxName.Equals("")))
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Máximo Tiempo: ";
				newRow ["Valor"]			= MaxName;
				table.Rows.Add(newRow);
			}

			if (MaxTime != TimeSpan. MinValue)
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Máximo Tiempo: ";
				newRow ["Valor"]			= MaxTime;
				table.Rows.Add(newRow);
			}

			if ((MinName!= null) && (!MinName.Equals("")))
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Mínimo Tiempo: ";
				newRow ["Valor"]			= MinName;
				table.Rows.Add(newRow);
			}

			if (MinTime != TimeSpan. MaxValue)
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Mínimo Tiempo: ";
				newRow ["Valor"]			= MinTime;
				table.Rows.Add(newRow);
			}

			if (AverageTime != TimeSpan. Zero)
			{
				newRow= table.NewRow ();
				newRow ["Descripción"]	= "Tiempo medio: ";
				newRow ["Valor"]			= AverageTime;
				table.Rows.Add(newRow);
			}

			// The request count is always added, even when it is 0.
			newRow= table.NewRow ();
			newRow ["Descripción"]	= "Número de peticiones: ";
			newRow ["Valor"]			= RequestNumber;
			table.Rows.Add(newRow);
		}

		private static void AddAditionalInfo(DataTable table)
		{
			for (int i=0; i<furtherInfo.Count;i++)
			{
				string key			= furtherInfo.GetKey (i). ToString ();
				// Empty keys or values are skipped.
				string val			= furtherInfo.GetByIndex (i) as string;

				if ((key!=null) && (!key.Equals("")) && (val!=null) && (!val.Equals("")))
				{
					DataRow	newRow		= table.NewRow ();
					newRow ["Descripción"]	= key + ": ";
					newRow ["Valor"]			= val;
					table.Rows.Add(newRow);
				}
			}
		}

		private static void AddErrorsRow(DataTable table)
		{
			int	cont				= 0;

			foreach (string errMsg in ErrorsA)
			{
				if ((errMsg!=null) && (!errMsg.Equals("")))
				{
					DataRow	newRow		= table.NewRow ();
					// Only non-empty messages are numbered, so the numbers stay consecutive. For
					// example, ["a", "", "b"] gives Error 1 and Error 2.
					newRow ["Descripción"]	= "Error "+(++cont)+": ";
					newRow ["Valor"]			= errMsg;
					table.Rows.Add(newRow);
				}
			}
		}

		#endregion
	}
}
