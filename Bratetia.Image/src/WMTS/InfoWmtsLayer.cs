using System.Collections.Generic;
using System.Xml.Serialization;

namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// Gestiona la información resumida de una capa de un servicio WMTS
    /// </summary>
    public class InfoWmtsLayer
    {

        #region Variables privadas

         /// <summary>
         /// Null until assigned; callers must check before reading or adding matrix sets.
         /// </summary>
         private Dictionary<string, TileMatrixSet> tileMatrixSetList;
        /// <summary>
        /// Unlike most lists here, starts as an empty collection, so reading limits never yields
        /// null unless a caller assigns null.
        /// </summary>
        private  TileMatrixLimitsCollection tileMatrixLimits = new TileMatrixLimitsCollection();
        private  bool queryable;
        private List<string> formatImageItems;
        private List<string> protocolGetTileItems; 
        private List<string> protocolGetInfoItems; 
        private List<string> formatFeatureInfoItems;
        private List<ResourceURL> urlGetTileItems; 
        private List<ResourceURL> urlGetFeatureItems;
        private List<string> styleItems;
        /// <summary>
        /// Only versionService gets a default from the string table; urlService and nameLayer stay
        /// null until set.
        /// </summary>
        private string urlService, versionService = Metadata.StringTable.bp(5925), nameLayer;
 
        #endregion

        #region Constructores

        /// <summary>
        /// Leaves every list but the limits collection null; the lazy getters cover only protocols
        /// and styles.
        /// </summary>
        public InfoWmtsLayer() { }
       
        #endregion

        #region Propiedades

        /// <summary>
        /// Lista de conjuntos de matrices de la capa
        /// </summary>
        public Dictionary<string, TileMatrixSet> TileMatrixSetList
        {
            get { return tileMatrixSetList; }
            set { tileMatrixSetList = value; }
        }

        /// <summary>
        /// Lista de límites de fila x columna para cada matriz
        /// </summary>
        public TileMatrixLimitsCollection TileMatrixLimits
        {
            get { return tileMatrixLimits; }
            set { tileMatrixLimits = value; }
        }

        /// <summary>
        /// Indica si la capa es consultable
        /// </summary>
        public bool Queryable
        {
            get { return queryable; }
            set { queryable = value; }
        }

        /// <summary>
        /// Lista de formatos de imagen admitidos
        /// </summary>
        public List<string> FormatImageItems
        {
            get { return formatImageItems; }
            set { formatImageItems = value; }
        }
        
        public List<string> ProtocolGetTileItems
        {
            get
            {
                // Creates the list on first read, so callers may add to it directly; assigning
                // null makes the next read create a new empty list.
                if (protocolGetTileItems == null)
                    protocolGetTileItems = new List<string>();
                return protocolGetTileItems;
            }
            set { protocolGetTileItems = value; }
        }

        public List<string> ProtocolGetInfoItems
        {
            get
            {
                if (protocolGetInfoItems == null)
                    protocolGetInfoItems = new List<string>();
                return protocolGetInfoItems;
            }
            set { protocolGetInfoItems = value; }
        }

        /// <summary>
        /// Lista de formatos admitdos para la información de atributos de una entidad
        /// </summary>
        public List<string> FormatFeatureInfoItems
        {
            // Returns null when never set, so callers must check before enumerating.
            get { return formatFeatureInfoItems; }
            set { formatFeatureInfoItems = value; }
        }

        public List<ResourceURL> UrlGetTileItems
        {
            // No lazy creation here, unlike the protocol lists; a read before assignment returns
            // null.
            get { return urlGetTileItems; }
            set { urlGetTileItems = value; }
        }

        /// <summary>
        /// Lista de URLs de consulta de información de entidad
        /// </summary>
        public List<ResourceURL> UrlGetFeatureItems
        {
            get { return urlGetFeatureItems; }
            set { urlGetFeatureItems = value; }
        }

        public List<string> StyleItems
        {
            get
            {
                // Same lazy creation as the protocol lists, so an empty style list and an unset
                // one look alike to callers.
                if (styleItems == null)
                    styleItems = new List<string>();
                return styleItems;
            }
            set { styleItems = value; }
        }

        public string UrlService
        {
            get { return urlService; }
            set { urlService = value; }
        }

        public string VersionService
        {
            get { return versionService; }
            set { versionService = value; }
        }

        /// <summary>
        /// Nombre de la capa
        /// </summary>
        public string NameLayer
        {
            get { return nameLayer; }
            set { nameLayer = value; }
        }
        #endregion
    }
}
