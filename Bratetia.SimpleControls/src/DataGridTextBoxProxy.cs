using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Editor control placed over the current cell while it is being edited.
	/// </summary>
	internal class DataGridTextBoxProxy : TextBox 
	{
		public bool isInEditOrNavigateMode = true;

		public DataGridTextBoxProxy()
		{
		}
	} 

	//	DataGridTextBoxProxyColumn
	[Description("Allow the creation of a new instance of DataGridTextBoxProxyColumn")]
	public class DataGridTextBoxProxyColumn : DataGridColumnStyle 
	{
		// TextBoxProxy: inner control being painted through the
		// Paint methods of the base class.
		private DataGridTextBoxProxy _TextBoxProxy;

		private IDataGridProxy _dataGridProxy;

		private DataGrid      _dataGrid;

		private string	      _headerText;

		// Margin around the text inner box.
		private int xMargin = 2;
		private int yMargin = 1;

		// Old text to be compared with new one to update the corresponding DataRow.
		private  object OldVal = System.DBNull.Value;

		// This is used to know if we are currently editing our row (similar to BeginEdit).
		private bool InEdit = false;

		public DataGridTextBoxProxyColumn(IDataGridProxy dataGridProxy, DataGrid dg, string headerText)
		{
			_TextBoxProxy = new DataGridTextBoxProxy(); // Default constructor.
			_dataGrid = dg;
			_dataGridProxy = dataGridProxy;
			_headerText = headerText;

			_TextBoxProxy.Visible = false;

			// Columns start read-only with the editor disabled. Edit enables it again from the
			// ReadOnly property.
			ReadOnly = true;
			_TextBoxProxy.Enabled = !ReadOnly;
			_TextBoxProxy.TextChanged += new EventHandler(TextBoxProxy_TextChanged);
		}

		private void TextBoxProxy_TextChanged(object sender, EventArgs e)
		{
			// Only typing marks the edit; text filled in from code happens while the box has no focus.
			if (!InEdit && _TextBoxProxy.Focused)
			{
				InEdit = true;
				ColumnStartedEditing(_TextBoxProxy);
			}
		}

		// All the abstract methods/properties of DataGridColumnStyle.

		protected override void Abort(int RowNum) 
		{
			RollBack();
			HideTextBoxProxy();
			EndEdit();
		}

		protected override bool Commit(System.Windows.Forms.CurrencyManager DataSource, int RowNum)
		{
			// Hide the textbox editor control.
			HideTextBoxProxy();

			// Commit pushes text only while InEdit is set. Otherwise it reports success, so the
			// grid moves on without calling SetValue.
			if (!InEdit) 
				return true;

			try 
			{
				_dataGridProxy.SetValue(_headerText, _TextBoxProxy.Text, this, DataSource, RowNum);
			}
			catch 
			{
				// Returning false keeps the grid in edit mode. RollBack first puts the text back
				// to what Edit saved.
				RollBack();
				return false;
			}

			// End editing task.
			EndEdit();

			return true;
		}

		protected override void ConcedeFocus() 
		{
			// Make sure that we can be deleted when focus is conceded.
			_TextBoxProxy.Visible = false;
		}

		protected override void Edit(System.Windows.Forms.CurrencyManager Source, int Rownum,
			System.Drawing.Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible) 
		{
			// Rectangle is a value type, so this keeps the full cell before Bounds is shrunk. For
			// a cell (0,0,100,20) the box gets (2,1,96,19), while the invalidation below repaints
			// all of (0,0,100,20).
			Rectangle textBoxProxyBounds = Bounds;

			// Save changes.
			OldVal = _TextBoxProxy.Text;

			// Check for cell existence in the current grid visible area.
			if (CellIsVisible) 
			{

				// prepare the Control hosted value.
				Bounds.Offset(xMargin, yMargin);
				Bounds.Width -= (xMargin * 2);
				Bounds.Height -= (yMargin);

				_TextBoxProxy.Bounds = Bounds;
				_TextBoxProxy.Visible = true;
				_TextBoxProxy.Enabled = !this.ReadOnly;
			} 
			else
			{
				_TextBoxProxy.Bounds = textBoxProxyBounds;
				_TextBoxProxy.Visible = false;
			}

			// Fill in the hosted TextBox.
			Object ColumnProxyValue = GetColumnProxyValueAtRow(Source, Rownum);
			_TextBoxProxy.Text = ColumnProxyValue.ToString();
			if (InstantText != null)
				_TextBoxProxy.Text = InstantText;

			// When the control is renderred in Right to Left mode (Alef...),
			// we need to set the right property to make the TextBox
			// this.RightToLeft as the whole DataGrid.
			_TextBoxProxy.RightToLeft = this.DataGridTableStyle.DataGrid.RightToLeft;

			if (InstantText == null)
			{
				_TextBoxProxy.Select();
			}
			else 
			{ 
				_TextBoxProxy.Select();
			}

			if (_TextBoxProxy.Visible == true) DataGridTableStyle.DataGrid.Invalidate(textBoxProxyBounds);
		}

		/// <summary>
		/// Minimum row height is one text box line plus the top margin, so the overlaid editor
		/// always fits the row.
		/// </summary>
		protected override int GetMinimumHeight() 
		{
			return _TextBoxProxy.PreferredHeight + yMargin;
		}

		protected override int GetPreferredHeight(Graphics g, object Value) 
		{
			int yPos = 0;
			int NewLineCount = 0;

			string Text = GetText(Value);
			do 
			{
				yPos = Text.IndexOf("\r\n", Math.Min(yPos+1, Text.Length));
				NewLineCount++;
			} while (yPos != -1);

			// Counts lines by searching for CRLF from index 1 onward. For "a\r\nb" the first
			// search finds index 1 and the next finds none, giving 2 lines, so FontHeight * 2 +
			// yMargin.
			return FontHeight * NewLineCount + yMargin;
		}

		protected override Size GetPreferredSize(Graphics g, object Value) 
		{
			Size PreferredSize;

			PreferredSize = Size.Ceiling(g.MeasureString(GetText(Value), DataGridTableStyle.DataGrid.Font));

			// For text 50 pixels wide: 50 + 2 * 2 margins + 1 pixel for a solid grid line = 55.
			PreferredSize.Width += xMargin * 2 + DataGridTableGridLineWidth; 
			PreferredSize.Height += yMargin; 

			return PreferredSize;
		}

		protected override void Paint(Graphics g, Rectangle Bounds,
			CurrencyManager Source, int RowNum) 
		{
			// Call our own paint method (AlignToRight = false).
			Paint(g, Bounds, Source, RowNum, false);
		}

		protected override void Paint(Graphics g, Rectangle Bounds,
			System.Windows.Forms.CurrencyManager Source, int RowNum, bool AlignToRight) 
		{

			// Convert the object Value to a string.
			string Text = GetText(GetColumnProxyValueAtRow(Source, RowNum));

			PaintText(g, Bounds, Text, AlignToRight);
		}

		protected override void Paint(Graphics g, Rectangle Bounds,
			System.Windows.Forms.CurrencyManager Source, int RowNum, 
			Brush BackBrush, Brush ForeBrush, bool AlignToRight) 
		{		
			string Text = GetText(GetColumnProxyValueAtRow(Source, RowNum));

			PaintText(g, Bounds, Text, BackBrush, ForeBrush, AlignToRight);
		}

		/// <summary>
		/// The raw cell value always passes through the proxy with the header text, row and grid.
		/// What it returns is what gets painted, measured and edited.
		/// </summary>
		protected object GetColumnProxyValueAtRow(System.Windows.Forms.CurrencyManager Source, int RowNum)
		{
			object value = this.GetColumnValueAtRow(Source, RowNum);

			// Convert the object Value to a string using a proxy
			// defined with delegates.
			value = _dataGridProxy.GetValue(_headerText, RowNum, value, _dataGrid, this);
			
			return value;
		}

		protected override void SetDataGridInColumn(DataGrid Value) 
		{
			base.SetDataGridInColumn(Value);

			// Detaches the editor from a previous grid so it lives in only one Controls
			// collection.
			if (_TextBoxProxy.Parent != Value && _TextBoxProxy.Parent != null)
			{
				_TextBoxProxy.Parent.Controls.Remove(_TextBoxProxy);
			}
			if (Value != null)
			{
				Value.Controls.Add(_TextBoxProxy);
			}
		}
	
		protected override void UpdateUI(System.Windows.Forms.CurrencyManager Source, int RowNum, string InstantText)
		{
			// InstantText holds the keystroke that started editing and overrides the stored value.
			_TextBoxProxy.Text = GetText(GetColumnProxyValueAtRow(Source, RowNum));
			
			if (InstantText != null)
				_TextBoxProxy.Text = InstantText;
		}

		// DataGridTableGridLineWidth
		private int DataGridTableGridLineWidth 
		{
			get 
			{
				// Only solid grid lines take up a pixel of width.
				if (DataGridTableStyle.GridLineStyle == DataGridLineStyle.Solid) 
					return 1;
				else 
					return 0;
			}
		}

		public void EndEdit()
		{
			InEdit = false;
			Invalidate();
		}

		// Utility functions

		// GetText: converts DataRow item type to string.
		string GetText(object Value) 
		{
			// Check if the Value is null or of type DBNull.
			if (Value == DBNull.Value) 
				return NullText;
			else if (Value != null) 
				return Value.ToString();

			return string.Empty;
		}

		// Hide TextBox: 
		// First, give the focus back to the dataGrid.
		// Then, hide the TextBoxProxy.
		void HideTextBoxProxy()
		{
			// Focus goes back to the grid before the box is hidden. Hiding a focused control would
			// otherwise send focus to some other control.
			if (_TextBoxProxy.Focused)
				this.DataGridTableStyle.DataGrid.Focus();
			_TextBoxProxy.Visible = false;
		}

		// RollBack
		void RollBack()
		{
			try 
			{
				// OldVal starts as DBNull, so the cast fails until Edit has stored a string. The
				// catch then leaves the text as it is.
				_TextBoxProxy.Text = (string)OldVal;
			}
			catch {}

			EndEdit();
		}

		// PaintText(Graphics,Rectangle,Object)
		// Paint the TextBox timmed with a rectangle.
		// Also, fills the rest of the background of the cell.
		void PaintText(Graphics g, Rectangle Bounds, string Text,
			bool AlignToRight) 
		{
			Brush BackBrush = new SolidBrush(DataGridTableStyle.BackColor);
			Brush ForeBrush = new SolidBrush(DataGridTableStyle.ForeColor);

			PaintText(g, Bounds, Text, BackBrush, ForeBrush, AlignToRight);
		}

		/// <summary>
		/// Paint the TextBox timmed with a rectangle.
		/// Also, fills the rest of the background of the cell.
		///  </summary>
		void PaintText(Graphics g, Rectangle TextBounds, string Text,
			Brush BackBrush, Brush ForeBrush, bool AlignToRight) 
		{
			Rectangle rTB = TextBounds;
			// overloaded to be RectangleF.
			RectangleF rtb = (RectangleF)rTB;

			// Conceive String Format.
			StringFormat stringformat = new StringFormat();
			// Fix alignment
			if (AlignToRight)
				stringformat.FormatFlags = StringFormatFlags.DirectionRightToLeft;
			switch (Alignment) 
			{
				case (HorizontalAlignment.Left):
					stringformat.Alignment = StringAlignment.Near;
					break;
				case (HorizontalAlignment.Right):
					stringformat.Alignment = StringAlignment.Far;
					break;
				case (HorizontalAlignment.Center):
					stringformat.Alignment = StringAlignment.Center;
					break;
			}
			stringformat.FormatFlags = stringformat.FormatFlags;
			stringformat.FormatFlags = StringFormatFlags.NoWrap;

			// Fill background.
			g.FillRectangle(BackBrush, TextBounds);
			// Draw text.
			TextBounds.Offset(0, yMargin);
			TextBounds.Height -= yMargin;
			g.DrawString(Text, this.DataGridTableStyle.DataGrid.Font, ForeBrush, rtb, stringformat);

			stringformat.Dispose();
		}
	}	
}
