/*
 * Lists tables and views as schema-qualified names. Both overrides pass GetSchema rows to
 * GetNamesWithSchema, which drops PostGIS names and qualifies each remaining name through the
 * owning database's SchemaQualifyTable. Unlike the base GetTables, it applies no tableType filter.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Data.Sql.Postgre
{
    public class PostgreSqlSchemaConnection : PostgreSQLConnection
    {
        public PostgreSqlSchemaConnection(ISqlDatabase database, string connectionString)
            : base(database, connectionString)
        {
        }

        public override string[] GetTables()
        {
            using (var schemaInfo = GetSchema("Tables"))
            {
                var objects = schemaInfo.Rows.Cast<DataRow>();
                return GetNamesWithSchema(objects);
            }
        }

        public override string[] GetViews()
        {
            using (var schemaInfo = GetSchema("Views"))
            {
                var objects = schemaInfo.Rows.Cast<DataRow>();
                return GetNamesWithSchema(objects);
            }
        }

        private string[] GetNamesWithSchema(IEnumerable<DataRow> dataRows)
        {
            // The PostGIS check uses the bare name, so spatial_ref_sys is dropped in any schema. A
            // row with schema "sales" and name "orders" becomes SchemaQualifyTable("orders",
            // "sales").
            return dataRows
                      .Select(row => new { Schema = row["schema"].ToString(), Name = row["name"].ToString() })
                      .Where(sn => !ReservedPostGisObjects.Contains(sn.Name, StringComparer.InvariantCultureIgnoreCase))
                      .Select(sn => Database.SchemaQualifyTable(sn.Name, sn.Schema))
                      .ToArray();
        }
    }
}
