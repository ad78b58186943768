using System;
using System.Windows.Forms;

namespace Metadata
{
    internal partial class LayerSelectionForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._buttonAccept = new Bratetia.SimpleControls.Button();
            this._buttonCancel = new Bratetia.SimpleControls.Button();
            this._buttonGetLayers = new Bratetia.SimpleControls.Button();
            this._panelLayers = new System.Windows.Forms.Panel();
            this._checkedListBoxLayers = new System.Windows.Forms.CheckedListBox();
            this._panelLayers.SuspendLayout();
            this.SuspendLayout();
            // _checkedListBoxLayers
            this._checkedListBoxLayers.CheckOnClick = true;
            this._checkedListBoxLayers.Dock = System.Windows.Forms.DockStyle.Fill;
            // _panelLayers
            this._panelLayers.Controls.Add(this._checkedListBoxLayers);
            this._panelLayers.Location = new System.Drawing.Point(8, 8);
            this._panelLayers.Size = new System.Drawing.Size(376, 260);
            this._panelLayers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // _buttonGetLayers
            this._buttonGetLayers.Location = new System.Drawing.Point(8, 276);
            this._buttonGetLayers.Size = new System.Drawing.Size(110, 24);
            this._buttonGetLayers.Text = "Obtener capas";
            this._buttonGetLayers.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._buttonGetLayers.Click += new System.EventHandler(this.OnButtonGetLayersClick);
            // _buttonAccept
            this._buttonAccept.Location = new System.Drawing.Point(208, 276);
            this._buttonAccept.Size = new System.Drawing.Size(84, 24);
            this._buttonAccept.Text = "Aceptar";
            this._buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._buttonAccept.Click += new System.EventHandler(this.OnButtonAcceptClick);
            // _buttonCancel
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.Location = new System.Drawing.Point(300, 276);
            this._buttonCancel.Size = new System.Drawing.Size(84, 24);
            this._buttonCancel.Text = "Cancelar";
            this._buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // LayerSelectionForm
            this.AcceptButton = this._buttonAccept;
            this.CancelButton = this._buttonCancel;
            this.ClientSize = new System.Drawing.Size(392, 308);
            this.Controls.Add(this._panelLayers);
            this.Controls.Add(this._buttonGetLayers);
            this.Controls.Add(this._buttonAccept);
            this.Controls.Add(this._buttonCancel);
            this.Text = "Capas WMTS";
            this._panelLayers.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Lists the layers selected so far, checked.
        /// </summary>
        private void FillCheckedListBoxLayers()
        {
            _checkedListBoxLayers.Items.Clear();
            foreach (string layer in _layersNames)
                _checkedListBoxLayers.Items.Add(layer, true);
        }

        /// <summary>
        /// Adds the layers of the server's catalogue that are not listed yet, unchecked.
        /// </summary>
        private void OnButtonGetLayersClick(object sender, EventArgs e)
        {
            foreach (var layer in wip.BuildLayerCatalog())
            {
                string name = layer.Key.Trim();
                _layersInfo[name] = layer.Value;
                if (!_checkedListBoxLayers.Items.Contains(name))
                    _checkedListBoxLayers.Items.Add(name, false);
            }
        }

        private void OnButtonAcceptClick(object sender, EventArgs e)
        {
            _layersNames = new string[_checkedListBoxLayers.CheckedItems.Count];
            _checkedListBoxLayers.CheckedItems.CopyTo(_layersNames, 0);
            DialogResult = DialogResult.OK;
        }
    }
}
