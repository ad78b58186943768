/*
 * Exports a vector layer's geometry entities to Shape, KML, Croquis or Croquis WKT files, and
 * creates empty Croquis files from a schema. Each export first asks layerIO for a target file name
 * and stops silently if none comes back. When the caller passes no entities, all of the layer's
 * geometries are loaded from layer.Provider. Shape and Croquis WKT exports first let selectSRID
 * choose the output SRID, and KML always uses WGS84. GetEntitiesList reprojects every entity whose
 * shape SRID differs from the target, building one projector per distinct source SRID.
 */
namespace ZenlaVo.Common.Vector.Sources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DinaMap.DocumentModel;
    using DinaMap.Interfaces.DocumentModel;
    using Geography;
    using Croquis;
    using CroquisWkt;
    using Kml;
    using Shape;
    using Types.Interfaces;
    using Helpers = ZenlaVo.Common.Types.Helpers;

    public class ExportEntities : DinaMap.Interfaces.IExportEntities
    {
        private static string MSG_SavingLayerInShapeFile = "Salvando geometrías en archivo SHAPE";
        private static string MSG_SavingLayerInKMLFile = "Salvando geometrías en archivo KML";
        private static string MSG_SavingLayerInCroquisFile = "Salvando geometrías en archivo CROQUIS";
        private static string MSG_SavingLayerInCroquisWKTFile = "Salvando geometrías en archivo CROQUIS WKT";
        private static string MSG_NoGeometriesToExport = "No hay ninguna entidad geométrica para exportar";
        private readonly INotification notification;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IXmlSerializationFactory xmlSerializationFactory;
        private readonly ISelectSRID selectSRID;
        private readonly ILayerIO layerIO;

        static ExportEntities()
        {
            Helpers.TranslateMessages<ExportEntities>();
        }

        public ExportEntities(INotification notification, IGeoTrfFactory geoTrfFactory, IXmlSerializationFactory xmlSerializationFactory, ISelectSRID selectSRID, ILayerIO layerIO)
        {
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.xmlSerializationFactory = xmlSerializationFactory;
            this.selectSRID = selectSRID;
            this.layerIO = layerIO;
        }

        public void ExportToShape(VectorLayer layer, IList<Types.Geometry.IGeometryEntity> entities)
        {
            // The selector starts from the layer's own SRID; if Select returns false, nothing is
            // written.
            selectSRID.SRID = (Types.Geometry.Srid)layer.Metadata.SRID;
            if (!selectSRID.Select())
                return;

            // The SRID is read back after Select, so the output can be in a different system from
            // the layer's metadata.
            int SRID = (int)selectSRID.SRID;
            string shapeFile = layerIO.GetShapeFileName();
            // A null or empty name returns before any notification starts.
            if (string.IsNullOrEmpty(shapeFile))
                return;
            using (notification.Begin(MSG_SavingLayerInShapeFile))
            {
                // A null list means the whole layer is exported, loaded from the provider already
                // in the chosen SRID.
                if (entities == null)
                    entities = layer.Provider.GetAllGeometries(layer.LayerName, SRID, layer.Date);

                // Unlike the other exports, an empty list passes this check and reaches the shape
                // writer.
                if (entities == null)
                    throw new Exception(MSG_NoGeometriesToExport);

                var entitiesToExport = GetEntitiesList(entities, SRID);
                var sf = new ShapeFileIO(layer.Metadata, SRID, notification);
                sf.WriteFile(shapeFile, entitiesToExport);
            }
        }

        public void ExportToKML(VectorLayer layer, IList<Types.Geometry.IGeometryEntity> entities)
        {
            // KML output is fixed to WGS84 and skips the SRID selection step.
            const int SRID = Types.Geometry.SridInfo.WGS84;
            string kmlFile = layerIO.GetKMLFileName();
            if (string.IsNullOrEmpty(kmlFile))
                return;
            using (notification.Begin(MSG_SavingLayerInKMLFile))
            {
                if (entities == null)
                    entities = layer.Provider.GetAllGeometries(layer.LayerName, SRID, layer.Date);

                if (entities == null || entities.Count == 0)
                    throw new Exception(MSG_NoGeometriesToExport);

                var entitiesToExport = GetEntitiesList(entities, SRID);
                var kml = new KMLFileIO(notification, SRID);
                // The writer's own handler is attached only for this write, and the finally block
                // detaches it even if WriteFile throws.
                kml.Notify += kml.KmlWriterNotify;
                try
                {
                    kml.WriteFile(kmlFile, entitiesToExport, xmlSerializationFactory, layer.Metadata);
                }
                finally
                {
                    kml.Notify -= kml.KmlWriterNotify;
                }
            }
        }

        public void ExportToCroquis(VectorLayer layer, IList<Types.Geometry.IGeometryEntity> entities)
        {
            string croquisFile = layerIO.GetCroquisFileName();
            if (string.IsNullOrEmpty(croquisFile))
                return;
            using (notification.Begin(MSG_SavingLayerInCroquisFile))
            {
                if (entities == null)
                    entities = layer.Provider.GetAllGeometries(layer.LayerName, layer.Date);

                if (entities == null || entities.Count == 0)
                    throw new Exception(MSG_NoGeometriesToExport);

                var croquis = new CroquisFileIO();
                croquis.Save(croquisFile, layer.Metadata, entities);
            }
        }

        /// <summary>
        /// Writes an empty Croquis file built from the schema at pathSchema and returns its path,
        /// or "" when no file name was chosen.
        /// </summary>
        public string TemporalToCroquis(string pathSchema)
        {
            string croquisFile = layerIO.GetCroquisFileName();
            if (string.IsNullOrEmpty(croquisFile))
                return "";
            using (notification.Begin(MSG_SavingLayerInCroquisFile))
            {
                var croquis = new CroquisFileIO();
                croquis.SaveEmpty(croquisFile, pathSchema);
                return croquisFile;
            }
        }

        /// <summary>
        /// Same as TemporalToCroquis but for Croquis WKT, stamping the empty file with srid; it
        /// reuses the plain Croquis progress message.
        /// </summary>
        public string TemporalToCroquisWKT(string pathSchema, int srid)
        {
            string croquisFile = layerIO.GetCroquisWKTFileName();
            if (string.IsNullOrEmpty(croquisFile))
                return "";
            using (notification.Begin(MSG_SavingLayerInCroquisFile))
            {
                var croquis = new CroquisWKTFileIO();
                croquis.SaveEmpty(croquisFile, pathSchema, srid);
                return croquisFile;
            }
        }

        public void ExportToCroquisWKT(VectorLayer layer, IList<Types.Geometry.IGeometryEntity> entities)
        {
            selectSRID.SRID = (Types.Geometry.Srid)layer.Metadata.SRID;
            if (!selectSRID.Select())
                return;

            int SRID = (int)selectSRID.SRID;
            string croquisFile = layerIO.GetCroquisWKTFileName();
            if (string.IsNullOrEmpty(croquisFile))
                return;
            using (notification.Begin(MSG_SavingLayerInCroquisWKTFile))
            {
                if (entities == null)
                    entities = layer.Provider.GetAllGeometries(layer.LayerName, layer.Date);

                if (entities == null || entities.Count == 0)
                    throw new Exception(MSG_NoGeometriesToExport);

                var entitiesToExport = GetEntitiesList(entities, SRID);
                var croquis2 = new CroquisWKTFileIO();
                croquis2.Save(croquisFile, layer.Metadata, entitiesToExport, SRID);
            }
        }

        /// <summary>
        /// Example: shapes with SRIDs 1, 1 and 2 and toSrid 2 give one projector, keyed 1; the
        /// entity in SRID 2 and any entity with a null Shape are returned unchanged. Distinct keeps
        /// ToDictionary from receiving duplicate keys, and the input is enumerated twice.
        /// </summary>
        private List<Types.Geometry.IGeometryEntity> GetEntitiesList(IEnumerable<Types.Geometry.IGeometryEntity> entities, int toSrid)
        {
            // Precompute Transformations
            var dic = (from entity in entities
                       where NeedsProjection(entity, toSrid)
                       select entity.Shape.SRID).Distinct().Select(fromSrid => geoTrfFactory.CreateProjector(fromSrid, toSrid, Mallas.W84)).ToDictionary(trf => trf.FromSRID);

            // The output keeps the input order and length, with one item per input entity.
            return entities.Select(entity => GetEntity(entity, toSrid, dic)).ToList();
        }

        private static bool NeedsProjection(Types.Geometry.IGeometryEntity entity, int toSrid)
        {
            // Entities without a Shape are never projected and pass through as they are.
            return entity.Shape != null && entity.Shape.SRID != toSrid;
        }

        private static Types.Geometry.IGeometryEntity GetEntity(Types.Geometry.IGeometryEntity entity, int toSrid, IDictionary<int, IGeoTrf> dic)
        {
            if (NeedsProjection(entity, toSrid)) 
                return GetProjectedEntity(entity, dic);
            return entity;
        }

        private static Types.Geometry.IGeometryEntity GetProjectedEntity(Types.Geometry.IGeometryEntity entity, IDictionary<int, IGeoTrf> dic)
        {
            int fromSrid = entity.Shape.SRID;
            // The lookup always succeeds, because the dictionary was built from entities that
            // passed the same NeedsProjection test.
            var trf = dic[fromSrid];
            var result = entity.Clone();
            // The transform is applied to the clone's Shape rather than to the entity that was
            // passed in.
            result.Shape.ChangeSRID(trf);
            return result;
        }
    }
}
