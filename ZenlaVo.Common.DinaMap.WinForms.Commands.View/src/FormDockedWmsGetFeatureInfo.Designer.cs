namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    partial class FormDockedWmsGetFeatureInfo
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelAll;
        private System.Windows.Forms.Label labelTitle;
        private ZenlaVo.Common.WinControls.RoundedPanel panelContent;
        private System.Windows.Forms.WebBrowser webBrowser;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedWmsGetFeatureInfo));
            this.panelAll = new System.Windows.Forms.Panel();
            this.panelContent = new ZenlaVo.Common.WinControls.RoundedPanel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.labelTitle = new System.Windows.Forms.Label();
            this.panelAll.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelAll
            // 
            this.panelAll.Controls.Add(this.panelContent);
            this.panelAll.Controls.Add(this.labelTitle);
            this.panelAll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAll.Location = new System.Drawing.Point(0, 0);
            this.panelAll.Name = "panelAll";
            this.panelAll.Padding = new System.Windows.Forms.Padding(4);
            this.panelAll.Size = new System.Drawing.Size(472, 266);
            this.panelAll.TabIndex = 5;
            // 
            // panelContent
            // 
            this.panelContent.AutoScroll = true;
            this.panelContent.BorderColor = System.Drawing.Color.Gainsboro;
            this.panelContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelContent.Controls.Add(this.webBrowser);
            this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContent.Location = new System.Drawing.Point(4, 34);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new System.Drawing.Size(464, 228);
            this.panelContent.TabIndex = 6;
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(464, 228);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoEllipsis = true;
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTitle.Location = new System.Drawing.Point(4, 4);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.labelTitle.Size = new System.Drawing.Size(464, 30);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Capa";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormDockedWmsGetFeatureInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 266);
            this.Controls.Add(this.panelAll);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HideOnClose = true;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "FormDockedWmsGetFeatureInfo";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            this.TabText = "Información de características vía WMS";
            this.Text = "Información de características vía WMS";
            this.panelAll.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
