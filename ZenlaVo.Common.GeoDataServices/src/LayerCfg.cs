/*
 * Holds the settings shared by every kind of layer: names, tile size and SRIDs, level of detail,
 * data format, tile storage and caching flags, extent and descriptions. Derived configurations are
 * built from a plain LayerCfg through the copy constructor.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.GeoDataServices
{
    public class LayerCfg
    {
        /// <summary>
        /// Defaults: tiles are used and stored, the tile service is on, RefreshCache is 60, there
        /// are no tile SRIDs, and the extent is BoxEntity.SIGPAC_EXTENSION.
        /// </summary>
        public LayerCfg()
        {
            // Se inicializan valores por defecto
            RefreshCache = 60;
            StoreTiles = true;
            UseTiles = true;
            TilesSrid = new List<int>();
            Extension = BoxEntity.SIGPAC_EXTENSION;
            TileServiceEnabled = true;
        }


        /// <summary>
        /// Chaining to this() first gives the copy its own empty TilesSrid list, which AddRange
        /// then fills. A new BoxEntity is built for Extension, so neither the list nor the box is
        /// shared with the source. LayerType is not set here and is left to derived constructors.
        /// </summary>
        public LayerCfg(LayerCfg layerCfg)
            : this()
        {
            TileServiceEnabled = layerCfg.TileServiceEnabled;
            SourceLayerName = layerCfg.SourceLayerName;
            LayerName = layerCfg.LayerName;
            TileSize = layerCfg.TileSize;
            TilesSrid.AddRange(layerCfg.TilesSrid);
            LevelOfDetail = layerCfg.LevelOfDetail;
            DataFormat = layerCfg.DataFormat;
            TilesRootDir = layerCfg.TilesRootDir;
            UseTiles = layerCfg.UseTiles;
            StoreTiles = layerCfg.StoreTiles;
            GeneratedOnly = layerCfg.GeneratedOnly;
            RefreshCache = layerCfg.RefreshCache;
            MinTileSizeToStore = layerCfg.MinTileSizeToStore;
            Extension = new BoxEntity(layerCfg.Extension);
            ShortDescription = layerCfg.ShortDescription;
            LongDescription = layerCfg.LongDescription;
            UrlDescription = layerCfg.UrlDescription;
        }

        public bool TileServiceEnabled { get; set; }

        public string SourceLayerName { get; set; }

        public string LayerName { get; set; }

        public int TileSize { get; set; }

        public List<int> TilesSrid { get; set; }

        public int LevelOfDetail { get; set; }

        public string DataFormat { get; set; }

        public string TilesRootDir { get; set; }

        public bool GeneratedOnly { get; set; }

        public bool UseTiles { get; set; }

        public bool StoreTiles { get; set; }

        public int RefreshCache { get; set; }

        public int MinTileSizeToStore { get; set; }

        public BoxEntity Extension { get; set; }

        public string ShortDescription { get; set; }

        public string LongDescription { get; set; }

        public string UrlDescription { get; set; }

        public virtual string LayerType { get; set; }
    }
}
