using System;
using System.Drawing;
using System.Windows.Forms;

using ZenlaVo.Common.Vector.StdLocalGPXSource;

using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Commands;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.DinaMap.WinForms.Legend.LeyendaSimple;

using ZenlaVo.Common.Types.Providers;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;


namespace ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda
{
    /// <summary>
    /// Dockable host for ControlLayerConfigurator. Closing it only hides it (HideOnClose), so the
    /// control and its presenter survive being closed.
    /// </summary>
    public class FormDockedLayerConfigurator : DockedForm, ILayerConfigurator
    {
        public LayerConfiguratorPresenter LayerConfigurator { get; private set; }

        public FormDockedLayerConfigurator(Document document, CommandNewVectorLayer commandNewVectorLayer, CommandOpenVectorLayer commandOpenVectorLayer, CommandOpenRasterLayer commandOpenRasterLayer, CommandShowProperties commandShowProperties, CommandSaveViewConfig commandSaveViewConfig, IVisualElementEditor visualElementEditor, ILayerMetadataEditor layerMetadataEditor, ILayerIO layerIO, IExportEntities exportShape, ILayerMetadataIO layerMetadataIO, ISelectProviderLayers selectProviderLayers, ZenlaVo.Common.DinaMap.ViewOperations.GeometryEdit geometryEdit, ISelectDate selectDate, IFramework framework)
            : base()
        {
            this.InitializeComponent();

            Helpers.Translate(this);

            // DockPanel Suite uses this key to save and restore the panel's dock position.
            // Renaming it stops saved layouts from restoring this panel.
            this.PersistString = "LayerConfigurator";

            // Assigned before the presenter is built.
            this.controlLayerConfigurator.GeometryEdit = geometryEdit;

            // Keeps the dock tab caption in step with the control's Text.
            this.controlLayerConfigurator.TextChanged += (e, v) =>
            {
                this.TabText = this.controlLayerConfigurator.Text;
            };

            // The presenter receives the control, the document and every command and service it
            // needs.
            this.LayerConfigurator = new LayerConfiguratorPresenter(this.controlLayerConfigurator, document, commandNewVectorLayer, commandOpenVectorLayer, commandOpenRasterLayer, commandShowProperties, commandSaveViewConfig, visualElementEditor, layerMetadataEditor, layerIO, exportShape, layerMetadataIO, selectProviderLayers, selectDate, framework);
        }

        public void RefreshTree()
        {
            // Repaints only the tree, not its child controls. The fonts, colours and visibility
            // computed in the draw handlers are refreshed without rebuilding the model.
            this.controlLayerConfigurator.TreeView.Invalidate(false);
        }

        #region ILayerConfigurator Members

        /// <summary>
        /// Explicit implementations that map the interface onto the form's own members.
        /// </summary>
        bool ILayerConfigurator.Visible
        {
            get { return this.Visible; }
        }

        event EventHandler ILayerConfigurator.VisibleChanged
        {
            add { this.VisibleChanged += value; }
            remove { this.VisibleChanged -= value; }
        }

        void ILayerConfigurator.Show()
        {
            base.Show();
        }

        #endregion ILayerConfigurator Members

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private ControlLayerConfigurator controlLayerConfigurator;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedLayerConfigurator));
            this.controlLayerConfigurator = new ControlLayerConfigurator();
            this.SuspendLayout();
            // 
            // controlLayerConfigurator
            // 
            this.controlLayerConfigurator.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlLayerConfigurator.Location = new System.Drawing.Point(0, 0);
            this.controlLayerConfigurator.Name = "controlLayerConfigurator";
            this.controlLayerConfigurator.Size = new System.Drawing.Size(253, 539);
            this.controlLayerConfigurator.TabIndex = 0;
            // 
            // FormLayerConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(253, 539);
            this.Controls.Add(this.controlLayerConfigurator);
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLayerConfigurator";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            this.TabText = "Capas";
            this.Text = "Capas";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
