using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class DataSourceManager : IDataSourceManager
    {
        public const string DmSourceExtension = "dmsource";

        // Translatable texts
        private static string MSG_FileDoesNotExist = "No existe el archivo";
        private static string MSG_SavingDataSource = "Salvando DataSource";
        private static string MSG_ConnectedTo = "Conectado a";
        private static string MSG_DisconnectedFrom = "Desconectado de";
        private static string MSG_AssignNameToProject = "Asigne un nombre al proyecto antes de configurar atributos";

        private readonly Document document;
        private readonly ILogger logger;
        private readonly IDependencyResolver resolver;
        private readonly IDataSourceTableEditor dataSourceTableEditor;
        private readonly IDataSourceViewEditor dataSourceViewEditor;
        private readonly IXmlSigning xmlSigning;
        private readonly Dictionary<string, DataSource> sources;


        static DataSourceManager()
        {
            Helpers.TranslateMessages<DataSourceManager>();
        }

        public DataSourceManager(Document document, ILogger logger,
                                 IDependencyResolver resolver,
                                 IDataSourceTableEditor dataSourceTableEditor,
                                 IDataSourceViewEditor dataSourceViewEditor, IXmlSigning xmlSigning)
        {
            this.document = document;
            this.logger = logger;
            this.resolver = resolver;
            this.dataSourceTableEditor = dataSourceTableEditor;
            this.dataSourceViewEditor = dataSourceViewEditor;
            this.xmlSigning = xmlSigning;
            sources = new Dictionary<string, DataSource>(StringComparer.CurrentCultureIgnoreCase);
        }

        #region Implementation of IDataSourceManager

        public List<DataSource> GetDataSources()
        {
            return sources.Values.ToList();
        }

        public DataSource GetDataSource(string fileName)
        {
            fileName = document.ConvertFileToRelative(fileName);
            DataSource result;
            if (!sources.TryGetValue(fileName, out result))
                return null;
            return result;
        }

        public bool DataSourceIsEnabled(DataSource source)
        {
            if (source.IsInternal)
                return true;
            DataSourceSettings setting = document.FindDataSource(source.FileName);
            return setting == null || setting.Enabled;
        }

        public bool EnableDataSource(DataSource source, bool enabled)
        {
            if (source.IsInternal)
                return true;
            DataSourceSettings setting = document.FindDataSource(source.FileName);
            if (setting == null)
                return true;
            if (setting.Enabled != enabled)
            {
                setting.Enabled = enabled;
                DataSourcesChanged();
            }
            return enabled;
        }

        public event Action DataSourcesChanged = () => { };

        public event Action<string> QueryChanged = layerName => { };

        public void LoadDocumentDataSources()
        {
            sources.Clear();
            foreach (DataSourceSettings dataSourceSettings in document.DataSources)
            {
                LoadDataSource(dataSourceSettings.FileName, dataSourceSettings.Enabled, true);
            }
        }

        public DataSource LoadDataSource(string file, bool enabled = true, bool notify = true)
        {
            string absFile = document.ConvertFileToAbsolute(file);
            file = document.ConvertFileToRelative(file);
            if (!File.Exists(absFile))
            {
                string msg = MSG_FileDoesNotExist + " " + absFile;
                logger.Log(LoggerLevel.Error, msg);
                return null;
            }
            if (sources.ContainsKey(file))
                return null;

            var fsig = xmlSigning.VerifySignatureForUser(absFile);
            if (document.IsSigned && !fsig)
            {
                xmlSigning.SignXmlDocument(absFile);
            }
            else if (!document.IsSigned)
            {
                if (fsig)
                    xmlSigning.UnsignXmlDocument(absFile);
            }

            DataSource source = DataSource.Deserialize(absFile);
            source.FileName = file; // default is to make relative to document
            if (!source.Open(resolver))
                return null;
            sources.Add(file, source);
            logger.Log(MSG_ConnectedTo + " " + source);
            document.AddDataSource(file, enabled);
            if (notify)
                DataSourcesChanged();
            return source;
        }


        public bool UnloadDataSource(DataSource source, bool notify)
        {
            if (!sources.ContainsKey(source.FileName))
                return false;
            source.Close();
            sources.Remove(source.FileName);
            document.RemoveDataSource(source.FileName);
            if (notify)
                DataSourcesChanged();
            logger.Log(MSG_DisconnectedFrom + " " + source);
            return true;
        }

        public bool SaveDataSource(DataSource source, bool notifyDataSourcesChanged)
        {
            if (source.IsInternal && string.IsNullOrEmpty(source.FileName))
            {
                string fileName = Path.ChangeExtension(document.ProjectFileName, DmSourceExtension);
                if (!File.Exists(fileName))
                    source.FileName = fileName;
            }

            if (string.IsNullOrEmpty(source.FileName))
            {
                source.FileName = Util.GetSaveFile(MSG_SavingDataSource, "*." + DmSourceExtension);
                if (string.IsNullOrEmpty(source.FileName))
                    return false;
            }
            string absFile = document.ConvertFileToAbsolute(source.FileName);
            source.Serialize(absFile);
            source.FileName = document.ConvertFileToRelative(source.FileName); // Make relative if possible
            if (document.IsSigned)
            {
                xmlSigning.SignXmlDocument(absFile);
            }
            // Reopen datasource, assign new data
            bool enabled = DataSourceIsEnabled(source);
            UnloadDataSource(source, notifyDataSourcesChanged);
            LoadDataSource(source.FileName, enabled, notifyDataSourcesChanged);
            return true;
        }

        public IDataSourceQuery GetQuery(VectorLayer layer, bool create)
        {
            IDataSourceQuery query = GetInternalQuery(layer.LayerName);
            if (query == null && create)
            {
                query = AutoGenerateDataSourceForLayer(layer.Metadata);
            }
            return query;
        }

        public IDataSourceQuery GetQuery(TableLayer table, bool create)
        {
            IDataSourceQuery query = GetInternalQuery(table.Name);
            if (query == null && create)
            {
                query = AutoGenerateDataSourceForLayer(table.Metadata);
            }
            return query;
        }

        private IDataSourceQuery GetInternalQuery(string layerName)
        {
            return sources.Values
                .Where(source => source.IsInternal)
                .Select(source => GetQuery(source, layerName))
                .FirstOrDefault(query => query != null);
        }

        /// <summary>
        /// This function generates a table to represent the layer. This may need to extract
        /// field values from the docLayer into a supporting DataSource
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        private IDataSourceQuery AutoGenerateDataSourceForLayer(LayerMetadata metadata)
        {
            if (metadata == null)
                return null;
            if (metadata.AttributeInfos == null)
                return null;
            DataSource source = new DataSource(metadata);
            if (!source.Open(resolver))
                return null;
            return source.Tables[0];
        }

        public IDataSourceQuery GetExternalQuery(string layerName)
        {
            return sources.Values
                .Where(source => !source.IsInternal && DataSourceIsEnabled(source))
                .Select(source => GetQuery(source, layerName))
                .FirstOrDefault(query => query != null);
        }

        /// <summary>
        /// This function allows to configure the DataSource for a
        /// table of stored attributes defined in an external database
        /// table or view. The behavior is different depending on
        /// whether the underlying provider uses XML or not.
        /// Not using XML is the "normal" case and we just
        /// edit the query defined, since it is a direct DataSource
        /// backed by a hard file (xml) or not.
        /// But when using external XML it is different because
        /// XML configuration is read-only (actually you have to re-open the document
        /// for changes in XML to become effective).
        /// Therefore we need to create a copy of the DataSource to edit and write
        /// it back into a separate file. Since documents can acquire new layers
        /// with add/replace operations we need to allow to (automatically) create
        /// a DataSource in those cases. This is what we would support here too.
        /// Also configuration of views backed by Shape files need a new DataSource.
        /// One more pitfall here is that this created query needs to be a temporary
        /// that is put into a new file together with the edited (copied) one, since
        /// those would usually also reference XML files.
        /// This is all assuming that our app writes a DM document in a new file
        /// every time it is saved
        /// </summary>
        /// <param name="query"></param>
        /// <param name="supportRelatedLayer"></param>
        public void ConfigureQuery(IDataSourceQuery query, bool supportRelatedLayer)
        {
            if (string.IsNullOrEmpty(document.ProjectFileName))
                throw new Exception(MSG_AssignNameToProject); 

            DataSource ds;
            if (query.DataSource.AutoGenerated)
            {
                // get existing datasource, may have been auto-generated too
                DataSource existingDs = GetFirstInternalDataSource();
                if (existingDs == null)
                {
                    existingDs = new DataSource();
                    existingDs.ProviderClass = typeof(InternalDataSource).FullName;
                }
                ds = existingDs;
                ds.Open(resolver);
                DataSourceTable table = query as DataSourceTable;
                if (table != null)
                {
                    ds.Tables.Add(table);
                }
                else if (query is DataSourceView)
                {
                    ds.Views.Add(((DataSourceView) query));
                }
            }
            else
            {
                ds = DataSource.Deserialize(document.ConvertFileToAbsolute(query.DataSource.FileName));
                ds.FileName = document.ConvertFileToRelative(query.DataSource.FileName);
                if (!ds.Open(resolver))
                    return;
                if (query is DataSourceTable)
                { // get reference from the loaded datasource to the same table
                    int index = query.DataSource.Tables.IndexOf(((DataSourceTable) query));
                    query = ds.Tables[index];
                }
                else if (query is DataSourceView)
                { // same as above
                    int index = query.DataSource.Views.IndexOf(((DataSourceView)query));
                    query = ds.Views[index];
                }
            }

            bool changed = false;
            var tableEditing = query as DataSourceTable;
            if (tableEditing != null)
            {
                changed = dataSourceTableEditor.Edit(tableEditing, supportRelatedLayer);
            }
            else
            {
                var viewEditing = query as DataSourceView;
                if (viewEditing != null)
                {
                    changed = dataSourceViewEditor.Edit(viewEditing);
                }
            }

            if (!changed) // modifications cancelled
                return;

            // remove related layer if it turns out to be empty
            DataSourceRelatedLayer relatedLayer = query.ParentLayer;
            if (relatedLayer != null && string.IsNullOrEmpty(relatedLayer.LayerName) && !relatedLayer.Columns.Any())
                query.ParentLayer = null;

            SaveDataSource(ds, false); // if changed, save
            QueryChanged(query.LayerName);
        }

        public void UpdateQuery(IDataSourceQuery query)
        {
            if (!query.DataSource.AutoGenerated)
                SaveDataSource(query.DataSource, false); // if changed, save
            QueryChanged(query.LayerName);
        }

        #endregion

        /// <summary>
        /// Get an internal datasource for building new queries on it. If there is no internal
        /// (not XML) datasource defined, this method returns null, which can be used to decide
        /// any other way to handle this. Never use the XML here, since it is external. If there
        /// is more than one if these, only the first encountered is returned, assuming that
        /// they are compatible tables. Tables from one may reference tables in a second in their
        /// relations (one-to-many) but this is not used (yet).
        /// </summary>
        /// <returns></returns>
        private DataSource GetFirstInternalDataSource()
        {
            return sources.Values.FirstOrDefault(s => s.IsInternal);
        }

        #region Static methods

        private static IDataSourceQuery GetQuery(DataSource source, string layerName)
        {
            if (source == null)
                return null;
            IDataSourceQuery[] queries = source.GetViewsForLayer(layerName);
            if (queries.Any())
            {
                return queries[0];
            }
            queries = source.GetTablesForLayer(layerName);
            if (!queries.Any())
                return null;
            return queries[0];
        }
        #endregion
    }
}
