/*
 * Keeps a running message log in an in-memory DataTable shown in a filtered grid, and also writes
 * each entry to a log4net logger whose first appender, if it is a rolling file appender, is
 * pointed at a file under the user's application data folder. The public Log overloads drop empty
 * messages and SilentException, and do nothing once the log is stopped. Otherwise they hand the
 * entry to SendToLog for the file and to AddRow for the grid, which moves itself onto the UI
 * thread. Error entries raise a counter shown in the tab text and reopen the panel if it was
 * hidden. StopLog closes every appender and nulls the logger, and Dispose calls it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;
using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    public class FormDockedLog : DockedForm, ILogger
    {
        private static string MSG_Messages = "Mensajes";
        private static string MSG_Error = "error";
        private static string MSG_Errors = "errores";
        private static string MSG_CopyToClipboard = "Copiar al portapapeles";

        static FormDockedLog()
        {
            // A static constructor runs once, before the first instance is created or any static
            // member is used, so this call happens before any constructor reads the message
            // fields.
            Helpers.TranslateMessages<FormDockedLog>();
        }

        private readonly IExceptionHandler exceptionHandler;
        private readonly IStatusMessage statusMessage;
        private readonly IApp app;

        /// <summary>
        /// Holds every entry since the last clear. The grid binds to it, and the level filter is
        /// applied through its DefaultView.
        /// </summary>
        private DataTable dt;
        private DataColumn colImagen;
        private DataColumn colLevel;
        private DataColumn colHora;
        private DataColumn colMessage;
        private DataColumn colException;
        /// <summary>
        /// A blank 16x16 image drawn in place of an empty image cell. Only exception rows set a
        /// real image.
        /// </summary>
        private readonly Bitmap nullImage = new Bitmap(16, 16);
        /// <summary>
        /// Set to null by StopLog. Every Log overload checks it, so once the log is stopped all
        /// later calls are ignored.
        /// </summary>
        private ILog logger = LogManager.GetLogger("DinaMap");
        private string loggerPathName;
        /// <summary>
        /// Counts Error entries since the last clear. Both the Error level and exception overloads
        /// count, but warnings do not.
        /// </summary>
        private int numErrors;

        private IContainer components;
        private ToolStrip toolStrip1;
        private DataGridView dataGridView;
        private Panel panel1;
        private ToolStripButton buttonClear;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox comboBoxLevel;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton buttonViewException;
        private DataGridViewImageColumn Column3;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;

        /// <summary>
        /// Constructor del form de <see cref="ILogger"/>
        /// </summary>
        /// <param name="exceptionHandler"><see cref="IExceptionHandler"/></param>
        /// <param name="statusMessage"><see cref="IStatusMessage"/></param>
        /// <param name="app"></param>
        public FormDockedLog(IExceptionHandler exceptionHandler, IStatusMessage statusMessage, IApp app)
        {
            PersistString = "Log";
            this.exceptionHandler = exceptionHandler;
            this.statusMessage = statusMessage;
            this.app = app;

            // InitializeComponent must come first because InitializeData fills comboBoxLevel.
            // OpenLog comes after because its opening lines go through AddRow, which needs dt.
            InitializeComponent();

            InitializeData();

            OpenLog();

            Helpers.Translate(this);
            Util.Translate(dataGridView);

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(MSG_CopyToClipboard, Properties.Resources.page_copy, CopyToClipboard);
            dataGridView.ContextMenuStrip = menu;
        }

        private void InitializeData()
        {
            // dt must exist before the combo is filled below. Filling and selecting in the combo
            // raises SelectedIndexChanged, which runs UpdateDataSource against dt.
            dt = new DataTable();

            colImagen = new DataColumn("Imagen", typeof(Bitmap));
            colLevel = new DataColumn("Level", typeof(string));
            colHora = new DataColumn("Hora", typeof(DateTime));
            colMessage = new DataColumn("Mensaje", typeof(string));
            colException = new DataColumn("Error", typeof(object));

            dt.Columns.Add(colImagen);
            dt.Columns.Add(colLevel);
            dt.Columns.Add(colHora);
            dt.Columns.Add(colMessage);
            dt.Columns.Add(colException);

            // Only the three designer columns (Imagen, Hora, Mensaje) are shown. Level and Error
            // stay in the table for filtering and for the exception button.
            dataGridView.AutoGenerateColumns = false;

            if (comboBoxLevel.ComboBox != null)
            {
                List<string> items = new List<string> { "Todos" };
                items.AddRange(Enum.GetNames(typeof(LoggerLevel)));
                comboBoxLevel.ComboBox.DataSource = items;
                comboBoxLevel.ComboBox.SelectedIndex = 6;
            }
        }

        private void UpdateDataSource()
        {
            DataView dview = dt.DefaultView;
            if (comboBoxLevel.ComboBox != null)
            {
                string level = (string)comboBoxLevel.ComboBox.SelectedItem;

                string filter = (!String.IsNullOrEmpty(level) && comboBoxLevel.ComboBox.SelectedIndex != 0)
                                    ? "Level='" + level + "'"
                                    : String.Empty;

                dview.RowFilter = filter;
            }

            // Binding a DataTable makes the grid read its DefaultView, so the RowFilter set above
            // applies.
            dataGridView.DataSource = dt;

            dataGridView.ClearSelection();

            ShowLastMessage();
        }

        private void AddRow(LoggerLevel level, string msg)
        {
            // BeginInvoke queues the call on the UI thread without waiting, so callers on worker
            // threads return before the row exists.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<LoggerLevel, string>(AddRow), level, msg);
                return;
            }

            // The image cell is left as DBNull, and CellFormatting replaces it with nullImage.
            DataRow row = dt.NewRow();

            row[colLevel] = level.ToString();
            row[colHora] = DateTime.Now;
            row[colMessage] = msg;

            dt.Rows.Add(row);

            dataGridView.ClearSelection();

            // Info and Verbose entries stay out of the status bar; every other level is also
            // sent there.
            if (level != LoggerLevel.Info && level != LoggerLevel.Verbose)
            {
                statusMessage.SendMessage(msg);
            }

            if (level == LoggerLevel.Error)
            {
                ProcessAnotherError();
            }
        }

        private void AddRow(Exception exception)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<Exception>(AddRow), exception);
                return;
            }

            DataRow row = dt.NewRow();

            // The exception object is stored whole in the hidden Error column. Only rows added
            // here enable buttonViewException and can be passed to the exception handler.
            row[colImagen] = buttonViewException.Image;
            row[colLevel] = LoggerLevel.Error.ToString();
            row[colHora] = DateTime.Now;
            row[colMessage] = exception.Message;
            row[colException] = exception;

            dt.Rows.Add(row);

            dataGridView.ClearSelection();

            statusMessage.SendMessage(exception.Message);

            ProcessAnotherError();
        }

        private void ProcessAnotherError()
        {
            numErrors++;
            // With the default texts, the first error gives "Mensajes  (1 error)" and the third
            // gives "Mensajes  (3 errores)".
            TabText = String.Format("{0}  ({1} {2})", MSG_Messages, numErrors, numErrors == 1 ? MSG_Error : MSG_Errors);

            ShowLastMessage();

            // HideOnClose means closing the panel only hides it, so a new error brings it back if
            // it is still attached to a dock panel.
            if (IsHidden && DockPanel != null)
            {
                Show();
            }
        }

        private void ShowLastMessage()
        {
            // The count covers only rows that pass the current filter, so this scrolls to the last
            // visible entry.
            int row = dataGridView.Rows.Count;
            if (row > 0)
            {
                DataGridViewCell c = dataGridView.Rows[row - 1].Cells[0];
                if (!c.Displayed)
                {
                    try
                    {
                        dataGridView.FirstDisplayedCell = c;
                    }
                    catch (InvalidOperationException)
                    {
                        // Quizá esté en proceso de redimensionar el control que contiene el grid
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Writes the closing line and closes the appenders unless StopLog already ran.
            if (logger != null)
            {
                StopLog();
            }

            base.Dispose(disposing);
        }

        private void OpenLog()
        {
            // Loads the log4net settings from the application configuration file before the
            // appenders are inspected.
            XmlConfigurator.Configure();

            if (logger == null)
            {
                return;
            }

            IAppender[] list = logger.Logger.Repository.GetAppenders();
            if ((list != null) && (list.Length > 0))
            {
                // Only the first appender is retargeted, and only when it is a
                // RollingFileAppender. Otherwise the configured file is kept and loggerPathName
                // stays null.
                RollingFileAppender fileLogger = list[0] as RollingFileAppender;
                if (fileLogger != null)
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    loggerPathName = Path.Combine(folder, Application.ProductName);

                    // For example, a product named App writes to <ApplicationData>\App\App.log.
                    // ActivateOptions is needed for the new File value to take effect.
                    fileLogger.File = loggerPathName + "\\" + Application.ProductName + ".log";
                    fileLogger.ActivateOptions();
                }
            }
            // These go through Log, so they appear both in the file and in the grid.
            Log("------------------------------------------------------------");
            Log("Inicio de {0} {1} ({2})", app.Name, app.Version, app.Platform);
        }

        public void StopLog()
        {
            if (logger != null)
            {
                Log("Fin de {0}", app.Name);

                IAppender[] list = logger.Logger.Repository.GetAppenders();
                foreach (IAppender iAppender in list)
                {
                    iAppender.Close();
                }

                // Marks the log as closed. Later Log calls are ignored and Dispose does not stop
                // it a second time.
                logger = null;
            }
        }

        public string LogFolder
        {
            get { return loggerPathName; }
            // Only stores the path; it does not move the log file.
            set { loggerPathName = value; }
        }

        #region ILogger

        /// <summary>
        /// Log de informacion
        /// </summary>
        /// <param name="msg"></param>
        public void Log(string msg)
        {
            Log(LoggerLevel.Info, msg);
        }

        /// <summary>
        /// Log de informacion
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Log(string format, params object[] args)
        {
            // String.Format throws FormatException on a malformed format before anything is
            // logged.
            Log(String.Format(format, args));
        }

        /// <summary>
        /// Log de alertas
        /// </summary>
        /// <param name="level"></param>
        /// <param name="msg"></param>
        public void Log(LoggerLevel level, string msg)
        {
            // Null or empty messages are dropped without reaching the file or the grid.
            if ((logger != null) && !string.IsNullOrEmpty(msg))
            {
                SendToLog(level, msg);
                AddRow(level, msg);
            }
        }

        /// <summary>
        /// Log de alertas
        /// </summary>
        /// <param name="level"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Log(LoggerLevel level, string format, params object[] args)
        {
            Log(level, String.Format(format, args));
        }

        /// <summary>
        /// Log an exception with user's description
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="exc"></param>
        public void Log(string msg, Exception exc)
        {
            if ((logger != null) && !(exc is SilentException))
            {
                LoggerLevel level = LoggerLevel.Error;
                // The grid gets "msg: exception message" as plain text, so the view-exception
                // button stays disabled for this row, while the file receives the whole exception
                // object.
                string message = String.Format("{0}: {1}", msg, exc.Message);
                SendToLog(level, exc);
                AddRow(level, message);
            }
        }

        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="exc"></param>
        public void Log(Exception exc)
        {
            if ((logger != null) && !(exc is SilentException))
            {
                SendToLog(LoggerLevel.Error, exc);
                AddRow(exc);
            }
        }

        /// <summary>
        /// Takes object so exceptions reach log4net intact rather than as their message text.
        /// </summary>
        private void SendToLog(LoggerLevel level, object msg)
        {
            switch (level)
            {
                // Config goes to the file at Info level, not at a higher level; any level not
                // listed here is never written to the file.
                case LoggerLevel.Config:
                case LoggerLevel.Verbose:
                case LoggerLevel.Info:
                    logger.Info(msg);
                    break;

                case LoggerLevel.Debug:
                    logger.Debug(msg);
                    break;

                case LoggerLevel.Warning:
                    logger.Warn(msg);
                    break;

                case LoggerLevel.Error:
                    logger.Error(msg);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Also fires while InitializeData fills and selects the combo.
        /// </summary>
        private void comboBoxLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDataSource();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            // Resets the counter and tab text; the level filter is left as it is.
            numErrors = 0;
            dt.Rows.Clear();
            TabText = MSG_Messages;
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            DataRow row = GetSelectedRow();
            // Only rows created from an exception hold a value in the Error column.
            buttonViewException.Enabled = row != null && (row[colException] != DBNull.Value);
        }

        private void buttonViewException_Click(object sender, EventArgs e)
        {
            DataRow row = GetSelectedRow();
            // Reached only while the button is enabled, which requires a selected row with an
            // exception.
            exceptionHandler.HandleException("Error", (Exception)row[colException]);
        }

        private void CopyToClipboard(object sender, EventArgs e)
        {
            DataRow row = GetSelectedRow();
            if (row != null)
            {
                string s = row[colMessage].ToString();
                if (!String.IsNullOrEmpty(s))
                {
                    Clipboard.SetText(s);
                }
            }
        }

        private DataRow GetSelectedRow()
        {
            // MultiSelect is off, so at most one row is selected. Null is returned when none is.
            if (dataGridView.SelectedRows.Count > 0)
            {
                DataGridViewRow selectedRow = dataGridView.SelectedRows[0];
                if (selectedRow.DataBoundItem is DataRowView)
                {
                    return ((DataRowView)selectedRow.DataBoundItem).Row;
                }
            }
            return null;
        }

        private void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Column 0 is the image column.
            if (e.ColumnIndex == 0)
            {
                if ((e.Value == null) || (e.Value == DBNull.Value))
                {
                    e.Value = nullImage;
                    e.FormattingApplied = true;
                }
            }
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormDockedLog));
            toolStrip1 = new ToolStrip();
            toolStripLabel1 = new ToolStripLabel();
            comboBoxLevel = new ToolStripComboBox();
            toolStripSeparator2 = new ToolStripSeparator();
            buttonClear = new ToolStripButton();
            buttonViewException = new ToolStripButton();
            dataGridView = new DataGridView();
            Column3 = new DataGridViewImageColumn();
            Column1 = new DataGridViewTextBoxColumn();
            Column2 = new DataGridViewTextBoxColumn();
            panel1 = new Panel();
            toolStrip1.SuspendLayout();
            ((ISupportInitialize)dataGridView).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripLabel1, comboBoxLevel, toolStripSeparator2, buttonClear, buttonViewException });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(445, 25);
            toolStrip1.TabIndex = 0;
            toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new Size(35, 22);
            toolStripLabel1.Text = "Filtro:";
            // 
            // comboBoxLevel
            // 
            comboBoxLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLevel.Name = "comboBoxLevel";
            comboBoxLevel.Size = new Size(121, 25);
            comboBoxLevel.SelectedIndexChanged += new EventHandler(comboBoxLevel_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 25);
            // 
            // buttonClear
            // 
            buttonClear.DisplayStyle = ToolStripItemDisplayStyle.Image;
            buttonClear.Image = Properties.Resources._095;
            buttonClear.ImageTransparentColor = Color.Magenta;
            buttonClear.Margin = new Padding(2, 1, 0, 2);
            buttonClear.Name = "buttonClear";
            buttonClear.Padding = new Padding(2, 0, 0, 0);
            buttonClear.Size = new Size(23, 22);
            buttonClear.Text = "toolStripButton1";
            buttonClear.ToolTipText = "Borra los mensajes";
            buttonClear.Click += new EventHandler(buttonClear_Click);
            // 
            // buttonViewException
            // 
            buttonViewException.DisplayStyle = ToolStripItemDisplayStyle.Image;
            buttonViewException.Enabled = false;
            buttonViewException.Image = Properties.Resources.exclamation;
            buttonViewException.ImageTransparentColor = Color.Magenta;
            buttonViewException.Margin = new Padding(2, 1, 0, 2);
            buttonViewException.Name = "buttonViewException";
            buttonViewException.Padding = new Padding(2, 0, 0, 0);
            buttonViewException.Size = new Size(23, 22);
            buttonViewException.Text = "Ver Error";
            buttonViewException.ToolTipText = "Ver detalles del error";
            buttonViewException.Click += new EventHandler(buttonViewException_Click);
            // 
            // dataGridView
            // 
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.BackgroundColor = SystemColors.Control;
            dataGridView.BorderStyle = BorderStyle.None;
            dataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridView.Columns.AddRange(new DataGridViewColumn[] { Column3, Column1, Column2 });
            dataGridView.Dock = DockStyle.Fill;
            dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView.Location = new Point(0, 0);
            dataGridView.MultiSelect = false;
            dataGridView.Name = "dataGridView";
            dataGridView.ReadOnly = true;
            dataGridView.RowHeadersVisible = false;
            dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.Size = new Size(445, 253);
            dataGridView.TabIndex = 1;
            dataGridView.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView_CellFormatting);
            dataGridView.SelectionChanged += new EventHandler(dataGridView_SelectionChanged);
            // 
            // Column3
            // 
            Column3.DataPropertyName = "Imagen";
            Column3.HeaderText = "";
            Column3.Name = "Column3";
            Column3.ReadOnly = true;
            Column3.Width = 20;
            // 
            // Column1
            // 
            Column1.DataPropertyName = "Hora";
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle1.Format = "G";
            dataGridViewCellStyle1.NullValue = null;
            Column1.DefaultCellStyle = dataGridViewCellStyle1;
            Column1.HeaderText = "Hora";
            Column1.Name = "Column1";
            Column1.ReadOnly = true;
            Column1.Width = 110;
            // 
            // Column2
            // 
            Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Column2.DataPropertyName = "Mensaje";
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            Column2.DefaultCellStyle = dataGridViewCellStyle2;
            Column2.HeaderText = "Mensaje";
            Column2.Name = "Column2";
            Column2.ReadOnly = true;
            // 
            // panel1
            // 
            panel1.Controls.Add(dataGridView);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 25);
            panel1.Name = "panel1";
            panel1.Size = new Size(445, 253);
            panel1.TabIndex = 2;
            // 
            // FormDockedLog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(445, 278);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            HideOnClose = true;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "FormDockedLog";
            ShowHint = DockState.DockBottom;
            TabText = "Mensajes";
            Text = "Mensajes";
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ((ISupportInitialize)dataGridView).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
