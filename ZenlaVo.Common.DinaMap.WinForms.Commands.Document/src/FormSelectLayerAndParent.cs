/*
 * Shows a modal dialog for choosing a layer and a different parent layer from the document's
 * polygonal vector layers, plus a share-edges flag. Edit fills both combos, shows the dialog and
 * copies the choices back only on OK. Changing either combo re-runs the check for that combo,
 * which sets or clears its error icon. Accept runs both checks and closes only when neither
 * reports an error. The messages shown by those checks are static and set once per type, before
 * any instance exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public class FormSelectLayerAndParent : Form
    {
        /// <summary>
        /// Error texts for the error provider, shared by every instance of the dialog.
        /// </summary>
        private static string MSG_SelectALayer;
        private static string MSG_SelectAParentLayer;
        private static string MSG_SameLayers;

        /// <summary>
        /// Owns the error provider and the settings writer, so Dispose releases them.
        /// </summary>
        private IContainer components;
        private Button buttonAccept;
        private Button buttonCancel;
        private FormSettingsWriter persistWindowState1;
        private ComboBox comboBoxLayer;
        private ErrorProvider errorProvider;
        private Label label4;
        private Label label3;
        private ComboBox comboBoxParentLayer;
        private CheckBox checkBoxShareEdges;

        static FormSelectLayerAndParent()
        {
            MSG_SelectALayer = "Seleccione una capa";
            MSG_SelectAParentLayer = "Seleccione una capa padre";
            MSG_SameLayers = "Seleccione capas diferentes";
            // Translation may replace the Spanish defaults set above.
            Helpers.TranslateMessages<FormSelectLayerAndParent>();
        }
        
        public FormSelectLayerAndParent()
        {
            InitializeComponent();
            // Set here because InitializeComponent leaves it null.
            persistWindowState1.Parent = this;
            // Runs after InitializeComponent so that the controls to translate already exist.
            Helpers.Translate(this);
            // Attached before Edit binds the lists, so binding already runs the checks and flags
            // empty choices when the dialog opens.
            comboBoxLayer.SelectedIndexChanged += new EventHandler(comboBoxLayer_SelectedIndexChanged);
            comboBoxParentLayer.SelectedIndexChanged += new EventHandler(comboBoxParentLayer_SelectedIndexChanged);
        }

        /// <summary>
        /// Fills both lists with eligible layers and preselects the given values. Returns false on
        /// cancel, leaving the ref arguments untouched.
        /// </summary>
        public bool Edit(ZenlaVo.Common.DinaMap.DocumentModel.Document document, ref VectorLayer layer, ref VectorLayer parentLayer, ref bool shareEdges)
        {
            // Keyed by name, ignoring case, so layers with equal names collapse to the last one
            // found.
            Dictionary<string, VectorLayer> vectorLayerCollection =
                new Dictionary<string, VectorLayer>(StringComparer.CurrentCultureIgnoreCase);
            foreach (VectorLayer vlayer in document.VectorLayers)
            {
                // Only unlinked polygonal layers with metadata are offered, and never the guide
                // layer.
                if ((vlayer.LinkedLayer == null) && !ReferenceEquals(vlayer, document.GuideLayer) && (vlayer.Metadata != null) 
                    && Helpers.IsPolygonal(vlayer.Metadata.EntityType))
                {
                    vectorLayerCollection[vlayer.LayerName] = vlayer;
                }
            }
            List<VectorLayer> layers = new List<VectorLayer>(vectorLayerCollection.Values);
            comboBoxLayer.DisplayMember = "LayerName";
            comboBoxLayer.DataSource = layers;
            // Binding the list selects its first item. Clearing it first keeps the index at -1
            // when layer is null or not listed, so the user must choose.
            comboBoxLayer.SelectedItem = null;
            comboBoxLayer.SelectedItem = layer;
            // Uses a separate list so each combo gets its own binding position. With one shared
            // list, choosing in one combo would move the other.
            List<VectorLayer> parentLayers = new List<VectorLayer>(vectorLayerCollection.Values);
            comboBoxParentLayer.DisplayMember = "LayerName";
            comboBoxParentLayer.DataSource = parentLayers;
            comboBoxParentLayer.SelectedItem = null;
            comboBoxParentLayer.SelectedItem = parentLayer;
            checkBoxShareEdges.Checked = shareEdges;
            // Focuses the first combo still lacking a choice.
            this.ActiveControl = comboBoxLayer.SelectedIndex == -1 ? (Control)comboBoxLayer : comboBoxParentLayer;
            if (ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // Cannot be null here, because the accept check rejects index -1 before OK is set.
            layer = (VectorLayer)comboBoxLayer.SelectedItem;
            parentLayer = (VectorLayer)comboBoxParentLayer.SelectedItem;
            shareEdges = checkBoxShareEdges.Checked;
            return true;
        }
        
        /// <summary>
        /// Wired in InitializeComponent; pressing Enter also reaches it, because this button is the
        /// form's AcceptButton.
        /// </summary>
        private void buttonAccept_Click(object sender, EventArgs e)
        {
            // The accept button sets no DialogResult, so the dialog stays open until both checks
            // pass.
            if (CheckDataOK())
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Re-checks only this combo, so a same-layers icon on the other combo stays until that
        /// combo changes or Accept is pressed.
        /// </summary>
        private void comboBoxLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckErrorInLayer();
        }

        private void comboBoxParentLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckErrorInParentLayer();
        }

        private bool CheckDataOK()
        {
            // The && stops after the first failure, so when the layer check fails the parent
            // combo's icon is left as it was.
            return !CheckErrorInLayer() && !CheckErrorInParentLayer();
        }

        private bool CheckErrorInLayer()
        {
            if (comboBoxLayer.SelectedIndex == -1)
            {
                errorProvider.SetError(comboBoxLayer, MSG_SelectALayer);
                return true;
            }
            VectorLayer selectedLayer = (VectorLayer)comboBoxLayer.SelectedItem;
            VectorLayer selectedParentLayer = (VectorLayer)comboBoxParentLayer.SelectedItem;
            // Both lists hold the same layer objects, so picking the same name in both combos
            // gives one reference. For example, choosing one layer as both layer and parent makes
            // this true and shows the same-layers message.
            if (ReferenceEquals(selectedLayer, selectedParentLayer))
            {
                errorProvider.SetError(comboBoxLayer, MSG_SameLayers);
                return true;
            }
            // An empty message clears this combo's error icon.
            errorProvider.SetError(comboBoxLayer, "");
            return false;
        }
      
        /// <summary>
        /// Mirrors CheckErrorInLayer but marks the parent combo. If no layer is chosen yet, the
        /// layer is null and differs from any parent item, so only the empty check can fail.
        /// </summary>
        private bool CheckErrorInParentLayer()
        {
            if (comboBoxParentLayer.SelectedIndex == -1)
            {
                errorProvider.SetError(comboBoxParentLayer, MSG_SelectAParentLayer);
                return true;
            }
            VectorLayer selectedLayer = (VectorLayer)comboBoxLayer.SelectedItem;
            VectorLayer selectedParentLayer = (VectorLayer)comboBoxParentLayer.SelectedItem;
            if (ReferenceEquals(selectedLayer, selectedParentLayer))
            {
                errorProvider.SetError(comboBoxParentLayer, MSG_SameLayers);
                return true;
            }
            errorProvider.SetError(comboBoxParentLayer, "");
            return false;
        }

        /// <summary>
        /// Disposes the owned components before the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both combos use DropDownList, so a selection is always a bound item or index -1 and
        /// never typed text. The cancel button and CancelButton let Escape or that button close the
        /// dialog with Cancel, which makes Edit return false.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.comboBoxLayer = new ComboBox();
            this.errorProvider = new ErrorProvider(this.components);
            this.label3 = new Label();
            this.label4 = new Label();
            this.persistWindowState1 = new FormSettingsWriter(this.components);
            this.comboBoxParentLayer = new ComboBox();
            this.checkBoxShareEdges = new CheckBox();
            ((ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonAccept.FlatStyle = FlatStyle.System;
            this.buttonAccept.Location = new Point(112, 114);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(90, 26);
            this.buttonAccept.TabIndex = 5;
            this.buttonAccept.Text = "Aceptar";
            this.buttonAccept.UseVisualStyleBackColor = false;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.FlatStyle = FlatStyle.System;
            this.buttonCancel.Location = new Point(208, 114);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(90, 26);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancelar";
            this.buttonCancel.UseVisualStyleBackColor = false;
            // 
            // comboBoxLayer
            // 
            this.comboBoxLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxLayer.FormattingEnabled = true;
            this.comboBoxLayer.Location = new Point(87, 22);
            this.comboBoxLayer.MaxDropDownItems = 16;
            this.comboBoxLayer.Name = "comboBoxLayer";
            this.comboBoxLayer.Size = new Size(271, 21);
            this.comboBoxLayer.TabIndex = 2;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 52);
            this.label3.Name = "label3";
            this.label3.Size = new Size(62, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Capa padre";
            this.label3.TextAlign = ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(42, 25);
            this.label4.Name = "label4";
            this.label4.Size = new Size(32, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Capa";
            this.label4.TextAlign = ContentAlignment.TopRight;
            // 
            // persistWindowState1
            // 
            this.persistWindowState1.Parent = null;
            // 
            // comboBoxParentLayer
            // 
            this.comboBoxParentLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxParentLayer.FormattingEnabled = true;
            this.comboBoxParentLayer.Location = new Point(87, 49);
            this.comboBoxParentLayer.MaxDropDownItems = 16;
            this.comboBoxParentLayer.Name = "comboBoxParentLayer";
            this.comboBoxParentLayer.Size = new Size(271, 21);
            this.comboBoxParentLayer.TabIndex = 3;
            // 
            // checkBoxShareEdges
            // 
            this.checkBoxShareEdges.AutoSize = true;
            this.checkBoxShareEdges.Location = new Point(87, 80);
            this.checkBoxShareEdges.Name = "checkBoxShareEdges";
            this.checkBoxShareEdges.Size = new Size(110, 17);
            this.checkBoxShareEdges.TabIndex = 4;
            this.checkBoxShareEdges.Text = "Compartir vértices";
            this.checkBoxShareEdges.UseVisualStyleBackColor = true;
            // 
            // FormSelectLayerAndParent
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(410, 146);
            this.Controls.Add(this.checkBoxShareEdges);
            this.Controls.Add(this.comboBoxParentLayer);
            this.Controls.Add(this.comboBoxLayer);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAccept);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormSelectLayerAndParent";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Regla topológica para una capa vectorial";
            ((ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
