using System.Collections;
using System.Data;
using Bratetia;
using Bratetia.DataModel;
using Xunit;

namespace Tests.BratetiaDataModel
{
    public class EditStepTests
    {
        [Fact]
        public void StepChangesHoldOnlyWhatTheStepChangedWithTheRowBefore()
        {
            ProjectCfg.NewInstance();
            EditStep first = new EditStep(this, false);
            DataTable layer = first.DataSet.Tables.Add("7");
            layer.Columns.Add("DN_OID", typeof(long));
            layer.Columns.Add("NOMBRE", typeof(string));
            layer.PrimaryKey = new[] { layer.Columns[0] };
            layer.Rows.Add(1L, "a");
            layer.Rows.Add(3L, "x");
            layer.AcceptChanges();
            layer.Rows.Find(1L)["NOMBRE"] = "b";
            layer.Rows.Add(2L, "c");
            layer.Rows.Find(3L).Delete();

            Hashtable changes = (Hashtable)first.Changes[7L];
            Assert.Equal(3, changes.Count);
            DataRowPair modified = (DataRowPair)changes[1L];
            Assert.Equal("b", modified.NewRow["NOMBRE"]);
            Assert.Equal("a", modified.OldRow["NOMBRE"]);
            Assert.Null(((DataRowPair)changes[2L]).OldRow);
            Assert.Null(((DataRowPair)changes[3L]).NewRow);
            Assert.Equal("x", ((DataRowPair)changes[3L]).OldRow["NOMBRE"]);

            EditStep second = new EditStep(this, false);
            Assert.Same(second, DinaNetDataModel.GetInstance().CurrentEditStep);
            second.DataSet.Tables["7"].Rows.Find(2L)["NOMBRE"] = "d";

            changes = (Hashtable)second.Changes[7L];
            Assert.Single(changes.Keys);
            Assert.Equal("c", ((DataRowPair)changes[2L]).OldRow["NOMBRE"]);
        }
    }
}
