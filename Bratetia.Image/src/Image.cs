/*
 * Describes one image for a property grid: its name, the raster files that make it up, the guide
 * layer and attribute used to clip and match those rasters, an information layer and the DDM file
 * settings. The string setters store their values upper-cased and trimmed. dataConfiguration does
 * not appear in the grid; ImageCollection.SelectItems fills it from the owning configuration when
 * it creates a new image.
 */
using System;
using System.ComponentModel;

namespace Bratetia.Image
{
    using Bratetia.Geometry;
    using Bratetia.Globalization;
    using Bratetia.Data;
    using Bratetia.AliasManager;

    public partial class Image : GlobalizedObject
    {
        #region Campos Privados

        #region #2 Propiedades
        #region A.- Información
        /// <summary>
        /// Holds the data source settings and is assigned by ImageCollection.SelectItems rather
        /// than through a property. resolveRegKey passes it to DataDispatcher when it matches
        /// rasters against the guide map.
        /// </summary>
        internal DataConfiguration dataConfiguration;

        #endregion

        #region B.- Mapa Guía
        private RasterCollection rasters = new RasterCollection();
        #endregion

        #region C.- Atributos
        private string name = "";
        #endregion

        #region D.- Capa Información
        private string layerInfo = "";
        #endregion

        #region E.- Recortes
        private string capaGuia = "";
        private string column = "";
        #endregion
        #endregion

        #endregion

        #region #3 Métodos de Estado
        #region Parámetros Públicos
        #endregion
        #endregion

        #region #4 Constructores
        public Image()
        {
        }
        #endregion

        #region #5 Propiedades Publicas
        #region A.- Información
        [Browsable(false)]
        public string Caption
        {
		    // Hidden from the grid. The text comes straight from the resource table and is not
		    // passed through Translator.T, unlike the collection's caption.
		    get { return Bratetia.Image.Resources.Parameter.Caption; }
        }
        #endregion


        #region B.- Mapa Guía Rasters
        [DisplayName("2 - Ficheros Raster")]
        [Category("Atributos")]
        [Browsable(true)]
        [Description("Lista de ficheros raster que componen la Imagen")]
        [Editor(typeof(Bratetia.SimpleControls.CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public RasterCollection Rasters
        {
            get { return rasters; }
            set { rasters = value; }
        }
        /// <summary>
        /// Follows the designer ShouldSerialize convention, so Rasters is persisted only when it
        /// holds at least one raster.
        /// </summary>
        public bool ShouldSerializeRasters()
        {
            return rasters.Count > 0;
        }
        #endregion

        #region C.- Atributos
        [Browsable(true)]
        [DisplayName("1 - Nombre")]
        [Category("Atributos")]
        [Description("Nombre asignado a la imagen")]
        public string Name
        {
            get { return name; }
            // value must not be null, because ToUpper is called on it; " hoja 12 " is stored as
            // "HOJA 12".
            set { name = value.ToUpper().Trim(); }
        }
        #endregion

        #region D.- Capa Información
        [Description("Capa que contiene información sobre la imagen.")]
        [TypeConverter(typeof(Bratetia.AliasManager.AliasComboEditor))]
        [Category("Información")]
        [DisplayName("1 - Capa Información")]
        public string LayerInfo
        {
            get { return layerInfo; }
            set { layerInfo = value.ToUpper().Trim(); }
        }
        #endregion

        #region E.- Recortes
        #region Mapa Guía
        [Description("Capa (Tema si es un fichero DDM) por la que se recortan los rasters que componen la imagen")]
        [TypeConverter(typeof(Bratetia.AliasManager.AliasComboEditor))]
        [DisplayName("2 - Mapa Guía")]
        [Category("Recortes")]
        public string Layer
        {
            get { return capaGuia; }
            // Layer and Column together drive raster matching. If Layer has no alias id (id of 0
            // or less) or Column is empty, the reg key resolves to an empty string.
            set { capaGuia = value.ToUpper().Trim(); }
        }
        #endregion
        #region Columna por la que asociar rasters
        [Description("Atributo del mapa Guía (Capa del Tema si es un fichero DDM) que asocia un raster con el recinto de recorte")]
        [Category("Recortes")]
        [TypeConverter(typeof(Bratetia.AliasManager.AliasFieldsComboEditor))]
        [DisplayName("3 - Atributo Guía")]
        public string Column
        {
            get { return this.column; }
            set { column = value.ToUpper().Trim(); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Tema que contiene la capa de recortes donde cada entidad es un recinto con información sobre una imagen.
        /// Se almacena como ruta y se representa como estructura DdmFile.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("1.- Fichero DDM")]
        [Description("Usar un fichero DDM para generar recortes.\nSi no se establece fichero se usan capas DinaNet.")]
        [Category("Recortes")]
        [Browsable(true)]
        [Editor(typeof(Bratetia.SimpleControls.PropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DdmFile DdmFile
        {
            get { return ddmFile; }
            set { ddmFile = value; }
        } 
        #endregion

        #region Otros
        public override string ToString()
        {
            // An unnamed image falls back to the base text. Because Name trims its value, a name
            // made only of spaces also ends up empty here.
            if (name != "")
            {
                return name;
            }
            return base.ToString();
        }
        #endregion
    }
}
