namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Shows an error to the user: its message, and its type, place and trace under the details.
	/// </summary>
	public class FormExceptionHandler : Form, IExceptionHandler
	{
		private static string MSG_Details = "Detalles";
		private static string MSG_Close = "Cerrar";

		static FormExceptionHandler()
		{
			Helpers.TranslateMessages<FormExceptionHandler>();
		}

		private readonly TextBox textMessage = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Top, Height = 80, ScrollBars = ScrollBars.Vertical };
		private readonly TextBox textDetails = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, WordWrap = false };
		// Made on the thread that builds the form (the program's start) and kept: the form's own
		// handle is gone once a dialog closes, so errors of other threads are handed over by it.
		private readonly Control uiThread = new Control();

		public FormExceptionHandler()
		{
			var labelDetails = new Label { Text = MSG_Details, Dock = DockStyle.Top, Height = 20 };
			var buttonClose = new Button { Text = MSG_Close, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(textDetails);
			Controls.Add(labelDetails);
			Controls.Add(textMessage);
			Controls.Add(buttonClose);
			AcceptButton = buttonClose;
			ClientSize = new Size(520, 360);
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			uiThread.CreateControl();
		}

		public void HandleException(string caption, Exception exc)
		{
			object target = exc.TargetSite;
			HandleException(caption, exc, exc.GetType().ToString(), target == null ? "" : target.ToString(), ExceptionHandler.GetMessage(exc), exc.StackTrace);
		}

		/// <summary>
		/// Shown modally on the window's thread; an error raised while one is shown is only logged.
		/// </summary>
		public void HandleException(string caption, Exception exc, string type, string targetSite, string msg, string trace)
		{
			if (uiThread.InvokeRequired)
			{
				uiThread.Invoke((Action)(() => HandleException(caption, exc, type, targetSite, msg, trace)));
				return;
			}
			if (Visible)
				return;
			Text = caption;
			textMessage.Text = msg;
			textDetails.Text = type + "\r\n" + targetSite + "\r\n\r\n" + trace;
			ShowDialog();
		}
	}
}
