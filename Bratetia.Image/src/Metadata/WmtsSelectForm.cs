/*
 * A dialog for choosing WMTS layers, plus a drop-down editor that lists values in the property
 * grid. The form keeps the names of the layers already chosen and the provider. It disables the
 * button for fetching layers when the provider has no server URL, then fills its checked list.
 * After the dialog closes, the caller reads LayerNames and InfoLayers. ListBoxEditor<T> fills its
 * list box from a static list that other code sets before the drop-down opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Bratetia.SimpleControls;
using Bratetia.Globalization;
using System.Collections.Generic;
using Bratetia.Image.WMTS;

namespace Metadata
{
    internal partial class LayerSelectionForm : Form
    {
        #region Atributos

        private readonly WmtsImageProvider wip;
        private readonly string _actualServerUrl;
        private string[] _layersNames;
        private Dictionary<string,InfoWmtsLayer> _layersInfo = new Dictionary<string, InfoWmtsLayer>();

        private System.ComponentModel.Container components;
        private Bratetia.SimpleControls.Button _buttonAccept;
        private Bratetia.SimpleControls.Button _buttonCancel;
        private System.Windows.Forms.Panel _panelLayers;
        private System.Windows.Forms.CheckedListBox _checkedListBoxLayers;
        private Bratetia.SimpleControls.Button _buttonGetLayers;

        #endregion

        #region Constructor

        internal LayerSelectionForm(string[] layersNames, 
                                WmtsImageProvider wip)
        {
            InitializeComponent();
            
            Translator.T(this);
            
            _layersNames = layersNames;
            this.wip = wip;

            // The URL is read once here, so later changes to the provider's ServerUrl do not reach
            // the form.
            _actualServerUrl = wip.ServerUrl;
            if (string.IsNullOrEmpty(_actualServerUrl))
            {
                _buttonGetLayers.Enabled = false;
            }

            // Runs last so that _layersNames and wip are already assigned when the list is filled.
            FillCheckedListBoxLayers();
        }

        #endregion

        #region Métodos sobrecargados

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Métodos Públicos

        internal string[] LayerNames
        {
            get { return _layersNames; }
        }

        internal Dictionary<string, InfoWmtsLayer> InfoLayers
        {
            get { return _layersInfo; }
        }

        #endregion
    }
}

namespace Bratetia.Image.WMTS
{
    public class ListBoxEditor<T> : BaseDropDownListTypeEditor
    {
        /// <summary>
        /// Shared by every editor of the same T. It must be non-null when FillInList runs, and it
        /// holds whatever list was assigned last.
        /// </summary>
        public static List<T> list;

        public ListBoxEditor()
        {
        }

        protected override void FillInList(ITypeDescriptorContext pContext, IServiceProvider pProvider, System.Windows.Forms.ListBox pListBox)
        {
            foreach (T item in list)
            {
                pListBox.Items.Add(item);
            }
            pListBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
        }
    }
}
