using System;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Drop-down form of DateControl: a calendar where picking a day closes the form with OK;
	/// Escape closes it with Cancel. With UseSystemDate, Value is always today's date.
	/// </summary>
	public class DateSelector : Form
	{
		private readonly MonthCalendar calendar = new MonthCalendar();
		private bool useSystemDate;

		public DateSelector()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.KeyPreview = true;
			this.calendar.MaxSelectionCount = 1;
			this.calendar.DateSelected += new DateRangeEventHandler(calendar_DateSelected);
			this.Controls.Add(this.calendar);
			this.ClientSize = this.calendar.Size;
		}

		public DateTime Value
		{
			get { return useSystemDate ? DateTime.Today : calendar.SelectionStart.Date; }
			set { calendar.SetDate(value); }
		}

		public bool UseSystemDate
		{
			get { return useSystemDate; }
			set { useSystemDate = value; }
		}

		private void calendar_DateSelected(object sender, DateRangeEventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}
	}
}
