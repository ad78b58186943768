/*
 * Holds the settings of one selected WMTS layer as the property grid shows them. Its InfoLayer
 * supplies the lists of image formats, styles, and GetTile and GetFeatureInfo protocols. Each of
 * the four selection getters copies its list into the static ListBoxEditor<string>.list before
 * returning, so the drop-down offers the options of the layer whose getter ran last. InfoLayer
 * must therefore be set before any of those getters is read; otherwise they throw
 * NullReferenceException.
 */
using System.ComponentModel;
using Bratetia.SimpleControls;
using Bratetia.Geometry;
using System;
using Bratetia.Globalization;

namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// Capa WMTS seleccionada perteneciente a un ImageProvider.
    /// </summary>
    public class WmtsImage
    {
        private string _query;
        private bool _Transparent;
        private InfoWmtsLayer _selectedInfo;
        /// <summary>
        /// The string fields start empty rather than null, so Name and ToString work before any
        /// assignment.
        /// </summary>
        private string _name = "";
        private string _imageFormat = "";
        private string _styleSelected = "";
        private string _protocolGetTile = "";
        private string _protocolGetInfo = "";

        public WmtsImage()
        {
            
        }

        [
        Browsable(false)]
        public string Caption
        {
            get { return Translator.T("WmtsImage"); }
        }

        [DisplayName("Nombre"),
        Browsable(true),
        Description("Nombre asignado a la imagen WMTS"),
        Category("Atributos")]
        public string Name
        {
            get { return _name; }
            // Stored trimmed, so surrounding whitespace never reaches comparisons by name.
            set { _name = value.Trim(); }
        }

        [Description("Capa WMTS consultable mediante GetFeatureInfo"),
        ReadOnly(true),
        Browsable(true),
        DisplayName("Consultable"),
        Category("Atributos")]
        public string Queryable
        {
            get { return _query; }
            set { _query = value; }
        }

        [DisplayName("Formatos de imágenes"),
        Description("Formatos de las imágenes de la capa WMTS  a visualizar"),
        ReadOnly(false),
        Category("Atributos"),
        Browsable(true),
        Editor(typeof(ListBoxEditor<string>), typeof(System.Drawing.Design.UITypeEditor))]
        public string FormatImageSelected
        {
            get
            {
                // Refreshed on every read so that the editor's shared list matches this layer.
                ListBoxEditor<string>.list = InfoLayer.FormatImageItems;
                return _imageFormat;
            }
            set { _imageFormat = value; }
        }

        [Category("Atributos"),
        DisplayName("Estilo de las imágenes"),
        Description("Estilo de visualización de las imágenes"),
        ReadOnly(false),
        Editor(typeof(ListBoxEditor<string>), typeof(System.Drawing.Design.UITypeEditor)),
        Browsable(true)]
        public string StyleSelected
        {
            get 
            {
                // The same static list serves every ListBoxEditor<string> property, so each getter
                // overwrites what the previous one set.
                ListBoxEditor<string>.list = InfoLayer.StyleItems;
                return _styleSelected;
            }
            set { _styleSelected = value; }
        }

        [Category("Atributos"),
        DisplayName("Protocolo de GetTile"),
        Description("Protocolo utilizado para las peticiones GetTile al servicio. " +
            "Este cliente no soporta el protocolo SOAP"),
        Editor(typeof(ListBoxEditor<string>), typeof(System.Drawing.Design.UITypeEditor)),
        Browsable(true),
        ReadOnly(false)]
        public string ProtocolGetTileSelected
        {
            get 
            {   
                // Reading this property replaces the editor's list with the GetTile protocols.
                ListBoxEditor<string>.list = InfoLayer.ProtocolGetTileItems;
                return _protocolGetTile; 
            }
            set { _protocolGetTile = value; }
        }

        [Editor(typeof(ListBoxEditor<string>), typeof(System.Drawing.Design.UITypeEditor)),
        Browsable(true),
        ReadOnly(false),
        Category("Atributos"),
        DisplayName("Protocolo de GetFeatureInfo"),
        Description("Protocolo utilizado para las peticiones GetFeatureInfo al servicio. " +
            "Este cliente no soporta el protocolo SOAP")]
        public string ProtocolGetInfoSelected
        {
            get 
            {
                // Reading this property replaces the editor's list with the GetFeatureInfo
                // protocols.
                ListBoxEditor<string>.list = InfoLayer.ProtocolGetInfoItems;
                return _protocolGetInfo; 
            }
            set { _protocolGetInfo = value; }
        }

        [Browsable(true),
        Category("Atributos"),
        Description("Indica si se desea que la capa WMTS sea transparente"),
        ReadOnly(false),
        DisplayName("Transparente")]
        public bool Transparent
        {
            get { return _Transparent; }
            set { _Transparent = value; }
        }

        [Browsable(false)]
        public InfoWmtsLayer InfoLayer
        {
            // Assigning a different layer info changes the lists that the next selection getter
            // puts into the editor.
            get { return _selectedInfo; }
            set { _selectedInfo = value; }
        }

        public override string ToString()
        {
            // Falls back to the type name when Name is empty.
            if (String.IsNullOrEmpty(Name)) return base.ToString();
            return Name;
        }
    }
}
