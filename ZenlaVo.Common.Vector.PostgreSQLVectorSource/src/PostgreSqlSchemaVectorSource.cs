/*
 * Adapts the PostgreSQL vector-source base to schema-qualified table names. Constructors that take
 * an authentication create a PostgreSqlSchemaDatabase, which later qualifies names and supplies
 * the default schema. Table listing reads the "schema" and "name" columns of schema rows, drops
 * reserved PostGIS names and qualifies the rest. The name helpers split such names on "." to
 * recover the table and the schema.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;

#endregion

namespace ZenlaVo.Common.Vector.PostgreSQLVectorSource
{
    /// <summary>
    /// Vector source that works with the schema in PostgreSQL
    /// </summary>
    public class PostgreSqlSchemaVectorSource : PostgreSqlVectorSourceBase
    {
        #region Static Constructor

        static PostgreSqlSchemaVectorSource()
        {
            // Because this is in the static constructor, it runs once, before the type is first
            // used.
            Helpers.TranslateMessages<PostgreSqlSchemaVectorSource>();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// This overload does not set Database.
        /// </summary>
        public PostgreSqlSchemaVectorSource(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService)
            : base(iGeoTrfFactory, iDateTimeService)
        { }

        public PostgreSqlSchemaVectorSource
            (IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication, IDateTimeService iDateTimeService)
            : this(iGeoTrfFactory, iDateTimeService)
        {
            Database = new PostgreSqlSchemaDatabase(authentication);
        }

        public PostgreSqlSchemaVectorSource
            (IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication, IOpenFileSource iOpenFileSource, IDateTimeService iDateTimeService)
            : base(iGeoTrfFactory, iOpenFileSource, iDateTimeService)
        {
            Database = new PostgreSqlSchemaDatabase(authentication);
        }

        #endregion

        #region Abstract Methods Overrides

        protected override DataTable GetSchema(ISqlConnection con, string collectionName)
        {
            return con.GetSchema(collectionName, new[] { "%", "%", "%" });
        }

        protected override string GetTableFullName(string schema, string name)
        {
            return Database.SchemaQualifyTable(name, schema);
        }

        protected override string GetTableName(string name)
        {
            // For "public.roads" the split gives ["public", "roads"], so "roads" is returned, and
            // an unqualified name comes back whole.
            return GetTableQualifiers(name).Last();
        }

        protected override IEnumerable<string> GetTableNames(IEnumerable<DataRow> rows)
        {
            return rows
                .Select(r => new { Schema = r["schema"].ToString(), Name = r["name"].ToString() })
                .Where(sn => !ReservedPostGisObjects.Contains(sn.Name, StringComparer.InvariantCultureIgnoreCase))
                .Select(sn => GetTableFullName(sn.Schema, sn.Name));
        }

        private static string[] GetTableQualifiers(string name)
        {
            // StringSplitOptions.None keeps empty parts, so ".roads" yields ["", "roads"].
            return name.Split(new[] { "." }, StringSplitOptions.None);
        }

        protected override string GetTableSchema(string name)
        {
            var qualifiers = GetTableQualifiers(name);
            // A single part, as in "roads", falls back to Database.Schema, and otherwise the first
            // part is used, so "a.b.c" gives "a".
            return qualifiers.Length > 1 ? qualifiers[0] : Database.Schema;
        }

        #endregion
    }
}
