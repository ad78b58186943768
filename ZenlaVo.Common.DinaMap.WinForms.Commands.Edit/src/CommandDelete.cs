/*
 * Deletes the writable entities selected in the document's selected vector layer as one undoable
 * edit step. CanEnable runs on each layer or selection change and stores the selected layer in the
 * layer field, which OnActivated then uses, so OnActivated relies on CanEnable having run first.
 * Read-only entities are filtered out: if every selected entity is read-only an error is shown,
 * otherwise the excluded count is logged at debug level. The deletion runs inside an edit step
 * that is cancelled if the layer reports cancellation or throws; on success a summary is posted
 * and the selection is cleared.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Borrar las entidades seleccionadas
	/// </summary>
	public class CommandDelete : CommandUI
	{
		private static string MSG_DeleteGeometries = "Borrar geometrías";

		private static string MSG_AllEntitiesAreReadOnly = "Todas las entidades seleccionadas eran de sólo lectura";
		private static string MSG_ExcludedReadOnlyEntities = "Excluidas {0} entidades de sólo lectura";

		private readonly IUndoRedoManager undoRedoManager;
		private readonly INotification notification;
		private readonly IStatusMessage statusMessage;

		/// <summary>
		/// Assigned only in CanEnable, so it holds the layer seen at the last enable check.
		/// </summary>
		private VectorLayer layer;

		static CommandDelete()
		{
			Helpers.TranslateMessages<CommandDelete>();
		}

		public CommandDelete(IFramework framework)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			notification = framework.Notification;
			statusMessage = framework.StatusMessage;
			Enabled = false;
		}

		public override void OnSelectedVectorLayerChanged()
		{
			base.OnSelectedVectorLayerChanged();
			Enabled = CanEnable();
		}

		public override void OnSelectionChanged(ZenlaVo.Common.DinaMap.DocumentModel.EventArguments.SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			Enabled = CanEnable();
		}

		protected override bool CanEnable()
		{
			layer = Document.SelectedVectorLayer;
			if (Document.SelectedVisualization == null ||
				layer == null ||
				layer.Metadata == null)
				return false;
			return !layer.Metadata.ReadOnly && (layer.Selection.Count > 0);
		}

		public override void OnActivated()
		{
			base.OnActivated();

			if (layer.Selection.Count == 0)
				return;

			// hacer una lista con todas las escribibles
			List<IGeometryEntity> writableEntities = new List<IGeometryEntity>();
			IGeometryEntity[] selected = layer.Selection.GetEntities();
			foreach (IGeometryEntity entity in selected)
				if (!entity.ReadOnly) 
					writableEntities.Add(entity);

			// si no había ninguna
			if (writableEntities.Count == 0)
			{
				Util.ErrorMsg(MSG_AllEntitiesAreReadOnly);
				return;
			}
			// For example, 5 selected entities with 2 read-only leave 3 writable, so 2 are
			// excluded and logged.
			int excluded = selected.Length - writableEntities.Count;
			if (excluded > 0)
				Framework.Logger.Log(LoggerLevel.Debug,
					string.Format(MSG_ExcludedReadOnlyEntities, excluded));


			// obtener operaciones de edición
			GeometryEditOperations editOperations = new GeometryEditOperations();
			editOperations.Delete(writableEntities);

			// crear paso con las operaciones de edición
			string msg = MSG_DeleteGeometries;
			using (IEditStep step = undoRedoManager.NewEditStep(msg))
			{
				try
				{
					// pedir al documento que realice la edición como ha sido pedida
					// parar la operación si el cliente cancela el proceso
					if (!layer.PerformEditOperations(editOperations, notification))
					{
						// A false result means the user cancelled, so the undo entry is discarded
						// and the status message and selection clearing are skipped.
						step.Cancel();
						return;
					}
				}
				catch
				{
					// Cancelling before rethrowing leaves no undo entry for a failed edit.
					step.Cancel();
					throw;
				}
			}
						
			statusMessage.SendMessage(editOperations.ToString());
			// Reached only when the edit completed without cancellation or exception.
			layer.Selection.Clear();
		}
	}
}
