/*
 * Defines named queries over a vector source: each query name maps to an SQL sentence that can be
 * added, replaced or removed, and a query can run with an array of parameters and an optional date
 * to return geometry entities and metadata.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IQueryVectorSource
    {
        IList<IGeometryEntity> GetGeometries(string sourceQueryName, object[] parameters, DateTime? dateTime);
        LayerMetadata GetQueryMetadata(string sourceQueryName);

        string[] Queries { get; }

        void AddQuery(String queryName, String sqlSentence);
        void RemoveQuery(String queryName);
        void UpdateQuery(String queryName, string newSqlSentence);
    }
}
