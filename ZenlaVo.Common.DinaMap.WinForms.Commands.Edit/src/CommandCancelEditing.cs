/*
 * Hidden cancel button that shows and enables itself when an NTMDigitize edit operation is
 * broadcast as user data, and hides again on None. When activated, it broadcasts NTMCancel through
 * the command manager.
 */
using System;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class CommandCancelEditing : CommandUI
	{
		public CommandCancelEditing(IFramework framework)
			: base(framework)
		{
			EnabledWithVisualization = true;
			Visible = false;
		}

		protected override Boolean CanEnable()
		{
			// Always false, so the button is enabled only through OnUserDataChanged.
			return false;
		}

		public override void OnUserDataChanged(Object userData)
		{
			base.OnUserDataChanged(userData);
			if (userData is EditOperation)
			{
				EditOperation op = (EditOperation)userData;
				// Other EditOperation values leave visibility and enablement unchanged.
				if (op == EditOperation.NTMDigitize)
				{
					Visible = Enabled = true;
				}
				else if (op == EditOperation.None)
				{
					Visible = Enabled = false;
				}
			}
		}

		public override void OnActivated()
		{
			base.OnActivated();
			CommandManager.OnUserDataChanged(EditOperation.NTMCancel);
		}
	}
}
