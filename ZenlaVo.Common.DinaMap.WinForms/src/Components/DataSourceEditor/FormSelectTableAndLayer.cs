/*
 * Modal dialog that pairs a data source table or view with a vector layer. The constructor builds
 * two drop-down lists and the OK/Cancel panel, and Edit fills the lists and shows the form.
 * UpdateOK enables Aceptar only while both lists have a choice. The static constructor translates
 * the MSG_ texts before the first instance reads them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    /// <summary>
    /// Dialog choosing together the table (or view) of a data source and the vector layer it
    /// describes.
    /// </summary>
    public class FormSelectTableAndLayer : Form
    {
        private static string MSG_Title = "Tabla y capa";
        private static string MSG_Table = "Tabla";
        private static string MSG_Layer = "Capa";

        static FormSelectTableAndLayer()
        {
            Helpers.TranslateMessages<FormSelectTableAndLayer>();
        }

        private readonly ComboBox comboBoxTable;
        private readonly ComboBox comboBoxLayer;
        private readonly Button buttonOK;

        public FormSelectTableAndLayer()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // DropDownList allows only listed names, so SelectedItem is one of the offered strings
            // or null.
            comboBoxTable = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            comboBoxLayer = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            table.Controls.Add(new Label { Text = MSG_Table, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(comboBoxTable, 1, 0);
            table.Controls.Add(new Label { Text = MSG_Layer, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(comboBoxLayer, 1, 1);

            buttonOK = DialogLayout.AddOkCancel(this, new Size(360, 110), table);
            Text = MSG_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            comboBoxTable.SelectedIndexChanged += (s, e) => UpdateOK();
            comboBoxLayer.SelectedIndexChanged += (s, e) => UpdateOK();
            Helpers.Translate(this);
        }

        /// <summary>
        /// Offers the tables and views of the table's data source and the document's vector
        /// layers not linked to another, with the table's current names preselected. Returns
        /// false when cancelled.
        /// </summary>
        public bool Edit(Document document, DataSourceTable dataSourceTable, out string tableName, out string layerName)
        {
            // Tables and views go into one sorted list, with nothing marking which names are
            // views.
            var tables = new List<string>(dataSourceTable.DataSource.Provider.GetTables());
            tables.AddRange(dataSourceTable.DataSource.Provider.GetViews());
            tables.Sort();
            var layers = document.VectorLayers.Where(layer => layer.LinkedLayer == null).Select(layer => layer.LayerName).OrderBy(name => name).ToArray();

            comboBoxTable.Items.AddRange(tables.ToArray());
            comboBoxLayer.Items.AddRange(layers);
            // Setting SelectedItem to a name that is not in the list leaves nothing selected, and
            // the user must pick one.
            comboBoxTable.SelectedItem = dataSourceTable.Name;
            comboBoxLayer.SelectedItem = dataSourceTable.LayerName;
            // Needed when a preselection fails: the index stays at -1, so no SelectedIndexChanged
            // fires, and Aceptar would otherwise stay enabled.
            UpdateOK();

            bool ok = ShowDialog() == DialogResult.OK;
            // Processes the messages queued while the dialog closed, such as repaints of the
            // windows it covered, before the caller goes on.
            Application.DoEvents();
            // Both outputs are null on cancel; on OK both are set, since Aceptar was enabled only
            // when both lists had a choice.
            tableName = ok ? (string)comboBoxTable.SelectedItem : null;
            layerName = ok ? (string)comboBoxLayer.SelectedItem : null;
            return ok;
        }

        private void UpdateOK()
        {
            buttonOK.Enabled = comboBoxTable.SelectedIndex >= 0 && comboBoxLayer.SelectedIndex >= 0;
        }
    }
}
