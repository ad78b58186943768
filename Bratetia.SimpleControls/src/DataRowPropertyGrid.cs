/*
 * Shows the fields of one DataRow in a PropertyGrid, one property per ColumnInfo, named by its
 * alias and grouped by its category. SetSource builds a PropertyTable of specs and selects it into
 * the grid. Handlers on the table's GetValue and SetValue events look up the ColumnInfo by alias
 * and read or write the row directly. Values are divided by DivisionFactor for display and
 * multiplied by it on write.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace Bratetia.SimpleControls
{
	public class DataRowPropertyGrid : PropertyGrid
	{
		private DataRow dataRow;
		private ArrayList columnInfoList;
		public DataRow DataRow
		{
			get
			{
				return dataRow;
			}
			set
			{
				dataRow = value;
			}
		}
	
		/// <summary>
		/// One table is reused for every SetSource call; its specs are cleared each time.
		/// </summary>
		private PropertyTable propTbl = new PropertyTable();

		public DataRowPropertyGrid()
		{

			propTbl.GetValue +=new PropertyBag.PropertySpecEventHandler(propTbl_GetValue);
			propTbl.SetValue +=new PropertyBag.PropertySpecEventHandler(propTbl_SetValue);
		}

		/// <summary>
		/// Every ColumnName must exist in the row's table, or the column lookup returns null and
		/// reading its DataType throws.
		/// </summary>
		public void SetSource(DataRow dr, ArrayList columnInfoList)
		{
			DataRow = dr;
			propTbl.Properties.Clear();
			this.columnInfoList = columnInfoList;

			foreach(ColumnInfo ci in this.columnInfoList)
			{
				{
					DataColumn dc = dr.Table.Columns[ci.ColumnName];
					PropertySpec ps = new PropertySpec(ci.Alias, dc.DataType);
					ps.Category = ci.Category;
					// DBNull values get no default and no stored table value.
					if (dr[ci.ColumnName] != System.DBNull.Value)
						ps.DefaultValue = dr[ci.ColumnName];
	
					propTbl.Properties.Add(ps);

					if (dr[ci.ColumnName] != System.DBNull.Value)
						propTbl[ci.Alias] = dr[ci.ColumnName];

				}	
			}

			
			this.SelectedObject = propTbl;
			this.Refresh();
		}

		private void propTbl_GetValue(object sender, PropertyBag.PropertySpecEventArgs e)
		{
           // The property name is the alias; an alias missing from the list leaves ci null, so the
           // next line throws.
           ColumnInfo ci = ColumnInfo.GetByAlias(e.Property.Name, columnInfoList);
			if (ci.Format != "")
			{
                string s = "";
				if (DataRow[ci.ColumnName] != System.DBNull.Value)			
				{

				// Example: an int column holding 1500 with factor 1000 and Format "0.00" becomes
				// 1.5, is formatted as "1.50", and is parsed back to the double 1.5. The column
				// must be a type Divide handles, and the formatted text must be accepted by
				// double.Parse in the current culture.
				s = string.Format("{0:" + ci.Format + "}", Divide(DataRow[ci.ColumnName], ci.DivisionFactor));
				e.Value = double.Parse(s);
				} else
				e.Value = "";	
			}
			else
				e.Value = DataRow[ci.ColumnName];
		}

		private void propTbl_SetValue(object sender, PropertyBag.PropertySpecEventArgs e)
		{
			ColumnInfo ci = ColumnInfo.GetByAlias(e.Property.Name, columnInfoList);
		
			// For read-only columns, the row's current value is put back into e.Value and the row
			// is left unchanged.
			if (!ci.ReadOnly)
			{
				// Parse keeps the runtime type of the edited value. Example: 1.5 stays a double,
				// then times 1000 becomes 1500.0.
				object val = Parse(e.Value, Convert.ToString(e.Value));
				DataRow[ci.ColumnName] = Multiply(val, ci.DivisionFactor);
			}
			else
				e.Value = DataRow[ci.ColumnName];
		}

		/// <summary>
		/// Chooses the parse target from the runtime type of o; any other type, including string,
		/// yields null.
		/// </summary>
		private object Parse(object o, string str)
		{
			if (o is Byte) 
				return Byte.Parse(str);
			else if (o is SByte) 
				return SByte.Parse(str);
			else if (o is Decimal) 
				return Decimal.Parse(str);
			else if (o is Double) 
				return Double.Parse(str);
			else if (o is Single) 
				return Single.Parse(str);
			else if (o is Int32) 
				return Int32.Parse(str);
			else if (o is UInt32) 
				return UInt32.Parse(str);
			else if (o is Int64) 
				return Int64.Parse(str);
			else if (o is UInt64) 
				return UInt64.Parse(str);
			else if (o is Int16) 
				return Int16.Parse(str);
			else if (o is UInt16) 
				return UInt16.Parse(str);

			return null; // not a primitive type
		}

		/// <summary>
		/// Every branch but Decimal promotes to double, so integers are not truncated: 7 divided by
		/// 2.0 gives 3.5. Decimal divides in decimal after converting the factor.
		/// </summary>
		private object Divide (object o, double deno)
		{
			if (o is Byte) 
				return ((byte)o / deno);
			else if (o is SByte) 
				return ((sbyte)o / deno);
			else if (o is Decimal) 
				return ((decimal)o / (decimal)deno);
			else if (o is Double) 
				return ((double)o / deno);
			else if (o is Single) 
				return ((float)o / deno);
			else if (o is Int32) 
				return ((int)o / deno);
			else if (o is UInt32) 
				return ((uint)o / deno);
			else if (o is Int64) 
				return ((long)o / deno);
			else if (o is UInt64) 
				return ((ulong)o / deno);
			else if (o is Int16) 
				return ((short)o / deno);
			else if (o is UInt16) 
				return ((ushort)o / deno);

			return null; // not a primitive type
		}

		/// <summary>
		/// The mirror of Divide: the result is double for every branch but Decimal, so 3 times 1.5
		/// gives 4.5.
		/// </summary>
		private object Multiply (object o, double fac)
		{
			if (o is Byte) 
				return ((byte)o * fac);
			else if (o is SByte) 
				return ((sbyte)o * fac);
			else if (o is Decimal) 
				return ((decimal)o * (decimal)fac);
			else if (o is Double) 
				return ((double)o * fac);
			else if (o is Single) 
				return ((float)o * fac);
			else if (o is Int32) 
				return ((int)o * fac);
			else if (o is UInt32) 
				return ((uint)o * fac);
			else if (o is Int64) 
				return ((long)o * fac);
			else if (o is UInt64) 
				return ((ulong)o * fac);
			else if (o is Int16) 
				return ((short)o * fac);
			else if (o is UInt16) 
				return ((ushort)o * fac);

			return null; // not a primitive type
		}
	}
}
