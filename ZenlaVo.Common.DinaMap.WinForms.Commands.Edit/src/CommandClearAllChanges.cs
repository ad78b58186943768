/*
 * Asks for confirmation and then clears every change held by the undo/redo manager. The command is
 * enabled when CanClearAll reports true. It is rechecked after each committed edit step, forced
 * off while NTMDigitize is broadcast, and rechecked when None follows.
 */
using System;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class CommandClearAllChanges : CommandUI
	{
		private static String MSG_AskCancelChanges;

		static CommandClearAllChanges()
		{
			MSG_AskCancelChanges = "¿Desea cancelar todos los cambios?";
			Helpers.TranslateMessages<CommandClearAllChanges>();
		}

		private readonly IUndoRedoManager undoRedoManager;

		public CommandClearAllChanges(IFramework framework)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			// Keeps enablement in step with the undo history each time an edit step is committed.
			undoRedoManager.EditStepCommited += (a, b) => Enabled = CanEnable();
			EnabledWithVisualization = true;
		}

		protected override Boolean CanEnable()
		{
			return undoRedoManager.CanClearAll();
		}

		public override void OnUserDataChanged(Object userData)
		{
			base.OnUserDataChanged(userData);
			if (userData is EditOperation)
			{
				EditOperation op = (EditOperation)userData;
				if (op == EditOperation.NTMDigitize)
				{
					// Disabled while digitizing, whatever CanClearAll reports.
					Enabled = false;
				}
				else if (op == EditOperation.None) {
					Enabled = CanEnable();
				}
			}
		}

		public override void OnActivated()
		{
			base.OnActivated();
			if (Util.YesNoMsg(MSG_AskCancelChanges))
			{
				undoRedoManager.ClearAll();
			}
		}
	}
}
