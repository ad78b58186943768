/*
 * A typed list of IGeometry built on CollectionBase that raises events around every insert, remove
 * and clear, and keeps a day-precision Date taken from the geometries written into it. Add, Insert
 * and the indexer setter first run createDate, which may replace Date from the data row behind the
 * geometry. CollectionBase's hooks forward to the Inserting/Inserted, Removing/Removed and
 * Clearing/Cleared events, and each completed change also raises CollectionChanged unless
 * SuspendEvents is set. Box merges the members' bounds, and the Extract, Simplify, ResolverBucles
 * and CleanLoops methods run containment tests or in-place repairs through PolyBoolOp and Snapper.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Bratetia.Geometry
{
	public class GeometryCollection : CollectionBase
	{
		public GeometryCollection()
		{
			// Date starts as today; later writes through createDate can replace it.
			Date = DateTime.Today;
		}

		public GeometryCollection(GeometryCollection igs) : this()
		{
			AddRange(igs);
		}

		/// <summary>
		/// Each element is cast to IGeometry, so a non-geometry element throws InvalidCastException
		/// and leaves the earlier elements already added.
		/// </summary>
		public GeometryCollection(IList igs) : this()
		{
			for (int i = 0; i < igs.Count; i++)
				this.Add((IGeometry)igs[i]);
		}

		public GeometryCollection(IGeometry[] igs) : this()
		{
			this.AddRange(igs);
		}

		/// <summary>
		/// Incremented on each OnCollectionChanged call and counted back down to zero after
		/// handlers have run unsuspended.
		/// </summary>
		private int preventNestedEvents;
		private bool suspendEvents;
		/// <summary>
		/// Setting false always raises CollectionChanged with null args, even if it was already
		/// false, so changes made while suspended end in one notification.
		/// </summary>
		public bool SuspendEvents
		{
			get { return suspendEvents; }
			set 
			{
				suspendEvents = value; 
				if ( !suspendEvents )
					OnCollectionChanged(null);
			}
		}

		/// <summary>
		/// Static, so it applies to every collection: when true, createDate returns at once and
		/// Date keeps its value.
		/// </summary>
		public static bool IgnoreDate;
		DateTime date;
		/// <summary>
		/// Both accessors drop the time of day.
		/// </summary>
		public DateTime Date 
		{
			get { return date.Date; }
			protected set { date=value.Date; }
		}

		/// <summary>
		/// Returns null when empty or when no member yields a box. Example: members [null, empty
		/// GArea, A, B] stop the first loop at i=2 with A's box, and the second loop unions B's box
		/// into it.
		/// </summary>
		public XBox Box
		{
			get
			{
				if (Count == 0) return null;

				XBox _box = null;
				int i=0;
				for(i=0;i<Count;i++){
					if(this[i]!=null)
						if(!(this[i] is GArea) || ((GArea)this[i]).Count!=0){
							_box = this[i].Box;
							if(_box!=null)
								break;
						}
				}
				if(_box==null)
					return _box;
				// Starts after the member that supplied the first box and applies the same null
				// and empty-area skips.
				for(int j=i+1;j<Count;j++)
				{
					if(this[j]!=null)
						if(!(this[j] is GArea) || ((GArea)this[j]).Count!=0)
							_box.Union(this[j].Box);
				}
				return _box;
			}
		}

		public event System.EventHandler CollectionChanged = delegate { };

		/// <summary>
		/// While events are suspended the counter keeps growing; the next unsuspended call invokes
		/// the handlers and then decrements it back to zero.
		/// </summary>
		protected virtual void OnCollectionChanged(EventArgs e)
		{
			int NewPreventStackIndex;
			NewPreventStackIndex = System.Threading.Interlocked.Increment(ref this.preventNestedEvents);

			if ( !suspendEvents )
			{
				CollectionChanged(this, e);

				while (this.preventNestedEvents > 0)
				{
					int DiscardStackIndex = System.Threading.Interlocked.Decrement(ref this.preventNestedEvents);
				}
			}
		}

		#region Forwarding List event's
		/// <summary>
		/// CollectionBase calls OnClear before the items go and OnClearComplete after, so Clearing
		/// sees the old contents and Cleared the empty list.
		/// </summary>
		protected override void OnClear()
		{
			OnClearing(null);
		}
		/// <summary>
		/// The index and value are wrapped so Inserting handlers know where the item will land
		/// before it is stored.
		/// </summary>
		protected override void OnInsert(int i, object value)
		{
			CollectionEventArgs e = new CollectionEventArgs(i,value);
			OnInserting(e);
		}
		protected override void OnRemove(int i, object value)
		{
			CollectionEventArgs e = new CollectionEventArgs(i,value);
			OnRemoving(e);
		}

		/// <summary>
		/// Each completion hook raises its specific event first and CollectionChanged second, so
		/// both see the list already changed.
		/// </summary>
		protected override void OnClearComplete()
		{
			OnCleared(null);
			OnCollectionChanged(null);
		}
		protected override void OnInsertComplete(int i, object value)
		{
			CollectionEventArgs e = new CollectionEventArgs(i,value);
			OnInserted(e);
			OnCollectionChanged(null);
		}
		protected override void OnRemoveComplete(int i, object value)
		{
			CollectionEventArgs e = new CollectionEventArgs(i,value);
			OnRemoved(e);
			OnCollectionChanged(null);
		}
		#endregion

#region Clearing event

		/// <summary>
		/// Every event starts with an empty delegate, so raising it needs no null check.
		/// </summary>
		public event System.EventHandler Clearing = delegate { };
		protected virtual void OnClearing(EventArgs e)
		{
			if ( !suspendEvents )
				Clearing(this, e);
		}

		public event System.EventHandler Cleared = delegate { };
		protected virtual void OnCleared(EventArgs e)
		{
			if ( !suspendEvents )
				Cleared(this, e);
		}
#endregion

#region Inserting and inserted events
		public event CollectionEventHandler Inserting = delegate { };
		protected virtual void OnInserting(CollectionEventArgs e)
		{
			if ( !suspendEvents )
				Inserting(this, e);
		}

		public event CollectionEventHandler Inserted = delegate { };
		protected virtual void OnInserted(CollectionEventArgs e)
		{
			if ( !suspendEvents )
				Inserted(this, e);
		}
#endregion

#region Removing and removed events
		public event CollectionEventHandler Removing = delegate { };
		protected virtual void OnRemoving(CollectionEventArgs e)
		{
			if ( !suspendEvents )
				Removing(this, e);
		}

		public event CollectionEventHandler Removed = delegate { };
		protected virtual void OnRemoved(CollectionEventArgs e)
		{
			if ( !suspendEvents )
				Removed(this, e);
		}
		#endregion

		public delegate void CollectionEventHandler(object sender, CollectionEventArgs e);

		/// <summary>
		/// Index defaults to -1, but the constructor always overwrites it.
		/// </summary>
		public class CollectionEventArgs : EventArgs
		{
			int i = -1;
			object val;

			public CollectionEventArgs(int i, object value)
			{
				this.i = i;
				this.Value = value; 
			}

			public int Index
			{
				get { return i; }
				set { i = value; }
			}

			public object Value
			{
                get { return val; }
				set { val = value; }
			}
		}

		/// <summary>
		/// The setter runs createDate before storing, so Date follows the newly written geometry.
		/// </summary>
		public IGeometry this[Int32 i]
		{
			get 	{ return (IGeometry)List[i]; }
			set 
			{
				this.createDate(value);
				List[i] = value; 
			}
		}

		public int Add(IGeometry ig)
		{
			this.createDate(ig);
			return List.Add(ig);
		}

        /// <summary>
        /// Precedence: the row table's "Date" extended property, then the row's "Date" column, with
        /// DBNull or a missing column keeping the current Date. A geometry with no Row sets Date to
        /// today, even if the collection held an older date.
        /// </summary>
        private void createDate(IGeometry g)
        {
            if (IgnoreDate) return;

            // This local shadows the field; this.date below is the collection's current value.
            DateTime date;
            date = DateTime.Today;
            if (g.Row != null)
            {
                object o = g.Row.Table.ExtendedProperties["Date"];
                if (o == null)
                {
                    int iDate = g.Row.Table.Columns.IndexOf("Date");
                    if (iDate >= 0)
                    {
                        object oDate = g.Row[iDate];
                        if (oDate is DBNull)
                        {
                            date = this.date;
                        }
                        else
                        {
                            date = ((DateTime)oDate).Date;
                        }
                    }
                    else
                    {
                        date = this.date;
                    }
                }
                else
                {
                    date= (DateTime)o;
                    date=date.Date;
                }
            }
            this.Date = date;
        }

		/// <summary>
		/// Scans backwards so RemoveAt does not shift indices not yet visited; every element equal
		/// to ig is removed, each firing its own remove events.
		/// </summary>
		public void Remove(IGeometry ig)
		{
			for(int i = Count-1; i>=0; i--)
				if (this[i].Equals(ig))
                    List.RemoveAt(i);
		}

		public void Insert(int i, IGeometry ig)
		{
			this.createDate(ig);
			List.Insert(i, ig);
		}

		public bool Contains(IGeometry ig)
		{
			for(int i = Count-1; i>=0; i--)
				if (this[i].Equals(ig))
					return true;
			return false;
		}

		public void AddRange(IGeometry[] igs)
		{
			for (int i = 0; i < igs.Length; i++)
				this.Add(igs[i]);
		}

		public void AddRange(GeometryCollection igs)
		{
			for (int i = 0; i < igs.Count; i++)
				this.Add(igs[i]);
		}

		public void CopyTo(IGeometry[] array, int i)
		{
			List.CopyTo(array, i);
		}

		/// <summary>
		/// Because the scan runs backwards, the last matching index is returned, not the first.
		/// </summary>
		public int IndexOf(IGeometry ig)
		{
			for(int i = Count-1; i>=0; i--)
				if (this[i].Equals(ig))
					return i;
			return -1;
		}

        public void RaiseCollectionChanged()
        {
            OnCollectionChanged(new EventArgs());
        }

		/// <summary>
		/// ExtractAllContained repeats a geometry only if this collection holds it more than once;
		/// the Contains check keeps one of each.
		/// </summary>
		public GeometryCollection ExtractContained(GArea ga)
		{
			GeometryCollection contained = ExtractAllContained(ga);

			//Solo uno de cada.
			GeometryCollection res = new GeometryCollection();
			foreach (IGeometry g in contained)
				if (!res.Contains(g))
                    res.Add(g);

			return res;
		}

        /// <summary>
        /// Membership depends only on Overlaps; no duplicates are removed.
        /// </summary>
        public GeometryCollection ExtractOverlapping(GArea gArea)
        {
            GeometryCollection retValue = new GeometryCollection();
            foreach (IGeometry g in this)
            {
                if (g.Overlaps(gArea))
                    retValue.Add(g);
            }
            return retValue;
        }

        /// <summary>
        /// Applies ExtractAdd to each member against one area; members of other types than point,
        /// area or line are skipped.
        /// </summary>
        [Obsolete("Este método hace una comprobación de interioridad mal codificada. No se borra por si hay algún problema de compatibilidad, pero no debería ser usada. Consultar con mlopez")]
		public GeometryCollection ExtractAllContained(GArea ga)
		{
			GeometryCollection contained = new GeometryCollection();
			foreach (IGeometry g in this)
			{
				ExtractAdd(contained, g, ga);
			}
			return contained;
		}

		public GeometryCollection ExtractContained(GAreaCollection ga)
		{
			GeometryCollection contained = ExtractAllContained(ga);

			//Solo uno de cada.
			GeometryCollection res = new GeometryCollection();
			foreach (IGeometry g in contained)
				if (!res.Contains(g))
                    res.Add(g);

			return res;
		}

        /// <summary>
        /// Pairs every member with every area, so a geometry inside two areas appears twice;
        /// ExtractContained(GAreaCollection) drops the repeats.
        /// </summary>
        [Obsolete("Este método hace una comprobación de interioridad mal codificada. No se borra por si hay algún problema de compatibilidad, pero no debería ser usada. Consultar con mlopez")]
        public GeometryCollection ExtractAllContained(GAreaCollection gaCol)
		{
			GeometryCollection contained = new GeometryCollection();
			foreach(IGeometry g in this)
			{
				foreach (GArea ga in gaCol)
				{
					ExtractAdd(contained, g, ga);
				}
			}
			return contained;
		}

		/// <summary>
		/// An area counts as contained when its intersection with ga is one piece whose surface
		/// minus gr's surface truncates to zero. Example: 100.4 against 100 gives 0.4, cast to 0,
		/// added; 101.2 gives 1, not added. A line throws and aborts the whole extraction.
		/// </summary>
		private static void ExtractAdd(GeometryCollection contained, IGeometry g, GArea ga)
		{
			if (g is XPoint)
			{
				if (ga.Contains((XPoint)g))
					contained.Add(g);
			}
			else if (g is GArea)
			{
				GArea gr = (GArea)g;
				GAreaCollection gac=PolyBoolOp.Intersection(ga,gr);
				if (gac.Count==1){
					if((int)(gac[0].Surface - gr.Surface) == 0)
						contained.Add(gr);
				}
			}
			else if(g is GLine)
			{
                throw new ApplicationException("No se puede comprobar si una linea está contenida en un polígono por que en teoría no deberían de existir líneas en polígonos. Esto archivo tiene líneas y polígonos, por lo que este archivo no se puede usar.");
			}
		}

        /// <summary>
        /// Keeps one of each result of ExtractAllContaining.
        /// </summary>
        [Obsolete("Este método hace una comprobación de interioridad mal codificada. No se borra por si hay algún problema de compatibilidad, pero no debería ser usada. Consultar con mlopez")]
		public GeometryCollection ExtractContaining(IGeometry inIg)
		{
			GeometryCollection containing = ExtractAllContaining(inIg);

			//Solo uno de cada.
			GeometryCollection res = new GeometryCollection();
			foreach(IGeometry g in containing)
				if (!res.Contains(g))
                    res.Add(g);

			return res;
		}

        /// <summary>
        /// For an area input, keeps members whose single-piece intersection with it matches the
        /// input's surface after truncation; for a GPoint, keeps areas containing it. Input of any
        /// other type returns an empty collection.
        /// </summary>
        [Obsolete("Este método hace una comprobación de interioridad mal codificada. No se borra por si hay algún problema de compatibilidad, pero no debería ser usada. Consultar con mlopez")]
        public GeometryCollection ExtractAllContaining(IGeometry inIg)
		{
			GeometryCollection containing = new GeometryCollection();
			
			if (inIg is GArea)
			{
				GArea ga = inIg as GArea;
				foreach (IGeometry g in this)
				{
					if (g is GArea)
					{
						GArea gr = (GArea)g;
						GAreaCollection gac=PolyBoolOp.Intersection(ga,gr);
						if (gac.Count==1){
							if((int)(gac[0].Surface - ga.Surface) == 0)
							{
                                containing.Add(gr);
							}
						}
					}
				}
			}
			else if(inIg is GLine)
			{
                throw new ApplicationException("No se puede comprobar si una linea contiene un polígono por que en teoría no deberían de existir líneas en polígonos. Esto archivo tiene líneas y polígonos, por lo que este archivo no se puede usar.");
			}
			else if(inIg is GPoint)
			{
				GPoint p = inIg as GPoint;
				foreach (IGeometry g in this)
				{
					if (g is GArea)
					{
						GArea ga = g as GArea;
						if (ga.Contains((XPoint)p))
                            containing.Add(ga);
					}
				}
			}
			return containing;
		}

		/// <summary>
		/// Members are changed in place without collection events; an unsupported type throws after
		/// earlier members have already been simplified.
		/// </summary>
		public void Simplify(double tol)
		{
			foreach(IGeometry g in this)
			{
				if (g is GArea)
				{
					GArea ga = g as GArea;
					foreach (GRing r in ga)
						r.Simplify(tol);
				}
				else if (g is GLine)
				{
					((GLine)g).Simplify(tol);
				}
				else
					throw new Exception($"El tipo '{g.Type}' no está suportado en esta función");
			}
		}

		/// <summary>
		/// For each looped GArea, element 0 of the result becomes its shape. Extra elements larger
		/// than supEliminar are reported with a new GArea built from the member before reshaping,
		/// carrying its Oid, PK and LyrId. Example: surfaces [_, 5, 0.5] with supEliminar 1 keep
		/// only the 5 loop. An empty result leaves the member unchanged.
		/// </summary>
		public void ResolverBucles(double tol, double supEliminar, out List<GeometryWithLoops> buclesNoResueltos, bool roundCoordinates)
		{
			buclesNoResueltos = new List<GeometryWithLoops>();
			for(int i=0;i<this.Count;i++){
				if(this[i] as GArea!=null)
					if(((GArea)this[i]).HasLoops()){
						GeometryCollection buffered = PolyBoolOp.ResolverBucles(((GArea)this[i]),tol, roundCoordinates);
						//En buffered[0] estaa la geometria resuelta
						if(buffered.Count==1)
							((GArea)this[i]).SetShape(buffered[0]);
						else if(buffered.Count>1){
							//Crear varios bucles a partir del GAC de geos descartados
							GAreaCollection loops = new GAreaCollection();
							for(int p=1;p<buffered.Count;p++){
								GArea gLoop = (GArea)buffered[p];
								if(gLoop.Surface>supEliminar)
									loops.Add(gLoop);
							}
							if(loops.Count>0){
								GArea ga = new GArea((GArea)this[i]);
								ga.Oid = this[i].Oid;
								ga.PK = this[i].PK;
								ga.LyrId = this[i].LyrId;
								GeometryWithLoops gWithLoops = new GeometryWithLoops(ga,loops);
								buclesNoResueltos.Add(gWithLoops);
							}
							((GArea)this[i]).SetShape(buffered[0]);
						}
					}
				}
		}

		/// <summary>
		/// Same repair with roundCoordinates set to true.
		/// </summary>
		public void ResolverBucles(double tol, double supEliminar, out List<GeometryWithLoops> buclesNoResueltos)
        {
            ResolverBucles(tol, supEliminar, out buclesNoResueltos, true);
		}

		/// <summary>
		/// Pairs the area as it was before reshaping with the loops split off from it.
		/// </summary>
		public class GeometryWithLoops
		{
			public GArea OriginalGeometry;
            public GAreaCollection Loops;

            public GeometryWithLoops(GArea originalGeometry, GAreaCollection loops) 
			{
				this.OriginalGeometry = originalGeometry;
				this.Loops = loops;
			}
		}

		/// <summary>
		/// Works only on gac, not on this collection: shared nodes are snapped across all areas
		/// first, then each area is rebuilt with a zero buffer.
		/// </summary>
		public void CleanLoops(GAreaCollection gac)
		{
			CleanShared((GeometryCollection)gac);
			for(int i=0;i<gac.Count;i++)
				CleanLoops(gac[i]);
		}

		/// <summary>
		/// Gathers the points of every geometry into one ring and snaps the geometries onto those
		/// nodes.
		/// </summary>
		private static void CleanShared(GeometryCollection gc)
		{
            Snapper snap;
            XPointCollection gpc;
			GRing gr;
			using (BlockTimer timer = new BlockTimer())
			{
				snap = new Snapper();
				gpc = Snapper.ExtractPoints(gc);
				gr = new GRing(gpc);
				snap.SnapToNodes(gc, gr);
			}
		}

		/// <summary>
		/// A zero-distance buffer rebuilds the area; the result replaces its shape.
		/// </summary>
		private static void CleanLoops(GArea gi)
		{
			using (BlockTimer timer = new BlockTimer())
			{
				GAreaCollection gac = PolyBoolOp.Buffer(gi, 0);
				SetAreaCollectionGeometry(gi, gac);
			}
		}

		/// <summary>
		/// When the buffer returns no pieces the area keeps its shape; otherwise it takes the shape
		/// of the first piece.
		/// </summary>
		private static void SetAreaCollectionGeometry(GArea gi, GAreaCollection gac)
		{
			if (gac.Count > 0)
			{
				for (int i = 0; i < gac.Count; i++)
				{
					gi.SetShape(gac[0]);
				}
			}
		}
	}
}
