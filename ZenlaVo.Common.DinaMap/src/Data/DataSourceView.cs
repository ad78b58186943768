/*
 * Describes a thematic view: a primary table tied to a layer, joined to secondary tables through
 * pairs of key columns, with an ordered column list, serialized as the XML type View. GetValues
 * finds the primary rows for a geometric entity using criteria taken from the layer's attributes.
 * For each primary row it fetches matching rows from every secondary table, either from the
 * layer's own vector provider or from the data source's provider. Join then expands the
 * combinations into flat rows laid out by Columns. GetInternalSingleValue resolves one attribute
 * written as table.column, either from the entity or from the first matching secondary record. The
 * DataSource setter must be called before these methods, since they all read the owning data
 * source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Data
{
    /// <summary>
    /// Definición de tablas temáticas.
    /// </summary>
    [XmlType("View")]
    public class DataSourceView : IDataSourceQuery
    {
        /// <summary>
        /// Backs DataSource, which is marked XmlIgnore, so it stays null after deserialization
        /// until the setter runs.
        /// </summary>
        private DataSource dataSource;

        /// <summary>
        /// Tipo de la definición.
        /// </summary>
        public string Tipo
        {
            // A get-only property, so XmlSerializer does not write it.
            get { return "Consulta"; }
        }

        /// <summary>
        /// Nombre de la definición de el tabla temática.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Nombre de la capa a la que esta asociada la el tabla.
        /// </summary>
        [XmlAttribute]
        public string LayerName { get; set; }

        /// <summary>
        /// Indica si la consulta es de solo lectura.
        /// </summary>
        [XmlAttribute]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Tablas secundarias con las que está relacionada la table temática.
        /// </summary>
        [XmlElement("SecondaryTable")]
        public List<DataSourceSecondaryTable> SecondaryTables { get; set; }

        /// <summary>
        /// Columnas de la view.
        /// </summary>
        [XmlArray("Columns")]
        [XmlArrayItem("Column")]
        public DataSourceColumnCollection Columns { get; set; }

        /// <summary>
        /// Carries no XML attribute, so XmlSerializer writes it as a child element named
        /// ParentLayer.
        /// </summary>
        public DataSourceRelatedLayer ParentLayer { get; set; }

        /// <summary>
        /// Obtiene la fuente de datos a la que pertenece esta query.
        /// </summary>
        [XmlIgnore]
        public DataSource DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // Points the column collection back at this view, so Columns must not be null when
                // the source is assigned.
                Columns.DataTable = this;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataSourceView()
        {
            SecondaryTables = new List<DataSourceSecondaryTable>();
            Columns = new DataSourceColumnCollection();
            // Read-only is the default. An XML attribute value replaces it during deserialization,
            // because the serializer runs this constructor first.
            ReadOnly = true;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Añade una tabla secundaria.
        /// </summary>
        /// <param name="table">Tabla secundaria.</param>
        public void AddSecondaryTable(DataSourceSecondaryTable table)
        {
            SecondaryTables.Add(table);
        }

        /// <summary>
        /// Elimina una tabla secundaria.
        /// </summary>
        /// <param name="table">Tabla secundaria.</param>
        public void RemoveSecondaryTable(DataSourceSecondaryTable table)
        {
            SecondaryTables.Remove(table);
        }

        /// <summary>
        /// The name comparison ignores case. Returns null when nothing matches, and the first match
        /// wins among duplicates.
        /// </summary>
        private DataSourceSecondaryTable GetSecondaryTable(string name)
        {
            foreach (var table in SecondaryTables)
                if (Helpers.Compare(table.Name, name, true) == 0)
                    return table;
            return null;
        }

        /// <summary>
        /// Intercambia la las columnas especificadas.
        /// </summary>
        /// <param name="index">Indice a mover.</param>
        /// <param name="newIndex">Nuevo indice.</param>
        public void MoveColumn(int index, int newIndex)
        {
            // Removing first shifts later items down, so newIndex counts positions in the
            // shortened list. Moving index 0 to 2 in A,B,C,D gives B,C,A,D.
            var column = Columns[index];
            Columns.RemoveAt(index);
            Columns.Insert(newIndex, column);
        }

        /// <summary>
        /// Only columns flagged Query that belong to this view's own table contribute. Each maps
        /// the column name to the trimmed text of the entity's value for its layer attribute.
        /// </summary>
        private Dictionary<string, string> GetJoinCriteria(LayerMetadata metadata, IGeometryEntity entity)
        {
            var joinCriteria = new Dictionary<string, string>();
            foreach (var column in Columns)
            {
                if (column.Query && Helpers.Compare(column.TableName, Name, true) == 0)
                    joinCriteria[column.Name] = metadata.GetValue(entity, column.LayerAttributeName).ToString().Trim();
            }
            return joinCriteria;
        }

        /// <summary>
        /// Obtiene los criterios de union con la tabla padre.
        /// </summary>
        /// <param name="metadata">Metadatos.</param>
        /// <param name="entity">Entidad geométrica.</param>
        /// <returns></returns>
        public Dictionary<string, string> GetParentJoinCriteria(LayerMetadata metadata, IGeometryEntity entity)
        {
            // Hands the work to the owning data source, which must already be set.
            return dataSource.GetParentJoinCriteria(this, metadata, entity);
        }

        /// <summary>
        /// Obtiene un juego de registros correspondiente a la información
        /// de esta el tabla.
        /// </summary>
        /// <param name="metadata">Metadatos.</param>
        /// <param name="entity">Entidad geométrica.</param>
        /// <returns>Juego de registros correspondiente a la el tabla.</returns>
        public DataSourceRow[] GetValues(LayerMetadata metadata, IGeometryEntity entity)
        {
            var rows = new List<DataSourceRow>();

            // A missing layer is logged and returns an empty array instead of throwing.
            var vectorLayer = dataSource.Document.SearchVectorLayer(LayerName);
            if (vectorLayer == null)
            {
                ExceptionHandler.LogException(new Exception(MSG_LayerDoesNotExist + " " + LayerName));
                return new DataSourceRow[0];
            }

            var table = DataSource.GetTable(Name);
            var primaryCriteria = GetJoinCriteria(metadata, entity);

            // Each primary row gets its own list of rowsets, one per secondary table in
            // declaration order. So slot i+1 of joinedRows lines up with SecondaryTables[i].
            foreach (var row in table.GetValues(metadata, entity, primaryCriteria))
            {
                var rowsets = new List<DataSourceRow[]>();
                foreach (var secondaryTable in SecondaryTables)
                {
                    var secondaryCriteria = GetSecondaryCriteria(secondaryTable, row);

                    // Internal sources read secondary records straight from the layer's vector
                    // provider, filtered by the metadata's date. External sources go through the
                    // data source's provider.
                    if (DataSource.IsInternal)
                    {
                        var secondaryMetadata = vectorLayer.Provider.GetMetadata(secondaryTable.Name);
                        if (secondaryMetadata == null)
                        {
                            ExceptionHandler.LogException(new Exception(MSG_TableDoesNotExist + " " + secondaryTable.Name));
                            // A missing secondary table ends the whole call with an empty array,
                            // which also drops rows already joined for earlier primary rows.
                            return new DataSourceRow[0];
                        }

                        var secondaryTable2 = DataSource.GetTable(secondaryTable.Name, secondaryMetadata);
                        var columnNames = secondaryTable2.Columns.GetNames();

                        var srows = GetInternalSecondaryValues(vectorLayer.Provider, secondaryMetadata, secondaryTable2, columnNames, secondaryCriteria, metadata.Date);
                        rowsets.Add(srows);
                    }
                    else
                    {
                        var secondaryTable2 = DataSource.GetTable(secondaryTable.Name);
                        var columnNames = secondaryTable2.Columns.GetNames();

                        var srows = DataSource.Provider.GetValues(secondaryTable2, metadata, entity, columnNames, secondaryCriteria);
                        rowsets.Add(srows);
                    }
                }

                // Slot 0 holds the primary row. Join fills the remaining slots one secondary table
                // at a time.
                var joinedRows = new DataSourceRow[1 + rowsets.Count];
                joinedRows[0] = row;

                // Appends every combination to rows. For example, 2 and 3 secondary matches give 6
                // result rows for this primary row.
                Join(this, rows, 0, rowsets, joinedRows);
            }
            return rows.ToArray();
        }

        /// <summary>
        /// Turns each attribute record returned for the table's layer into a row that holds only
        /// the requested columns.
        /// </summary>
        private static DataSourceRow[] GetInternalSecondaryValues(IVectorProvider provider, LayerMetadata metadata, DataSourceTable table, string[] columns,
            Dictionary<string, string> criteria, DateTime? date)
        {
            var rows = new List<DataSourceRow>();

            foreach (var entity in provider.GetAttributes(table.LayerName, criteria, date))
            {
                var row = CreateRow(table, metadata, entity, columns);
                rows.Add(row);
            }
            return rows.ToArray();
        }

        private static DataSourceRow CreateRow(IDataSourceQuery table, LayerMetadata metadata, IGeometryEntity entity, IEnumerable<string> columns)
        {
            var row = new DataSourceRow(table);
            foreach (var c in columns)
                row[c] = metadata.GetValue(entity, c);
            return row;
        }

        /// <summary>
        /// Builds a recursive cross product. Level irowset takes each row of rowsets[irowset] in
        /// turn and recurses. An empty rowset puts null in its slot instead, so a primary row
        /// without secondary matches still yields one row. Past the last rowset, a flat row is
        /// built.
        /// </summary>
        private static void Join(IDataSourceQuery view, ICollection<DataSourceRow> resultSet,
            int irowset, IList<DataSourceRow[]> rowsets, DataSourceRow[] joinedRows)
        {
            if (irowset < rowsets.Count)
            {
                var rs = rowsets[irowset];
                if (rs.Length == 0)
                {
                    joinedRows[irowset + 1] = null;
                    Join(view, resultSet, irowset + 1, rowsets, joinedRows);
                }
                else
                    foreach (var row in rs)
                    {
                        joinedRows[irowset + 1] = row;
                        Join(view, resultSet, irowset + 1, rowsets, joinedRows);
                    }
            }
            else
            {
                var jrow = new DataSourceRow(view);

                // Each view column takes its value from the first joined row whose table name
                // equals the column's table name, compared with case. Columns with no matching row
                // are not assigned.
                var n = view.Columns.Count;
                for (var i = 0; i < n; ++i)
                {
                    var column = view.Columns[i];
                    foreach (var jr in joinedRows)
                    {
                        if (jr != null && jr.Table.Name == column.TableName)
                        {
                            jrow[i] = jr[column.Name];
                            break;
                        }
                    }
                }
                resultSet.Add(jrow);
            }
        }

        /// <summary>
        /// Obtiene los criterios de búsqueda para la tabla secundaria
        /// </summary>
        /// <param name="secondaryTable">Tabla secundaria.</param>
        /// <param name="row">Fila de la tabla primaria</param>
        /// <returns>Criterios de búsqueda de la tabla secundaria.</returns>
        public Dictionary<string, string> GetSecondaryCriteria(DataSourceSecondaryTable secondaryTable, DataSourceRow row)
        {
            var criteria = new Dictionary<string, string>();
            foreach (var column in secondaryTable.JoinColumns)
                criteria[column.SecondaryColumn] = row[column.PrimaryColumn].ToString();
            return criteria;
        }

        /// <summary>
        /// Obtiene el valor único de un atributo, incluyendo el valor que se consultan desde tablas secundarias.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="metadata">Metadatos de la capa.</param>
        /// <param name="entity">Entidad geografica.</param>
        /// <param name="attributeName">Nombre del atributo</param>
        /// <returns></returns>
        public object GetInternalSingleValue(DocumentModel.Document document, LayerMetadata metadata, IGeometryEntity entity, string attributeName)
        {
            // A name without a dot is read straight from the entity. Otherwise the text before the
            // first dot is the table and the rest is the column, both trimmed, so "Owners . Name"
            // gives table Owners and column Name.
            var index = attributeName.IndexOf('.');
            if (index == -1)
                return metadata.GetValue(entity, attributeName);
            var column = attributeName.Substring(index + 1).Trim();
            var tableName = attributeName.Substring(0, index).Trim();

            // A prefix naming this view's own table also reads from the entity, ignoring case.
            if (Helpers.Compare(tableName, Name, true) == 0)
                return metadata.GetValue(entity, column);

            var secondaryTable = GetSecondaryTable(tableName);
            if (secondaryTable == null)
            {
                ExceptionHandler.LogException(new Exception(MSG_TableDoesNotExist + " " + tableName));
                return null;
            }

            var joinCriteria = new Dictionary<string, string>();
            // Here the join values come from the entity's attributes, not from a primary row as in
            // GetSecondaryCriteria.
            foreach (var join in secondaryTable.JoinColumns)
                joinCriteria[join.SecondaryColumn] = metadata.GetValue(entity, join.PrimaryColumn).ToString();

            // The document's table provider is searched by the secondary table's layer name, not
            // its table name.
            tableName = this.DataSource.GetTable(secondaryTable.Name).LayerName;
            var provider = document.SearchTableProvider(tableName);
            if (provider == null)
            {
                ExceptionHandler.LogException(new Exception(MSG_TableDoesNotExist + " " + tableName));
                return null;
            }

            var result = provider.GetAttributes(tableName, joinCriteria, metadata.Date);
            // Only the first matching record is read. No match returns null without logging.
            if (result.Count == 0)
                return null;

            // Replaces the metadata parameter with the secondary table's metadata, which is the
            // one that can read the fetched record.
            metadata = provider.GetMetadata(tableName);
            if (metadata == null)
            {
                ExceptionHandler.LogException(new Exception(MSG_TableDoesNotExist + " " + tableName));
                return null;
            }
            return metadata.GetValue(result[0], column);
        }

        private static string MSG_LayerDoesNotExist;
        private static string MSG_TableDoesNotExist;
        static DataSourceView()
        {
            MSG_LayerDoesNotExist = "No existe la capa";
            MSG_TableDoesNotExist = "No existe la tabla";

            Helpers.TranslateMessages<DataSourceView>();
        }
    }
}
