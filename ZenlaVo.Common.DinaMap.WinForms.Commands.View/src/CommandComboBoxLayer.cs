/*
 * Keeps a toolbar combo box in step with the document's vector layers and with the selected layer,
 * in both directions. Document and layer events rebuild the item list. A change of the document's
 * selected layer selects the matching item. Activating the command, which happens when the user
 * picks an item, makes the picked layer the document's selected layer. comboLayers holds the
 * layers in the same order as the combo items, so a combo index maps directly to a layer. Every
 * combo access is sent to the control's UI thread with BeginInvoke, so callers on other threads
 * return before the combo changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandComboBoxLayer : CommandUI
	{
		/// <summary>
		/// Layers in the same sorted order as the combo items, so combo index i is comboLayers[i];
		/// null until the first rebuild.
		/// </summary>
		List<VectorLayer> comboLayers;
		/// <summary>
		/// Raised only while DataSource is being replaced, so that an activation during that time
		/// leaves the document's selection alone.
		/// </summary>
		bool ignoreSelectedIndexChanged;

		/// <summary>
		/// Sorts and matches display names; the default ignores case, so "roads" and "Roads" count
		/// as the same name.
		/// </summary>
		protected IComparer<String> Comparer;

		public CommandComboBoxLayer(IFramework framework)
			: base(framework)
		{
			this.CommandType             = CommandType.Toolbar;
			this.EnabledWithVisualization = true;
			Comparer = StringComparer.CurrentCultureIgnoreCase;
		}

		protected override bool CanEnable()
		{
			return this.ListenerData is ToolStripComboBox;
		}

		public override void OnDocumentCreated()
		{
			base.OnDocumentCreated();
			UpdateComboBoxLayers();
		}

		public override void OnDocumentLoaded()
		{
			base.OnDocumentLoaded();
			UpdateComboBoxLayers();
		}

		public override void OnVectorLayerAdded(VectorLayerEventArgs e)
		{
			base.OnVectorLayerAdded(e);
			// No actualizamos si estamos cargando.
			if (!Document.LoadingSettings)
			{
				// The rebuild after a load is done once, by OnDocumentLoaded.
				UpdateComboBoxLayers();
			}
		}

		public override void OnVectorLayerRemoved(VectorLayerEventArgs e)
		{
			base.OnVectorLayerRemoved(e);
			UpdateComboBoxLayers();
		}

		public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
		{
			base.OnVectorLayerMetadataChanged(e);
			UpdateComboBoxLayers();
		}

		public override void OnVectorLayerNameChanged(VectorLayerEventArgs args)
		{
			base.OnVectorLayerNameChanged(args);
			UpdateComboBoxLayers();
		}

		public override void OnVectorLayerDateChanged(VectorLayerEventArgs args)
		{
			base.OnVectorLayerDateChanged(args);
			UpdateComboBoxLayers();
		}

		public override void OnSelectedVectorLayerChanged()
		{
			base.OnSelectedVectorLayerChanged();
			SelectLayerInComboBox();
		}

		public override void OnActivated()
		{
			base.OnActivated();
			if (ignoreSelectedIndexChanged)
			{
				return;
			}
			var combo = this.ListenerData as ToolStripComboBox;
			if (combo != null && combo.ComboBox != null)
			{
				SelectDocumentLayer(combo.ComboBox);
			}
		}

		void UpdateComboBoxLayers()
		{
			var combo = this.ListenerData as ToolStripComboBox;
			if (combo != null && combo.ComboBox != null)
			{
				UpdateComboBoxLayers(combo.ComboBox);
			}
		}

		void SelectLayerInComboBox()
		{
			var combo = this.ListenerData as ToolStripComboBox;
			if (combo != null && combo.ComboBox != null)
			{
				SelectLayerInComboBox(combo.ComboBox, Document.SelectedVectorLayer);
			}
		}

		void UpdateComboBoxLayers(ComboBox combo)
		{
			// Llamada en GUI thread
			if (combo.InvokeRequired)
			{
				var action = new Action<ComboBox>(UpdateComboBoxLayers);
				combo.BeginInvoke(action, combo);
				return;
			}

			// Busca la capa y la selecciona.
			VectorLayer layer = null;
			// The current layer is captured before the items are replaced, so it can be found
			// again by reference after re-sorting.
			int index = combo.SelectedIndex;
			if (index != -1)
			{
				layer = comboLayers[index];
			}

			// Actualiza el contenido.
			var layers = Document.VectorLayers.ToArray();
			// Keyed by display name, so when two layers share a name the later one overwrites the
			// earlier. For example, two undated layers both named "Roads" leave only the second in
			// the list.
			var combos = new SortedList<String, VectorLayer>(layers.Count(), Comparer);
			foreach (var l in layers)
			{
				String name = GetComboName(l);
				combos[name] = l;
			}
			// Values come out in key order, which matches the order of Keys used as the DataSource
			// below.
			comboLayers = combos.Values.ToList();	

			ignoreSelectedIndexChanged = true;
			try
			{
				combo.DataSource = combos.Keys.ToList();
			}
			finally
			{
				ignoreSelectedIndexChanged = false;
			}

			// Selecciona
			if (layer != null)
			{
				SelectLayerInComboBox(combo, layer);
			}
			else
			{
				// With nothing selected before, this clears whatever index the new data source
				// left selected.
				combo.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// The layer name, followed by a space and the date as day/month/year with slashes when
		/// Date is set.
		/// </summary>
		static String GetComboName(VectorLayer layer)
		{
			var name = layer.LayerName;
			if (layer.Date != null)
			{
				name += " " + ((DateTime)layer.Date).ToString("dd/MM/yyyy");
			}
			return name;
		}

		void SelectLayerInComboBox(ComboBox combo, VectorLayer layer)
		{
			// Llamada en GUI thread
			if (combo.InvokeRequired)
			{
				var action = new Action<ComboBox, VectorLayer>(SelectLayerInComboBox);
				combo.BeginInvoke(action, combo, layer);
				return;
			}

			// There is nothing to match before the first rebuild or when the document has no
			// layers.
			if (comboLayers == null || comboLayers.Count == 0)
			{
				return;
			}

			// Layers are matched by reference; if the layer is not listed, the selection is left
			// as it is.
			for (int index = 0; index < comboLayers.Count; ++index)
			{
				if (comboLayers[index] == layer)
				{
					combo.SelectedIndex = index;
					return;
				}
			}
		}

		void SelectDocumentLayer(ComboBox combo)
		{
			// Llamada en GUI thread
			if (combo.InvokeRequired)
			{
				var action = new Action<ComboBox>(SelectDocumentLayer);
				combo.BeginInvoke(action, combo);
				return;
			}

			var index = combo.SelectedIndex;
			if (index != -1)
			{
				// The combo index is valid for comboLayers because both were built from the same
				// sorted list.
				Document.SelectedVectorLayer = comboLayers[index];
			}
		}
	}
}
