/*
 * Turns map entities into XML text and back. AddRange wraps each entity with its layer columns
 * and, when a query is given, its data source columns. Serialize writes the whole list with one
 * shared XmlSerializer, and Deserialize rebuilds a list from such text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// The entities copied to the clipboard ("WKTLIST" format), written and read back as XML text.
	/// </summary>
	public class SerializableGeometryEntityList
	{
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SerializableGeometryEntityList));

		public SerializableGeometryEntityList()
		{
			Entities = new List<SerializableGeometryEntity>();
		}

		public List<SerializableGeometryEntity> Entities { get; set; }

		public void AddRange(IEnumerable<IGeometryEntity> entities, LayerMetadata metadata, IDataSourceQuery query)
		{
			foreach (IGeometryEntity entity in entities)
				Entities.Add(new SerializableGeometryEntity(entity, metadata, query));
		}

		public String Serialize()
		{
			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, this);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Expects text written by Serialize; text that is not that XML makes the serializer throw
		/// rather than return null.
		/// </summary>
		public static SerializableGeometryEntityList Deserialize(String data)
		{
			using (var reader = new StringReader(data))
				return (SerializableGeometryEntityList)serializer.Deserialize(reader);
		}
	}
}
