/*
 * Lets the user choose a source and a destination layer from the document's polygonal layers. The
 * window raises BeginIntersect for the owning command, which reads SourceLayer and DestLayer.
 * UpdateLayers fills both lists and has to run before either property can select anything. A close
 * by the user is turned into Hide, so the same instance is reused.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Modeless window of CommandIntersect: the polygonal layer whose shapes are cut by the selected
	/// polygon and the polygonal layer that receives the pieces. Closing it only hides it.
	/// </summary>
	public class FormIntersectConfig : Form
	{
		private readonly Document document;
		private readonly GeometryEdit geometryEdit;
		private readonly ComboBox comboSource;
		private readonly ComboBox comboDest;
		private readonly Button buttonIntersect;

		/// <summary>
		/// The event starts with an empty delegate, so clicking Intersect with no subscriber does
		/// nothing instead of failing.
		/// </summary>
		public event EventHandler BeginIntersect = delegate { };

		public FormIntersectConfig(Document document, GeometryEdit geometryEdit)
		{
			this.document = document;
			this.geometryEdit = geometryEdit;

			comboSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 10), Width = 200, DisplayMember = "LayerName" };
			comboDest = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 40), Width = 200, DisplayMember = "LayerName" };
			buttonIntersect = new Button { Text = "Intersectar", Location = new Point(150, 75), Size = new Size(90, 26) };
			var buttonClose = new Button { Text = "Cerrar", Location = new Point(245, 75), Size = new Size(90, 26), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[]
			{
				new Label { Text = "Capa de origen", Location = new Point(10, 13), AutoSize = true },
				new Label { Text = "Capa de destino", Location = new Point(10, 43), AutoSize = true },
				comboSource, comboDest, buttonIntersect, buttonClose
			});
			Text = "Intersección";
			ClientSize = new Size(345, 110);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = buttonClose;

			buttonIntersect.Click += (s, e) => BeginIntersect(this, EventArgs.Empty);
			buttonClose.Click += (s, e) => Hide();
			Helpers.Translate(this);
		}

		public VectorLayer SourceLayer
		{
			get { return comboSource.SelectedItem as VectorLayer; }
			set { comboSource.SelectedItem = value; }
		}

		public VectorLayer DestLayer
		{
			get { return comboDest.SelectedItem as VectorLayer; }
			set { comboDest.SelectedItem = value; }
		}

		/// <summary>
		/// Lists the document's polygonal layers in both lists, keeping the chosen ones when they are
		/// still there.
		/// </summary>
		public void UpdateLayers()
		{
			// The layer array is built once and given to both lists, so the same layer can be
			// chosen as both source and destination.
			object[] layers = document.VectorLayers.Where(l => l.Metadata != null && geometryEdit.IsPolygonal(l.Metadata.EntityType)).ToArray<object>();
			foreach (ComboBox combo in new[] { comboSource, comboDest })
			{
				// Each list remembers its own selection; a layer that is no longer polygonal or
				// present leaves that list with no selection.
				object current = combo.SelectedItem;
				combo.Items.Clear();
				combo.Items.AddRange(layers);
				if (current != null && combo.Items.Contains(current))
					combo.SelectedItem = current;
			}
		}

		public void SetEnabled(Boolean enabled)
		{
			// Only the Intersect button is switched; both layer lists stay selectable.
			buttonIntersect.Enabled = enabled;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Only closes started by the user are cancelled and turned into Hide; closing for any
			// other reason proceeds normally.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}
