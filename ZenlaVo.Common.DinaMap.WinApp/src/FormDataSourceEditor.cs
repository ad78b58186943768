namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Data;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Edits a data source: its connection string, and each of its tables and views through the
	/// table and view editors, which also add new ones.
	/// </summary>
	public class FormDataSourceEditor : Form, IDataSourceEditor
	{
		private static string MSG_Title = "Origen de datos";
		private static string MSG_ConnectionString = "Cadena de conexión";
		private static string MSG_Edit = "Editar";
		private static string MSG_AddTable = "Añadir tabla";
		private static string MSG_AddView = "Añadir vista";
		private static string MSG_Remove = "Quitar";

		static FormDataSourceEditor()
		{
			Helpers.TranslateMessages<FormDataSourceEditor>();
		}

		private readonly TextBox textConnection = new TextBox { Dock = DockStyle.Fill };
		private readonly ListBox listQueries = new ListBox { Dock = DockStyle.Fill };
		private readonly IDependencyResolver resolver;
		private DataSource source;

		public FormDataSourceEditor(IDataSourceTableEditor tableEditor, IDataSourceViewEditor viewEditor, IDependencyResolver resolver)
		{
			this.resolver = resolver;
			var row = new Panel { Dock = DockStyle.Top, Height = 24 };
			row.Controls.Add(textConnection);
			row.Controls.Add(new Label { Text = MSG_ConnectionString, Dock = DockStyle.Left, Width = 120 });
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
			var buttonAddTable = new Button { Text = MSG_AddTable, AutoSize = true };
			var buttonAddView = new Button { Text = MSG_AddView, AutoSize = true };
			var buttonEdit = new Button { Text = MSG_Edit };
			var buttonRemove = new Button { Text = MSG_Remove };
			buttons.Controls.AddRange(new Control[] { buttonAddTable, buttonAddView, buttonEdit, buttonRemove });
			// A new table or view joins the source when its editor accepts it.
			buttonAddTable.Click += delegate
			{
				if (!OpenSource())
					return;
				DataSourceTable table = source.AddTable(string.Empty, string.Empty);
				if (tableEditor.Edit(table, true))
					listQueries.Items.Add(table);
				else
					source.RemoveQuery(table);
			};
			buttonAddView.Click += delegate
			{
				if (!OpenSource())
					return;
				DataSourceView view = source.AddView(new DataSourceView());
				if (viewEditor.Edit(view))
					listQueries.Items.Add(view);
				else
					source.RemoveQuery(view);
			};
			buttonRemove.Click += delegate
			{
				if (listQueries.SelectedIndex < 0)
					return;
				source.RemoveQuery((IDataSourceQuery)listQueries.SelectedItem);
				listQueries.Items.RemoveAt(listQueries.SelectedIndex);
			};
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
			Controls.Add(buttons);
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
			this.source = source;
			bool open = source.Provider != null;
			textConnection.Text = source.ConnectionString;
			listQueries.Items.Clear();
			foreach (DataSourceTable table in source.Tables)
				listQueries.Items.Add(table);
			foreach (DataSourceView view in source.Views)
				listQueries.Items.Add(view);
			bool ok = ShowDialog() == DialogResult.OK;
			// A source given closed is left closed.
			if (!open)
				source.Close();
			if (!ok)
				return false;
			source.ConnectionString = textConnection.Text;
			return true;
		}

		/// <summary>
		/// A source not open (a new one) is opened on the connection string entered, for the
		/// editors to list its tables, and shows the connection string the provider ends with
		/// (asked from the user when incomplete); Edit closes it. One that fails to open is closed.
		/// </summary>
		private bool OpenSource()
		{
			if (source.Provider != null)
				return true;
			source.ConnectionString = textConnection.Text;
			bool open = false;
			try
			{
				open = source.Open(resolver);
			}
			finally
			{
				if (!open)
					source.Close();
			}
			textConnection.Text = source.ConnectionString;
			return open;
		}
	}
}
