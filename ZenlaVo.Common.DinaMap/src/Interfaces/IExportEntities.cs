/*
 * The four Export methods each take a VectorLayer and a list of IGeometryEntity and return
 * nothing. Both Temporal methods take a schema path and return a string, and the WKT one also
 * takes an int SRID.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IExportEntities
    {
        void ExportToShape(VectorLayer layer, IList<IGeometryEntity> entities);
        void ExportToKML(VectorLayer layer, IList<IGeometryEntity> entities);
        void ExportToCroquis(VectorLayer layer, IList<IGeometryEntity> entities);
        void ExportToCroquisWKT(VectorLayer layer, IList<IGeometryEntity> entities);
        string TemporalToCroquis(string pathSchema);
        string TemporalToCroquisWKT(string pathSchema, int srid);
    }
}
