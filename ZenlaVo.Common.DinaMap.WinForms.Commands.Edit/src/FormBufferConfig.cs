/*
 * Builds its controls in code and reports user actions through three events: destination changed,
 * layer changed and generate. The owning command then reads the current values through the
 * properties. The layer list is empty until UpdateLayers fills it, so it has to run before
 * DestinationLayer can select anything. A close by the user is turned into Hide, which keeps the
 * same instance alive.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Modeless window of CommandBuffer: distance, whether the buffer may invade its neighbours,
	/// where the result goes and, for another layer, which polygonal layer. Closing it only hides
	/// it, so the command reuses the same window.
	/// </summary>
	public class FormBufferConfig : Form
	{
		private readonly Document document;
		private readonly GeometryEdit geometryEdit;
		private readonly NumericUpDown numericDistance;
		private readonly CheckBox checkInvade;
		private readonly ComboBox comboDestination;
		private readonly ComboBox comboLayer;
		private readonly Button buttonGenerate;

		/// <summary>
		/// Each event starts with an empty delegate, so it can be raised without a null check even
		/// when nobody subscribes.
		/// </summary>
		public event EventHandler GeometryDestinationChanged = delegate { };
		public event EventHandler DestinationLayerChanged = delegate { };
		public event EventHandler GenerateBuffer = delegate { };

		public FormBufferConfig(Document document, GeometryEdit geometryEdit)
		{
			this.document = document;
			this.geometryEdit = geometryEdit;

			// The distance may be negative and is kept within ±1,000,000 at two decimals.
			numericDistance = new NumericUpDown { Minimum = -1000000, Maximum = 1000000, DecimalPlaces = 2, Location = new Point(130, 10), Width = 200 };
			checkInvade = new CheckBox { Text = "Invadir hermanos", Location = new Point(130, 40), Width = 200 };
			comboDestination = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 70), Width = 200 };
			comboDestination.Items.AddRange(new object[] { "Modificar la geometría original", "Nueva geometría en la misma capa", "Nueva geometría en otra capa" });
			comboLayer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 100), Width = 200, DisplayMember = "LayerName" };
			buttonGenerate = new Button { Text = "Generar", Location = new Point(150, 135), Size = new Size(90, 26) };
			var buttonClose = new Button { Text = "Cerrar", Location = new Point(245, 135), Size = new Size(90, 26), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[]
			{
				new Label { Text = "Distancia", Location = new Point(10, 13), AutoSize = true },
				new Label { Text = "Destino", Location = new Point(10, 73), AutoSize = true },
				new Label { Text = "Capa de destino", Location = new Point(10, 103), AutoSize = true },
				numericDistance, checkInvade, comboDestination, comboLayer, buttonGenerate, buttonClose
			});
			Text = "Buffer";
			ClientSize = new Size(345, 170);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = buttonClose;

			comboDestination.SelectedIndexChanged += (s, e) =>
			{
				// The layer list is enabled only for the third destination, a new geometry in
				// another layer.
				comboLayer.Enabled = GeometryDestination == BufferGeometryDestination.NewGeometryInOtherLayer;
				GeometryDestinationChanged(this, EventArgs.Empty);
			};
			comboLayer.SelectedIndexChanged += (s, e) => DestinationLayerChanged(this, EventArgs.Empty);
			buttonGenerate.Click += (s, e) => GenerateBuffer(this, EventArgs.Empty);
			buttonClose.Click += (s, e) => Hide();
			Helpers.Translate(this);
		}

		public Double Distance
		{
			get { return (Double)numericDistance.Value; }
			// The value is clamped to the control's range before assignment, because NumericUpDown
			// throws on values outside it; 2,500,000 becomes 1,000,000.
			set { numericDistance.Value = Math.Max(numericDistance.Minimum, Math.Min(numericDistance.Maximum, (Decimal)value)); }
		}

		public Boolean InvadeBrothers
		{
			get { return checkInvade.Checked; }
			set { checkInvade.Checked = value; }
		}

		/// <summary>
		/// The list holds the members in value order (1, 2, 3); nothing chosen reads as modifying the
		/// original.
		/// </summary>
		public BufferGeometryDestination GeometryDestination
		{
			// Index 0 maps to 1 (modify the original) and index 2 maps to 3 (new geometry in
			// another layer); no selection, index -1, also reads as modify the original.
			get { return comboDestination.SelectedIndex < 0 ? BufferGeometryDestination.ModifyOriginalGeometry : (BufferGeometryDestination)(comboDestination.SelectedIndex + 1); }
			// A value that is not a defined member selects the first entry instead of an index
			// that may not exist.
			set { comboDestination.SelectedIndex = Enum.IsDefined(typeof(BufferGeometryDestination), value) ? (Int32)value - 1 : 0; }
		}

		public VectorLayer DestinationLayer
		{
			get { return comboLayer.SelectedItem as VectorLayer; }
			set { comboLayer.SelectedItem = value; }
		}

		/// <summary>
		/// Lists the document's polygonal layers, keeping the chosen one when it is still there.
		/// </summary>
		public void UpdateLayers()
		{
			VectorLayer current = DestinationLayer;
			comboLayer.Items.Clear();
			// Only layers that have metadata, and whose entity type GeometryEdit reports as
			// polygonal, are listed.
			comboLayer.Items.AddRange(document.VectorLayers.Where(l => l.Metadata != null && geometryEdit.IsPolygonal(l.Metadata.EntityType)).ToArray<object>());
			// The previous choice is restored only if the new list contains it by Equals;
			// otherwise the list is left with no selection.
			if (current != null && comboLayer.Items.Contains(current))
				comboLayer.SelectedItem = current;
		}

		public void SetEnabled(Boolean enabled)
		{
			// Only Generate is switched; the other fields stay editable.
			buttonGenerate.Enabled = enabled;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Only closes started by the user are cancelled and turned into Hide; closing for any
			// other reason goes through.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}
