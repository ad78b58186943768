/*
 * Modal dialog for editing a data source table. Edit loads the table into the definition editor
 * and shows or hides the parent and backup layer tabs. It returns true only when the dialog closes
 * with OK. Accept sets OK only after the definition editor validates its data, so invalid input
 * keeps the dialog open.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
  using System;
  using System.Windows.Forms;
  using ZenlaVo.Common.DinaMap.DocumentModel;
  using ZenlaVo.Common.DinaMap.Data;
  using ZenlaVo.Common.Types.Interfaces;
  using ZenlaVo.Common.Types;

  public partial class FormDataSourceTableEditor : Form, IDataSourceTableEditor
  {
    static FormDataSourceTableEditor()
    {
      Helpers.TranslateMessages<FormDataSourceTableEditor>();
    }

    private readonly Document Document;

    public FormDataSourceTableEditor(Document document, IDependencyResolver resolver)
    {
      InitializeComponent();

      this.persistWindowState1.Parent = this;
      this.Document = document;
      this.controlDataSourceBackupLayer.Resolver = resolver;
    }

    public bool Edit(DataSourceTable table, bool supportRelatedLayer)
    {
      this.controlDataSourceTableEditor.SetTable(this.Document, table);
      // The related-layer tabs are forced off for data sources that are not internal, whatever the
      // caller asked.
      if (!table.DataSource.IsInternal)
        supportRelatedLayer = false;

      if (supportRelatedLayer)
      {
        // Only the parent page is checked because both pages are added and removed together; this
        // keeps repeat calls from adding them twice.
        if (!this.tabControl.TabPages.Contains(this.parentLayerPage))
        {
          this.tabControl.TabPages.Add(this.parentLayerPage);
          this.tabControl.TabPages.Add(this.backupLayerPage);
        }

        this.controlDataSourceRelatedLayer.SetTable(this.Document, table);
        this.controlDataSourceBackupLayer.SetTable(this.Document, table);
      }
      else
      {
        this.tabControl.TabPages.Remove(this.parentLayerPage);
        this.tabControl.TabPages.Remove(this.backupLayerPage);
      }

      this.tabControl.SelectedTab = this.tabPage1;

      return this.ShowDialog() == DialogResult.OK;
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      System.Windows.Forms.Application.DoEvents();
    }

    private void buttonAccept_Click(object sender, EventArgs e)
    {
      if (this.controlDataSourceTableEditor.CheckDataIsOK())
        this.DialogResult = DialogResult.OK;
    }
  }
}
