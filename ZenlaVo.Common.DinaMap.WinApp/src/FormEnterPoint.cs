/*
 * A tool window where coordinates are typed in. Its Add button parses the X and Y boxes and raises
 * NewVectorPoint with the point. Activating and deactivating the provider show and hide the same
 * window, and user closing is turned into hiding so the instance stays usable.
 */
namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.WinForms;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;

	/// <summary>
	/// Point provider by keyboard: a small window where the user types the coordinates of each
	/// point, in the units of the document.
	/// </summary>
	public class FormEnterPoint : Form, IPointProvider
	{
		private static string MSG_Name = "Coordenadas";
		private static string MSG_Description = "Introducción de puntos por sus coordenadas";
		private static string MSG_Add = "Añadir punto";
		private static string MSG_InvalidNumber = "Número no válido";

		static FormEnterPoint()
		{
			Helpers.TranslateMessages<FormEnterPoint>();
		}

		private readonly TextBox textX = new TextBox { Dock = DockStyle.Top };
		private readonly TextBox textY = new TextBox { Dock = DockStyle.Top };

		public FormEnterPoint()
		{
			var buttonAdd = new Button { Text = MSG_Add, Dock = DockStyle.Bottom };
			buttonAdd.Click += buttonAdd_Click;
			// Top-docked controls added later are docked first, so the X label and box end up
			// above the Y ones; the button, added last, takes the bottom.
			Controls.Add(textY);
			Controls.Add(new Label { Text = "Y", Dock = DockStyle.Top, Height = 16 });
			Controls.Add(textX);
			Controls.Add(new Label { Text = "X", Dock = DockStyle.Top, Height = 16 });
			Controls.Add(buttonAdd);
			// Enter adds a point without the window closing.
			AcceptButton = buttonAdd;
			Text = MSG_Name;
			ClientSize = new Size(220, 110);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			// Closing only hides it: the same provider serves every digitizing command.
			FormClosing += (s, e) =>
			{
				// Only a close by the user is cancelled; closes for any other reason still go
				// ahead.
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Hide();
				}
			};
		}

		public String ProviderName
		{
			get { return MSG_Name; }
		}

		public String Descripcion
		{
			get { return MSG_Description; }
		}

		public bool Browsable
		{
			get { return true; }
		}

		/// <summary>
		/// An empty delegate is attached so the event can be raised with no subscriber.
		/// </summary>
		public event Action<IPointProvider, DoublePoint> NewVectorPoint = delegate { };
		public event Action<IPointProvider, int, int> NewViewPoint = delegate { };

		public void ActivateProvider()
		{
			Show();
		}

		public void DeactivateProvider()
		{
			Hide();
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			double x, y;
			// Parsing uses the current culture and Float style, so with a comma decimal separator
			// "12,5" gives 12.5 and "1e3" gives 1000; thousands separators are rejected.
			if (!double.TryParse(textX.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out x) ||
				!double.TryParse(textY.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out y))
			{
				Util.ErrorMsg(MSG_InvalidNumber);
				return;
			}
			// The numbers are passed on as typed, and the boxes are not cleared, so pressing again
			// adds the same point.
			NewVectorPoint(this, new DoublePoint(x, y));
		}
	}
}
