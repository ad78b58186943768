using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


namespace Bratetia.SimpleControls
{
	/// <summary>
	/// All the tools needed for building columns with properties and customer setteings
	/// all of them are static members to be called from an instance of a DataGridTableStyle
	/// </summary>
	public class DataGridExtStyles
	{
 
        #region public static methods

        /// <summary>
        /// Creates a new ComboBox column and settles and add it to the dtgts
        /// </summary>
        /// <param name="dtgts">The DataGridTableStyle to wich the new column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>
        /// <param name="columnName">Column src number</param>
        /// <param name="headerText">Text for column header</param>
        /// <param name="numChars">Number of chars this column wide</param>
        /// <param name="DataSource">DataSource of the combobox</param>
        /// <param name="ValueMember">ValueMember of the combobox</param>
        /// <param name="DisplayMember">DisplayMember of the combobox</param>
        /// <returns>A reference to the new DataGridComboBox</returns>
        public static DataGridComboBoxColumn CreateDataGridComboBoxColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
            string headerText, Int32 numChars, Object DataSource, String ValueMember, String DisplayMember)
        {
            DataGridComboBoxColumn comboColumn= new DataGridComboBoxColumn(DataSource,ValueMember,DisplayMember);

            comboColumn.MappingName = columnName;
            comboColumn.HeaderText = headerText;
            comboColumn.Alignment = HorizontalAlignment.Left;			
			
			// The form may be null while the grid is not yet on a form; the column then keeps its
			// default width.
			Form form = dg.FindForm();
            if (form != null)
            {
                // set width
                if (numChars >= 0)
                {
                    // Average character width is the width of the 26 capitals in the form's font
                    // divided by 26, truncated to whole pixels. For example, 260 px gives 10, and
                    // numChars 12 gives a 120-pixel column. A negative numChars keeps the default
                    // width.
                    Int32 charWidth = (Int32)(Graphics.FromHwnd(form.Handle).MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                        form.Font).Width / 26);
                    comboColumn.Width = charWidth*numChars;
                }

            }

            // An empty NullText makes DBNull cells show blank instead of the grid's default null
            // text.
            comboColumn.NullText=string.Empty;
            dgts.GridColumnStyles.Add(comboColumn);            
            return comboColumn;

        }
		/// <summary>
		/// Creates a new Textbox column and settles and add it to the dtgts
        /// This column maps a database column
        /// the textbox is readonly
		/// </summary>
		/// <param name="dtgts">The DataGridTableStyle to wich the new column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>
		/// <param name="columnName">Column src number</param>
		/// <param name="headerText">Text for column header</param>
		/// <param name="numChars">Number of chars this column wide</param>
        /// <returns>A reference to the new DataGridTextBoxColumn</returns>
        public static DataGridTextBoxColumn CreateDataGridTextBoxColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
                                                                    string headerText, Int32 numChars)
        {        
            
            // Call only after the grid is on a form and its DataSource is set. BindingContext is
            // read from the form, and the cast expects a list source managed by a CurrencyManager.
            Form form = dg.FindForm();
            CurrencyManager cm= (CurrencyManager) form.BindingContext[dg.DataSource];
            
            // The property is looked up by name in the bound list; the lookup yields null when
            // columnName is not one of its properties.
            DataGridTextBoxColumn textColumn= new DataGridTextBoxColumn(cm.GetItemProperties()[columnName]);

            textColumn.MappingName = columnName;
            textColumn.HeaderText = headerText;
            textColumn.Alignment = HorizontalAlignment.Left;

			
            // set width
            if (form != null && numChars >= 0)
            {
                Int32 charWidth = (Int32)(Graphics.FromHwnd(form.Handle).MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                    form.Font).Width / 26);
                textColumn.Width = charWidth*numChars;
            }

            textColumn.NullText=string.Empty;
            dgts.GridColumnStyles.Add(textColumn);            
            return textColumn;

        }


        /// <summary>
        /// Creates a new DateTimePicker column, settles and add it to the dtgts
        /// </summary>
        /// <param name="dtgts">The DataGridTableStyle to wich the new column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>        
        /// <param name="columnName">Column src number</param>
        /// <param name="headerText">Text for column header</param>
        /// <param name="numChars">Number of chars this column wide</param>
        /// <param name="allowNulls">Whatever the columns will allow null or not </param>
        /// <param name="dateFormat">How the date will be showed in this column DateTimePickerFormat.Time is NOT supported</param>
        /// <returns>A reference to the new DataGridTextBoxColumn</returns>
        public static DataGridDateTimePickerColumn CreateDataGridDateTimePickerColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
            string headerText, Int32 numChars,bool allowNulls, DateTimePickerFormat dateFormat)
        {
            // Custom is refused here because this overload passes no custom format string.
            if (dateFormat==DateTimePickerFormat.Custom)
                throw (new Exception("Custom DateTimePicker format requires an aditional string with the format"));
            else
                return CreateDataGridDateTimePickerColumn(dgts,dg,columnName,headerText,numChars,allowNulls,dateFormat,null);
        }
        /// <summary>
        /// Creates a new DateTimePicker column, settles and add it to the dtgts
        /// </summary>
        /// <param name="dtgts">The DataGridTableStyle to wich the new column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>        
        /// <param name="columnName">Column src number</param>
        /// <param name="headerText">Text for column header</param>
        /// <param name="numChars">Number of chars this column wide</param>
        /// <param name="allowNulls">Whatever the columns will allow null or not </param>
        /// <param name="dateFormat">How the date will be showed in this column. DateTimePickerFormat.Time is NOT supported</param>
        /// <param name="customFormat">if DateTimePickerFormat is Custom uses it as a formatting pattern</param>
        /// <returns></returns>
        public static DataGridDateTimePickerColumn CreateDataGridDateTimePickerColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
        string headerText, Int32 numChars,bool allowNulls, DateTimePickerFormat dateFormat, string customFormat)
        {        
            
            // Needs a non-null form, because its BindingContext is read before the width check.
            Form form = dg.FindForm();
            CurrencyManager cm= (CurrencyManager) form.BindingContext[dg.DataSource];

            // The custom format is passed on as given; it only matters when dateFormat is Custom.
            DataGridDateTimePickerColumn dateTextColumn= new DataGridDateTimePickerColumn(dateFormat, customFormat, allowNulls);

            dateTextColumn.MappingName = columnName;
            dateTextColumn.HeaderText = headerText;
            dateTextColumn.Alignment = HorizontalAlignment.Left;


            // set width
            if (form != null && numChars >= 0)
            {
                Int32 charWidth = (Int32)(Graphics.FromHwnd(form.Handle).MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                    form.Font).Width / 26);
                dateTextColumn.Width = charWidth*numChars;
            }

            dateTextColumn.NullText=string.Empty;
            dgts.GridColumnStyles.Add(dateTextColumn);            
            return dateTextColumn;

        }


		/// <summary>
		/// Create a new TextBox column and settles and add it to the DataGridTableStyle dgts
		/// This is a special column with bool values and maps to a databasecolumn
		/// </summary>
		/// <param name="dtgts">The DataGridTableStyle to wich this column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>
		/// <param name="columnName">Name of the db column that maps</param>
		/// <param name="headerText">Text for the header</param>
		/// <param name="numChars">Number of chars for the width</param>
		/// <returns>A reference to the new DataGridBoolColumn</returns>
        public static DataGridBoolColumn CreateDataGridBoolColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
            string headerText, Int32 numChars)
        {

            Form form = dg.FindForm();
            CurrencyManager cm= (CurrencyManager) form.BindingContext[dg.DataSource];

            // The bool column is bound to the list property named columnName, so that column must
            // exist in the grid's data source.
            DataGridBoolColumn boolColumn= new DataGridBoolColumn(cm.GetItemProperties()[columnName]);

            boolColumn.MappingName = columnName;
            boolColumn.HeaderText = headerText;
            boolColumn.Alignment = HorizontalAlignment.Left;
            
            
            // set width
            if (form != null && numChars >= 0)
            {
                Int32 charWidth = (Int32)(Graphics.FromHwnd(form.Handle).MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                    form.Font).Width / 26);
                boolColumn.Width = charWidth*numChars;
            }

            boolColumn.NullText=string.Empty;
            dgts.GridColumnStyles.Add(boolColumn);            
            return boolColumn;

        }


        /// <summary>
        /// Create a new  Proxy Column and settles and add it to the DataGridTableStyle dgts
        /// This is a special column needs a a IDataGridProxy object for getting the 
        /// data that is shoved to the user
        /// </summary>
        /// <param name="dgts">The DataGridTableStyle to wich this column is added</param>
        /// <param name="dg">DataGrid in wich this DataGridTableStyle is used</param>
        /// <param name="columnName">Name of the fictional column of the mapping</param>
        /// <param name="headerText">Text for the header</param>
        /// <param name="numChars">Number of chars for the width</param>
        /// <param name="dataGridProxy">Proxy that implements IDataGridProxy</param>
        /// <returns></returns>
        public static DataGridTextBoxProxyColumn CreateDataGridTextBoxProxyColumn(DataGridTableStyle dgts, DataGrid dg, string columnName,
            string headerText, Int32 numChars,IDataGridProxy dataGridProxy)
        {

            // Needs a non-null form and a bound DataSource, like the other builders.
            Form form = dg.FindForm();
            CurrencyManager cm= (CurrencyManager) form.BindingContext[dg.DataSource];

            // The proxy column gets its displayed text from dataGridProxy, not from a real data
            // column, so columnName only serves as the mapping name.
            DataGridTextBoxProxyColumn dataGridTextBoxColumn= new DataGridTextBoxProxyColumn(dataGridProxy,dg,headerText);

            dataGridTextBoxColumn.MappingName = columnName;
            dataGridTextBoxColumn.HeaderText = headerText;
            dataGridTextBoxColumn.Alignment = HorizontalAlignment.Left;
				// avoid editing
			dataGridTextBoxColumn.ReadOnly = true;
            
            // set width
            if (form != null && numChars >= 0)
            {
                Int32 charWidth = (Int32)(Graphics.FromHwnd(form.Handle).MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                    form.Font).Width / 26);
                dataGridTextBoxColumn.Width = charWidth*numChars;
            }

            dataGridTextBoxColumn.NullText=string.Empty;
            dgts.GridColumnStyles.Add(dataGridTextBoxColumn);            
            return dataGridTextBoxColumn;

        }




        #endregion


    }
}
