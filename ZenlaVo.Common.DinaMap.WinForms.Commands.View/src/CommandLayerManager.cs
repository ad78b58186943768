/*
 * Watches the document's vector layers for non-link layers that share a name, compared
 * case-insensitively under the current culture, and shows them in a docked pane. Document creation
 * and loading, provider loads outside settings loading, layer removal and metadata changes each
 * rerun the check. The check first moves itself onto the UI thread and only then touches the pane.
 * When duplicates exist, or the pane is already open, the pane is refreshed and shown, and a
 * message with the number of affected layers follows. The pane receives this command in its
 * constructor, and GetDuplicateLayers is public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.WinControls;
using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandLayerManager : CommandBase
	{
		private readonly FormDockedLayerManager form;
		private static string MSG_PanelCaption = "Gestor de capas duplicadas";
		private static string MSG_ThereIs = "Hay";
		private static string MSG_DuplicatedLayers = "capas duplicadas";
		private static string MSG_WarnDuplicatedLayers = "La existencia de capas duplicadas puede generar problemas a la hora de mostrar atributos.\nEn el panel 'Gestor de capas duplicadas' puede asignar otro nombre a las capas duplicadas.";

		static CommandLayerManager()
		{
			// Runs once before any instance is built, so the MSG_ strings have been processed
			// before the constructor reads MSG_PanelCaption.
			Helpers.TranslateMessages<CommandLayerManager>();
		}

		public CommandLayerManager(ICommandManager commandManager, ILogger logger, IStatusMessage statusMessage)
			: base(commandManager)
		{
			EnabledWithVisualization = true;
			// One pane per command, created here with the Document available at construction and
			// docked left by default; OnActivated and CheckForDuplicates only show it again.
			form = new FormDockedLayerManager(Document, logger, statusMessage, this) { Text = MSG_PanelCaption, ShowHint = DockState.DockLeft };
		}

		public override void OnActivated()
		{
			base.OnActivated();
			form.Show();
		}

		public override void OnDocumentCreated()
		{
			base.OnDocumentCreated();
			CheckForDuplicates();
		}

		public override void OnDocumentLoaded()
		{
			base.OnDocumentLoaded();
			CheckForDuplicates();
		}

		public override void OnLoadedVectorProvider(IVectorProvider provider)
		{
			base.OnLoadedVectorProvider(provider);
			// Skipped while Document.LoadingSettings is set, so loading many providers does not
			// raise one check per provider; OnDocumentLoaded also runs the check.
			if (!Document.LoadingSettings)
				CheckForDuplicates();
		}

		public override void OnVectorLayerRemoved(DocumentModel.EventArguments.VectorLayerEventArgs e)
		{
			base.OnVectorLayerRemoved(e);
			CheckForDuplicates();
		}

		public override void OnVectorLayerMetadataChanged(DocumentModel.EventArguments.VectorLayerEventArgs e)
		{
			base.OnVectorLayerMetadataChanged(e);
			CheckForDuplicates();
		}

		public DocumentModel.VectorLayer[] GetDuplicateLayers()
		{
			// Flattens every duplicate group into one array: layers "Roads", "roads", "Rivers",
			// "RIVERS" and "Lakes" give two groups and return the four layers that are not
			// "Lakes".
			return GetDuplicates().Values.SelectMany(l => l).ToArray();
		}

		#region Privados

		/// <summary>
		/// Duvuelve un diccionario. La clave es el nombre de la capa duplicada, el valor un array
		/// con todas las capas con dicho nombre.
		/// </summary>
		protected virtual Dictionary<string, DocumentModel.VectorLayer[]> GetDuplicates()
		{
			// The same comparer is used for grouping and for the dictionary, so each key is the
			// name of the first layer in its group and lookups ignore case.
			var comparer = StringComparer.CurrentCultureIgnoreCase;
			// Link layers are excluded, so a link that has the same name as a real layer is never
			// reported.
			return Document.VectorLayers.Where(layer => !layer.IsLink)
										.GroupBy(l => l.LayerName, comparer)
										.Where(g => g.Count() > 1)
										.ToDictionary(g => g.Key, g => g.ToArray(), comparer);
		}

		private void CheckForDuplicates()
		{
			// Provider and layer events can come from a background thread, so the check is posted
			// to the main window's thread (the pane may have no handle yet); BeginInvoke returns at once.
			Control ui = DockedForm.DefaultDockPanel ?? (Control)form;
			if(ui.InvokeRequired)
			{
				Action method = CheckForDuplicates;
				ui.BeginInvoke(method);
				return;
			}

			var duplicateLayers = GetDuplicateLayers();
			// Returns early only when there is nothing to report and the pane is hidden; a visible
			// pane is refreshed even when no duplicates remain.
			if(duplicateLayers.Length == 0 && !form.Visible)
				return;
			form.CheckForDuplicateLayers();
			form.Show();
			// Counts layers, not names: two layers named "A" and two named "B" report 4.
			if(duplicateLayers.Length != 0)
				Util.InfoMsg(MSG_ThereIs + " " + duplicateLayers.Length + " " + MSG_DuplicatedLayers + ".\n\n" + MSG_WarnDuplicatedLayers);
		}
		#endregion
	}
}
