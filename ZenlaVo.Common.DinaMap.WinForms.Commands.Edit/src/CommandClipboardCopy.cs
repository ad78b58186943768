/*
 * Copies the selected entities of the selected vector layer to the clipboard as one serialized
 * string. The string is stored both under the custom WKTLIST format and as plain text. The command
 * then broadcasts EditOperation.Clipboard to the other commands and reports the copied count on
 * the status bar. It is enabled whenever the selected layer has a selection.
 */
using System;
using System.Collections.Generic;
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
	public class CommandClipboardCopy : CommandUI
	{
		private static String MSG_CopyingToClipboard;
		private static String MSG_GeometriesCopied;

		static CommandClipboardCopy()
		{
			MSG_CopyingToClipboard = "Copiando entidades geométricas en el portapapeles";
			MSG_GeometriesCopied = "entidades geométricas copiadas en el portapapeles";
			Helpers.TranslateMessages<CommandClipboardCopy>();
		}

		/// <summary>
		/// Public so CommandClipboardCut writes the clipboard under the same format name.
		/// </summary>
		public const String ClipboardWktName = "WKTLIST";

		private readonly INotification notification;
		private readonly IStatusMessage statusMessage;

		public CommandClipboardCopy(IFramework framework)
			: base(framework)
		{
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
			// Unlike cut, there is no read-only or visualization check, because copying leaves the
			// layer unchanged.
			VectorLayer layer = Document.SelectedVectorLayer;
			return layer != null && layer.Selection.Count > 0;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			VectorLayer layer = Document.SelectedVectorLayer;
			// Guards against the selection having emptied since enablement was last checked.
			if (layer.Selection.Count == 0)
			{
				return;
			}

			IDataSourceQuery query = Framework.DataSourceManager.GetQuery(layer, true);
			String messageInicio = MSG_CopyingToClipboard;
			using (notification.Begin(messageInicio))
			{
				SerializableGeometryEntityList list = new SerializableGeometryEntityList();
				list.AddRange(layer.Selection.GetEntities(), layer.Metadata, query);

				String s = list.Serialize();
				DataObject data = new DataObject();
				data.SetData(ClipboardWktName, s);
				// The same string is also stored as plain text, so applications that know only
				// text can receive it.
				data.SetData(DataFormats.Text, s);
				Clipboard.SetDataObject(data);
				// Tells the paste commands that the clipboard now holds entities.
				CommandManager.OnUserDataChanged(EditOperation.Clipboard);

				// For example, 3 selected entities give the message "3 entidades geométricas
				// copiadas en el portapapeles".
				String messageFin = layer.Selection.Count + " " + MSG_GeometriesCopied;
				statusMessage.SendMessage(messageFin);
			}
		}
	}
}
