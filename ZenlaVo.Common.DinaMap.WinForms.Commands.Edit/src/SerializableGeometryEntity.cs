using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// An entity as it travels on the clipboard: its shape as WKT with its SRID, and its attributes
	/// by name: the layer's own columns and then, when a query is given, the columns of the entity's
	/// first data source row under their qualified names.
	/// </summary>
	public class SerializableGeometryEntity
	{
		public SerializableGeometryEntity()
		{
			Attributes = new List<SerializableAttribute>();
		}

		public SerializableGeometryEntity(IGeometryEntity entity, LayerMetadata metadata, IDataSourceQuery query)
			: this()
		{
			Wkt = entity.Shape.ToWKT();
			SRID = entity.Shape.SRID;
			if (metadata != null && metadata.AttributeInfos != null && entity.Attributes != null)
			{
				for (int i = 0; i < metadata.AttributeInfos.Length && i < entity.Attributes.Length; i++)
					Add(metadata.AttributeInfos[i].Name, entity.Attributes[i]);
			}
			if (query != null)
			{
				DataSourceRow[] rows = query.GetValues(metadata, entity);
				if (rows != null && rows.Length > 0)
				{
					for (int i = 0; i < rows[0].Table.Columns.Count; i++)
						Add(rows[0].Table.Columns[i].QualifiedName, rows[0][i]);
				}
			}
		}

		public String Wkt { get; set; }

		public Int32 SRID { get; set; }

		public List<SerializableAttribute> Attributes { get; set; }

		private void Add(String name, Object value)
		{
			// DBNull has no XML form; it travels as an empty value.
			Attributes.Add(new SerializableAttribute { Name = name, Value = value is DBNull ? null : value });
		}
	}
}
