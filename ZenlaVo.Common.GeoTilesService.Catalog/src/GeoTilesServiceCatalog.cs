/*
 * Holds the catalog's layers, read from repeated Layer XML elements, and answers lookups by layer
 * type. The public getters forward to two private helpers: one collects every layer of a type, and
 * the other returns the first layer matching type, internal name and SRID, or null if none match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZenlaVo.Common.GeoTilesService.Catalog
{    
    public class GeoTilesServiceCatalog
    {
        public GeoTilesServiceCatalog()
        {
            // Starts empty so lookups on a newly built catalog can run before any layers are
            // added.
            Layer = new List<LayerCatalog>();
        }

        [XmlElement("Layer")]
        public List<LayerCatalog> Layer { get; set; }

        public List<LayerCatalog> GetAllRasterLayerCatalog()
        {
            return GetAllLayerCatalog(LayerType.Raster);
        }

        public List<LayerCatalog> GetAllVectorLayerCatalog()
        {
            return GetAllLayerCatalog(LayerType.Vector);
        }

        public List<LayerCatalog> GetAllQueryLayerCatalog()
        {
            return GetAllLayerCatalog(LayerType.Query);
        }

        public LayerCatalog GetRasterLayerCatalog(string layerName, int srid)
        {
            return GetLayerCatalog(layerName, srid, LayerType.Raster);
        }

        public LayerCatalog GetVectorLayerCatalog(string layerName, int srid)
        {
            return GetLayerCatalog(layerName, srid, LayerType.Vector);
        }

        public LayerCatalog GetGridLayerCatalog(string layerName, int srid)
        {
            return GetLayerCatalog(layerName, srid, LayerType.Grid);
        }

        public LayerCatalog GetQueryCatalog(string layerName, int srid)
        {
            return GetLayerCatalog(layerName, srid, LayerType.Query);
        }

        public LayerCatalog GetQueryCatalog(string queryName)
        {
            // Unlike the overload taking an SRID, this one matches LayerName instead of
            // InternalName and checks no SRID; case is ignored.
            return Layer.FirstOrDefault(item =>
                item.LayerType == LayerType.Query &&
                String.Equals(item.LayerName, queryName, StringComparison.InvariantCultureIgnoreCase));
        }

        private LayerCatalog GetLayerCatalog(string layerName, int srid, LayerType layerType)
        {
            // The name comparison ignores case, and a negative srid skips the SRID check, so
            // GetRasterLayerCatalog("roads", -1) finds the first raster layer named roads whatever
            // SRIDs it lists.
            return Layer.FirstOrDefault(item =>
                item.LayerType == layerType &&
                String.Equals(item.InternalName, layerName, StringComparison.InvariantCultureIgnoreCase) &&
                (srid < 0 || item.SRID.Contains(srid))
            );
        }

        private List<LayerCatalog> GetAllLayerCatalog(LayerType layerType)
        {
            // ToList returns a new list, so callers can change the result without touching Layer.
            return Layer.Where(item => item.LayerType == layerType).ToList();
        }
    }
}
