namespace Bratetia.Geometry
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Ajuste topologico de areas.
	/// </summary>
	public partial class SnapperArea
	{
		#region Fields
		double _tol;
		double _tol2;

		GAreaCollection _gacToSnap;
		bool _onlyIntersectionInVertices;
		bool _allowLoopsWhenSnapping;
		XBox _limitBox;

		Hashtable _htAllSegments;

		QuadTreeIndexerEx _qtiSegmentsInTolerance;
		Hashtable _ht_segmentsInTolerance;
		Hashtable _ht_areasToSnap;

		Hashtable _htCandidateSegments;

		QuadTreeIndexerEx _qtipL1;

		Hashtable _htNodes;
		QuadTreeIndexerEx _qtiNodes;
		int _oidx;

		#endregion

		#region Constructors
		/// <summary>
		/// Crea un nuevo ajustador de areas.
		/// </summary>
		/// <param name="gacToSnap">Areas que se quieren ajustar.</param>
		/// <param name="tolerance">Tolerancia de ajuste.</param>
		/// <param name="addPointsInIntersectionMasterSegments">Indica si hay que ajustar intersecciones en vértices o también en bordes.</param>
		/// <param name="allowLoopsWhenSnapping">Indica si se permiten lazos al ajustar.</param>
		public SnapperArea(GAreaCollection gacToSnap, double tolerance, 
			bool addPointsInIntersectionMasterSegments, bool allowLoopsWhenSnapping)
		{
			_tol = tolerance;
			// Kept squared so that distances can be compared with Distance2 without taking a
			// square root.
			_tol2 = tolerance * tolerance;

			_gacToSnap = gacToSnap;
			_allowLoopsWhenSnapping = allowLoopsWhenSnapping;
			// The parameter name and the field name disagree; the field name is used as it stands
			// elsewhere in this class.
			_onlyIntersectionInVertices = addPointsInIntersectionMasterSegments;
			_limitBox = gacToSnap.Box;
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Indica si dos anillos son equivalentes con una determinada tolerancia.
		/// </summary>
		/// <param name="ring1">Anillo sobre el que se quiere comparar.</param>
		/// <param name="ring2">Anillo sobre el que se compara.</param>
		/// <param name="tolerance">Tolerancia.</param>
		/// <returns>Cierto si los anillos son equivalentes con respecto a la tolerancia facilitada.</returns>
		public static bool GRingInTolerance(GRing ring1, GRing ring2, double tolerance)
		{
			return ring1.Equals(ring2, tolerance, ToleranceUnits.DinanetUnits);
		}

		/// <summary>
		/// Rota la ordenacion de los puntos del anillo indicado en el area suministrada.
		///  Los puntos referidos como literales en su sentido inicial eran: {0,1,2,0}.
		///  Tras la rotacion quedan como {1,2,0,1}.
		/// </summary>
		/// <param name="area">Area sobre la que se quiere hacer el cambio de ordenacion.</param>
		/// <param name="indexRing">Indice del anillo sobre el que se quiere hacer el cambio de ordenacion.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">El area no contiene el anillo con el indice indicado.</exception>
		public static void RotatePointsOfGArea(GArea area, int indexRing)
		{
			// Only the upper bound is checked; a negative index is left for the area indexer to
			// reject.
			if (indexRing >= area.Count)
			{
				throw new ArgumentOutOfRangeException("El area no contiene el anillo con el indice indicado");
			}

			// The copy is taken before Clear so that the old points can still be read while the
			// ring is rebuilt.
			GRing r2 = new GRing(area[indexRing]);
			// Borrar todos los puntos.
			area[indexRing].Clear();
			// Desde segundo punto.
			for (int i = 1; i < r2.Count; ++i)
			{
				area[indexRing].Add(r2[i]); 
			}
			// Cerrar con el segundo (que pasa a ser el primero)
			area[indexRing].Add(r2[1]); 
		}
		#endregion

		#region Methods
		/// <summary>
		/// Ajusta las areas entre si.
		/// </summary>
		public void Snap()
		{
			// These steps depend on each other in this order: segments, then classification, then
			// nodes, then snapping the areas.
			this._searchAreasBoundingCurveWithTolerance(_gacToSnap);
			this._distributeAreasBoundingCurveWithTolerance();
			this._snapNodes();
			this._snapAreas();
		}

		void _searchAreasBoundingCurveWithTolerance(GAreaCollection gac)
		{
			if (gac.Count == 0)
			{
				_htAllSegments = new Hashtable();
				return;
			}

			// The initial capacity of four segments per area is only a sizing hint.
			_htAllSegments = new Hashtable(gac.Count * 4);
			for (int i = 0; i < _gacToSnap.Count; ++i)
			{
				GArea ar = _gacToSnap[i];
				foreach (GLine gl in ar)
				{
					for (int j = 0; j < gl.Count - 1; ++j)
					{
						// Endpoints are rounded so that segments shared by neighbouring areas
						// produce equal keys despite tiny coordinate differences.
						GSegment gs0 = new GSegment(gl[j].Round(), gl[j + 1].Round());
						List<PointOwner> alk = (List<PointOwner>)_htAllSegments[gs0];
						if (alk == null)
						{
							alk = new List<PointOwner>();
							_htAllSegments.Add(gs0, alk);
						}
						// Each owner records the P0 of the segment as it was stored. When a
						// neighbour walks the same edge in the opposite direction, the recorded P0
						// is different.
						PointOwner k = new PointOwner(gs0.P0, i);
						alk.Add(k);
					}
				}
			}
		}

		void _distributeAreasBoundingCurveWithTolerance()
		{
			#region Distribute
			_ht_segmentsInTolerance = new Hashtable();
			_ht_areasToSnap = new Hashtable();
			_qtiSegmentsInTolerance = new QuadTreeIndexerEx(_limitBox, 200);
			_htCandidateSegments = new Hashtable(200);
			_qtipL1 = new QuadTreeIndexerEx(_limitBox, 200);
			int i = 0;
			foreach (GSegment gs in _htAllSegments.Keys)
			{
				++i;
				List<PointOwner> alk = (List<PointOwner>)_htAllSegments[gs]; // Areas propietarias del segmento.

				#region Check Inner/Interior segment
				bool isInnerSegment = false;
				if (alk.Count > 1)
				{
					for (int j = 1; j < alk.Count; ++j)
					{
						// A different P0 means the segment was also walked in reverse, which is
						// taken as an edge shared between two areas.
						if (!alk[j].Point.Equals(gs.P0))
						{
							// Segmento interno entre areas.
							isInnerSegment = true;
							break;
						}
					}
				}
				#endregion

				if (isInnerSegment)
				{
					#region L2
					_htCandidateSegments.Add(gs, alk);
					// Shared edges go into _qtipL1 so that _overlaps can refuse snap links that
					// would cross them.
					_qtipL1.Insert(gs, gs);
					#endregion
				}
				else
				{
					#region Proximity to master segments
					// An edge owned by only one side is a boundary that may need snapping, and its
					// area is marked for snapping.
					_ht_segmentsInTolerance.Add(gs, alk);
					_qtiSegmentsInTolerance.Insert(gs, i);

					// El area propietaria del segmento hay que ajustarla.
					if (!_ht_areasToSnap.Contains(alk[0].AreaIndex))
					{
						_ht_areasToSnap.Add(alk[0].AreaIndex, alk[0].AreaIndex);
					}
					#endregion
				}
			}
			#endregion
		}

		void _snapNodes()
		{
			_htNodes = new Hashtable(_ht_segmentsInTolerance.Count + 3);
			_qtiNodes = new QuadTreeIndexerEx(_limitBox, _ht_segmentsInTolerance.Count + 3);
			foreach (GSegment gs in _ht_segmentsInTolerance.Keys)
			{
				List<PointOwner> alk = (List<PointOwner>)_ht_segmentsInTolerance[gs]; // Areas propietarias del segmento.
				// Only the first owner is used to register both endpoints as nodes.
				this._snapNodes(gs.P0, alk[0].AreaIndex);
				this._snapNodes(gs.P1, alk[0].AreaIndex);
			}
		}

		void _snapAreas()
		{
			// Solo sobre areas a ajustar.
			for (int i = 0; i < _gacToSnap.Count; ++i)
			{
				// Areas with no boundary segment in tolerance are left untouched.
				if (!_ht_areasToSnap.ContainsKey(i))
				{
					continue;
				}

				GArea gaP = _gacToSnap[i]; // Area para ajustar todo su perimetro
				for (int iRing = 0; iRing < gaP.Count; ++iRing)
				{
					this._snapRing(gaP, iRing, (GLine)gaP[iRing]);
				}
			}
		}

		void _snapRing(GArea gaP, int iRing, GLine gl)
		{
			this._snapVerticesToNodes(gaP, iRing, gl);
			this._addPointsInEdges(gaP, iRing, gl);
			// After snapping, points closer together than 0.005 are collapsed, so no vertex is
			// repeated.
			gl.SetShape(gl.DropDuplicatePoints(0.005));
		}

		void _snapVerticesToNodes(GArea gaP, int iRing, GLine gl)
		{
			// The loop bound reads gl.Count on every pass because _snapXXPoint0 can remove
			// vertices and move j back.
			for (int j = 0; j < gl.Count - 1; ++j)
			{
				GSegment gs = new GSegment(gl[j], gl[j + 1]);
				if (!_ht_segmentsInTolerance.ContainsKey(gs))
				{
					continue;
				}

				XPoint pfa0 = gl[j];

				ProximityToNode ptn;
				// Only vertices that were not registered as nodes are moved. An exact match is left in
				// place.
				if (!_htNodes.Contains(pfa0))
				{
					XPoint ln = _snapNodes(pfa0, _qtiNodes, out ptn);
					if (ptn == ProximityToNode.InTolerance)
					{
						_snapXXPoint0(gl, ref j, ln);
					}
				}
			}
		}

		void _addPointsInEdges(GArea gaP, int iRing, GLine gl)
		{
			// Recorrer la linea de un extremo al otro añadiendo a cada segmento
			// los nodos cercanos que llegan de las areas vecinas.
			XPoint prev = gl[gl.Count - 1];
			// Walking backwards keeps the earlier indices valid while points are inserted after j.
			for (int j = gl.Count - 2; j >= 0; --j)
			{
				XPoint pt = gl[j];
				GSegment gs = new GSegment(pt, prev);
				if (_ht_segmentsInTolerance.ContainsKey(gs))
				{
					XPointCollection xpc = this._snapEdges(gaP, iRing, gl, gs);
					this._addVerticesAndSnap(gaP, gl, j, xpc);
				}

				prev = pt;
			}
		}
		#endregion

		#region Private Methods
		void _addVerticesAndSnap(GArea gaP, GLine glP, int j, XPointCollection xpc)
		{
			if (xpc.Count == 0)
			{
				return;
			}

			// If the area already has loops, or loops are allowed, the points are inserted without
			// a loop check.
			if (_allowLoopsWhenSnapping || gaP.HasLoops())
			{
				int i = j + 1;
				foreach (XPoint p in xpc)
				{
					// Every point is inserted at the same index, which reverses the list; since
					// xpc is ordered by distance to P1, the points end up running from P0 to P1.
					glP.Insert(i, p);
				}
			}
			else
			{
				// Evita crear lazos: si al insertar un punto aumentan los puntos de lazo, no se inserta.
				int nodeCountOfGraN = _getNodeCountOfComnElementG(gaP);
				int i = j + 1;
				foreach (XPoint p in xpc)
				{
					glP.Insert(i, p);
					// Loop points are counted over all rings of the area, so each trial insert
					// costs a full recount.
					if (_getNodeCountOfComnElementG(gaP) > nodeCountOfGraN)
					{ // Si crea un lazo no insertar.
						glP.RemoveAt(i);
					}
				}
			}
		}

		int _getNodeCountOfComnElementG(GArea gaP)
		{
			int i = 0;
			foreach (GRing gr in gaP)
			{
				i += gr.LoopPoints().Count;
			}

			return i;
		}

		XPointCollection _snapEdges(GArea gEsteArea0, int iRing, GLine glActual, GSegment gsActual)
		{
			XPointCollection xpc = new XPointCollection();
			SortedDictionary<double, XPoint> sdFarFromP0 = new SortedDictionary<double, XPoint>();
			XBox xbLocalSearch = gsActual.XBox;
			// The search box is inflated by one unit more than the tolerance. Later checks against
			// the tolerance drop the extra candidates.
			xbLocalSearch.Inflate(_tol + 1);
			List<IIndexable> ali = _qtiNodes.Overlapping(xbLocalSearch);
			for (int j = 0; j < ali.Count; ++j)
			{
				XPoint p = (XPoint)ali[j];
				XPoint cp = gsActual.ClosestPoint(p);

				if (cp.Equals(gsActual.P0))
				{
					continue; // no hace aportaciones al segmento.
				}

				if (cp.Equals(gsActual.P1))
				{
					continue; // no hace aportaciones al segmento.
				}

				XPoint pt = cp.Round();
				XBox xbAround = new XBox(p);
				xbAround.Inflate(_tol);
				// A node that belongs to an area owning this segment is not inserted into the
				// segment.
				if (_seResidenEn(p, gsActual))
				{
					continue;
				}

				// A snap link that crosses a shared inner edge is refused, so that no overlap is
				// created between neighbouring areas.
				if (_overlaps(new GSegment(p, pt), _qtipL1)) // La interseccion
				{
					continue;
				}

				if (!xbAround.Contains(pt))
				{
					continue;
				}

				// This is the exact circular test; the box check above it only rejects candidates
				// early.
				if (p.Distance2(pt) > _tol2)    // el punto mas cercano esta a mas de la tolerancia
				{
					continue;
				}

				double dist2 = p.Distance2(gsActual.P1);

				// ordenados por la distancia a P1.
				if (!sdFarFromP0.ContainsKey(dist2))
				{
					sdFarFromP0.Add(dist2, p);
				}
			}

			foreach (XPoint p in sdFarFromP0.Values)
			{
				// The points are cloned so that later moves of ring vertices do not change the
				// shared node objects.
				xpc.Add(p.Clone());
			}

			return xpc;
		}

		bool _overlaps(GSegment gsActual, QuadTreeIndexerEx _quadtreeL2)
		{
			XBox xb = gsActual.XBox;
			List<IIndexable> alGS = _quadtreeL2.Overlapping(xb);
			for (int i = 0; i < alGS.Count; ++i)
			{
				GSegment gs = (GSegment)alGS[i];
				GSegment gsIntersection = gs.Intersect(gsActual);
				if (gsIntersection != null)
				{
					return true; // Interseccion con un segmento interno entre areas.
				}
			}

			return false;
		}

		bool _seResidenEn(XPoint p, GSegment gSegment)
		{
			List<int> aOwnersNode = (List<int>)_htNodes[p]; // Areas propietarias del nodo.
			if (aOwnersNode == null)
			{
				return false;
			}

			List<PointOwner> aOwnerAreaOriginalSegment = (List<PointOwner>)_ht_segmentsInTolerance[gSegment]; // Areas propietarias del segmento.
			if (aOwnerAreaOriginalSegment == null)
			{
				return false;
			}

			foreach (PointOwner owner in aOwnerAreaOriginalSegment)
			{
				if (aOwnersNode.Contains(owner.AreaIndex))
				{
					return true;
				}
			}
			return false;
		}

		void _snapNodes(XPoint pAPuntosCandidatos, int idxAreaGaP_C0)
		{
			ProximityToNode ptn;
			XPoint ln = _snapNodes(pAPuntosCandidatos, _qtiNodes, out ptn);
			// A point becomes a new node only if no existing node lies within tolerance. Otherwise
			// it is absorbed by that node and not registered.
			if (ln == null)
			{
				List<int> aLisY = (List<int>)_htNodes[pAPuntosCandidatos];
				if (aLisY != null)
				{
					if (aLisY.Contains(idxAreaGaP_C0)) // el punto ya se ha registrado para esa area
					{
						return;
					}
				}

				if (aLisY == null)
				{
					aLisY = new List<int>();
					_htNodes.Add(pAPuntosCandidatos, aLisY);
				}

				_qtiNodes.Insert(pAPuntosCandidatos, _oidx++);

				aLisY.Add(idxAreaGaP_C0);
			}
		}

		XPoint _snapNodes(XPoint ctp, QuadTreeIndexerEx qtiVertices, out ProximityToNode ptn)
		{
			XPoint cp = null;
			ptn = ProximityToNode.OutOfTolerance;
			XBox xb = new XBox(ctp);
			xb.Inflate(_tol);
			// Starts above _tol2, so any candidate that passes the tolerance filter is taken as
			// the first nearest.
			double lo_mas_cercano = 10 * _tol2;
			List<IIndexable> nearVertices = qtiVertices.Overlapping(xb);
			for (int i = 0; i < nearVertices.Count; ++i)
			{
				double d0d2 = ctp.Distance2((XPoint)nearVertices[i]);
				if (d0d2 > _tol2)
				{
					continue; // no nos interesa si esta mas lejos de la tolerancia.
				}

				if (d0d2 > lo_mas_cercano)
				{
					continue;
				}

				cp = (XPoint)nearVertices[i];
				lo_mas_cercano = d0d2;
				ptn = ProximityToNode.InTolerance;
				if (d0d2 == 0)
				{
					ptn = ProximityToNode.Exact;
					// At distance zero no closer node is possible, so the search stops early.
					return cp; // no va a haber uno mas cercano.
				}
			}

			return cp;
		}

		void _snapXXPoint0(GLine gl, ref int idx, XPoint ln)
		{
			// If the snapped position equals a neighbouring vertex, the vertex is removed instead,
			// so no zero-length segment is left.
			if (_SnapToEqual(gl, idx, ln))
			{
				// El punto coincide con un vertice contiguo: se elimina.
				_snapXXPoint1(gl, ref idx);
				return;
			}
			else
			{
				gl[idx].X = ln.X;
				gl[idx].Y = ln.Y;
			}

			// si es el primer o el ultimo de una polilinea cerrada hay que corregir
			// las coordenadas de sus homogeneos.
			if (idx == 0 && gl.Count > 0)
			{
				gl[gl.Count - 1].X = ln.X;
				gl[gl.Count - 1].Y = ln.Y;
			}
			else if (idx == gl.Count - 1 && gl.Count > 0)
			{
				gl[0].X = ln.X;
				gl[0].Y = ln.Y;
			}
		}

		/// <summary>
		/// Indica si el punto coincide con el vertice anterior o siguiente al indicado.
		/// </summary>
		/// <param name="gl"></param>
		/// <param name="idx"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		bool _SnapToEqual(GLine gl, int idx, XPoint p)
		{
			if (gl.Count < 3)
			{ // es abierta o es cerrada pero solo tiene 2 puntos.
				return false;
			}
			int iPrev = idx - 1;
			if (iPrev < 0)
			{ // si es primera o ultima puede buscar segmento entre los exteriores
				// For the first vertex, the previous vertex of the closed ring is Count-2, because
				// Count-1 repeats index 0.
				iPrev = gl.Count - 2;
			}

			if (p.Equals(gl[iPrev]))
			{
				return true;
			}
			int iNext = idx + 1;
			if (iNext > gl.Count - 1)
			{ // si es primera o ultima puede buscar segmento entre los exteriores
				iNext = 1;
			}
			if (p.Equals(gl[iNext]))
			{
				return true;
			}

			return false;
		}

		void _snapXXPoint1(GLine gl, ref int idx)
		{
			if (idx == 0 || idx == gl.Count - 1)
			{ // si es primera o ultima, se quitan ambos extremos y se vuelve a cerrar
				// Both copies of the closing point are removed and the ring is closed again on the
				// new first point.
				gl.RemoveAt(gl.Count - 1);
				gl.RemoveAt(0);
				int last_i = gl.Add(gl[0]);
				if (idx != 0)
				{
					// idx is moved to the new closing index so that the caller's next step goes
					// past the end and the loop stops.
					idx = gl.Count - 1;
				}
			}
			else
			{
				gl.RemoveAt(idx);
				// idx is moved back one step so that the caller's ++j lands on the vertex that
				// slid into this position.
				idx = idx - 1;
			}
		}
		#endregion

		/// <summary>
		/// Propietario de un punto.
		/// </summary>
		class PointOwner
		{
			internal XPoint Point;
			internal int AreaIndex;

			internal PointOwner(XPoint point, int areaIndex)
			{
				this.Point = point;
				this.AreaIndex = areaIndex;
			}

			public override string ToString()
			{
				return string.Format("\"{0}\"; \"{1}\"", this.Point, this.AreaIndex); ;
			}
		}

		/// <summary>
		/// Solape entre dos areas.
		/// </summary>
		internal partial class AreaOverlap
		{
			GArea ga2Receiving;
			GArea gaMoving;
			double tol;

			internal AreaOverlap(GArea gaMovingVertices, GArea ga2ReceivingSegments, double tolerancia)
			{
				this.gaMoving = gaMovingVertices;
				this.ga2Receiving = ga2ReceivingSegments;
				this.tol = tolerancia;
			}

			internal class IndexPair
			{
				internal int Row;
				internal int Column;

				/// <summary>
				/// 
				/// </summary>
				/// <param name="row">ring</param>
				/// <param name="column">point</param>
				internal IndexPair(int row, int column)
				{
					this.Row = row;
					this.Column = column;
				}
				public override string ToString()
				{
					return string.Format("{{@{0}.{1}}}", this.Row, this.Column);
				}
				public override int GetHashCode()
				{
					// Rows occupy the high 16 bits. Columns of 65536 or more can overlap with the
					// row bits, which only affects hashing.
					return this.Column + (this.Row << 16);
				}
				public override bool Equals(object obj)
				{
					IndexPair other = obj as IndexPair;
					// Casting with as gives null for any other type, so other must be a non-null
					// IndexPair here.
					return (other.Row == this.Row && other.Column == this.Column);
				}
			}
			internal class CrossingQuad
			{
				public IndexPair FirstPoint;
				public IndexPair SecondPoint;
				public IndexPair ThirdPoint;
				public IndexPair FourthPoint;

				public CrossingQuad(IndexPair firstPoint, IndexPair secondPoint, IndexPair thirdPoint, IndexPair fourthPoint)
				{
					this.FirstPoint = firstPoint;
					this.SecondPoint = secondPoint;
					this.ThirdPoint = thirdPoint;
					this.FourthPoint = fourthPoint;
				}
				public override string ToString()
				{
					return string.Format("L[(<{0}.{1}>..<{0}.{2}>) - (<{0}.{1}>..<{0}.{3}>)]", this.FirstPoint.Row, this.FirstPoint.Column, this.SecondPoint.Column, this.FirstPoint.Row, this.ThirdPoint.Column, this.FourthPoint.Column);
				}
			}

			internal class IndexSegment
			{
				internal IndexPair Start;

				internal IndexPair End;

				internal IndexSegment(IndexPair start, IndexPair end)
				{
					this.Start = start;
					this.End = end;
				}
				public override string ToString()
				{
					return string.Format("P[(<{0}.{1}>), <{2}.{3}>]", this.Start.Row, this.Start.Column, this.End.Row, this.End.Column);
				}
			}

			internal class CrossingRings
			{
				public CrossingQuad Crossing;
				public IndexSegment Segment;
				public GRing FirstRing;
				public GRing SecondRing;
				public GRing ThirdRing;

				public CrossingRings(GArea ga0, GArea ga2, RingPart part, CrossingQuad crossing, IndexSegment segment)
				{
					this.Crossing = crossing;
					this.Segment = segment;

					this.FirstRing = AreaOverlap._recorrerRing(ga0, crossing.FirstPoint.Row, crossing.FirstPoint.Column, crossing.SecondPoint.Column, RingPart.Default);
					this.SecondRing = AreaOverlap._recorrerRing(ga0, segment.Start.Row, crossing.SecondPoint.Column, segment.Start.Column, RingPart.Default);
					this.ThirdRing = AreaOverlap._recorrerRing(ga2, segment.End.Row, crossing.FourthPoint.Column, segment.End.Column, part);
				}
			}

			internal enum RingPart
			{
				Default,
				Forward,
				Backward
			}
		}

		public enum ProximityToNode
		{
			Exact,
			InTolerance,
			OutOfTolerance
		}

	}
}
