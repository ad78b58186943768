/*
 * Cuts the selected entities: it serializes them to the clipboard exactly as the copy command does
 * and broadcasts EditOperation.Clipboard. It then deletes them from the layer in an undoable edit
 * step, shows the edit summary and clears the selection. The command is enabled only with a
 * visualization, a writable selected layer and a non-empty selection.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class CommandClipboardCut : CommandUI
	{
		private static String MSG_CutToClipboard;

		static CommandClipboardCut()
		{
			MSG_CutToClipboard = "Cortar al portapapeles";
			Helpers.TranslateMessages<CommandClipboardCut>();
		}

		private readonly IUndoRedoManager undoRedoManager;
		private readonly INotification notification;
		private readonly IStatusMessage statusMessage;

		public CommandClipboardCut(IFramework framework)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			notification = framework.Notification;
			statusMessage = framework.StatusMessage;
			EnabledWithVisualization = true;
		}

		#region Eventos

		public override void OnSelectedVectorLayerChanged()
		{
			base.OnSelectedVectorLayerChanged();
			Enabled = CanEnable();
		}

		public override void OnSelectionChanged(SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			Enabled = CanEnable();
		}

		#endregion

		protected override Boolean CanEnable()
		{
			VectorLayer layer = Document.SelectedVectorLayer;
			if (Document.SelectedVisualization == null || layer == null || layer.Metadata == null)
			{
				return false;
			}
			// Requires a writable layer, because the entities are deleted after copying.
			return !layer.Metadata.ReadOnly && layer.Selection.Count > 0;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			VectorLayer layer = Document.SelectedVectorLayer;
			if (layer.Selection.Count == 0)
			{
				return;
			}

			IDataSourceQuery query = Framework.DataSourceManager.GetQuery(layer, true);
			// Captured once, so the same array is both serialized and deleted.
			IGeometryEntity[] entities = layer.Selection.GetEntities();
			using (notification.Begin(MSG_CutToClipboard))
			{
				SerializableGeometryEntityList list = new SerializableGeometryEntityList();
				list.AddRange(entities, layer.Metadata, query);

				String s = list.Serialize();
				DataObject data = new DataObject();
				// Uses the copy command's format name, so pasting treats cut and copied data
				// alike.
				data.SetData(CommandClipboardCopy.ClipboardWktName, s);
				data.SetData(DataFormats.Text, s);
				Clipboard.SetDataObject(data);
				// Tells the paste commands that the clipboard now holds entities.
				CommandManager.OnUserDataChanged(EditOperation.Clipboard);
			}

			// The clipboard is already written at this point, so if the delete fails or is
			// cancelled the entities stay both in the layer and on the clipboard.
			GeometryEditOperations editOperations = new GeometryEditOperations();
			editOperations.Delete(entities);
			using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_CutToClipboard))
			{
				try
				{
					// On a false result the step is cancelled and the method returns, leaving the
					// selection and the status message untouched; exceptions also cancel the step
					// and are rethrown.
					if (!layer.PerformEditOperations(editOperations, notification))
					{
						editStep.Cancel();
						return;
					}
				}
				catch
				{
					editStep.Cancel();
					throw;
				}
			}
			// Reports the summary text of the applied delete operations.
			statusMessage.SendMessage(editOperations.ToString());
			// Cleared because the selected entities no longer exist in the layer.
			layer.Selection.Clear();
		}
	}
}
