using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using System.Data;

namespace Bratetia.Geometry
{
  /// <summary>
  /// Almacén de objetos tipo IIndexabe optimizado.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class QuadTreeIndexerEx2<T>
  {
    /// <summary>
    /// Argument bundle for MatchesSegmentFilter, passed through QueryWithCriteria as an object.
    /// </summary>
    internal struct QueryArgs
    {
      internal GSegment Segment;
      internal XBox SegmentBox;
      internal double Tolerance;
      internal ToleranceUnits Units;
    }

    /// <summary>
    /// LastNode is reused only while it holds fewer than this many items, so the lookup shortcut
    /// does not overfill one node.
    /// </summary>
    protected const int maxItems = 5;
    internal Indexing.QuadTreeNode<T> Root;
    /// <summary>
    /// Minimum node width passed down as minSizeAccepted; it is recomputed on construction and on
    /// resize.
    /// </summary>
    double optimusRectSize = -1;
    /// <summary>
    /// Maps caller ids to their BoundedItem; Count, lookup, Disconect and Reindex all go through
    /// it.
    /// </summary>
    protected Hashtable hshIdGeom;
    /// <summary>
    /// Items in the tree with no entry of their own in hshIdGeom (a null or repeated id), kept so
    /// Resize can insert them again.
    /// </summary>
    List<Indexing.BoundedItem<T>> itemsSinId = new List<Indexing.BoundedItem<T>>();
    bool loadTest;
    /// <summary>
    /// Not used by the shown code.
    /// </summary>
    internal long NextId = 1;
    /// <summary>
    /// Owner node of the most recent insert, used to skip the descent from the root for clustered
    /// inserts.
    /// </summary>
    internal Indexing.QuadTreeNode<T> LastNode;

    /// <summary>
    /// Crea un QuadTree optimo para almacenar objetos del tipo IIndexable
    /// </summary>
    /// <param name="worldRect"></param>
    /// <param name="hashCapacity"></param>
    public QuadTreeIndexerEx2(XBox worldRect, int hashCapacity)
    {
      this.InitializeIndex(worldRect, hashCapacity);
    }

    public XBox WorldRect
    {
      get
      {
        return Root.Bounds;
      }
    }

    protected double OptimusRectSize
    {
      get
      {
        return optimusRectSize;
      }
    }

    public int Count
    {
      get
      {
        return this.hshIdGeom.Count;
      }
    }

    public bool UseLazyLoad
    {
      get
      {
        return loadTest;
      }
    }


    /// <summary>
    /// Crea un QuadTree optimo y le deja preparado para trabajar 
    /// con objetos de tipo GArea cuyo campo PK del tipo long (SigpacFeaturePk) 
    /// contiene un valor unico que los identifica.
    /// </summary>
    /// <param name="gc"></param>
    /// <returns></returns>
    public static QuadTreeIndexerEx2<GArea> FactoryAsGArea(GAreaCollection gc)
    {
      // Rejects a null or empty collection, and also one whose first element is empty.
      if (gc == null || gc.Count == 0 || gc[0].Count == 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8135), Indexing.EmbeddedResources.dp(8262));
      }

      XBox box = gc.Box;
      // Grows the world box by half its width so later inserts near the edge seldom trigger
      // Resize.
      box.Inflate(box.Width * 0.5);

      QuadTreeIndexerEx2<GArea> toReturn = new QuadTreeIndexerEx2<GArea>(
        box, gc.Count + 10);

      for (int i = 0; i < gc.Count; i++)
      {
        // The id pairs the layer with the PK; a duplicate id is indexed in the tree but not added
        // to the id table.
        toReturn.Insert(gc[i], new SigpacFeatureInternalId(gc[i].LyrId, gc[i].PK));
      }

      return toReturn;
    }

    /// <summary>
    /// Crea un QuadTree optimo y le deja preparado para trabajar 
    /// con objetos de tipo GArea cuyo campo PK del tipo long (SigpacFeaturePk) 
    /// contiene un valor unico que los identifica.
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="idLayer"></param>
    /// <returns></returns>
    public static QuadTreeIndexerEx2<GArea> FactoryAsGArea(DataTable dt, long idLayer)
    {
      if (dt == null || dt.Rows.Count == 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8267), Indexing.EmbeddedResources.dp(8382));
      }
      XBox box = QuadTreeIndexerEx2<T>.BoundsFromTable(dt);
      // Margin of 0.3 × width, smaller than the 0.5 used for collections.
      box.Inflate(box.Width * 0.3);

      QuadTreeIndexerEx2<GArea> toReturn = new QuadTreeIndexerEx2<GArea>(
        box, dt.Rows.Count + 10);

      int idPos = dt.Columns.IndexOf(Indexing.EmbeddedResources.dp(8387));
      if (idPos < 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8402), Indexing.EmbeddedResources.dp(8382));
      }
      int idPk = dt.Columns.IndexOf(Indexing.EmbeddedResources.dp(1735));
      if (idPk < 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8596), Indexing.EmbeddedResources.dp(8382));
      }

      for (int i = 0; i < dt.Rows.Count; i++)
      {
        if (dt.Rows[i].RowState == DataRowState.Deleted)
        {
          continue;
        }
        // The geometry column holds packed GArea bytes; a DBNull value throws on the cast.
        GArea ga = GArea.UnPack((byte[])dt.Rows[i][idPos]);

        toReturn.Insert(ga, new SigpacFeatureInternalId(idLayer, Convert.ToInt64(dt.Rows[i][idPk])));
      }

      return toReturn;
    }

    /// <summary>
    /// Crea un QuadTree optimo y le deja preparado para trabajar 
    /// con objetos de tipo SqlGeometry cuyo campo PK del tipo long (SigpacFeaturePk) 
    /// contiene un valor unico que los identifica.
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="idLayer"></param>
    /// <returns></returns>
    public static QuadTreeIndexerEx2<SqlGeometry> FactoryAsSqlGeometry(DataTable dt, long idLayer)
    {
      if (dt == null || dt.Rows.Count == 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8267), Indexing.EmbeddedResources.dp(8382));
      }
      XBox box = QuadTreeIndexerEx2<T>.BoundsFromTable(dt);
      box.Inflate(box.Width * 0.3);

      QuadTreeIndexerEx2<SqlGeometry> toReturn = new QuadTreeIndexerEx2<SqlGeometry>(
        box, dt.Rows.Count + 10);

      int idPos = dt.Columns.IndexOf(Indexing.EmbeddedResources.dp(8387));
      if (idPos < 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8786), Indexing.EmbeddedResources.dp(8382));
      }
      int idPk = dt.Columns.IndexOf(Indexing.EmbeddedResources.dp(1735));
      if (idPk < 0)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(8992), Indexing.EmbeddedResources.dp(8382));
      }

      for (int i = 0; i < dt.Rows.Count; i++)
      {
        if (dt.Rows[i].RowState == DataRowState.Deleted)
        {
          continue;
        }
        GArea ga = GArea.UnPack((byte[])dt.Rows[i][idPos]);

        SqlGeometry g = PolyBoolOp.GAreaToSqlGeometry(ga);

        // Geometries that SQL Server reports as invalid are repaired with MakeValid before
        // indexing.
        if (!g.STIsValid())
        {
          g = g.MakeValid();
        }

        // The box comes from the row's stored bound columns, not from the repaired geometry.
        toReturn.Insert(g, QuadTreeIndexerEx2<T>.BoundsFromRow(dt.Rows[i]), 
          new SigpacFeatureInternalId(idLayer, Convert.ToInt64(dt.Rows[i][idPk])));
      }

      return toReturn;
    }

    /// <summary>
    /// Union of row boxes; deleted or detached rows are skipped, and null is returned when none
    /// remain.
    /// </summary>
    internal static XBox BoundsFromTable(DataTable dt)
    {
      XBox boxToReturn = null;

      for (int i = 0; i < dt.Rows.Count; i++)
      {
        DataRow r = dt.Rows[i];
        XBox t = QuadTreeIndexerEx2<T>.BoundsFromRow(r);
        if (t != null)
        {
          if (boxToReturn == null)
          {
            boxToReturn = t;
          }
          else
          {
            // Grows the first row's box in place; that box is the one returned by the first
            // BoundsFromRow call.
            boxToReturn.Union(t);
          }
        }
      }

      return boxToReturn;
    }

    internal static XBox BoundsFromRow(DataRow row)
    {
      // The fields of deleted or detached rows cannot be read, so they contribute no box.
      if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
      {
        return null;
      }

      XBox boxToReturn = new XBox(
        Convert.ToDouble(row[Indexing.EmbeddedResources.dp(9194)]),
        Convert.ToDouble(row[Indexing.EmbeddedResources.dp(9205)]),
        Convert.ToDouble(row[Indexing.EmbeddedResources.dp(9216)]),
        Convert.ToDouble(row[Indexing.EmbeddedResources.dp(9227)]));

      return boxToReturn;
    }


    internal void InitializeIndex(XBox worldRect, int capacidadInicialHastItems)
    {
      // At least 100 slots are reserved in the id table.
      if (capacidadInicialHastItems < 100)
      {
        capacidadInicialHastItems = 100;
      }
      if (worldRect.X1 == Double.MinValue || worldRect.Y1 == Double.MinValue
        || worldRect.X1 == Double.MaxValue || worldRect.Y1 == Double.MinValue)
      {
        throw new ArgumentException(Indexing.EmbeddedResources.dp(9238));
      }

      // Minimum node width: one 32nd of the world's longer side. For example, a world 64000 wide
      // gives 2000.
      optimusRectSize = System.Math.Max(worldRect.Width, worldRect.Height) / 32;

      hshIdGeom = new Hashtable(capacidadInicialHastItems);

      Root = new Indexing.QuadTreeNode<T>(worldRect);
    }

    /// <summary>
    /// Insert an geom into the tree
    /// </summary>
    /// <param name="geom"></param>
    /// <param name="idGeom"></param>
    public void Insert(IIndexable geom, object idGeom)
    {
      // The geometry must actually be a T; otherwise the cast throws.
      Insert((T)(object)geom, new XBox(geom.X1, geom.Y1, geom.X2, geom.Y2), idGeom);
    }


    /// <summary>
    /// Insert an geom into the tree
    /// </summary>
    /// <param name="geom"></param>
    /// <param name="geomBox"></param>
    /// <param name="idGeom"></param>
    public void Insert(T geom, XBox geomBox, object idGeom)
    {
      Indexing.BoundedItem<T> qItem = new Indexing.BoundedItem<T>(geom, geomBox);
      bool insertedInLastNode = false;

      if (this.LastNode != null)
      {
        // Shortcut: if the last owner node still has room and contains the box, insert there
        // without descending from the root.
        if (this.LastNode.Items.Count < maxItems)
        {
          if (this.LastNode.Bounds.Contains(qItem.Box))
          {
            this.LastNode.Insert(qItem, OptimusRectSize);
            insertedInLastNode = true;
          }
        }
      }

      if (!insertedInLastNode)
      {
        // Only a box that does not overlap the root triggers a resize. A box that overlaps the
        // root but is not contained by it stays in the root's items.
        if (!Root.OverlapsBounds(qItem.Box))
        {
          // LastNode would point into the discarded tree after Resize.
          this.LastNode = null;
          XBox newBox = new XBox(Root.Bounds);
          newBox.Union(qItem.Box);
          // Inflates by twice the width of the union, leaving room for growth in every direction.
          newBox.Inflate(newBox.Width * 2);

          this.Resize(newBox);
        }
        Root.Insert(qItem, OptimusRectSize);
      }

      // Link is the node that finally kept the item, even after redistribution.
      LastNode = qItem.Link;
      // A null id is indexed but cannot be found by id later; a repeated id keeps the first item
      // in the table.
      if (idGeom != null && hshIdGeom[idGeom] == null)
      {
        hshIdGeom.Add(idGeom, qItem);
      }
      else
      {
        itemsSinId.Add(qItem);
      }
    }

    public T GetItems(object idGeom)
    {
      // Returns default(T) when the id is unknown.
      Indexing.BoundedItem<T> qI = (Indexing.BoundedItem<T>)hshIdGeom[idGeom];

      if (qI != null)
      {
        return qI.Value;
      }
      else
      {
        return default(T);
      }
    }

    /// <summary>
    /// Disconect an geom from the Tree.
    /// </summary>
    /// <param name="idGeom"></param>
    public void Disconect(object idGeom)
    {
      Indexing.BoundedItem<T> qIToDisconect = (Indexing.BoundedItem<T>)hshIdGeom[idGeom];
      if (qIToDisconect != null)
      {
        // Removes the item from its owner node via Link; if that node was split after insertion
        // and the item moved, Link still names the node where it was inserted.
        Indexing.QuadTreeNode<T> qNodeToDisconect = qIToDisconect.Link;
        hshIdGeom.Remove(idGeom);

        qNodeToDisconect.Remove(qIToDisconect);
      }

    }

    public void Reindex(T geom, XBox boxGeom, object idGeom)
    {
      //Recuperamos el antiguo.
      Indexing.BoundedItem<T> qItem = (Indexing.BoundedItem<T>)hshIdGeom[idGeom];
      if (qItem == null)
      {
        // Reindexing an id that is not in the table throws.
        throw new Exception(Indexing.EmbeddedResources.dp(9446) + idGeom.ToString() + Indexing.EmbeddedResources.dp(9513));
      }

      XBox ampliationEstimation = new XBox(boxGeom);
      Indexing.QuadTreeNode<T> currentFather = qItem.Link;


      //1er desplazamiento = el item sigue entrando en su caja (no ha tenido que cambiar de cel·la).
      //En tal caso, por velocidad, simplemente se le reasigna un nuevo bbox --> Lo más rapido.
      if (currentFather.Bounds.Contains(ampliationEstimation))
      {
        // The item still fits its current node, so it is replaced there without a descent from the
        // root.
        currentFather.Remove(qItem);

        Indexing.BoundedItem<T> qNewItem = new Indexing.BoundedItem<T>(geom, ampliationEstimation);
        qNewItem.Link = currentFather;

        hshIdGeom[idGeom] = qNewItem;


        // Inserting again at that node lets it drop into a deeper child if one now fits.
        currentFather.Insert(qNewItem, this.optimusRectSize);
      }
      else
      {
        //2on desplazamiento --> Se quita y se vuelve a insertar desde la raiz.
        currentFather.Remove(qItem);
        // The id is removed first so Insert adds the new item instead of keeping the old entry.
        hshIdGeom.Remove(idGeom);
        this.Insert(geom, boxGeom, idGeom);
      }
    }

    public void Resize(XBox newWorld)
    {
      // Copies the id table because Insert adds back to hshIdGeom while the items are re-inserted.
      Hashtable tablaAux = new Hashtable(hshIdGeom.Count);
      foreach (object idGeom in hshIdGeom.Keys)
      {
        Indexing.BoundedItem<T> qItem = (Indexing.BoundedItem<T>)hshIdGeom[idGeom];
        tablaAux.Add(idGeom, qItem);
      }
      hshIdGeom = new Hashtable(tablaAux.Count);
      List<Indexing.BoundedItem<T>> sinIdAux = itemsSinId;
      itemsSinId = new List<Indexing.BoundedItem<T>>();
      Root.Clear();
      Root = null;
      // LastNode belongs to the discarded tree; the items below must go into the new one.
      this.LastNode = null;

      // Uses a divisor of 64 here, while InitializeIndex uses 32, so resized trees split to finer
      // nodes.
      optimusRectSize = System.Math.Max(newWorld.Width, newWorld.Height) / 64;
      Root = new Indexing.QuadTreeNode<T>(newWorld);

      foreach (object idGeom in tablaAux.Keys)
      {
        Indexing.BoundedItem<T> qItem = (Indexing.BoundedItem<T>)tablaAux[idGeom];
        Insert(qItem.Value, qItem.Box, idGeom);
      }
      // Items without an entry in the id table go back in as well, still without one.
      foreach (Indexing.BoundedItem<T> qItem in sinIdAux)
      {
        Insert(qItem.Value, qItem.Box, null);
      }

    }

    public List<T> Overlapping(XPoint Point)
    {
      return this.Root.QueryPoint(Point);
    }
    public List<T> Overlapping(IIndexable ig)
    {
      XBox box = new XBox(ig.X1, ig.Y1, ig.X2, ig.Y2);
      return this.Overlapping(box);
    }
    public List<T> Overlapping(XBox Rect)
    {
      return Root.QueryBox(Rect);
    }

    /// <summary>
    /// Return a list of the objects that are overlapped with the envelope and meet the BoxAcceptingCriteria
    /// </summary>
    /// <param name="fun"></param>
    /// <param name="aditionalArgumentForFiltering"></param>
    public List<T> Overlapping(BoxAcceptingCriteria fun, object aditionalArgumentForFiltering)
    {
      return Root.QueryWithCriteria(fun, aditionalArgumentForFiltering);
    }

    static double GetDistancePointFromSeg(GSegment seg, XPoint pt, ToleranceUnits unit)
    {
      if (unit == ToleranceUnits.InMeters)
      {
        return seg.Distance(pt);
      }
      else
      {
        // Both the segment and the point are projected into the UTM zone of the point, so
        // distances are in metres even if the segment crosses a zone edge.
        UtmProjector projector = UtmProjector.GetInstance();
        short huso = projector.GetUtmZone(pt);

        GSegment newSeg = new GSegment(
          projector.GeoToUtm(seg.P0, huso),
          projector.GeoToUtm(seg.P1, huso));
        XPoint newPt = projector.GeoToUtm(pt, huso);

        return newSeg.Distance(newPt);
      }
    }

    internal bool MatchesSegmentFilter(XBox box, object argument)
    {
      QueryArgs param = (QueryArgs)argument;

      // Node and item boxes that miss the segment's box, grown by the tolerance, are rejected
      // before any distance test.
      XBox reach = new XBox(param.SegmentBox);
      reach.Inflate(param.Tolerance);
      if (!reach.Overlaps(box))
      {
        return false;
      }

      //Primera comprobación, si la envolvente del segmento está contenido en la caja
      //aceptamos el caso.
      if (box.Contains(param.SegmentBox))
      {
        return true;
      }

      XPoint boxPt = box.Center;

      double distanceLRLine = 0;
      if (param.Units == ToleranceUnits.InMeters)
      {
        double distanceSeg = (param.Segment.Distance(boxPt));
        // Half the diagonal of the box is subtracted. For a 10 by 10 box at distance 20 this
        // gives 12.9, which is compared with the tolerance.
        distanceLRLine = distanceSeg - (
          System.Math.Sqrt(box.Width * box.Width + box.Height * box.Height) / 2);
      }
      else
      {
        double distanceSeg = QuadTreeIndexerEx2<T>.GetDistancePointFromSeg(
          param.Segment, boxPt, param.Units);

        //El radio de una caja --> Diagonal / 2
        UtmProjector projector = UtmProjector.GetInstance();
        short huso = projector.GetUtmZone(boxPt);
        GSegment diag = new GSegment(
          projector.GeoToUtm(box.P1, huso),
          projector.GeoToUtm(box.maxCorner, huso));
        double radius = diag.Length() / 2;
        distanceLRLine = distanceSeg - radius;
      }

      if (distanceLRLine < param.Tolerance)
      {
        return true;
      }
      else
      {
        return false;
      }
    }


    /// <summary>
    /// Return a list of the objects whose box lies within the given tolerance of the segment
    /// </summary>
    /// <param name="seg"></param>
    /// <param name="tolerance"></param>
    /// <param name="tolUnits"></param>
    /// <param name="fun"></param>
    /// <param name="aditionalArgumentForFiltering"></param>
    public List<T> Overlapping(GSegment seg, double tolerance, ToleranceUnits tolUnits,
      BoxAcceptingCriteria fun, object aditionalArgumentForFiltering)
    {
      QueryArgs ffp = new QueryArgs();
      ffp.Segment = seg;
      ffp.Tolerance = tolerance;
      ffp.Units = tolUnits;
      ffp.SegmentBox = seg.XBox;

      // The passed criterion and its argument are not used; only the segment filter is applied.
      return Root.QueryWithCriteria(new BoxAcceptingCriteria(this.MatchesSegmentFilter), ffp);
    }


    /// <summary>
    /// Return all items in the tree.
    /// </summary>
    /// <returns></returns>
    public List<T> GetAllItems()
    {
      return Root.CollectAll();
    }
  }
}
