/*
 * Builds the docked layer panel around one ControlLayerConfigurator. The designer code creates the
 * control and fills the form with it. The constructor then prepares the control, mirrors its title
 * into the tab, and hands it to a LayerConfiguratorPresenter. The presenter subscribes to the
 * control's and the document's events and from then on drives the tree. The form itself only adds
 * a repaint entry point and disposal.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Commands;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda
{
    /// <summary>
    /// Docked panel that hosts the layer tree and exposes it through ILayerConfigurator by
    /// forwarding visibility and Show to the form itself.
    /// </summary>
    /// <remarks>The ILayerConfigurator members are in FormDockedLayerConfigurator.ILayerConfigurator.cs.</remarks>
    public partial class FormDockedLayerConfigurator : DockedForm, ILayerConfigurator
    {
        /// <summary>
        /// Set once in the constructor. It gives callers access to the presenter that owns the tree
        /// model and all panel commands.
        /// </summary>
        public LayerConfiguratorPresenter LayerConfigurator { get; private set; }

        public FormDockedLayerConfigurator(
            ZenlaVo.Common.DinaMap.DocumentModel.Document document,
            CommandNewVectorLayer commandNewVectorLayer,
            CommandOpenVectorLayer commandOpenVectorLayer,
            CommandOpenRasterLayer commandOpenRasterLayer,
            CommandShowProperties commandShowProperties,
            CommandSaveViewConfig commandSaveViewConfig,
            CommandShowThematicLegend commandShowThematicLegend,
            IVisualElementEditor visualElementEditor,
            ILayerMetadataEditor layerMetadataEditor,
            ILayerIO layerIO,
            IExportEntities exportShape,
            ILayerMetadataIO layerMetadataIO,
            ISelectProviderLayers selectProviderLayers,
            GeometryEdit geometryEdit,
            ISelectDate selectDate,
            IFramework framework)
        {
            InitializeComponent();

            // Must run after InitializeComponent, because it works on the controls created there.
            Helpers.Translate(this);
            // DockPanel layouts save and restore this panel under this key, so changing it stops
            // earlier saved layouts from finding it.
            this.PersistString = "LayerConfigurator";

            // The same GeometryEdit instance goes to the control here and to the presenter below.
            this.controlLayerConfigurator.GeometryEdit = geometryEdit;

            // Attached before the presenter is built, so any title the presenter sets while it is
            // being built also reaches the tab.
            this.controlLayerConfigurator.TextChanged += delegate
            {
                TabText = this.controlLayerConfigurator.Text;
            };
            
            
            // The presenter's constructor ends by building the model for the document's selected
            // view and setting the control's title, for example "Capas de" plus the view name. The
            // handler above copies that title into TabText, replacing the designer's "Capas".
            LayerConfigurator = new LayerConfiguratorPresenter(
                controlLayerConfigurator,
                document,
                commandNewVectorLayer,
                commandOpenVectorLayer,
                commandOpenRasterLayer,
                commandShowProperties,
                commandSaveViewConfig,
                commandShowThematicLegend,
                visualElementEditor,
                layerMetadataEditor,
                layerIO,
                exportShape,
                layerMetadataIO,
                selectProviderLayers,
                selectDate,
                framework,
                geometryEdit);
        }

        /// <summary>
        /// Unlike the presenter's handlers, this does not re-post itself to the control's thread,
        /// so callers must already be on it.
        /// </summary>
        public void RefreshTree()
        {
            // Repaints only the tree view, not its child controls, and does not rebuild the nodes.
            controlLayerConfigurator.TreeView.Invalidate(false);
        }
        
        #region Código generado por Diseñador de Windows Forms

        /// <summary>
        /// Only the components container is disposed here. The hosted control is disposed by the
        /// base class as a member of Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private ControlLayerConfigurator controlLayerConfigurator;

        /// <summary>
        /// The control is docked to fill the client area, and ShowHint places the panel on the left
        /// the first time it is shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedLayerConfigurator));
            this.controlLayerConfigurator = new ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda.ControlLayerConfigurator();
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
            // FormDockedLayerConfigurator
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
