using System;
using System.Collections.Generic;
using Bratetia.Geometry;


namespace Indexing
{
    #region SETTINGS PUNTOS
    /// <summary>
    /// Elemento de tipo punto almacenado en el QuadTree de puntos.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    internal class PointEntry<T0> where T0 : Bratetia.Geometry.IIsPoint
    {
      /// <summary>
      /// The stored point; its CenterPoint decides which node it goes to.
      /// </summary>
      private T0 point;
      /// <summary>
      /// Node whose Entries list holds this entry, set whenever the entry lands in a node.
      /// </summary>
      private PointQuadNode<T0> ownerNode;

      public PointEntry(T0 point)
      {
        this.point = point;
      }

      public T0 Point
      {
        get { return point; }
        set { point = value; }
      }

      public PointQuadNode<T0> OwnerNode
      {
        get { return ownerNode; }
        set { ownerNode = value; }
      }
    }

    /// <summary>
    /// Es el nodo de QuadTree que contiene un almacén de objetos de tipo punto.
    /// Los hijos de cada cuadrante se crean a medida que se necesitan.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    internal class PointQuadNode<T0> where T0 : Bratetia.Geometry.IIsPoint
    {
      protected XBox NodeBounds;			    // Envelope, the box that contains the objects
      protected bool IsSubdivided;
      protected PointQuadNode<T0> NorthWestChild;
      protected PointQuadNode<T0> NorthEastChild;
      protected PointQuadNode<T0> SouthWestChild;
      protected PointQuadNode<T0> SouthEastChild;
      protected List<PointEntry<T0>> Entries;

      #region SETTINGS
      /// <summary>
      /// A leaf with this many entries tries to split.
      /// </summary>
      protected static int MinPointsToSplit = 7;

      #endregion SETTINGS

      public PointQuadNode(XBox box)
      {
        this.Bounds = box;
        IsSubdivided = false;
        Entries = new List<PointEntry<T0>>();
      }

      public XBox Bounds
      {
        get { return NodeBounds; }
        protected set { NodeBounds = value; }
      }

      /// <summary>
      /// Inserta un objeto de tipo punto en el arbol en su posición adecuada.
      /// </summary>
      /// <param name="theItem"></param>
      /// <param name="minSizeAccepted"></param>
      public void Insert(PointEntry<T0> theItem, double minSizeAccepted)
      {

        //Tratamos de introducirlo en un hijo; si no se puede, se queda en este nodo.
        if (TryInsertIntoChildren(theItem, minSizeAccepted) == false)
        {
          theItem.OwnerNode = this;
          this.Entries.Add(theItem);
          if (IsSubdivided == false)
          {
            if (Entries.Count >= MinPointsToSplit)
            {
              //Se puede desglosar este nodo??
              if (minSizeAccepted > 0 && this.NodeBounds.Width > minSizeAccepted)
              {
                this.SplitAndRedistribute(minSizeAccepted);
              }
            }
          }
        }
      }

      /// <summary>
      /// Intenta insertar en cualquiera de los hijos
      /// </summary>
      /// <param name="theItem"></param>
      /// <param name="minSizeAccepted"></param>
      /// <returns></returns>
      protected bool TryInsertIntoChildren(PointEntry<T0> theItem, double minSizeAccepted)
      {
        if (this.IsSubdivided == false)
        {
          // Same rule as the box tree: subdivide only when given a positive minimum size and the
          // node is wider than it.
          if (minSizeAccepted > 0 && this.NodeBounds.Width > minSizeAccepted)
          {
            this.MarkAsSubdivided();
          }
          else return false;
        }

        //Buscamos en cual de los 4 cuadrantes puede ir el punto y lo añadimos.
        PointQuadNode<T0> son = GetChildFor(theItem.Point.CenterPoint);
        if (son == null)
        {
          // Points outside this node's bounds stay in this node.
          return false;
        }
        else
        {
          son.Insert(theItem, minSizeAccepted);
          return true;
        }
      }

      /// <summary>
      /// Corchetea un nodo y reparte sus items en los fills.
      /// </summary>
      /// <remarks>
      /// Llamar a este método cuando Entries.Count es mucho
      /// </remarks>
      /// <param name="minSizeAccepted">Si no hay precision mínima pasar un 0</param>
      protected void SplitAndRedistribute(double minSizeAccepted)
      {
        this.MarkAsSubdivided();
        int idGeo = 0;
        // The index advances only when an entry stays here, because a moved entry is removed and
        // the next one shifts into its place.
        while (idGeo < Entries.Count)
        {
          if (TryInsertEntryAt(idGeo, minSizeAccepted) == false)
          {
            idGeo++;
          }
        }
      }

      /// <summary>
      /// Marca este nodo como no hoja; los hijos se crean cuando hacen falta.
      /// </summary>
      protected void MarkAsSubdivided()
      {


        if (IsSubdivided == true) { return; }

        IsSubdivided = true;
      }


      protected PointQuadNode<T0> GetChildFor(XPoint point)
      {
        if (IsSubdivided == false) { return null; }

        Quadrant type = this.GetQuadrant(point);

        switch (type)
        {
          case Quadrant.NorthWest:
            if (NorthWestChild == null) { NorthWestChild = new PointQuadNode<T0>(CreateChildBounds(Quadrant.NorthWest)); }
            return NorthWestChild;
          case Quadrant.NorthEast:
            if (NorthEastChild == null) { NorthEastChild = new PointQuadNode<T0>(CreateChildBounds(Quadrant.NorthEast)); }
            return NorthEastChild;
          case Quadrant.SouthWest:
            if (SouthWestChild == null) { SouthWestChild = new PointQuadNode<T0>(CreateChildBounds(Quadrant.SouthWest)); }
            return SouthWestChild;
          case Quadrant.SouthEast:
            if (SouthEastChild == null) { SouthEastChild = new PointQuadNode<T0>(CreateChildBounds(Quadrant.SouthEast)); }
            return SouthEastChild;
          case Quadrant.Outside:
            return null;
        }


        return null;
      }

      /// <summary>
      /// Obtiene en que cuadrante cae un punto
      /// </summary>
      /// <param name="point"></param>
      /// <returns></returns>
      internal Quadrant GetQuadrant(XPoint point)
      {

        //En mi no cabe...
        if (this.NodeBounds.Contains(point) == false) { return Quadrant.Outside; }

        XPoint midP3 = this.NodeBounds.Center;

        // Points on the vertical midline go west and points on the horizontal midline go north, so
        // every inside point maps to exactly one quadrant.
        if (point.X <= midP3.X)
        {
          if (point.Y >= midP3.Y)
          {
            return Quadrant.NorthWest;
          }
          else        //yy3<=mitjaY --> Abaix
          {
            return Quadrant.SouthWest;
          }
        }
        else          //xx1 > mitjaX
        {
          if (point.Y >= midP3.Y)
          {
            return Quadrant.NorthEast;
          }
          else        //yy3<=mitjaY
          {
            return Quadrant.SouthEast;
          }
        }
      }

      protected XBox CreateChildBounds(Quadrant type)
      {
        // Children split at the centre, matching the midpoint used by GetQuadrant.
        XPoint midP3 = new XPoint(NodeBounds.Center);

        switch (type)
        {
          case Quadrant.NorthWest:
            return new XBox(NodeBounds.X1, midP3.Y, midP3.X, NodeBounds.Y2);
          case Quadrant.NorthEast:
            return new XBox(midP3, NodeBounds.P2);
          case Quadrant.SouthWest:
            return new XBox(NodeBounds.P1, midP3);
          case Quadrant.SouthEast:
            return new XBox(midP3.X, NodeBounds.Y1, NodeBounds.X2, midP3.Y);
          default:
            throw new Exception(string.Format(EmbeddedResources.dp(8016), type));
        }
      }


      /// <summary>
      /// Intenta volver a insertar un objeto en un subnodo y lo quita de este nodo (ajuste)
      /// </summary>
      /// <param name="idItem">Id del sub-objeto que vol reinsertar</param>
      /// <param name="minSizeAccepted"></param>
      /// <returns></returns>
      public bool TryInsertEntryAt(int idItem, double minSizeAccepted)
      {


        // On success the entry at idItem is removed and later entries shift down by one.
        if (TryInsertIntoChildren(Entries[idItem], minSizeAccepted) == true)
        {
          this.RemoveAt(idItem);
          return true;
        }
        return false;
      }


      /// <summary>
      /// Devuelve un listado de todos los objetos contenidos en la caja.
      /// </summary>
      /// <param name="box"></param>
      public List<T0> QueryBox(XBox box)
      {
        List<T0> toReturn = new List<T0>();
        // Subtrees whose bounds miss the query box are skipped.
        if (this.NodeBounds.Overlaps(box) == false) { return toReturn; }

        //Miramos los elementos de este nodo.
        foreach (PointEntry<T0> item in Entries)
        {
          // A point is reported only if the query box contains its CenterPoint.
          if (box.Contains(item.Point.CenterPoint))
          {
            toReturn.Add(item.Point);
          }
        }

        //Miramos recursivamente los hijos
        if (this.IsSubdivided == true)
        {
          if (NorthWestChild != null)
          {
            toReturn.AddRange(NorthWestChild.QueryBox(box));
          }
          if (NorthEastChild != null)
          {
            toReturn.AddRange(NorthEastChild.QueryBox(box));
          }
          if (SouthWestChild != null)
          {
            toReturn.AddRange(SouthWestChild.QueryBox(box));
          }
          if (SouthEastChild != null)
          {
            toReturn.AddRange(SouthEastChild.QueryBox(box));
          }
        }

        return toReturn;
      }


      /// <summary>
      /// Devuelve un listado de todos los objetos contenidos en este nodo.
      /// </summary>
      public List<T0> CollectAll()
      {
        List<T0> toReturn = new List<T0>();

        foreach (PointEntry<T0> item in Entries)
        {
          toReturn.Add(item.Point);
        }

        if (this.IsSubdivided == true)
        {
          if (NorthWestChild != null)
          {
            toReturn.AddRange(NorthWestChild.CollectAll());
          }
          if (NorthEastChild != null)
          {
            toReturn.AddRange(NorthEastChild.CollectAll());
          }
          if (SouthWestChild != null)
          {
            toReturn.AddRange(SouthWestChild.CollectAll());
          }
          if (SouthEastChild != null)
          {
            toReturn.AddRange(SouthEastChild.CollectAll());
          }
        }

        return toReturn;
      }

      /// <summary>
      /// Free all contained resources.
      /// </summary>
      public void Clear()
      {
        if (IsSubdivided == true)
        {
          if (NorthWestChild != null) NorthWestChild.Clear();
          if (NorthEastChild != null) NorthEastChild.Clear();
          if (SouthWestChild != null) SouthWestChild.Clear();
          if (SouthEastChild != null) SouthEastChild.Clear();
          NorthWestChild = NorthEastChild = SouthWestChild = SouthEastChild = null;
        }
        while (this.Entries.Count > 0)
        {
          this.RemoveAt(0);
        }
      }

      /// <summary>
      /// remueve el elemento del Quad-Tree
      /// </summary>
      /// <param name="theItem"></param>
      public void Remove(PointEntry<T0> theItem)
      {
        // Only this node's list is searched; the caller passes the entry's OwnerNode.
        if (Entries.Contains(theItem))
          Entries.Remove(theItem);
      }

      protected void RemoveAt(int item)
      {
        if (item < Entries.Count)
        {
          Entries.RemoveAt(item);
        }
      }

      public bool OverlapsBounds(XBox box)
      {
        return box.Overlaps(NodeBounds);
      }

      internal enum Quadrant : int
      {
        NorthWest = 0,
        NorthEast = 1,
        SouthWest = 2,
        SouthEast = 3,
        Outside = 4,
      }
    }
    #endregion SETTINGS PUNTOS
}
