/*
 * Implements IDataSourceManager without managing anything. Every lookup returns null, every
 * enable, unload or save returns false, and the void operations return at once. Callers get no
 * data sources and no queries, so code using this manager must accept null lists and null queries.
 * GetDataSources in particular returns null, not an empty list.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Data
{
    public class DefaultDataSourceManager : IDataSourceManager
    {
        public List<DataSource> GetDataSources()
        {
            return null;
        }

        public DataSource GetDataSource(string fileName)
        {
            return null;
        }

        public bool DataSourceIsEnabled(DataSource source)
        {
            return false;
        }

        public bool EnableDataSource(DataSource source, bool enabled)
        {
            return false;
        }

        public void LoadDocumentDataSources()
        {
        }

        public DataSource LoadDataSource(string file, bool enabled, bool notify)
        {
            return null;
        }

        public bool UnloadDataSource(DataSource source, bool notify)
        {
            return false;
        }

        public bool SaveDataSource(DataSource source, bool notifyDataSourcesChanged)
        {
            return false;
        }

        public IDataSourceQuery GetQuery(VectorLayer layer, bool create)
        {
            return null;
        }

        public IDataSourceQuery GetQuery(TableLayer table, bool create)
        {
            return null;
        }

        public IDataSourceQuery GetExternalQuery(string layerName)
        {
            return null;
        }

        public void ConfigureQuery(IDataSourceQuery query, bool supportRelatedLayer)
        {
        }

        public void UpdateQuery(IDataSourceQuery query)
        {
        }

        #region IDataSourceManager Members

        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event Action DataSourcesChanged = () => { };

        public event Action<string> QueryChanged = (layerName) => { };

        #endregion
    }
}
