using System;
using System.Collections.Generic;
using Bratetia.Geometry;

namespace Indexing
{
    /// <summary>
    /// Es el nodo de QuadTree que contiene un almacén de objetos con su caja.
    /// Los hijos de cada cuadrante se crean a medida que se necesitan.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    internal class QuadTreeNode<T0>
    {
      /// <summary>
      /// Area covered by this node; an item is kept here or in a child only when this box contains
      /// the item's box.
      /// </summary>
      protected XBox NodeBounds;			    // Envelope, the box that contains the objects
      /// <summary>
      /// Once set it is never cleared by the shown code; children are created lazily after that.
      /// </summary>
      protected bool IsSubdivided;		                // flag for cut or uncut
      protected QuadTreeNode<T0> NorthWestChild;
      protected QuadTreeNode<T0> NorthEastChild;
      protected QuadTreeNode<T0> SouthWestChild;
      protected QuadTreeNode<T0> SouthEastChild;
      /// <summary>
      /// Set only for the middle nodes made by CreateSubnodes; quadrant children are built with the
      /// parentless constructor, so it is null there.
      /// </summary>
      protected QuadTreeNode<T0> Parent;
      internal List<BoundedItem<T0>> Items;
      /// <summary>
      /// Five boxes of a third of the node's width and height, laid across the midlines, so an item
      /// that straddles a midline can still go deeper than this node.
      /// </summary>
      protected List<QuadTreeNode<T0>> Subnodes; 	//Nodes straddling the quadrant borders, or null if they haven't been created

      #region SETTINGS
      /// <summary>
      /// With more than SplitThreshold + 2 items in a subdivided node, the middle nodes are created
      /// on the next insert.
      /// </summary>
      protected static int SplitThreshold = 5;
      /// <summary>
      /// Reaching this many items splits the node even when the width-based test would not allow
      /// it.
      /// </summary>
      protected static int ForceSplitCount = 20;
      /// <summary>
      /// Exceeding this count only writes the count to the console; the node keeps growing.
      /// </summary>
      private int maxItemsPerNode = 30;
      #endregion SETTINGS
      
      /// <summary>
      /// Middle node constructor: keeps a reference to the node that made it.
      /// </summary>
      public QuadTreeNode(QuadTreeNode<T0> far, XBox newBox)
      {
        Parent = far;
        NodeBounds = newBox;
        IsSubdivided = false;
        Items = new List<BoundedItem<T0>>();
      }
      public QuadTreeNode(XBox newBox)
      {
        Parent = null;
        NodeBounds = newBox;
        IsSubdivided = false;
        Items = new List<BoundedItem<T0>>();
      }

      public XBox Bounds
      {
        get { return NodeBounds; }
        protected set { NodeBounds = value; }
      }
		
      /// <summary>
      /// Insert an item (IIndexable) knowing its box.
      /// </summary>
      /// <param name="theItem"></param>
      /// <param name="minSizeAccepted"></param>
      public void Insert(BoundedItem<T0> theItem, double minSizeAccepted)
      {
        // Middle nodes are created only once a subdivided node has filled up, so sparse nodes keep
        // just the four quadrant slots.
        if (this.Items.Count > SplitThreshold + 2)
        {
          if (IsSubdivided == true)
            if (Subnodes == null)
            {
              this.CreateSubnodes();
            }
        }

        // An item stays in this node only when no child fully contains its box; it then records
        // this node as its owner in Link.
        if (this.TryInsertIntoChildren(theItem, minSizeAccepted) == false)
        {
          theItem.Link = this;
          this.Items.Add(theItem);

          // Exceeding the limit only reports the count; the item is still added.
          if (Items.Count > maxItemsPerNode)
          {
            Console.WriteLine(Items.Count);
          }

          if (IsSubdivided == false)
          {
            // Two gates on width: width × 10⁶ must exceed minSizeAccepted, and then either width ×
            // 10 exceeds it with at least SplitThreshold items, or ForceSplitCount items are
            // present. For example, with minSizeAccepted 100, a node 5 wide passes both gates once
            // it holds 5 items.
            if (((NodeBounds.Width * 1000000) > minSizeAccepted))
            {
              if ((NodeBounds.Width * 10 > minSizeAccepted && Items.Count >= SplitThreshold) ||
                (Items.Count >= ForceSplitCount))
              {
                this.SplitAndRedistribute(minSizeAccepted);
              }
            }
          }
        }
      }

      /// <summary>
      /// Try to insert an item in one of the sons of the current node.
      /// </summary>
      /// <param name="theItem"></param>
      /// <param name="minSizeAccepted"></param>
      /// <returns></returns>
      protected bool TryInsertIntoChildren(BoundedItem<T0> theItem, double minSizeAccepted)
      {
        // A leaf becomes subdivided here only if a positive minimum size is given and the node is
        // wider than it; otherwise the item stays in this node.
        if (this.IsSubdivided == false)
        {
          if (minSizeAccepted > 0 && this.NodeBounds.Width > minSizeAccepted)
          {
            this.MarkAsSubdivided();
          }
          else return false;
        }

        //Miramos en cual de nuestros hijos cae el item:
        QuadTreeNode<T0> son = this.GetChildFor(theItem.Box);
        // No single child contains the box, so the item belongs to this node.
        if (son == null)
        {
          return false;
        }
        {
          son.Insert(theItem, minSizeAccepted);
          return true;
        }
      }

      /// <summary>
      /// Mark the node as divided; the sons are created when needed.
      /// </summary>
      protected void MarkAsSubdivided()
      {
        if (IsSubdivided == true)
        {
          return;
        }
        else
        {
          IsSubdivided = true;
        }
      }

      /// <summary>
      /// Create the nodes that straddle the borders between the quadrants.
      /// </summary>
      protected void CreateSubnodes()
      {
        if (Subnodes != null)
        {
          return;
        }

        // Thirds of the node's extent; the five middle boxes are centred on the midlines (north,
        // east, south, west and centre bands).
        double newSideZ = NodeBounds.Height / 3;
        double newSideX = NodeBounds.Width / 3;
        double doubleSideZ = NodeBounds.Height * 2 / 3;
        double doubleSideX = NodeBounds.Width * 2 / 3;
        //Create the son nodes
        Subnodes = new List<QuadTreeNode<T0>>();
        // Order matters: GetChildFor returns the first middle node that contains the box.
        Subnodes.Add(new QuadTreeNode<T0>(this, new XBox(NodeBounds.X1, NodeBounds.Y1 + newSideZ, NodeBounds.X1 + newSideX, NodeBounds.Y1 + doubleSideZ)));
        Subnodes.Add(new QuadTreeNode<T0>(this, new XBox(NodeBounds.X1 + newSideX, NodeBounds.Y1 + doubleSideZ, NodeBounds.X1 + doubleSideX, NodeBounds.Y2)));
        Subnodes.Add(new QuadTreeNode<T0>(this, new XBox(NodeBounds.X1 + doubleSideX, NodeBounds.Y1 + newSideZ, NodeBounds.X2, NodeBounds.Y1 + doubleSideZ)));
        Subnodes.Add(new QuadTreeNode<T0>(this, new XBox(NodeBounds.X1 + newSideX, NodeBounds.Y1, NodeBounds.X1 + doubleSideX, NodeBounds.Y1 + newSideZ)));
        Subnodes.Add(new QuadTreeNode<T0>(this, new XBox(NodeBounds.X1 + newSideX, NodeBounds.Y1 + newSideZ, NodeBounds.X1 + doubleSideX, NodeBounds.Y1 + doubleSideZ)));
      }

      /// <summary>
      /// Divide the node and distribute its Items on its sons. 
      /// </summary>
      /// <remarks>
      /// Call this method just when Items.Count> (High Number).
      /// </remarks>
      /// <param name="minSizeAccepted">If no minSize is elegated sent 0</param>
      protected void SplitAndRedistribute(double minSizeAccepted)
      {

        // Walks Items by index; a successful move removes the entry at idItem, so the index
        // advances only when an item stays here.
        this.MarkAsSubdivided();

        int idItem = 0;
        while (idItem < Items.Count)
        {
          if (TryInsertItemAt(idItem, minSizeAccepted) == false)
          {
            idItem++;
          }
        }

      }

      /// <summary>
      /// Obtains the son node marked by a box.
      /// </summary>
      /// <param name="box"></param>
      /// <returns>null if doesn't exists</returns>
      protected QuadTreeNode<T0> GetChildFor(XBox box)
      {
        // A leaf hands out no children.
        if(IsSubdivided == false) { return null; }

        // The four quadrants are tried first; the middle nodes are a fallback for boxes that cross
        // a midline.
        Quadrant type = this.GetQuadrant(box);
        switch (type)
        {
          case Quadrant.NorthWest:
            // Quadrant children are created on first use with the one-argument constructor, so
            // they have no Parent.
            if (NorthWestChild == null) { NorthWestChild = new QuadTreeNode<T0>(CreateChildBounds(Quadrant.NorthWest)); }
            return NorthWestChild;

          case Quadrant.NorthEast:
            if (NorthEastChild == null) { NorthEastChild = new QuadTreeNode<T0>(CreateChildBounds(Quadrant.NorthEast)); }
            return NorthEastChild;

          case Quadrant.SouthWest:
            if (SouthWestChild == null) { SouthWestChild = new QuadTreeNode<T0>(CreateChildBounds(Quadrant.SouthWest)); }
            return SouthWestChild;

          case Quadrant.SouthEast:
            if (SouthEastChild == null) { SouthEastChild = new QuadTreeNode<T0>(CreateChildBounds(Quadrant.SouthEast)); }
            return SouthEastChild;
        }

        //Cercam entre els seus fills
        if (Subnodes != null)
        {
          for (int i = 0; i < Subnodes.Count; i++)
          {
            QuadTreeNode<T0> nSon = Subnodes[i];
            if (nSon.Bounds.Contains(box))
            {
              return nSon;
            }
          }
        }

        return null;
      }

      /// <summary>
      /// Outside means either that the box is not within this node or that it crosses a midline;
      /// both lead to the middle nodes or keep the item here.
      /// </summary>
      internal Quadrant GetQuadrant(XBox box)
      {
        //En mi no cabe...
        if (this.NodeBounds.Contains(box) == false) { return Quadrant.Outside; }



          // Boxes that touch the midline from the west or south side count as inside that half,
          // because the tests use <=.
          double midX = (this.NodeBounds.P1.X + this.NodeBounds.P2.X) / 2;
          double midY = (this.NodeBounds.P1.Y + this.NodeBounds.P2.Y) / 2;

          //w.pt2.x<=mitjaX
          if (box.P2.X <= midX)
          {
            //p1.y>=p3.y --> NO ES d'Abaix
            if (box.P1.Y >= midY)
            {
              return Quadrant.NorthWest;
            }
            //w.p3.y<=mitjaY --> Abaix
            else
              if (box.P2.Y <= midY)
              {
                return Quadrant.SouthWest;
              }
              else
              {
                return Quadrant.Outside;
              }
          }
          //w.p1.x < mitjaX
          else
            if (box.P1.X < midX)
            {
              return Quadrant.Outside;
            }
            //w.p1.y>=mitjaY
            else
              if (box.P1.Y >= midY)
              {
                return Quadrant.NorthEast;
              }
            //w.p3.y<=mitjaY
              else
                if (box.P2.Y <= midY)
                {
                  return Quadrant.SouthEast;
                }
                else
                {
                  return Quadrant.Outside;
                }


      }

      protected XBox CreateChildBounds(Quadrant type)
      {
      
          // Children are exact halves split at the node centre, so each quadrant child's box
          // matches what GetQuadrant tested.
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
              // Only the four quadrants have child boxes; Outside reaching here throws.
              throw new Exception(string.Format(EmbeddedResources.dp(8016), type));
          }
        

      }

      /// <summary>
      /// Insert again an item already inserted into one of the sons and remove it from this node (for settings)
      /// </summary>
      /// <param name="idItem">Id of the item in the list</param>
      /// <param name="minSizeAccepted"></param>
      /// <returns></returns>
      public bool TryInsertItemAt(int idItem, double minSizeAccepted)
      {


        // On success the entry at idItem is removed, so the next entry shifts into idItem; callers
        // must not advance the index.
        if (TryInsertIntoChildren(Items[idItem], minSizeAccepted) == true)
        {
          this.RemoveAt(idItem);
          return true;
        }
        return false;
      }

      /// <summary>
      /// Return a list of the objects that are overlapped with the point
      /// </summary>
      /// <param name="Point"></param>
      public List<T0> QueryPoint(XPoint Point)
      {
        List<T0> toReturn = new List<T0>();
        // Pruned by node bounds: an item is found only when it sits in a node whose box contains
        // the point, which holds because nodes contain their items.
        if (NodeBounds.Contains(Point) == false) { return toReturn; }

        //Miramos el contenido de cada uno de nuestros hijos.
        foreach (BoundedItem<T0> item in Items)
        {
          bool contenDins = item.Box.Contains(Point);

          if (contenDins == true)
          {
            toReturn.Add(item.Value);
          }
        }

        // Subnodes are searched as well, because straddling items are stored there.
        if (this.IsSubdivided == true)
        {
          if (NorthWestChild != null)
          {
            toReturn.AddRange(NorthWestChild.QueryPoint(Point));
          }
          if (NorthEastChild != null)
          {
            toReturn.AddRange(NorthEastChild.QueryPoint(Point));
          }
          if (SouthWestChild != null)
          {
            toReturn.AddRange(SouthWestChild.QueryPoint(Point));
          }
          if (SouthEastChild != null)
          {
            toReturn.AddRange(SouthEastChild.QueryPoint(Point));
          }

          if (Subnodes != null)
          {
            foreach (QuadTreeNode<T0> nSon in Subnodes)
            {
              toReturn.AddRange(nSon.QueryPoint(Point));
            }
          }
        }



        return toReturn;
      }

      /// <summary>
      /// Return a list of the objects that are overlapped with the box
      /// </summary>
      /// <param name="box"></param>
      public List<T0> QueryBox(XBox box)
      {
        List<T0> toReturn = new List<T0>();
        // Prunes whole subtrees whose bounds miss the query box.
        if (this.NodeBounds.Overlaps(box) == false) { return toReturn; }

        //Mirem el contingut de cadascun dels nostres fills.
        foreach (BoundedItem<T0> item in Items)
        {
          if (item.Box.Overlaps(box))
          {
            toReturn.Add(item.Value);
          }
        }

        if (this.IsSubdivided == true)
        {
          //Mirem subarbre per a cada un dels fills.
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
          if (Subnodes != null)
          {
            foreach (QuadTreeNode<T0> nSon in Subnodes)
            {
              toReturn.AddRange(nSon.QueryBox(box));
            }
          }
        }

        return toReturn;
      }

      /// <summary>
      /// Return a list of the objects whose box meets the BoxAcceptingCriteria
      /// </summary>
      /// <param name="fun"></param>
      /// <param name="argAicional"></param>
      public List<T0> QueryWithCriteria(BoxAcceptingCriteria fun, object argAicional)
      {
        List<T0> toReturn = new List<T0>();

        //Si la caja que estamos examinando no pasa el criterio no entramos en nada
        if (fun(this.NodeBounds, argAicional) == false) { return toReturn; }


        //Mirem el contingut de cadascun dels nostres fills.
        foreach (BoundedItem<T0> item in Items)
        {
          if (fun(item.Box, argAicional) == true)
          {
            toReturn.Add(item.Value);
          }
        }

        if (this.IsSubdivided == true)
        {
          //Mirem subarbre per a cada un dels fills. Si algún no pasa el criterio
          //simplemente ni se entra en su arbol

          if (NorthWestChild != null)
          {
            toReturn.AddRange(NorthWestChild.QueryWithCriteria(fun, argAicional));
          }
          if (NorthEastChild != null)
          {
            toReturn.AddRange(NorthEastChild.QueryWithCriteria(fun, argAicional));
          }
          if (SouthWestChild != null)
          {
            toReturn.AddRange(SouthWestChild.QueryWithCriteria(fun, argAicional));
          }
          if (SouthEastChild != null)
          {
            toReturn.AddRange(SouthEastChild.QueryWithCriteria(fun, argAicional));
          }

          if (Subnodes != null)
          {
            foreach (QuadTreeNode<T0> nSon in Subnodes)
            {
              // Middle nodes are tested before recursing, although the recursive call tests its
              // own box again.
              if (fun(nSon.Bounds, argAicional) == true)
              {
                toReturn.AddRange(nSon.QueryWithCriteria(fun, argAicional));
              }
            }
          }
        }

        return toReturn;
      }

      /// <summary>
      /// Return the items indexed in this node, its quadrant sons and its middle nodes.
      /// </summary>
      public List<T0> CollectAll()
      {
        List<T0> toReturn = new List<T0>();

        foreach (BoundedItem<T0> item in Items)
        {
          {
            toReturn.Add(item.Value);
          }
        }

        // Middle nodes are visited as well, because straddling items are stored in Subnodes.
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
          if (Subnodes != null)
          {
            foreach (QuadTreeNode<T0> nSon in Subnodes)
            {
              toReturn.AddRange(nSon.CollectAll());
            }
          }
        }

        return toReturn;
      }

      /// <summary>
      /// Free all contained resources.
      /// </summary>
      public void Clear()
      {
        // Children are cleared before the references are dropped, so items held deeper are
        // released too.
        if (IsSubdivided == true)
        {
          if (NorthWestChild != null) NorthWestChild.Clear();
          if (NorthEastChild != null) NorthEastChild.Clear();
          if (SouthWestChild != null) SouthWestChild.Clear();
          if (SouthEastChild != null) SouthEastChild.Clear();
          NorthWestChild = null;
          NorthEastChild = null;
          SouthWestChild = null;
          SouthEastChild = null;
          if (Subnodes != null)
          {
            foreach (QuadTreeNode<T0> nSon in Subnodes)
            {
              nSon.Clear();
            }
            Subnodes = null;
          }
        }
        while (this.Items.Count > 0)
        {
          this.RemoveAt(0);
        }
      }

      /// <summary>
      /// Remove ap item inserted from the quad-three.
      /// </summary>
      /// <param name="theItem"></param>
      public void Remove(BoundedItem<T0> theItem)
      {
        // Removes only from this node's own list; the caller must pass the owning node, taken from
        // the item's Link.
        if (Items.Contains(theItem))
          Items.Remove(theItem);
      }

      protected void RemoveAt(int item)
      {
        // An index past the end is ignored rather than throwing.
        if (item < Items.Count)
        {
          Items.RemoveAt(item);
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
}
