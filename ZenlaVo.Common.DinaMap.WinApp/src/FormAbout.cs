namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.Types;

	/// <summary>
	/// The program's name, version and copyright, and any additional information.
	/// </summary>
	public class FormAbout : Form, IAbout
	{
		private static string MSG_Version = "Versión";

		static FormAbout()
		{
			Helpers.TranslateMessages<FormAbout>();
		}

		private readonly Label labelInfo = new Label { Dock = DockStyle.Fill, Padding = new Padding(12) };
		private readonly IApp app;

		public FormAbout(IApp app)
		{
			this.app = app;
			var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			// The form is hidden rather than disposed.
			buttonOK.Click += delegate { Hide(); };
			Controls.Add(labelInfo);
			Controls.Add(buttonOK);
			Text = app.Title;
			Icon = app.Icon as Icon;
			ClientSize = new Size(360, 200);
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			// Assigning through the property fills the label at construction, with an empty extra
			// part.
			AdditionalInfo = "";
		}

		public String AdditionalInfo
		{
			get { return additionalInfo; }
			set
			{
				additionalInfo = value;
				labelInfo.Text = string.Format("{0}\n{1} {2} ({3})\n{4}\n\n{5}", app.Title, MSG_Version,
					Util.GetVersionStr(app.Version, true), app.Platform, app.Copyright, value);
			}
		}
		private string additionalInfo;
	}
}
