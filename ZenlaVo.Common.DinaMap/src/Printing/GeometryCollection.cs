/*
 * Holds a layer and a list of geometries, and derives two results from them. The first is the
 * bounding box of all the geometries, tagged with an SRID. The second is a multipolygon built only
 * from their polygonal shapes.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Math;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.Printing
{
    public class GeometryCollection
    {
        public GeometryCollection()
        {
            Geometries = new List<IGeometryEntity>();
        }

        public DocumentModel.VectorLayer Layer { get; set; }
        public IList<IGeometryEntity> Geometries { get; set; }

        public BoxEntity GetBox()
        {
            // Null or empty input gives null rather than an empty box.
            if (Geometries == null || Geometries.Count == 0)
                return null;

            // The SRID comes from the first geometry that has a shape, or the type's default when
            // none has one; the extent comes from DoubleBox.Union over the whole list.
            return new BoxEntity(Geometries.Where(g => g.Shape != null)
                .Select(g=>g.Shape.SRID).FirstOrDefault(), DoubleBox.Union(Geometries));
        }

        public DoubleMultiPolygon GetRegion()
        {
            DoubleMultiPolygon region = null;
            
            if (Geometries != null)
            {
                foreach (GeometryEntity e in Geometries)
                {
                    
                    if (e.Shape != null)
                    {
                        // Lines, points and null shapes are skipped, so the result stays null when
                        // nothing polygonal is found.
                        if (e.Shape is DoublePolygon || e.Shape is DoubleMultiPolygon)
                        {
                            // The region takes the SRID of the first polygonal shape; later shapes
                            // are added without checking theirs.
                            if (region == null)
                                region = new DoubleMultiPolygon(e.Shape.SRID);

                            if (e.Shape is DoublePolygon)
                                region.Add((DoublePolygon)e.Shape);
                            else if (e.Shape is DoubleMultiPolygon)
                                region.AddRange((DoubleMultiPolygon)e.Shape);
                            
                        }
                    }
                }
            }

            return region;
        }
    }
}
