/*
 * Mirrors the document's guide layer into a backup vector layer when the layer is saved. Save
 * first deletes the backup rows that match the id column. It then reads the declaration id from
 * the first row of the DECLARANTE table that shares the guide layer's provider. Next it inserts a
 * copy of every guide geometry, stamped with that declaration id when the backup layer has an
 * ID_DECLARACION column. When the id column is ID_DECLARACION itself, both the delete and the
 * insert need a non-blank declaration id. Errors are logged and not rethrown.
 */
namespace ZenlaVo.Common.DinaMap.DocumentModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ViewOperations;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;
	using ZenlaVo.Common.Types.Sources;

	public class BackupLayer : VectorLayer
	{
		private static readonly String MSG_NoId;
		private const String DeclaranteTableName = "DECLARANTE";
		public const String DeclarationIdColumnName = "ID_DECLARACION";

		static BackupLayer()
		{
			MSG_NoId = "No se puede guardar en la capa de respaldo porque no hay un identificador de la declaración.";

			Helpers.TranslateMessages<BackupLayer>();
		}

		/// <summary>
		/// Document, provider and names are taken from the given layer, so the backup writes
		/// through the same provider under the same layer name.
		/// </summary>
		public BackupLayer(VectorLayer vectorLayer, String idColumn, Boolean excludeNullGeometries)
			: base(vectorLayer.Document, vectorLayer.Provider, vectorLayer.InternalName, vectorLayer.LayerName, vectorLayer.DisplayName)
		{
			this.ExcludeNullGeometries = excludeNullGeometries;
			this.IdColumn = idColumn;
		}

		public String DeclarationId { get; private set; }

		public Boolean ExcludeNullGeometries { get; private set; }

		public String IdColumn { get; private set; }

		public void SetDeclarationId()
		{
			DeclarationId = GetDeclarationId();
		}

		/// <summary>
		/// True when rows are keyed by the declaration id; one id value then covers the whole layer
		/// instead of one id per guide geometry.
		/// </summary>
		private Boolean SaveDeclaration
		{
			get { return IdColumn == DeclarationIdColumnName; }
		}

		/// <summary>
		/// Always false, so this layer never reports unsaved changes of its own.
		/// </summary>
		public override Boolean IsModified()
		{
			return false;
		}

		public override void Save()
		{
			try
			{
				var vectorSource = (IVectorSource)this.Provider;

				int layerSrid = this.Metadata.SRID;
				// Geometries are fetched in this layer's SRID so the inserted shapes match the
				// backup layer's coordinates.
				IList<IGeometryEntity> geometries = this.Document.GuideLayer.GetAllGeometries(layerSrid);
				var idIndex = this.Document.GuideLayer.Metadata.IndexOfAttribute(this.IdColumn);
				// Example: with IdColumn "PARCELA" and three guide geometries whose ids are 7, 8
				// and 9, values is the array {7, 8, 9}. With IdColumn ID_DECLARACION it is the
				// single DeclarationId held from the last SetDeclarationId or Save.
				var values = SaveDeclaration ? (Object)DeclarationId : geometries.Select(g => ((Object[])g.Attributes)[idIndex]).ToArray();
				DeleteEntities(vectorSource, values);

				// Read again after the delete, so the inserted rows carry the id currently stored
				// in DECLARANTE.
				DeclarationId = GetDeclarationId();
				if (SaveDeclaration && string.IsNullOrWhiteSpace(DeclarationId))
				{
					ExceptionHandler.LogException(new Exception(MSG_NoId));
					return;
				}

				var declarationIdIndex = this.Metadata.IndexOfAttribute(DeclarationIdColumnName);
				// Null results are empty shapes dropped by ExcludeNullGeometries and are filtered
				// out before insertion.
				var entities = geometries.Select(g => GetGeometryEntity(g, declarationIdIndex)).Where(e => e != null).ToArray();
				vectorSource.Insert(this.LayerName, entities);
			}
			catch (Exception ex)
			{
				ExceptionHandler.LogException(ex);
			}
		}

		private GeometryEntity GetGeometryEntity(IGeometryEntity g, int declarationIdIndex)
		{
			IGeometryShape shape = g.Shape;
			if (this.ExcludeNullGeometries)
			{
				if (!shape.IsNonEmptyShape())
				{
					return null;
				}
			}

			var geometryEntity = new GeometryEntity(shape, Metadata);
			var attributes = (Object[])g.Attributes;
			// A value of -1 means the backup layer has no ID_DECLARACION column, so no stamp is
			// written.
			if (declarationIdIndex > -1)
			{
				// Se le asigna el valor de ID_DECLARACION que se anota última vez en el declarante (capa de respaldo).
				((Object[])geometryEntity.Attributes)[declarationIdIndex] = this.DeclarationId;
			}

			GeometryEdit.CopyAttributes(geometryEntity, this, this.Document.GuideLayer, attributes, false);
			return geometryEntity;
		}

		/// <summary>
		/// Returns an empty string when there is no DECLARANTE table or the table has no rows;
		/// otherwise returns the ID_DECLARACION value of its first row as text.
		/// </summary>
		private String GetDeclarationId()
		{
			String result = String.Empty;

			var table = GetDeclaranteTable();
			if (table != null)
			{
				var geometry = table.Provider.GetAttributes(table.Name, null, table.Metadata.Date).FirstOrDefault();
				if (geometry != null)
				{
					result = table.Metadata.GetValue(geometry, DeclarationIdColumnName).ToString();
				}
			}

			return result;
		}

		private TableLayer GetDeclaranteTable()
		{
			// Matches the table name case-insensitively, and only on the guide layer's own
			// provider.
			return this.Document.TableLayers.FirstOrDefault(t => t.Name.Equals(DeclaranteTableName, StringComparison.InvariantCultureIgnoreCase) && t.Provider == this.Document.GuideLayer.Provider);
		}

		private void DeleteEntities(IVectorSource source, Object value)
		{
			if (SaveDeclaration && string.IsNullOrWhiteSpace(DeclarationId))
			{
				// Sin identificador de declaración no se borra nada.
				return;
			}

			// The whole value, either a single id or an array of ids, becomes the filter for
			// IdColumn.
			var filter = new Dictionary<String, Object>() { { this.IdColumn, value } };
			source.Delete(this.LayerName, filter);
		}
	}
}
