/*
 * Describes one layer: its id, Tipo, name, an empty schema table and a free-form extra object. The
 * provider clones EsquemaCapa as each query's result table and then looks it up by IdLayer as a
 * string, so the schema's TableName must be that id. A Tipo of 1 makes buscarVersionBD read the
 * point columns.
 */
using System;
using System.Data;

namespace Bratetia.Data
{
	public partial class GenericDataProvider
	{
		public class TableSchemasItem
		{
			private long _IdLayer;
			private byte _Tipo;
			private string _NombreCapa;
			private DataTable _EsquemaCapa;
			private Object _AditionalLayerInfo;

			public TableSchemasItem()
			{
			}

			/// <summary>A copy of the item sharing its schema table.</summary>
			public object Clone()
			{
				return MemberwiseClone();
			}

			public long IdLayer
			{
				get { return _IdLayer; }
				set { _IdLayer = value; }
			}

			public byte Tipo
			{
				get { return _Tipo; }
				set { _Tipo = value; }
			}

			public string NombreCapa
			{
				get { return _NombreCapa; }
				set { _NombreCapa = value; }
			}

			public DataTable EsquemaCapa
			{
				get { return _EsquemaCapa; }
				set { _EsquemaCapa = value; }
			}

			public Object AditionalLayerInfo
			{
				get {	return _AditionalLayerInfo;}
				set {   _AditionalLayerInfo = value; }
			}
		}

	}
}
