/*
 * Supplies the Windows Forms pieces for editing data configuration: a holder for a DataSet of
 * distributed tables, event arguments that carry a DataConfiguration, a property-grid control with
 * a spatial reference label, a read-only layer list dialog, and a modal editor for the distributed
 * tables. A property grid calls DistribuidasTypeEditor.EditValue, which opens FormDistribuidas on
 * a DistributedDataSet. The form edits a deep copy of the tables. On accept it writes a further
 * copy back into the caller's object, and the editor returns the working copy as the new value. On
 * cancel both the caller's object and the returned value stay as they were.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Bratetia.Globalization;

namespace Bratetia.Data
{
    #region DistributedDataSet

    /// <summary>
    /// Holds one DataSet that callers can replace through TablasDistribuidas. The field starts as
    /// an empty DataSet, but if null is assigned through the setter, CopyDataSet, CloneDataSet and
    /// ToString then throw NullReferenceException.
    /// </summary>
    public class DistributedDataSet
    {
        /// <summary>
        /// Starts as an empty DataSet rather than null, so a new instance can be copied, cloned and
        /// shown at once.
        /// </summary>
        private DataSet _distribuidas = new DataSet();

        public DistributedDataSet()
        {
        }

        //
        /// <summary>
        ///     Devuelve una copia del DataSet con las capas distribuidas.
        /// </summary>
        /// <remarks>
        ///     El DataSet resultante es el mismo que invocando a la funcion Copy().
        /// </remarks>
        internal DataSet CopyDataSet()
        {
            // DataSet.Copy duplicates both schema and rows, so changes to the result never reach
            // this instance; FormDistribuidas depends on this to edit in isolation.
            return _distribuidas.Copy();
        }
        //
        /// <summary>
        ///     Devuelve una copia vacia del DataSet con las capas distribuidas.
        /// </summary>
        /// <remarks>
        ///     El DataSet resultante es el mismo que invocando a la funcion Clone().
        /// </remarks>
        internal DataSet CloneDataSet()
        {
            // DataSet.Clone duplicates tables, columns and constraints but no rows.
            return _distribuidas.Clone();
        }
        //
        //
        /// <summary>
        ///     Propiedad que devuelve el dataset con las capas distribuidas.
        /// </summary>
        public DataSet TablasDistribuidas
        {
            get { return _distribuidas; }
            set { _distribuidas = value; }
        }

        /// <summary>
        /// Text depends only on whether any table exists: one or more tables give a fixed table
        /// text, and zero tables give an empty string, so an unconfigured value shows as blank.
        /// </summary>
        public override string ToString()
        {
            if (TablasDistribuidas.Tables.Count > 0)
                return Internal.StringTable.di(23525);
            else return "";
        }
    }

    #endregion

    #region DataConfigurationChangedEventArgs

    /// <summary>
    /// Carries the DataConfiguration that changed; the constructor is internal, so only this
    /// assembly can raise it.
    /// </summary>
    public class DataConfigurationChangedEventArgs : EventArgs
    {
        private DataConfiguration _data;

        internal DataConfigurationChangedEventArgs(DataConfiguration data)
        {
            _data = data;
        }

        public DataConfiguration DataCfg
        {
            get { return _data; }
        }
    }

    #endregion

    #region DataConfigurator

    /// <summary>
    /// A user control laid out top to bottom: a header label, a property grid that fills the space,
    /// and a bottom label that is visible only when a spatial reference name is available.
    /// </summary>
    public class DataConfigurator : System.Windows.Forms.UserControl
    {
        private Label _labelCabecera;
        private Label _labelSrid;
        private PropertyGrid _propertyGrid1;

        /// <summary> 
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public DataConfigurator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting a value swaps the grid's edited object and refreshes the SRID label in the same
        /// step; the getter returns whatever the grid currently holds, which may be null.
        /// </summary>
        public object Data
        {
            get
            {
                return _propertyGrid1.SelectedObject;
            }
            set
            {
                _propertyGrid1.SelectedObject = value;
                ReevaluateSrid();
            }
        }

        /// <summary>
        /// Public so callers can refresh the label after the global SRID changes without
        /// reassigning Data.
        /// </summary>
        public void ReevaluateSrid()
        {
            string sridName = GetCurrentCompatibleSridName();

            // An empty name hides the label and clears its text instead of showing an empty format
            // result.
            if (string.IsNullOrEmpty(sridName))
            {
                _labelSrid.Text = string.Empty;
                _labelSrid.Visible = false;
                return;
            }
            _labelSrid.Text = string.Format(Internal.StringTable.di(23562), sridName);
            _labelSrid.Visible = true;
        }


        /// <summary>
        /// Reads the static SRID.SRIDpeninsula code, where 0 means none and yields an empty string.
        /// Any other code is cast to the Srid enum and its name is lowercased, a fixed fragment is
        /// removed, and the rest is uppercased. A code with no named enum member turns into its
        /// digits.
        /// </summary>
        private string GetCurrentCompatibleSridName()
        {
            int sridCode = Bratetia.Geometry.SRID.SRIDpeninsula;
            if (sridCode == 0)
            {
                return string.Empty;
            }

            Bratetia.Geometry.SRID.Srid srid = (Bratetia.Geometry.SRID.Srid)sridCode;
            // Lowercasing happens before Replace, so the fragment is matched against the lowercase
            // form of the enum name; the final ToUpper sets the displayed case.
            return srid.ToString().ToLower().Replace(Internal.StringTable.di(23677), "").ToUpper();
        }



        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes
        /// <summary> 
        /// Método necesario para la compatibilidad con el Diseñador.
        /// No se puede modificar el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this._labelCabecera = new System.Windows.Forms.Label();
            this._labelSrid = new System.Windows.Forms.Label();
            this._propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // _labelCabecera
            // 
            this._labelCabecera.BackColor = System.Drawing.SystemColors.Info;
            this._labelCabecera.Dock = System.Windows.Forms.DockStyle.Top;
            this._labelCabecera.Location = new System.Drawing.Point(0, 0);
            this._labelCabecera.Name = Internal.StringTable.di(23694);
            this._labelCabecera.Size = new System.Drawing.Size(368, 20);
            this._labelCabecera.TabIndex = 1;
            this._labelCabecera.Text = Internal.StringTable.di(23707);
            this._labelCabecera.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _labelSrid
            // 
            this._labelSrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._labelSrid.Location = new System.Drawing.Point(0, 373);
            this._labelSrid.Name = Internal.StringTable.di(23752);
            this._labelSrid.Size = new System.Drawing.Size(368, 23);
            this._labelSrid.TabIndex = 3;
            this._labelSrid.Text = Internal.StringTable.di(23775);
            this._labelSrid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _propertyGrid1
            // 
            this._propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._propertyGrid1.HelpBackColor = System.Drawing.SystemColors.Info;
            this._propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._propertyGrid1.Location = new System.Drawing.Point(0, 20);
            this._propertyGrid1.Name = Internal.StringTable.di(23844);
            this._propertyGrid1.Size = new System.Drawing.Size(368, 353);
            this._propertyGrid1.TabIndex = 4;
            this._propertyGrid1.ToolbarVisible = false;
            // 
            // DataConfigurator
            // 
            this.Controls.Add(this._propertyGrid1);
            this.Controls.Add(this._labelSrid);
            this.Controls.Add(this._labelCabecera);
            this.Name = Internal.StringTable.di(23901);
            this.Size = new System.Drawing.Size(368, 396);
            this.ResumeLayout(false);

        }
        #endregion
    }

    #endregion

    #region RelatedLayersDataConfigurator

    /// <summary>
    /// Dialog that shows each row of dtLayer as three display columns and puts an optional SRID
    /// description in the header text.
    /// </summary>
    public class FormCapas : System.Windows.Forms.Form
    {
        private Bratetia.SimpleControls.Button _buttonAceptar;
        private DataTable _layerInfo = null;
        private Label _labelCabecera;
        private Panel _panel1;
        private DataGrid _dgrData;

        /// <summary> 
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormCapas(DataTable dtLayer, string sridDescription)
        {
            InitializeComponent();
            Translator.T(this);

            // Builds its own table instead of binding dtLayer directly, so the grid shows only the
            // chosen columns and a readable type label.
            _layerInfo = new DataTable(Internal.StringTable.di(24201));

            DataColumn col = new DataColumn();
            col.DataType = System.Type.GetType(Internal.StringTable.di(5321));
            col.ColumnName = Internal.StringTable.di(24222);
            _layerInfo.Columns.Add(col);
            col = new DataColumn();
            col.DataType = System.Type.GetType(Internal.StringTable.di(5321));
            col.ColumnName = Internal.StringTable.di(24235);
            _layerInfo.Columns.Add(col);
            col = new DataColumn();
            col.DataType = System.Type.GetType(Internal.StringTable.di(5935));
            col.ColumnName = Internal.StringTable.di(24244);
            _layerInfo.Columns.Add(col);

            int iMaxLenAnchoCols = 14;

            foreach (DataRow d in dtLayer.Rows)
            {
                DataRow dr = _layerInfo.NewRow();

                dr[Internal.StringTable.di(24222)] = d[Internal.StringTable.di(11575)];
                if (dr[Internal.StringTable.di(24222)].ToString().Length > iMaxLenAnchoCols)
                {
                    iMaxLenAnchoCols = dr[Internal.StringTable.di(24222)].ToString().Length;
                }

                dr[Internal.StringTable.di(24244)] = d[Internal.StringTable.di(715)];
                // The type column's text is parsed as a byte. For example "2" picks the third
                // label and "7" falls to the default. A DBNull or empty value, non-numeric text,
                // or a number above 255 makes byte.Parse throw, so the form is not created.
                switch (byte.Parse(d[Internal.StringTable.di(11550)].ToString()))
                {
                    case (0):
                        dr[Internal.StringTable.di(24235)] = Internal.StringTable.di(24271);
                        break;
                    case (1):
                        dr[Internal.StringTable.di(24235)] = Internal.StringTable.di(24296);
                        break;
                    case (2):
                        dr[Internal.StringTable.di(24235)] = Internal.StringTable.di(24311);
                        break;
                    case (3):
                        dr[Internal.StringTable.di(24235)] = Internal.StringTable.di(24324);
                        break;
                    default:
                        dr[Internal.StringTable.di(24235)] = Internal.StringTable.di(24333);
                        break;
                }
                // Each source row adds exactly one display row; an empty dtLayer leaves an empty
                // grid.
                _layerInfo.Rows.Add(dr);
            }

            // A null or empty sridDescription adds nothing to the header; otherwise the
            // description is uppercased and formatted before it is inserted.
            string extraSridDesc = (string.IsNullOrEmpty(sridDescription)) ? string.Empty : string.Format(Internal.StringTable.di(24358), sridDescription.ToUpper());
            _labelCabecera.Text = string.Format(Internal.StringTable.di(24431), extraSridDesc);
            _dgrData.DataSource = _layerInfo;
            // Column widths are set only after the data source is bound, so they can be measured
            // against the rows just added.
            Utils.SizeDataGridColumnsToContent(_dgrData, -1);
        }

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms
        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar  
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCapas));
            this._buttonAceptar = new Bratetia.SimpleControls.Button();
            this._labelCabecera = new System.Windows.Forms.Label();
            this._panel1 = new System.Windows.Forms.Panel();
            this._dgrData = new System.Windows.Forms.DataGrid();
            this._panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dgrData)).BeginInit();
            this.SuspendLayout();
            // 
            // _buttonAceptar
            // 
            this._buttonAceptar.BackColor = System.Drawing.SystemColors.Control;
            this._buttonAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._buttonAceptar.Dock = System.Windows.Forms.DockStyle.Left;
            this._buttonAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._buttonAceptar.ForeColor = System.Drawing.Color.Blue;
            this._buttonAceptar.Image = ((System.Drawing.Image)(resources.GetObject(Internal.StringTable.di(23934))));
            this._buttonAceptar.Location = new System.Drawing.Point(0, 0);
            this._buttonAceptar.Name = Internal.StringTable.di(23967);
            this._buttonAceptar.Size = new System.Drawing.Size(104, 32);
            this._buttonAceptar.TabIndex = 0;
            this._buttonAceptar.Text = Internal.StringTable.di(23988);
            this._buttonAceptar.UseVisualStyleBackColor = false;
            // 
            // _labelCabecera
            // 
            this._labelCabecera.BackColor = System.Drawing.SystemColors.Info;
            this._labelCabecera.Dock = System.Windows.Forms.DockStyle.Top;
            this._labelCabecera.Location = new System.Drawing.Point(0, 0);
            this._labelCabecera.Name = Internal.StringTable.di(24003);
            this._labelCabecera.Size = new System.Drawing.Size(472, 20);
            this._labelCabecera.TabIndex = 2;
            this._labelCabecera.Text = Internal.StringTable.di(24022);
            this._labelCabecera.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._buttonAceptar);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 326);
            this._panel1.Name = Internal.StringTable.di(24119);
            this._panel1.Size = new System.Drawing.Size(472, 32);
            this._panel1.TabIndex = 3;
            // 
            // _dgrData
            // 
            this._dgrData.AlternatingBackColor = System.Drawing.SystemColors.Info;
            this._dgrData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._dgrData.DataMember = "";
            this._dgrData.Dock = System.Windows.Forms.DockStyle.Fill;
            this._dgrData.FlatMode = true;
            this._dgrData.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this._dgrData.Location = new System.Drawing.Point(0, 20);
            this._dgrData.Name = Internal.StringTable.di(24132);
            this._dgrData.Size = new System.Drawing.Size(472, 306);
            this._dgrData.TabIndex = 4;
            // 
            // FormCapas
            // 
            this.AcceptButton = this._buttonAceptar;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(472, 358);
            this.Controls.Add(this._dgrData);
            this.Controls.Add(this._panel1);
            this.Controls.Add(this._labelCabecera);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = Internal.StringTable.di(24151);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Internal.StringTable.di(24170);
            this.TopMost = true;
            this._panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._dgrData)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }

    #endregion

    #region DistributedDataConfigurator

    /// <summary>
    /// Two-tab dialog that edits distributed tables. The selection tab loads or clears the list,
    /// and the query tab shows the grid and accepts. All edits go to _dataCopia until accept.
    /// </summary>
    public class FormDistribuidas : System.Windows.Forms.Form
    {
        /// <summary>
        /// Replaced in the constructor by the caller's object; the accept handler writes results
        /// back through it.
        /// </summary>
        DistributedDataSet _distribuidas = new DistributedDataSet();
        /// <summary>
        /// Working set bound to the grid; GetWorkingDataSet returns this same instance.
        /// </summary>
        DistributedDataSet _dataCopia = new DistributedDataSet();

        /// <summary> 
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private Bratetia.SimpleControls.Button _buttonCancelar;
        private TabControl _tabControl;
        private TabPage _tabPageSelec;
        private CheckBox _checkBoxFuentesDatosExternos;
        private Bratetia.SimpleControls.Button _botonCargar;
        private TabPage _tabPageConsulta;
        private Bratetia.SimpleControls.Button _botonAceptar;
        private Label _labelAviso;
        private Bratetia.SimpleControls.Button _buttonInsertar;
        private DataGrid _dataGridDistribuidas;

        public FormDistribuidas(DistributedDataSet distribuidas)
        {
            InitializeComponent();

            _distribuidas = distribuidas;
            // Deep copy, so that cancelling leaves the caller's tables untouched.
            _dataCopia.TablasDistribuidas = distribuidas.CopyDataSet();
        }

        //
        /// <summary>
        ///     Devuelve el conjunto de tablas distribuidas seleccionado.
        /// </summary>
        internal DistributedDataSet GetWorkingDataSet()
        {
            return _dataCopia;
        }
        //
        //
        /// <summary>
        ///     Evento producido al cargar el formulario.
        /// </summary>
        private void FormDistribuidas_Load(object o, EventArgs e)
        {
            // Sizes the notice label to span the tab control and starts it blank.
            _labelAviso.Text = "";
            _labelAviso.AutoSize = false;
            _labelAviso.Top = _tabControl.Top;
            _labelAviso.Left = _tabControl.Left;
            _labelAviso.Width = _tabControl.Width;
            this.clearGridDataSet();
            // Binds the grid only when the working copy already holds at least one table;
            // otherwise it stays unbound.
            if (_dataCopia != null)
            {
                if (_dataCopia.TablasDistribuidas != null)
                {
                    if(_dataCopia.TablasDistribuidas.Tables.Count>0)
                        setGridColumns();
                }
            }
        }
        //
        /// <summary>
        ///		Borra los datos de la tabla.
        /// </summary>
        private void clearGridDataSet()
        {
            _dataGridDistribuidas.DataSource = null;
        }
        /// <summary>
        ///		Muestra las capas distribuidas en la tabla.
        /// </summary>
        private void setGridColumns()
        {
            _dataGridDistribuidas.DataSource = _dataCopia.TablasDistribuidas;
            _dataGridDistribuidas.Refresh();
        }
        //
        /// <summary>
        ///     Evento producido al clicquear sobre el boton cargar lista.
        /// </summary>
        private void buttonCargar_Click(object o, EventArgs e)
        {
            // With the checkbox unchecked, a Yes/No prompt decides: Yes replaces the working
            // tables with the result of DistributedLayers.ClearTables, and No returns without
            // changing the tab.
            if (!_checkBoxFuentesDatosExternos.Checked)
            {
                if (MessageBox.Show(Internal.StringTable.di(24534), Internal.StringTable.di(23525), MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                    == DialogResult.Yes)
                {
                    _dataCopia.TablasDistribuidas = DataConfiguration.DistributedLayers.ClearTables(_dataCopia.TablasDistribuidas);
                }
                else
                {
                    return;
                }
            }
            else if (_dataCopia == null)
            {
                DialogResult d = MessageBox.Show(Internal.StringTable.di(24659), Internal.StringTable.di(24716)
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Rebinds the grid to the current working set and moves to the query tab.
            setGridColumns();
            _tabControl.SelectedIndex = _tabControl.TabPages.IndexOf(_tabPageConsulta);
        }
        //
        /// <summary>
        ///     Vuelve a la ficha de selección de capas.
        /// </summary>
        private void _buttonInsertar_Click(object o, EventArgs e)
        {
            _tabControl.SelectedIndex = _tabControl.TabPages.IndexOf(_tabPageSelec);
        }
        //
        /// <summary>
        //      Evento lanzado al hacerse efectivo la selección de las capas distribuidas.
        /// </summary>
        private void _buttonAceptar_Click(object sender, EventArgs e)
        {
            // Writes a fresh copy into the caller's object, so later edits to _dataCopia do not
            // alias it. The button's DialogResult.OK then ends ShowDialog with OK.
            _distribuidas.TablasDistribuidas = _dataCopia.CopyDataSet();
        }

        /// <summary>
        /// The button's DialogResult.Cancel closes the dialog; nothing is written back.
        /// </summary>
        private void _buttonCancelar_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms
        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar  
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDistribuidas));
            this._buttonCancelar = new Bratetia.SimpleControls.Button();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._tabPageSelec = new System.Windows.Forms.TabPage();
            this._checkBoxFuentesDatosExternos = new System.Windows.Forms.CheckBox();
            this._botonCargar = new Bratetia.SimpleControls.Button();
            this._tabPageConsulta = new System.Windows.Forms.TabPage();
            this._buttonInsertar = new Bratetia.SimpleControls.Button();
            this._botonAceptar = new Bratetia.SimpleControls.Button();
            this._labelAviso = new System.Windows.Forms.Label();
            this._dataGridDistribuidas = new System.Windows.Forms.DataGrid();
            this._tabControl.SuspendLayout();
            this._tabPageSelec.SuspendLayout();
            this._tabPageConsulta.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridDistribuidas)).BeginInit();
            this.SuspendLayout();
            // 
            // _buttonCancelar
            // 
            this._buttonCancelar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._buttonCancelar.BackColor = System.Drawing.SystemColors.Control;
            this._buttonCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancelar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._buttonCancelar.ForeColor = System.Drawing.Color.Blue;
            this._buttonCancelar.Image = ((System.Drawing.Image)(resources.GetObject(Internal.StringTable.di(24753))));
            this._buttonCancelar.Location = new System.Drawing.Point(367, 261);
            this._buttonCancelar.Name = Internal.StringTable.di(24784);
            this._buttonCancelar.Size = new System.Drawing.Size(104, 28);
            this._buttonCancelar.TabIndex = 8;
            this._buttonCancelar.Text = Internal.StringTable.di(24803);
            this._buttonCancelar.UseVisualStyleBackColor = false;
            this._buttonCancelar.Click += new System.EventHandler(this._buttonCancelar_Click);
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._tabPageSelec);
            this._tabControl.Controls.Add(this._tabPageConsulta);
            this._tabControl.Location = new System.Drawing.Point(-4, 2);
            this._tabControl.Name = Internal.StringTable.di(24820);
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(475, 253);
            this._tabControl.TabIndex = 10;
            // 
            // _tabPageSelec
            // 
            this._tabPageSelec.Controls.Add(this._checkBoxFuentesDatosExternos);
            this._tabPageSelec.Controls.Add(this._botonCargar);
            this._tabPageSelec.Location = new System.Drawing.Point(4, 22);
            this._tabPageSelec.Name = Internal.StringTable.di(24859);
            this._tabPageSelec.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageSelec.Size = new System.Drawing.Size(467, 227);
            this._tabPageSelec.TabIndex = 0;
            this._tabPageSelec.Text = Internal.StringTable.di(24882);
            this._tabPageSelec.UseVisualStyleBackColor = true;
            // 
            // _checkBoxFuentesDatosExternos
            // 
            this._checkBoxFuentesDatosExternos.AutoSize = true;
            this._checkBoxFuentesDatosExternos.Location = new System.Drawing.Point(19, 33);
            this._checkBoxFuentesDatosExternos.Name = Internal.StringTable.di(24899);
            this._checkBoxFuentesDatosExternos.Size = new System.Drawing.Size(151, 17);
            this._checkBoxFuentesDatosExternos.TabIndex = 8;
            this._checkBoxFuentesDatosExternos.Text = Internal.StringTable.di(24930);
            this._checkBoxFuentesDatosExternos.UseVisualStyleBackColor = true;
            // 
            // _botonCargar
            // 
            this._botonCargar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._botonCargar.BackColor = System.Drawing.SystemColors.Control;
            this._botonCargar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._botonCargar.ForeColor = System.Drawing.Color.Blue;
            this._botonCargar.Location = new System.Drawing.Point(352, 195);
            this._botonCargar.Name = Internal.StringTable.di(24983);
            this._botonCargar.Size = new System.Drawing.Size(109, 26);
            this._botonCargar.TabIndex = 11;
            this._botonCargar.Text = Internal.StringTable.di(25008);
            this._botonCargar.UseVisualStyleBackColor = false;
            this._botonCargar.Click += new System.EventHandler(this.buttonCargar_Click);
            // 
            // _tabPageConsulta
            // 
            this._tabPageConsulta.Controls.Add(this._dataGridDistribuidas);
            this._tabPageConsulta.Controls.Add(this._buttonInsertar);
            this._tabPageConsulta.Controls.Add(this._botonAceptar);
            this._tabPageConsulta.Location = new System.Drawing.Point(4, 22);
            this._tabPageConsulta.Name = Internal.StringTable.di(25025);
            this._tabPageConsulta.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageConsulta.Size = new System.Drawing.Size(467, 227);
            this._tabPageConsulta.TabIndex = 1;
            this._tabPageConsulta.Text = Internal.StringTable.di(25054);
            this._tabPageConsulta.UseVisualStyleBackColor = true;
            // 
            // _buttonInsertar
            // 
            this._buttonInsertar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._buttonInsertar.BackColor = System.Drawing.SystemColors.Control;
            this._buttonInsertar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._buttonInsertar.ForeColor = System.Drawing.Color.Blue;
            this._buttonInsertar.Location = new System.Drawing.Point(220, 195);
            this._buttonInsertar.Name = Internal.StringTable.di(25071);
            this._buttonInsertar.Size = new System.Drawing.Size(109, 26);
            this._buttonInsertar.TabIndex = 13;
            this._buttonInsertar.Text = Internal.StringTable.di(25094);
            this._buttonInsertar.UseVisualStyleBackColor = false;
            this._buttonInsertar.Click += new System.EventHandler(this._buttonInsertar_Click);
            // 
            // _botonAceptar
            // 
            this._botonAceptar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._botonAceptar.BackColor = System.Drawing.SystemColors.Control;
            this._botonAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._botonAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._botonAceptar.ForeColor = System.Drawing.Color.Blue;
            this._botonAceptar.Location = new System.Drawing.Point(352, 195);
            this._botonAceptar.Name = Internal.StringTable.di(25105);
            this._botonAceptar.Size = new System.Drawing.Size(109, 26);
            this._botonAceptar.TabIndex = 12;
            this._botonAceptar.Text = Internal.StringTable.di(25130);
            this._botonAceptar.UseVisualStyleBackColor = false;
            this._botonAceptar.Click += new System.EventHandler(this._buttonAceptar_Click);
            // 
            // _labelAviso
            // 
            this._labelAviso.Location = new System.Drawing.Point(23, 266);
            this._labelAviso.Name = Internal.StringTable.di(25167);
            this._labelAviso.Size = new System.Drawing.Size(100, 23);
            this._labelAviso.TabIndex = 9;
            this._labelAviso.Text = Internal.StringTable.di(25167);
            // 
            // _dataGridDistribuidas
            // 
            this._dataGridDistribuidas.DataMember = "";
            this._dataGridDistribuidas.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this._dataGridDistribuidas.Location = new System.Drawing.Point(6, 6);
            this._dataGridDistribuidas.Name = Internal.StringTable.di(25190);
            this._dataGridDistribuidas.Size = new System.Drawing.Size(455, 183);
            this._dataGridDistribuidas.TabIndex = 15;
            // 
            // FormDistribuidas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 301);
            this.Controls.Add(this._labelAviso);
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this._buttonCancelar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = Internal.StringTable.di(25223);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Internal.StringTable.di(25256);
            this.Load += new System.EventHandler(this.FormDistribuidas_Load);
            this._tabControl.ResumeLayout(false);
            this._tabPageSelec.ResumeLayout(false);
            this._tabPageSelec.PerformLayout();
            this._tabPageConsulta.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._dataGridDistribuidas)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion


    }

    #endregion


    #region DistribuidasTypeEditor

    /// <summary>
    /// Modal property-grid editor for DistributedDataSet values that is backed by FormDistribuidas.
    /// </summary>
    public class DistribuidasTypeEditor : System.Drawing.Design.UITypeEditor
    {
        public DistribuidasTypeEditor()
        {
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService es = (IWindowsFormsEditorService)provider.GetService
                (typeof(IWindowsFormsEditorService));

            object dataValue = value;
            // A null value is replaced with a new empty set so the form has tables to work on; the
            // original null is still what gets returned on cancel.
            if (dataValue == null)
                dataValue = new DistributedDataSet();
            // A value of any other type makes this cast throw InvalidCastException.
            FormDistribuidas p = new FormDistribuidas((DistributedDataSet)dataValue);

            // OK returns the working copy, which is a different object from the incoming value;
            // any other result returns the original value unchanged.
            if (p.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                return p.GetWorkingDataSet();
            return value;
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the property grid show an ellipsis button that calls EditValue.
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }
    }

    #endregion
}
