/*
 * Holds one batch of entities fetched for a box and answers box queries over them through a
 * spatial index built on the first query. Every box, from entities and from queries, is first
 * projected into the document's SRID, with one projector kept per source SRID. Add and Clear drop
 * the index so the next query rebuilds it.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class VectoLayerCache
  {
    public BoxEntity CacheBox { get; private set; }
    public IList<IGeometryEntity> Entities { get; set; }

    private readonly Document document;
    private readonly Dictionary<int, IGeoTrf> transformations;

    public VectoLayerCache(Document document)
    {
      this.document = document;
      this.transformations = new Dictionary<int, IGeoTrf>();
    }

    public void Add(DoubleBox box, int srid, IList<IGeometryEntity> entities)
    {
      cacheIndex = null;
      CacheBox = new BoxEntity(srid, box);
      Entities = entities;
    }

    public void Clear()
    {
      cacheIndex = null;
      this.CacheBox = null;
      this.Entities = null;
      this.transformations.Clear();
    }

    private ISpatialIndex cacheIndex;

    /// <summary>
    /// The index only narrows the candidates. The Where keeps entities whose transformed box
    /// overlaps the query box, so a partial overlap is enough.
    /// </summary>
    public IList<IGeometryEntity> FindGeometriesContainedInBox(DoubleBox box, int boxSRID)
    {
      this.CreateIndex();
      box = this.TransformBox(box, boxSRID);
      return cacheIndex.Query(box).
                        Cast<EntityTagged>().
                        Where(et => et.Box.Overlaps(box)).
                        Select(et => et.Entity).
                        ToList();
    }

    private void CreateIndex()
    {
      if (cacheIndex != null)
        return;

      cacheIndex = document.SpatialIndexFactory.CreateSpatialIndex();
      if (Entities != null)
      {
        foreach (IGeometryEntity entity in this.Entities)
        {
          IGeometryShape shape = entity.Shape;
          // Entities with no shape or an empty shape never enter the index and can't be returned.
          if (shape != null && !shape.IsEmpty)
          {
            DoubleBox box = this.TransformBox(shape.Box, shape.SRID);
            EntityTagged tagged = new EntityTagged { Entity = entity, Box = box };
            cacheIndex.Insert(box, tagged);
          }
        }
      }
    }

    private DoubleBox TransformBox(DoubleBox box, int boxSRID)
    {
      IGeoTrf tr = this.GetTrf(boxSRID);
      if (tr != null)
        box = tr.Trf(box);

      return box;
    }

    private IGeoTrf GetTrf(int srid)
    {
      // A non-positive SRID, or the document's own SRID, means no projection, and the box passes
      // through unchanged.
      if (srid > 0 && srid != document.SRID)
      {
        IGeoTrf tr;
        if (!transformations.TryGetValue(srid, out tr))
        {
          tr = document.GeoTrfFactory.CreateProjector(srid, document.SRID, Mallas._2009);
          // Kept until Clear.
          transformations[srid] = tr;
        }

        return tr;
      }

      return null;
    }

    private class EntityTagged
    {
      public IGeometryEntity Entity { get; set; }
      public DoubleBox Box { get; set; }
    }
  }
}
