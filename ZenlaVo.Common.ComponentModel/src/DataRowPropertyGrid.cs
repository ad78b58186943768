/*
 * Shows one DataRow in a PropertyGrid through a PropertyTable. SetSource adds one property per
 * ColumnInfo, named by its alias and typed as its column's data type. The table's GetValue and
 * SetValue events are routed back to the row: reads divide by DivisionFactor and apply Format, and
 * writes multiply by the factor unless the column is read-only. SetSource must run first, because
 * both handlers use the row and list it stores.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace ZenlaVo.Common.ComponentModel
{
	public class DataRowPropertyGrid : PropertyGrid
	{
		public DataRow DataRow { get; set; }

		private readonly PropertyTable propTbl = new PropertyTable();
		private ArrayList colInfoList;
        public DataRowPropertyGrid()
        {
            propTbl.GetValue += propTbl_GetValue;
            propTbl.SetValue += propTbl_SetValue;
        }
		public void SetSource(DataRow dr, ArrayList columnInfoList)
		{
			// A null column list leaves the grid showing its previous source.
			if (columnInfoList != null)
			{
				DataRow = dr;
				propTbl.Properties.Clear();
				colInfoList = columnInfoList;
                foreach (ColumnInfo ci in colInfoList)
                {
                    // Every ColumnName must exist in the row's table; otherwise dc is null and
                    // reading its DataType throws.
                    DataColumn dc = dr.Table.Columns[ci.ColumnName];
                    PropertySpec pspec = new PropertySpec(ci.Alias, dc.DataType) { Category = ci.Category };
                    if (dr[ci.ColumnName] != DBNull.Value)//Si no ponemos esto da error cuando el valor es nulo
                    {
                        pspec.DefaultValue = dr[ci.ColumnName];
                    }
				    propTbl.Properties.Add(pspec);
                    if (dr[ci.ColumnName] != DBNull.Value)//Si no ponemos esto da error cuando el valor es nulo
                    {
                        propTbl[ci.Alias] = dr[ci.ColumnName];
                    }
				}
				SelectedObject = propTbl;
				Refresh();
			}
		}

		/// <summary>
		/// Finds the column by the property's alias. With a Format, the value is divided, formatted
		/// and parsed back to double: 1234 with factor 1000 and format "0.00" gives 1.23. A null
		/// value shows as an empty string.
		/// </summary>
		private void propTbl_GetValue(object sender, PropertyBag.PropertySpecEventArgs e)
		{
			ColumnInfo ci = ColumnInfo.GetByAlias(e.Property.Name, colInfoList);
			if (ci.Format != "")
			{
                if (DataRow[ci.ColumnName] != DBNull.Value)
                {
					string str = String.Format("{0:" + ci.Format + "}", Divide(DataRow[ci.ColumnName], ci.DivisionFactor));
					e.Value = double.Parse(str);
				}
				else { e.Value = ""; }
			}
			else
			{
				e.Value = DataRow[ci.ColumnName];
			}
		}

		/// <summary>
		/// An edit is parsed again as its own numeric type, multiplied and stored: 1.5 with factor
		/// 1000 stores 1500 as a double. For a read-only column, the edit is replaced by the row's
		/// current value.
		/// </summary>
		private void propTbl_SetValue(object sender, PropertyBag.PropertySpecEventArgs e)
		{
			ColumnInfo ci = ColumnInfo.GetByAlias(e.Property.Name, colInfoList);
			if (!ci.ReadOnly)
			{
				object value = Parse(e.Value, Convert.ToString(e.Value));
				DataRow[ci.ColumnName] = Multiply(value, ci.DivisionFactor);
			}
			else
			{
				e.Value = DataRow[ci.ColumnName];
			}
		}

		/// <summary>
		/// Parses the text into the runtime numeric type of o; a non-numeric o gives null.
		/// </summary>
		private static object Parse(object o, string str)
		{
			if (o is byte)
				return byte.Parse(str);
			if (o is sbyte)
				return sbyte.Parse(str);
			if (o is decimal)
				return decimal.Parse(str);
			if (o is double)
				return double.Parse(str);
			if (o is float)
				return float.Parse(str);
			if (o is int)
				return int.Parse(str);
			if (o is uint)
				return uint.Parse(str);
			if (o is long)
				return long.Parse(str);
			if (o is ulong)
				return ulong.Parse(str);
			if (o is short)
				return short.Parse(str);
			if (o is ushort)
				return ushort.Parse(str);

			return null;
		}
		/// <summary>
		/// Every non-decimal type gives a double. The decimal path converts the factor to decimal,
		/// so a factor of 0 throws there, while the double paths give infinity or NaN.
		/// </summary>
		private static object Divide(object o, double deno)
		{
			if (o is byte)
				return ((byte)o) / deno;
			if (o is sbyte)
				return ((sbyte)o) / deno;
			if (o is decimal)
				return ((decimal)o) / (decimal)deno;
			if (o is double)
				return ((double)o) / deno;
			if (o is float)
				return ((float)o) / deno;
			if (o is int)
				return ((int)o) / deno;
			if (o is uint)
				return ((uint)o) / deno;
			if (o is long)
				return ((long)o) / deno;
			if (o is ulong)
				return ((ulong)o) / deno;
			if (o is short)
				return ((short)o) / deno;
			if (o is ushort)
				return ((ushort)o) / deno;
			return null;
		}

		/// <summary>
		/// Mirror of Divide, used when writing back; a non-numeric value gives null.
		/// </summary>
		private static object Multiply(object o, double fac)
		{
			if (o is byte)
				return ((byte)o) * fac;
			if (o is sbyte)
				return ((sbyte)o) * fac;
			if (o is decimal)
				return ((decimal)o) * (decimal)fac;
			if (o is double)
				return ((double)o) * fac;
			if (o is float)
				return ((float)o) * fac;
			if (o is int)
				return ((int)o) * fac;
			if (o is uint)
				return ((uint)o) * fac;
			if (o is long)
				return ((long)o) * fac;
			if (o is ulong)
				return ((ulong)o) *fac ;
			if (o is short)
				return ((short)o) * fac;
			if (o is ushort)
				return ((ushort)o) * fac;
			return null;
		}


	}
}
