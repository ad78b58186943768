namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Data;
	using ZenlaVo.Common.Types;

	/// <summary>
	/// Edits a data source: its connection string, and each of its tables and views through the
	/// table and view editors.
	/// </summary>
	public class FormDataSourceEditor : Form, IDataSourceEditor
	{
		private static string MSG_Title = "Origen de datos";
		private static string MSG_ConnectionString = "Cadena de conexión";
		private static string MSG_Edit = "Editar";

		static FormDataSourceEditor()
		{
			Helpers.TranslateMessages<FormDataSourceEditor>();
		}

		private readonly TextBox textConnection = new TextBox { Dock = DockStyle.Fill };
		private readonly ListBox listQueries = new ListBox { Dock = DockStyle.Fill };

		public FormDataSourceEditor(IDataSourceTableEditor tableEditor, IDataSourceViewEditor viewEditor)
		{
			var row = new Panel { Dock = DockStyle.Top, Height = 24 };
			row.Controls.Add(textConnection);
			row.Controls.Add(new Label { Text = MSG_ConnectionString, Dock = DockStyle.Left, Width = 120 });
			var buttonEdit = new Button { Text = MSG_Edit, Dock = DockStyle.Bottom };
			// A table or view is edited in its own editor; the list shows its new name after.
			buttonEdit.Click += delegate
			{
				if (listQueries.SelectedIndex < 0)
					return;
				if (listQueries.SelectedItem is DataSourceTable)
					tableEditor.Edit((DataSourceTable)listQueries.SelectedItem, true);
				else if (listQueries.SelectedItem is DataSourceView)
					viewEditor.Edit((DataSourceView)listQueries.SelectedItem);
				listQueries.Items[listQueries.SelectedIndex] = listQueries.SelectedItem;
			};
			listQueries.DoubleClick += delegate { buttonEdit.PerformClick(); };
			Controls.Add(listQueries);
			Controls.Add(buttonEdit);
			Controls.Add(row);
			Controls.Add(OkCancelPanel.Create(this));
			Text = MSG_Title;
			ClientSize = new Size(460, 360);
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// True when accepted; the connection string is then the one entered.
		/// </summary>
		public bool Edit(DataSource source)
		{
			textConnection.Text = source.ConnectionString;
			listQueries.Items.Clear();
			foreach (DataSourceTable table in source.Tables)
				listQueries.Items.Add(table);
			foreach (DataSourceView view in source.Views)
				listQueries.Items.Add(view);
			if (ShowDialog() != DialogResult.OK)
				return false;
			source.ConnectionString = textConnection.Text;
			return true;
		}
	}
}
