/*
 * Serves the document's own layers and tables as a data source. Table names come from the
 * document's vector layers, followed by the tables its vector providers expose. Columns come from
 * the browsable attributes in each table's metadata. GetValues answers from the current entity
 * when the table is a vector layer, and otherwise queries the table's provider with the given
 * criteria and the metadata's date. Opening always succeeds, while closing, updating and saving do
 * nothing, and Modified stays false.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Data
{
    /// <summary>
    /// Proveedor de datos internos.
    /// </summary>
    public class InternalDataSource : IDataSourceProvider
    {
        /// <summary>
        /// Set only by the constructor and used by every query. The public Document property is
        /// separate and is never read here.
        /// </summary>
        private readonly Document document;

        /// <summary>
        /// Constructor default.
        /// </summary>
        public InternalDataSource(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Obtiene el nombre descriptivo del proveedor.
        /// </summary>
        public string Name { get { return "Datos Internos"; } }

        /// <summary>
        /// Indica si el proveedor es de sólo lectura
        /// </summary>
        public bool ReadOnly { get { return false; } }

        /// <summary>
        /// Cadena de conexion del proveedor.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Manejador del documento.
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Indica si el proveedor se modificó y debe ser guardado.
        /// </summary>
        public bool Modified { get { return false; } }

        public bool Open()
        {
            return true;
        }

        public void Close()
        {
        }

        public string[] GetTables()
        {
            var names = new List<string>();

            // Layer names come first, then provider tables. Duplicate names are kept.
            foreach (var layer in document.VectorLayers)
                names.Add(layer.LayerName);

            foreach (var provider in document.VectorProviders)
                if (provider.Tables != null)
                    names.AddRange(provider.Tables);

            return names.ToArray();
        }

        public string[] GetViews()
        {
            return new string[0];
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            var metadata = document.GetLayerOrTableMetadata(tableName);
            // An unknown name gives an empty column list, not null.
            if (metadata == null)
                return new ColumnInfo[0];

            var columns = new List<ColumnInfo>();
            foreach (var info in metadata.AttributeInfos)
            {
                // Attributes not flagged Browsable stay hidden from the data source.
                if (info.Browsable)
                    columns.Add(new ColumnInfo { Name = info.Name, DataType = info.Type, ReadOnly = info.ReadOnly });
            }
            return columns.ToArray();
        }

        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity,
            string[] columns, Dictionary<string, string> criteria)
        {
            var layer = document.SearchVectorLayer(table.LayerName);
            // For a vector layer the row is built from the passed entity with the layer's own
            // metadata. The criteria are ignored, and the result is always exactly one row.
            if (layer != null)
            {
                var row = CreateRow(table, layer.Metadata, entity, columns);
                return new[] { row };
            }

            var rows = new List<DataSourceRow>();
            // Otherwise the table's provider is searched. A missing provider or missing metadata
            // yields an empty array.
            var provider = document.SearchTableProvider(table.LayerName);
            if (provider != null)
            {
                var md = provider.GetMetadata(table.LayerName);
                if (md != null)
                {
                    foreach (var entity2 in provider.GetAttributes(table.LayerName, criteria, metadata.Date))
                    {
                        var row = CreateRow(table, md, entity2, columns);
                        rows.Add(row);
                    }
                }
            }
            return rows.ToArray();
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
        }

        public void SaveChanges()
        {
        }

        private static DataSourceRow CreateRow(IDataSourceQuery table, LayerMetadata metadata, IGeometryEntity entity, IEnumerable<string> columns)
        {
            var row = new DataSourceRow(table);
            foreach (var c in columns)
            {
                // A failure reading one column is logged and that column is skipped, so the
                // remaining columns are still filled. This differs from DataSourceView's
                // CreateRow, which lets the exception propagate.
                try { row[c] = metadata.GetValue(entity, c); }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
            }
            return row;
        }
    }
}
