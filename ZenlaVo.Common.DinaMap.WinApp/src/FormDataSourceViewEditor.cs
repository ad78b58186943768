/*
 * Wraps a view-editor control in an OK/Cancel dialog. Edit loads the given view into the control
 * and reports whether the user accepted.
 */
namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Data;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Dialog around the view editor control of 020: layer, primary and secondary tables and
	/// columns of a data source view.
	/// </summary>
	public class FormDataSourceViewEditor : Form, IDataSourceViewEditor
	{
		private static string MSG_Title = "Configuración de la vista";

		static FormDataSourceViewEditor()
		{
			Helpers.TranslateMessages<FormDataSourceViewEditor>();
		}

		private readonly Document document;
		private readonly IXmlSerializationFactory xmlSerializationFactory;
		/// <summary>
		/// The control is created once with the form and reused by every Edit call.
		/// </summary>
		private readonly ControlDataSourceViewEditor control = new ControlDataSourceViewEditor { Dock = DockStyle.Fill };

		public FormDataSourceViewEditor(Document document, IXmlSerializationFactory xmlSerializationFactory)
		{
			this.document = document;
			this.xmlSerializationFactory = xmlSerializationFactory;
			Controls.Add(control);
			Controls.Add(OkCancelPanel.Create(this));
			Text = MSG_Title;
			ClientSize = new Size(760, 520);
			StartPosition = FormStartPosition.CenterParent;
		}

		public bool Edit(DataSourceView view)
		{
			// The view is loaded again on each call, so one form instance can edit many views in
			// turn.
			control.SetView(document, view, xmlSerializationFactory);
			return ShowDialog() == DialogResult.OK;
		}
	}
}
