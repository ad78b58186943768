/*
 * Drives the data source editor form as a user would and checks which tables the new source keeps.
 * A stub table editor names each added table in turn and ties it to one layer. A timer fires once
 * the modal edit has started, clicks the form's buttons from inside its message loop and accepts.
 * The assertions then read the tables left on the source.
 */
using System.Linq;
using System.Windows.Forms;
using Tests.Commands;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.WinApp;
using ZenlaVo.Common.Types.Interfaces;
using Xunit;

namespace Tests.DinaMapWinApp
{
    public class DataSourceEditorTests
    {
        /// <summary>What the user picks in the table editor: a table of the source for a layer.</summary>
        private class TableEditor : IDataSourceTableEditor
        {
            /// <summary>
            /// Counts the calls to Edit, so the first table added is named T1 and the second T2.
            /// </summary>
            private int count;

            public bool Edit(DataSourceTable table, bool supportRelatedLayer)
            {
                // The increment runs before the concatenation, so the first call yields "T1", not
                // "T0".
                table.Name = "T" + ++count;
                table.LayerName = "Parcelas";
                // The result is true only when the table's source already has a provider set.
                return table.DataSource.Provider != null;
            }
        }

        [Fact]
        public void ANewSourceGetsTheTablesAddedInTheTableEditorAndLosesTheOneRemoved()
        {
            using (var map = new MapFixture())
            {
                map.Container.AddComponent(typeof(InternalDataSource), Lifestyle.Transient);
                var source = new DataSource { ProviderClass = typeof(InternalDataSource).FullName };
                var form = new FormDataSourceEditor(new TableEditor(), null, map.Container);
                Button add = CommandFixture.Descendants(form).OfType<Button>().Single(b => b.Text == "Añadir tabla");
                Button remove = CommandFixture.Descendants(form).OfType<Button>().Single(b => b.Text == "Quitar");
                ListBox list = CommandFixture.Descendants(form).OfType<ListBox>().Single();
                // The user adds two tables, removes the first and accepts.
                var timer = new Timer { Interval = 100 };
                // The tick runs on the UI thread while form.Edit below is inside its modal loop,
                // so the clicks reach the open form. The timer is disposed first so the steps run
                // once only.
                timer.Tick += (s, e) =>
                {
                    timer.Dispose();
                    add.PerformClick();
                    add.PerformClick();
                    // Index 0 is T1, so the remove leaves only T2, as the assertion on the name
                    // expects.
                    list.SelectedIndex = 0;
                    remove.PerformClick();
                    form.DialogResult = DialogResult.OK;
                };
                timer.Start();

                // Edit returns only after the tick has set DialogResult to OK.
                Assert.True(form.Edit(source));
                Assert.Equal("T2", source.Tables.Single().Name);
                Assert.Same(source, source.Tables.Single().DataSource);
                // The new source is left closed, as it was given.
                Assert.Null(source.Provider);
            }
        }
    }
}
