namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
	using ZenlaVo.Common.Types;

	/// <summary>
	/// Asks for a date in a small dialog.
	/// </summary>
	public class SelectDateComponent : ISelectDate
	{
		private static string MSG_Title = "Seleccione una fecha";

		static SelectDateComponent()
		{
			Helpers.TranslateMessages<SelectDateComponent>();
		}

		/// <summary>
		/// The chosen date, starting from the given one (today when none); null when cancelled.
		/// </summary>
		public DateTime? SelectDate(DateTime? date)
		{
			using (var form = new Form { Text = MSG_Title, ClientSize = new Size(260, 60), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false })
			{
				var picker = new DateTimePicker { Dock = DockStyle.Top, Value = date ?? DateTime.Today };
				form.Controls.Add(OkCancelPanel.Create(form));
				form.Controls.Add(picker);
				if (form.ShowDialog() != DialogResult.OK)
					return null;
				return picker.Value.Date;
			}
		}
	}
}
