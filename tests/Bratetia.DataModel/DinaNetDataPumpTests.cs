using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Bratetia.DataModel;
using Xunit;

namespace Tests.BratetiaDataModel
{
    public class DinaNetDataPumpTests
    {
        [Fact]
        public void DeferredRowsMergeOnlyTheVersionActiveOnTheDisplayDate()
        {
            DataTable server = new DataTable("7");
            server.Columns.Add("dn_pk", typeof(long));
            server.Columns.Add("dn_oid", typeof(long));
            DataTable deferred = server.Clone();
            deferred.Columns.Add("dn_initialdate", typeof(DateTime));
            deferred.Columns.Add("dn_enddate", typeof(DateTime));
            deferred.Rows.Add(5L, 5L, new DateTime(2020, 1, 1), new DateTime(2020, 2, 1));
            deferred.Rows.Add(5L, 5L, new DateTime(2020, 2, 1), new DateTime(2020, 3, 1));
            deferred.Rows.Add(6L, 6L, new DateTime(2020, 3, 1), DBNull.Value);

            typeof(Catalog).Assembly.GetType("Bratetia.DataModel.DinaNetDataPump").GetMethod("MergeDiferido", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { server, deferred, new Dictionary<long, DateTime>(), new DateTime(2021, 1, 1) });

            Assert.Single(server.Rows);
            Assert.Equal(6L, server.Rows[0]["dn_pk"]);
        }
    }
}
