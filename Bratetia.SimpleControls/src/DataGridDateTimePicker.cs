/*
 * Hosts a DateTimePicker on a DataGrid so that DateTime cells can be edited in place, with an
 * optional CheckBox that stands for a database null. SetDataGridInColumn adds both controls to the
 * grid, and one picker instance is moved over whichever cell Edit is given. Edit fills the
 * controls from the cell, snapshots their state and clears InEdit. The first later user change
 * sets InEdit and calls ColumnStartedEditing. Commit then writes the picker value, or DBNull when
 * the box is unchecked, while Abort restores the snapshot through RollBack; painting draws text
 * from GetText and never uses the controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace Bratetia.SimpleControls
{
    /**************************************************************/
    /************** public classes ********************************/
    /**************************************************************/



    internal class DataGridDateTimePicker: DateTimePicker
    {
                
        public bool isInEditOrNavigateMode = true;

        public DataGridDateTimePicker()
            :base()
        {
            
        }


    }







    /// <summary>
	/// Summary description for DataGridDateTimePickerColumn.
	/// </summary>
    [Description("Allow the creation of a new instance of DataGridDateTimePickerColumn")]
    public class DataGridDateTimePickerColumn : System.Windows.Forms.DataGridColumnStyle
    {
        /// <summary>
        /// One picker is shared by every row of the column; Edit repositions and refills it for
        /// each edited cell.
        /// </summary>
        private DataGridDateTimePicker _dateTimePicker;
        /// <summary>
        /// Fixed at construction; _check exists only when this is true, so each use of _check below
        /// is guarded by it.
        /// </summary>
        private bool _allowNull;
        private CheckBox _check;
        /// <summary>
        /// Pixel insets used by Edit to place the picker and by the height and size calculations.
        /// </summary>
        private int xMargin = 2;
        private int yMargin = 1;

        public DataGridDateTimePickerColumn(DateTimePickerFormat frm, string customFormat,bool allowNull):base() 
        {
            _dateTimePicker= new DataGridDateTimePicker();
            _allowNull=allowNull;

            if (_allowNull)
            {
                // Checkbox shown left of the picker for nullable columns; its 20 pixel width is
                // what Edit and GetPreferredSize reserve for it.
                _check= new CheckBox();
                _check.ThreeState = false;
                _check.Visible=false;
                _check.Text= null;
                _check.Width=20;
                // Two handlers on one event: Check_Changed enables or disables the picker, and
                // checkBox_CheckedChanged marks the start of an edit.
                _check.CheckedChanged+=new EventHandler(Check_Changed);
                _check.CheckedChanged+=new EventHandler(checkBox_CheckedChanged);
            }

            
            _dateTimePicker.Visible = false;
            _dateTimePicker.Format = frm;
            _dateTimePicker.CustomFormat=customFormat;
            
            
            // CloseUp fires only when the drop-down calendar closes; ValueChanged also marks typed
            // and arrow-key changes. Edit clears the mark that filling the picker sets.
            _dateTimePicker.CloseUp+=new EventHandler(dateTimePicker_CloseUp);
            _dateTimePicker.ValueChanged+=new EventHandler(dateTimePicker_CloseUp);
        }

        /// <summary>
        /// Snapshot taken in Edit and restored by RollBack. Edit takes it after forcing the picker
        /// to DateTime.Now and unchecking the box, so it holds that time and false, not the cell's
        /// stored value.
        /// </summary>
        private bool OldChecked;
        private object OldVal=DBNull.Value;


        /// <summary>
        /// True only after a user change since the last Edit; Commit writes to the data source only
        /// while it is set, and EndEdit and the end of Edit clear it.
        /// </summary>
        bool InEdit;
        
        /// <summary>
        /// Shared by CloseUp and ValueChanged; the guard calls ColumnStartedEditing once per edit
        /// session, however many changes follow.
        /// </summary>
        private void dateTimePicker_CloseUp(object sender, EventArgs e)
        {
            if (!InEdit)
            {
                InEdit = true;
                ColumnStartedEditing(_dateTimePicker);
            }
        }

        /// <summary>
        /// Same once-per-session guard as dateTimePicker_CloseUp, reporting the checkbox as the
        /// editing control.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!InEdit)
            {
                InEdit = true;
                ColumnStartedEditing(_check);
            }
        }

        /// <summary>
        /// Enables other methods to retrieve the DateTimePicker used inside the column
        /// </summary>
        [Description("Devuelve una referencia al DateTimePicker usado internamente")]
        public DateTimePicker GetDateTimePicker
        {
            get { return _dateTimePicker; }
        }
        /// <summary>
        /// Enables other methods to retrieve the CheckBox used inside the column when nulls are allowed
        /// </summary>
        [Description("Si se permite NULL en esta columna, devuelve una referencia al CheckBox interno utilizado")]
        public CheckBox GetCheckBox
        {
            get 
            {
                if (_allowNull)
                    return _check;
                else
                    return null; 
            }
        }

        /// <summary>
        /// Unchecked means null, so the picker is disabled; checked re-enables it unless the column
        /// is ReadOnly.
        /// </summary>
        private void Check_Changed(object sender, EventArgs e)
        {

            if (_check.Checked)
                _dateTimePicker.Enabled=!this.ReadOnly;
            else
                _dateTimePicker.Enabled=false;
        }


        
        /// <summary>
        /// RollBack already calls EndEdit, so InEdit is cleared before the controls are hidden.
        /// </summary>
        protected override void Abort(int RowNum)
        {
            RollBack();
            HideDateTimePicker();
            EndEdit();
        }

        /// <summary>
        /// Controls are hidden first in every case. When the user changed nothing, true is returned
        /// without writing, so an untouched cell keeps its stored value, DBNull included.
        /// </summary>
        protected override bool Commit(CurrencyManager DataSource, int RowNum)
        {
            HideDateTimePicker();
            if (!InEdit)
                return true;
            
            
            try
            {

                object value;
                // For example, a nullable column with the box unchecked writes Convert.DBNull
                // whatever date the picker shows.
                if (_allowNull && !_check.Checked)
                    value = Convert.DBNull;
                else
                    value = _dateTimePicker.Value;

                SetColumnValueAtRow(DataSource, RowNum, value);
            }
            catch
            {
                // When SetColumnValueAtRow throws, the controls revert to the snapshot and false
                // reports that the commit failed.
                RollBack();
                return false;
            }

            EndEdit();
            return true;    
        }

        /// <summary>
        /// Hides the controls without moving focus, unlike HideDateTimePicker.
        /// </summary>
        protected override void ConcedeFocus()
        {            
            _dateTimePicker.Visible = false;
            if (_allowNull)
                _check.Visible=false;
        }

        protected override void Edit(CurrencyManager Source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
        {
            // forcing the dateTimePicker to be date now cuz how can i know
            // if after calling edit the value stored in the dataGridTableStyle
            // is still in memory

            _dateTimePicker.Value=DateTime.Now;

            if (_allowNull)
                _check.Checked=false;

            // Copy of the unmodified cell bounds, because Bounds is offset and shrunk below; it
            // places the hidden picker and is the area invalidated at the end.
            Rectangle rect = Bounds;
		    // Store the current values

            OldVal= _dateTimePicker.Value;
            
            if (_allowNull)
                OldChecked=_check.Checked;
            

			if (CellIsVisible)
			{
                if (!_allowNull) 
                {
                    // For example, bounds (10,20,100,18) become (12,21,96,17) with the 2 and 1
                    // pixel margins.
                    Bounds.Offset(xMargin, yMargin);
                    Bounds.Width -= xMargin * 2;
                    Bounds.Height -= yMargin;

                    _dateTimePicker.Bounds = Bounds;
                }
                else 
                {
                    // Checkbox takes the left edge at its own size and the picker takes the rest;
                    // a 100 pixel cell gives the picker X+20 and width 80. Margins are not applied
                    // in this layout.
                    Rectangle c= new Rectangle(Bounds.Location,_check.Size);
                    Rectangle d= new Rectangle(new Point(Bounds.Location.X+_check.Size.Width,Bounds.Location.Y),
                            new Size(Bounds.Width-_check.Size.Width,Bounds.Height));

                    _check.Bounds=c;
                    _dateTimePicker.Bounds=d;
                    _check.Visible=true;
                    _check.Enabled=!(ReadOnly || this.ReadOnly);
                }

                _dateTimePicker.Visible = true;
                _dateTimePicker.Enabled=!(ReadOnly || this.ReadOnly);
            }
			else
			{
				_dateTimePicker.Bounds = rect;
				_dateTimePicker.Visible = false;
                if (_allowNull)
                    _check.Visible=false;
			}

            object cellVal;
            // Read after the snapshot, so the snapshot does not reflect this value.
            cellVal= this.GetColumnValueAtRow(Source,Rownum);
            // A null cell still shows the current time, but the picker is disabled and the box
            // unchecked until the user checks it.
            if (cellVal==DBNull.Value)
            {                
                    if (!_allowNull)
                        _dateTimePicker.Value = DateTime.Now;
                    else
                    {
                        _dateTimePicker.Value=DateTime.Now;
                        _dateTimePicker.Enabled=false;
                        _check.Checked=false;
                        _check.Enabled=!(ReadOnly || this.ReadOnly);
                    }
            }
            else
            {
                    // Any non-DBNull cell value must be a DateTime; another type throws
                    // InvalidCastException here.
                    _dateTimePicker.Value=(DateTime)(cellVal);
                    if (_allowNull)
                    {
                        _check.Checked=true;
                        _dateTimePicker.Enabled=!(ReadOnly || this.ReadOnly);
                        _check.Enabled=!(ReadOnly || this.ReadOnly);
                    }
            }


            // Text typed to start the edit replaces the date loaded above.
            if (InstantText!=null)
			{
				_dateTimePicker.Text = InstantText;
			}			
                       
			_dateTimePicker.RightToLeft = this.DataGridTableStyle.DataGrid.RightToLeft;
			if (InstantText == null)
			{
				// With nulls allowed the checkbox is selected last, so it ends up with focus
				// rather than the picker.
				_dateTimePicker.Select();
                if (_allowNull)
                    _check.Select();

			}			
			else
			{
				int length = _dateTimePicker.Text.Length;
				_dateTimePicker.Select();
                if (_allowNull)
                    _check.Select();
			}

			if (_dateTimePicker.Visible)
				this.DataGridTableStyle.DataGrid.Invalidate(rect);                         
            // Filling the controls above is no user change, even while they hold the focus.
            InEdit = false;
        }

        protected override int GetMinimumHeight()
        {
            // One picker height plus the vertical margin.
            return (_dateTimePicker.PreferredHeight + yMargin);
        }

        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            // Counts CRLF-separated lines in the cell text; "a\r\nb" finds index 1, then -1,
            // giving 2 lines.
            int maxLines = 0;
			int index = -1;
			string item = GetText(Value);
            do 
			{
				index = item.IndexOf("\r\n", index + 1);
				maxLines += 1;
			} while (index != -1);

			return (this.FontHeight * maxLines + yMargin);
        }

        protected override Size GetPreferredSize(Graphics g, object Value)
        {						

			// Text width plus both margins and the grid line; the nullable layout adds the
			// checkbox width and another pair of margins. With 80 pixel text, solid lines and
			// nulls allowed: 80+4+1+20+4 = 109.
			Size textSize = Size.Ceiling(g.MeasureString(GetText(Value), this.DataGridTableStyle.DataGrid.Font));
			if (!_allowNull)
			 textSize.Width += xMargin * 2 + this.DataGridTableGridLineWidth;
            else
             textSize.Width += xMargin*2 + this.DataGridTableGridLineWidth + _check.Size.Width + xMargin*2;

			textSize.Height += yMargin;
			return textSize;
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            // Both short overloads end in the two-argument PaintText, which builds brushes from
            // the table style colors.
            Paint(g,Bounds,Source,RowNum,false);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            object currentValue= GetColumnValueAtRow(Source,RowNum);
			string item = GetText(currentValue);
			PaintText(g, Bounds, item, AlignToRight);   
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {                        
            object currentValue= GetColumnValueAtRow(Source,RowNum);
			string item = GetText(currentValue);
			PaintText(g, Bounds, item, BackBrush, ForeBrush, AlignToRight);   
        }

        protected override void SetDataGridInColumn(DataGrid Value)
        {
            base.SetDataGridInColumn (Value);
            // Moves both controls when the column goes to another grid; a null grid only detaches
            // them.
            if (_dateTimePicker.Parent != Value && _dateTimePicker.Parent!=null)
            {
                _dateTimePicker.Parent.Controls.Remove(_dateTimePicker);
            }
            if (Value != null)
            {
                Value.Controls.Add(_dateTimePicker);
            }

            // for nulls
            if (_allowNull)
            {
                if (_check.Parent != Value && _check.Parent!=null)
                {
                    _check.Parent.Controls.Remove(_check);
                }
                if (Value != null)
                {
                    Value.Controls.Add(_check);
                }
            }
        }

        protected override void UpdateUI(CurrencyManager Source, int RowNum, string InstantText)
        {
            // Sets only the picker text; the checkbox state is not changed here.
            object val= GetColumnValueAtRow(Source,RowNum);
            
            _dateTimePicker.Text = GetText(val);
			if (InstantText != null)
				_dateTimePicker.Text = InstantText;									
        }

        int DataGridTableGridLineWidth
        {
            // A solid grid line takes 1 pixel of cell width; other styles take none.
            get
            {
                if (this.DataGridTableStyle.GridLineStyle == DataGridLineStyle.Solid)
                    return 1;
                return 0;
            }
        }
        
        #region private methods



        /// <summary>
        /// Public, and also called from Commit and RollBack to close the edit session and repaint
        /// the column.
        /// </summary>
        public void EndEdit()
		{
			InEdit = false;
			this.Invalidate();
		}


        private string GetText(object Value)
		{
			// DBNull shows NullText and a null reference shows empty text, so neither reaches the
			// DateTime casts below.
			if (Value == System.DBNull.Value)
				return this.NullText;

			if (Value == null)
				return string.Empty;
			string returnValue;

			// Text follows the picker Format: Short and Long use the culture's date patterns,
			// Custom uses CustomFormat, and any other value such as Time uses DateTime.ToString().
			switch (_dateTimePicker.Format)
			{
				case DateTimePickerFormat.Short:
					returnValue = ((DateTime)Value).ToShortDateString();
					break;
                case DateTimePickerFormat.Long:
					returnValue = ((DateTime)Value).ToLongDateString();
					break;
                case DateTimePickerFormat.Custom:
					returnValue = ((DateTime)Value).ToString(_dateTimePicker.CustomFormat);
					break;
                default:
                    returnValue= ((DateTime)Value).ToString();
                    break;
					
			}
			return returnValue;
		}

		private void HideDateTimePicker()
		{
			// Focus goes back to the grid before hiding, so a focused control is never made
			// invisible.
			if (_dateTimePicker.Focused)
				this.DataGridTableStyle.DataGrid.Focus();
            
            if (_allowNull)
                if (_check.Focused)
				    this.DataGridTableStyle.DataGrid.Focus();

			_dateTimePicker.Visible = false;
            if (_allowNull)
                _check.Visible=false;
		}
		
        private void RollBack()
		{
			// Exceptions are swallowed; before any Edit, OldVal is still DBNull.Value, so the cast
			// throws and the checkbox is left unchanged.
			try
			{                
                _dateTimePicker.Value=(DateTime)(OldVal);
                
                if (_allowNull)
                    _check.Checked=OldChecked;
			}
			catch {}
			EndEdit();
		}

		private void PaintText(Graphics g, Rectangle Bounds, string Text, bool AlignToRight)
		{
			// Colors come from the table style, not from the grid.
			Brush backBrush = new SolidBrush(this.DataGridTableStyle.BackColor);
			Brush foreBrush = new SolidBrush(this.DataGridTableStyle.ForeColor);
			PaintText(g, Bounds, Text, backBrush, foreBrush, AlignToRight);
		}

		private void PaintText(Graphics g, Rectangle TextBounds, string Text, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			Rectangle rect = TextBounds;
			RectangleF layout = (RectangleF) rect;
			StringFormat format = new StringFormat();

			if (AlignToRight)
				format.FormatFlags = StringFormatFlags.DirectionRightToLeft;
			// Maps the column Alignment onto StringFormat alignment: Left is Near, Right is Far,
			// Center is Center.
			switch (this.Alignment)
			{
				case HorizontalAlignment.Left:
					format.Alignment = StringAlignment.Near;
					break;

				case HorizontalAlignment.Right:
					format.Alignment = StringAlignment.Far;
					break;

				case HorizontalAlignment.Center:
					format.Alignment = StringAlignment.Center;
					break;

			}

			format.FormatFlags = format.FormatFlags;
			format.FormatFlags = StringFormatFlags.NoWrap;
			// The whole cell is filled with the back brush before the text is drawn into layout.
			g.FillRectangle(BackBrush, rect);
			rect.Offset(0, yMargin);
			rect.Height -= yMargin;
			g.DrawString(Text, this.DataGridTableStyle.DataGrid.Font, ForeBrush, layout, format);
			format.Dispose();
		}
        #endregion



    }

}
