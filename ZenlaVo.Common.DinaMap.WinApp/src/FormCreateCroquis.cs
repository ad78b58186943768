/*
 * A dialog for a new sketch layer that takes a schema path and a WKT checkbox. Edit shows it
 * repeatedly until the path names an existing file or the user cancels.
 */
namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Providers;

	/// <summary>
	/// Asks for the schema (.xsd) of a new sketch layer and whether it keeps its geometries as WKT.
	/// </summary>
	public class FormCreateCroquis : Form, ICroquisLayerMetadataEditor
	{
		private static string MSG_Title = "Nueva capa de croquis";
		private static string MSG_Schema = "Esquema";
		private static string MSG_Wkt = "Geometrías en formato WKT";
		private static string MSG_SchemaFiles = "*.xsd";
		private static string MSG_SchemaDoesNotExist = "No existe el esquema";

		static FormCreateCroquis()
		{
			Helpers.TranslateMessages<FormCreateCroquis>();
		}

		private readonly TextBox textSchema = new TextBox { Dock = DockStyle.Fill };
		private readonly CheckBox checkWkt = new CheckBox { Dock = DockStyle.Top };

		public FormCreateCroquis()
		{
			var buttonBrowse = new Button { Text = "...", Dock = DockStyle.Right, Width = 30 };
			buttonBrowse.Click += delegate
			{
				string file = Util.GetOpenFile(MSG_Schema, MSG_SchemaFiles);
				if (file != null)
					textSchema.Text = file;
			};
			var row = new Panel { Dock = DockStyle.Top, Height = 24 };
			row.Controls.Add(textSchema);
			row.Controls.Add(buttonBrowse);
			// The last control added is docked first, so the label takes the left edge, then the
			// button the right, and the text box fills the rest.
			row.Controls.Add(new Label { Text = MSG_Schema, Dock = DockStyle.Left, Width = 70 });
			checkWkt.Text = MSG_Wkt;
			// For the same reason the OK/Cancel panel is placed first, the row takes the top, and
			// the checkbox sits below the row.
			Controls.Add(checkWkt);
			Controls.Add(row);
			Controls.Add(OkCancelPanel.Create(this));
			Text = MSG_Title;
			ClientSize = new Size(420, 90);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
		}

		/// <summary>
		/// The schema file, or null when cancelled.
		/// </summary>
		public string Edit(out bool isWktOut)
		{
			// The out value must be set before the null return on cancel.
			isWktOut = false;
			// Each OK re-checks the path; for example, a missing file shows an error and the
			// dialog opens again with the text kept.
			while (ShowDialog() == DialogResult.OK)
			{
				if (File.Exists(textSchema.Text))
				{
					// The checkbox is read only once the file exists.
					isWktOut = checkWkt.Checked;
					return textSchema.Text;
				}
				Util.ErrorMsg(MSG_SchemaDoesNotExist + " " + textSchema.Text);
			}
			return null;
		}
	}
}
