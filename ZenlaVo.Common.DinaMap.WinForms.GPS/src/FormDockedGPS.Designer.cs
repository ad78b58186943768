namespace ZenlaVo.Common.DinaMap.WinForms.GPS
{
    partial class FormDockedGPS
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedGPS));
            this.labelStatus = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonUpdate = new System.Windows.Forms.ToolStripButton();
            this.buttonInformation = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.comboBoxPrecision = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonShow = new System.Windows.Forms.ToolStripButton();
            this.buttonCenter = new System.Windows.Forms.ToolStripButton();
            this.buttonSendPoints = new System.Windows.Forms.ToolStripButton();
            this.buttonSendPoint = new System.Windows.Forms.ToolStripButton();
            this.buttonGPX = new System.Windows.Forms.ToolStripButton();
            this.timerCenter = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelStatus.Location = new System.Drawing.Point(0, 25);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.labelStatus.Size = new System.Drawing.Size(741, 104);
            this.labelStatus.TabIndex = 7;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonConnect,
            this.buttonInformation,
            this.toolStripSeparator2,
            this.toolStripLabel1,
            this.comboBoxPrecision,
            this.toolStripSeparator1,
            this.buttonShow,
            this.buttonCenter,
            this.buttonSendPoints,
            this.buttonSendPoint,
            this.buttonGPX,
            this.toolStripButtonUpdate});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(741, 25);
            this.toolStrip1.TabIndex = 8;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonConnect
            // 
            this.buttonConnect.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.player_play;
            this.buttonConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonConnect.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(71, 22);
            this.buttonConnect.Text = "Conectar";
            this.buttonConnect.ToolTipText = "Conecta con el dispositivo GPS";
            // 
            // toolStripButtonUpdate
            // 
            this.toolStripButtonUpdate.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonUpdate.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.reload;
            this.toolStripButtonUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUpdate.Name = "toolStripButtonUpdate";
            this.toolStripButtonUpdate.Size = new System.Drawing.Size(81, 20);
            this.toolStripButtonUpdate.Text = "Buscar GPS";
            this.toolStripButtonUpdate.ToolTipText = "Realiza una nueva búsqueda de los dispositivos GPS";
            this.toolStripButtonUpdate.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // buttonInformation
            // 
            this.buttonInformation.Enabled = false;
            this.buttonInformation.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.Properties;
            this.buttonInformation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonInformation.Name = "buttonInformation";
            this.buttonInformation.Size = new System.Drawing.Size(84, 22);
            this.buttonInformation.Text = "Información";
            this.buttonInformation.ToolTipText = "Muestra información acerca del dispositivo GPS conectado";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(49, 22);
            this.toolStripLabel1.Text = "Precisión";
            // 
            // comboBoxPrecision
            // 
            this.comboBoxPrecision.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPrecision.Enabled = false;
            this.comboBoxPrecision.Name = "comboBoxPrecision";
            this.comboBoxPrecision.Size = new System.Drawing.Size(80, 25);
            this.comboBoxPrecision.ToolTipText = "Máxima precisión requerida";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonShow
            // 
            this.buttonShow.CheckOnClick = true;
            this.buttonShow.Enabled = false;
            this.buttonShow.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.target;
            this.buttonShow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonShow.Name = "buttonShow";
            this.buttonShow.Size = new System.Drawing.Size(64, 22);
            this.buttonShow.Text = "Mostrar";
            this.buttonShow.ToolTipText = "Muestra la posición del GPS";
            // 
            // buttonCenter
            // 
            this.buttonCenter.CheckOnClick = true;
            this.buttonCenter.Enabled = false;
            this.buttonCenter.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.ZoomSelection;
            this.buttonCenter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonCenter.Name = "buttonCenter";
            this.buttonCenter.Size = new System.Drawing.Size(64, 22);
            this.buttonCenter.Text = "Centrar";
            this.buttonCenter.ToolTipText = "Centra en la vista activa la última posición recibida del GPS";
            this.buttonCenter.Click += new System.EventHandler(this.buttonCenter_Click);
            // 
            // buttonSendPoints
            // 
            this.buttonSendPoints.CheckOnClick = true;
            this.buttonSendPoints.Enabled = false;
            this.buttonSendPoints.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.arrow_turn_right;
            this.buttonSendPoints.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSendPoints.Name = "buttonSendPoints";
            this.buttonSendPoints.Size = new System.Drawing.Size(73, 22);
            this.buttonSendPoints.Text = "Digitalizar";
            this.buttonSendPoints.ToolTipText = "Digitaliza los puntos que se van recibiendo del GPS";
            this.buttonSendPoints.CheckStateChanged += new System.EventHandler(this.buttonSendPoints_CheckStateChanged);
            this.buttonSendPoints.Click += new System.EventHandler(this.buttonSendPoints_Click);
            // 
            // buttonSendPoint
            // 
            this.buttonSendPoint.Enabled = false;
            this.buttonSendPoint.Image = global::ZenlaVo.Common.DinaMap.WinForms.GPS.Properties.Resources.arrow_turn_right;
            this.buttonSendPoint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSendPoint.Name = "buttonSendPoint";
            this.buttonSendPoint.Size = new System.Drawing.Size(119, 22);
            this.buttonSendPoint.Text = "Enviar último punto";
            this.buttonSendPoint.ToolTipText = "Envia la última posición recibida al digitalizador";
            // 
            // buttonGPX
            // 
            this.buttonGPX.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.buttonGPX.Image = ((System.Drawing.Image)(resources.GetObject("buttonGPX.Image")));
            this.buttonGPX.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonGPX.Name = "buttonGPX";
            this.buttonGPX.Size = new System.Drawing.Size(64, 22);
            this.buttonGPX.Text = "Añadir GPX";
            this.buttonGPX.Click += new System.EventHandler(this.buttonGPX_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.CheckFileExists = true;
            this.openFileDialog.Multiselect = false;
            this.openFileDialog.Filter = "(*.gpx)|*.gpx";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
            // 
            // FormDockedGPS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(741, 129);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormDockedGPS";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;
            this.TabText = "Consola GPS";
            this.Text = "Consola GPS";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton buttonConnect;
        private System.Windows.Forms.ToolStripButton buttonCenter;
        private System.Windows.Forms.ToolStripButton buttonSendPoints;
        private System.Windows.Forms.ToolStripButton buttonInformation;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox comboBoxPrecision;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton buttonShow;
        private System.Windows.Forms.Timer timerCenter;
        private System.Windows.Forms.ToolStripButton buttonGPX;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ToolStripButton buttonSendPoint;
        private System.Windows.Forms.ToolStripButton toolStripButtonUpdate;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
    }
}
