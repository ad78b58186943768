/*
 * Defines a queryable table of a data source: its columns, its layer, an optional parent layer and
 * backup provider settings, all read from XML. Setting DataSource links the column collection back
 * to this table, and GetValues and GetParentJoinCriteria need that property to be set. Fetching
 * builds criteria from the current entity's attributes and passes them, with every column name, to
 * the data source's provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("Table")]
    public class DataSourceTable : IDataSourceQuery
    {
        private DataSource dataSource;

        // Todas las tablas de la lista tienen el mismo datasource.
        [XmlIgnore]
        public DataSource DataSource
        {
            get => dataSource;
            // Assigning the source also sets Columns.DataTable, which is how columns loaded from
            // XML receive their owning table.
            set
            {
                dataSource = value;
                Columns.DataTable = this;
            }
        }


        #region Properties

        [XmlIgnore] public string Tipo => "Tabla";

        [XmlAttribute] public String Name { get; set; }
        [XmlAttribute] public String LayerName { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public Boolean ReadOnly { get; set; }

        public String WhereCriteria { get; set; }

        public DataSourceColumnCollection Columns { get; set; }

        public DataSourceRelatedLayer ParentLayer { get; set; }

        #endregion

        public Dictionary<string, string> GetParentJoinCriteria(LayerMetadata metadata, IGeometryEntity entity)
        {
            return dataSource.GetParentJoinCriteria(this, metadata, entity);
        }


        /// <summary>
        /// Builds criteria from the entity, then asks the provider for rows over all configured
        /// columns, in collection order.
        /// </summary>
        public DataSourceRow[] GetValues(LayerMetadata metadata, IGeometryEntity entity)
        {
            var criteria = GetJoinCriteria(metadata, entity);
            var columns = Columns.GetNames();
            return DataSource.Provider.GetValues(this, metadata, entity, columns, criteria);
        }

        /// <summary>
        /// ReadOnly starts true to match its DefaultValue, so a table is read-only unless the XML
        /// says otherwise.
        /// </summary>
        public DataSourceTable()
        {
            Columns = new DataSourceColumnCollection();
            ReadOnly = true;
        }

        #region Settings

        // for fetched information
        [XmlElement("BackupLayerProvider")] public BackupProviderSettings BackupProviderSettings { get; set; }

        #endregion

        /// <summary>
        /// A new column carries this table's current Name and a back reference to it. It is
        /// writable even though the table defaults to read-only.
        /// </summary>
        public DataSourceColumn AddColumn(String columnName)
        {
            var col = new DataSourceColumn
            {
                TableName = Name,
                Name = columnName,
                ReadOnly = false,
                DataTable = this
            };
            Columns.Add(col);
            return col;
        }

        public DataSourceColumn AddColumn(String columnName, String layerAttributeName)
        {
            var col = AddColumn(columnName);
            // Without a layer attribute, Query stays false, so the column does not take part in
            // the join criteria.
            if (String.IsNullOrEmpty(layerAttributeName)) return col;

            col.LayerAttributeName = layerAttributeName;
            col.Query = true;
            return col;
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only columns flagged Query contribute. Each one reads its LayerAttributeName from the
        /// entity through the metadata and stores the trimmed text under the column Name; an
        /// attribute value " 42 " becomes PARCEL_ID = "42". If a column name repeats, the last
        /// value is kept.
        /// </summary>
        private Dictionary<string, string> GetJoinCriteria(LayerMetadata metadata, IGeometryEntity entity)
        {
            var dict = new Dictionary<string, string>();
            var columns = from column in Columns where column.Query select column;
            foreach (var column in columns)
            {
                var val = metadata.GetValue(entity, column.LayerAttributeName);
                dict[column.Name] = val.ToString().Trim();
            }
            return dict;
        }

        /// <summary>
        /// Skips building criteria and uses the caller's criteria as given.
        /// </summary>
        public DataSourceRow[] GetValues(LayerMetadata metadata, IGeometryEntity entity, Dictionary<string, string> criteria)
        {
            var columns = Columns.GetNames();
            return DataSource.Provider.GetValues(this, metadata, entity, columns, criteria);
        }

    }
}
