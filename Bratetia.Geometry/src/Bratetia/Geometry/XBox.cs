using System;
using System.Data.SqlTypes;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Axis-aligned box. minCorner holds the lowest X and Y and maxCorner the highest; Normalize
	/// restores that after a corner changes.
	/// </summary>
	public class XBox : IIndexable
	{
		internal XPoint minCorner;	// x menor, y menor
		internal XPoint maxCorner;	// x mayor, y mayor

		public XBox()
		{
			// Caso más simple, vacío.
            Normalizando(new XPoint(0, 0));
		}
		public XBox(XPoint p)
		{
            Normalizando(p);
		}
		public XBox(XPoint p1, XPoint p2)
		{
            Normalizando(p1,p2);
		}
		// (xmin, ymin, xmax, ymax)
		public XBox(XPoint[] arrP)
		{
			// Bounds start at the extremes so the first point sets them. An empty array leaves min
			// at MaxValue and max at MinValue, and Normalize then swaps them into a box spanning
			// the whole double range.
			double x1, y1;
			x1 = y1 = double.MaxValue;
			double x2, y2;
			x2 = y2 = double.MinValue;
			// no puede ser nulo
			for(int i=0; i<arrP.Length; i++)
			{
				XPoint p = arrP[i];
				if (p.X < x1)
					x1 = p.X;
				if (p.Y < y1)
					y1 = p.Y;
				if (p.X > x2)
					x2 = p.X;
				if (p.Y > y2)
					y2 = p.Y;
			}
            Normalizando(new XPoint(x1, y1), new XPoint(x2, y2));
		}
		// (xmin, ymin, xmax, ymax)
		public XBox(double x1, double y1, double x2, double y2)
		{
            Normalizando(new XPoint(x1, y1), new XPoint(x2, y2));
		}
		public XBox(XPoint pCenter, double tam)
		{
			// Example: center (10,10) with tam 4 gives (8,8)-(12,12).
			double hl = tam/2;
            Normalizando(new XPoint(pCenter.X - (hl), pCenter.Y - (hl)),
				new XPoint(pCenter.X + (hl), pCenter.Y + (hl)));
		}
		public XBox(XBox box)
		{
            Normalizando(box.P1, box.P2);
		}
		public  XPoint P1
		{
			get
			{
				// New para que el objeto no se pueda cambiar
				return new XPoint(minCorner);
			}
			// Replacing a corner may swap coordinates with the other corner during Normalize.
			set
			{
				minCorner = value;
				Normalize();
			}
		}
		public XPoint P2
		{
			get
			{
				// New para que el objeto no se pueda cambiar
				return new XPoint(maxCorner);
			}
			set
			{
				maxCorner = value;
				Normalize();
			}
		}
		public XPoint PA
		{
			get
			{
				return new XPoint(maxCorner.X, minCorner.Y);
			}
		}
		public XPoint PB
		{
			get
			{
				return new XPoint(minCorner.X, maxCorner.Y);
			}
		}
		public double X1
		{
			get
			{
				return minCorner.X;
			}
			set
			{
				// Coordinate setters round to a whole unit first. Math.Round rounds halves to
				// even, so 2.5 becomes 2.
				minCorner.X = Math.Round(value);
				Normalize();
			}
		}
		public double Y1
		{
			get
			{
				return minCorner.Y;
			}
			set
			{
				minCorner.Y = Math.Round(value);
				Normalize();
			}
		}
		public double X2
		{
			get
			{
				return maxCorner.X;
			}
			set
			{
				maxCorner.X = Math.Round(value);
				Normalize();
			}
		}
		public double Y2
		{
			get
			{
				return maxCorner.Y;
			}
			set
			{
				maxCorner.Y = Math.Round(value);
				Normalize();
			}
		}
		public XBox Box
		{
			get
			{
				return new XBox(P1, P2);
			}
		}
		public XPoint Center
		{
			// (P1.X + P2.X)/2
			get
			{
				return new XPoint((P2.X+P1.X)/2, (P2.Y+P1.Y)/2);
			}
			set
			{
				XPoint nuevoCenter = value;
				// The offset is taken from the current center. Example: box (0,0)-(4,4) moved to
				// center (5,5) translates by (3,3).
				double lx = nuevoCenter.X - Center.X;
				double ly = nuevoCenter.Y - Center.Y;
				Translate(lx, ly);
			}
		}
		public double Width
		{
			get
			{
				return maxCorner.X-minCorner.X;
			}
			set
			{
				// Keeps the center and does not normalize, so a negative value leaves min above
				// max.
				XPoint p = Center;
				minCorner.X = p.X-value/2;
				maxCorner.X = p.X+value/2;
			}
		}
		public double Height
		{
			get
			{
				return maxCorner.Y-minCorner.Y;
			}
			set
			{
				XPoint p = Center;
				minCorner.Y = p.Y-value/2;
				maxCorner.Y = p.Y+value/2;
			}
		}
		#region Metodos de clase
		public static XBox Inflate(XBox xb, double dx, double dy)
		{
			XBox box = xb.Clone();
			box.Inflate(dx,dy);
			return box;
		}
		public static XBox Inflate(XBox xb, double d)
		{
			XBox box = xb.Clone();
			box.Inflate(d);
			return box;
		}
		#endregion Metodos de clase
		#region Metodos de instancia

		public XBox Clone()
		{
			return new XBox(this);
		}

		public void Translate(double x, double y)
		{
			minCorner.X = minCorner.X+x;
			minCorner.Y = minCorner.Y+y;
			maxCorner.X= maxCorner.X+x;
			maxCorner.Y = maxCorner.Y+y;
		}
		public void Inflate(double d)
		{
			minCorner.X = minCorner.X-d;
			minCorner.Y = minCorner.Y-d;
			maxCorner.X = maxCorner.X+d;
			maxCorner.Y = maxCorner.Y+d;
		}
		public void Inflate(double dx, double dy)
		{
			minCorner.X = minCorner.X-dx;
			minCorner.Y = minCorner.Y-dy;
			maxCorner.X = maxCorner.X+dx;
			maxCorner.Y = maxCorner.Y+dy;
		}
		public bool Equals(XBox p)
		{
			return (P1.Equals(p.P1) && P2.Equals(p.P2));
		}
		// Ajusta el BBox para que contenga al punto dado
		public void ExtendToPoint(XPoint p)
		{
			// else-if relies on the box being normalized: a point cannot be below min and above
			// max at once.
			if (p.X < this.minCorner.X)
				minCorner.X = p.X;
			else if (p.X > this.maxCorner.X)
				maxCorner.X = p.X;
			if (p.Y < minCorner.Y)
				minCorner.Y = p.Y;
			else if (p.Y > maxCorner.Y)
				maxCorner.Y = p.Y;
		}
		// Une dos BBox
		public void Union(XBox b)
		{
			// Two corners are enough because the other box is normalized.
			ExtendToPoint(b.minCorner);
			ExtendToPoint(b.maxCorner);
		}
		// Realiza una intersección del juego de cajas.
		public void Intersection(XBox b)
		{
			// Each side is clamped to b. Normalize is not called, so for disjoint boxes min can
			// end above max.
			if (this.P1.X < b.P1.X)
				this.minCorner.X = b.P1.X;
			if (this.P2.X > b.P2.X)
				this.maxCorner.X = b.P2.X;
			if (this.P1.Y < b.P1.Y)
				this.minCorner.Y = b.P1.Y;
			if (this.P2.Y > b.P2.Y)
				this.maxCorner.Y = b.P2.Y;
		}
		// Comprueba si el punto está en la caja
		public bool Contains(XPoint p)
		{
			// Edges are inclusive.
			if (p.X >= P1.X && p.X <= P2.X && p.Y >= P1.Y && p.Y <= P2.Y)
				return true;
			else
				return false;
		}
		// Comprueba si el BBox b está incluido en el actual
		public bool Contains(XBox b)
		{
			return (Contains(b.P1) && Contains(b.P2));
		}
		// Comprueba si este BBox se solapa con un BBox b
		public bool Overlaps(XBox b)
		{
			// Boxes that only touch count as overlapping.
			if (b.P2.X < this.P1.X)
				return false;
			if (b.P1.X > this.P2.X)
				return false;
			if (b.P2.Y < this.P1.Y)
				return false;
			if (b.P1.Y > this.P2.Y)
				return false;
			return true;
		}
		// Clippea el objeto con la caja XBox devolviendo un nuevo objeto ya clipeado
		public Geometry.IGeometry Clip(Geometry.IGeometry ig)
		{
			if (ig is GArea)
				return Clip((GArea) ig);
			else if (ig is GLine)
				return ClipGLine((GLine) ig);
			else if (ig is GPoint)
				return ClipGPoint((GPoint) ig);
			else
				return ig;
		}
		public GArea Clip(GArea gArea)
		{
			GArea ga = new GArea();
			// P1, PB, P2, PA, then P1 again. Each consecutive pair is one of the four clip edges.
			XPoint[] cox = new XPoint[]{this.P1, this.PB, this.P2, this.PA, this.P1};
			foreach(GRing r in gArea)
			{
				// A copy of the ring is clipped. Rings left with fewer than three points are
				// dropped, and null is returned when none remain.
				GRing rRec = ClipCohenSutherland(new GRing(r), cox);
				if (rRec != null)
					if (rRec.Count > 2)
						ga.Add(rRec);
			}
			if (ga.Count == 0)
				return null;
			return ga;
		}
		public GLine ClipGLine(GLine gl)
		{
			GLine gl2 = null;
			XPoint[] cox = new XPoint[]{this.P1, this.PB, this.P2, this.PA, this.P1};
			XBox bb = gl.Box;
			// A line fully inside is returned as the same instance, not a copy.
			if (Contains(bb))
				return gl;
			if (Overlaps(bb))
			{
				// Copied because edge clipping clears and refills the line it is given.
				gl2 = new GLine(gl);
				for(int i=0; i<cox.Length-1; i++)
				{
					if (gl2 != null)
						if (gl2.Count > 0)
							gl2 = ClipCohenSutherland(gl2, cox[i],cox[i+1]);
				}
				if (gl2 != null)
					if (gl2.Count > 1)
						return gl2;
			}
			return null;
		}
		public GPoint ClipGPoint(GPoint gp)
		{
			if (this.Contains(gp))
				return gp;
			return null;
		}

		// Algoritmo Cohen-Sutherland
		private GRing ClipCohenSutherland(GRing igr, XPoint[] p)
		{
			XBox grBox = igr.Box;
			if (! this.Overlaps(grBox))
				return null;
			// Si la caja exterior de r está completamente dentro de la nuestra la devolvemos
			if (Contains(grBox))
				return igr;
			GRing igr2 = igr;

			for(int j=0; j<p.Length-1; j++)
			{
                igr2 = ClipCohenSutherland(igr2, p[j], p[j + 1]);
				if (igr2 == null || igr2.Count < 3)
					return null;
                // Re-closes the ring after each edge, since a pass can leave it open.
                if (!igr2[0].Equals(igr2[igr2.Count - 1]))
                    igr2.Add(igr2[0].Clone());
			}
			return igr2;
		}
		private GLine ClipCohenSutherland(GLine igr, XPoint a, XPoint b)
		{
			XBox grBox = igr.Box;
			if (! this.Overlaps(grBox))
				return null;
			// Si la caja exterior de r está completamente dentro de la nuestra la devolvemos
			if (Contains(grBox))
				return igr;
			// The edge is passed as (b, a); swapping the endpoints sets which side counts as
			// inside.
			XPointCollection newLine = ClipCohenSutherlandEdge(igr, b, a); 
			if (newLine == null || newLine.Count < 2)
				return null;
            igr.Clear();
			igr.AddRange(newLine);
			return igr;
		}
		private GRing ClipCohenSutherland(GRing igr, XPoint a, XPoint b)
		{
			XBox grBox = igr.Box;
			if (! this.Overlaps(grBox))
				return null;
			// Si la caja exterior de r está completamente dentro de la nuestra la devolvemos
			if (Contains(grBox))
				return igr;
			XPointCollection newLine = ClipCohenSutherlandEdge(igr, b, a); 
			if (newLine == null || newLine.Count < 3)
				return null;
            igr.Clear();
			igr.AddRange(newLine);
			return igr;
		}
		/// <summary>
		/// One pass against the line through a and b. A point is kept when the cross product is
		/// &gt;= 0, so points on the line stay. An intersection is added where a segment changes
		/// side. Segment starts are emitted, and the last point when it is kept.
		/// </summary>
		private XPointCollection ClipCohenSutherlandEdge(XPointCollection list, XPoint a, XPoint b)
		{
			XPointCollection merge = new XPointCollection();
			int x = 0;
			int cnt = list.Count;
			double xdelta = a.X - b.X;
			double ydelta = a.Y - b.Y;

			// Comprobamos el primer punto
            XPoint v1 = list[x];
			double ax = b.X - v1.X;
			double ay = b.Y - v1.Y;

			// Producto vectorial u x v = u1 * v2 - u2* v1
			// Ver si está a la izquierda o derecha
			bool nslNoDentro = (ay * xdelta - ax * ydelta) >= 0;

			while((x = x+1) < cnt)
			{
                XPoint v2 = list[x];
				double bx = v2.X - v1.X;
				double by = v2.Y - v1.Y;

				double dbx = b.X - v2.X;
				double dby = b.Y - v2.Y;

				bool mslNoDentro = (dby * xdelta - dbx * ydelta) >= 0;

				// El punto del polígono y el que sigue están en el mismo lado
				if (nslNoDentro && mslNoDentro)
				{
					// Añadimos el punto normal
					merge.Add(v1);
				}
				// El punto del polígono y el que sigue están en lados distintos
				else if (nslNoDentro || mslNoDentro)
				{
					if (nslNoDentro)
						merge.Add(v1);

					// u1 is the fraction along v1->v2 where the segment meets the edge line. de is
					// nonzero here because the endpoints lie on different sides.
					double de_1 = ydelta * ax - xdelta * ay;
					double de = bx * ydelta - by * xdelta;	
					double u1 = de_1 / de;
                    XPoint crossing = new XPoint(v1.X + u1 * bx, v1.Y + u1 * by);
					merge.Add(crossing);
				}
                v1 = v2;
				ax = dbx;
				ay = dby;
				nslNoDentro = mslNoDentro;
			}
			if (nslNoDentro)
				merge.Add(v1);
			if (merge.Count == 0)
				return null;

			return merge;
		}
		private void Normalizando(XPoint p1, XPoint p2)
		{
			minCorner = new XPoint(p1);
			maxCorner = new XPoint(p2);
			Normalize();
		}
		/// <summary>
		/// A single point gives a zero-size box, which needs no normalizing.
		/// </summary>
		private void Normalizando(XPoint p1)
		{
            minCorner = new XPoint(p1);
            maxCorner = new XPoint(p1);
		}


		#endregion Metodos de instancia
		#region Metodos privados
		// Ordena las esquinas para que P1 sea la menor y P2 la mayor
		protected void Normalize()
		{
			if (this.minCorner.X > this.maxCorner.X)
			{
				double aux = minCorner.X;
				minCorner.X = maxCorner.X;
				maxCorner.X = aux;
			}
			if (this.minCorner.Y > this.maxCorner.Y)
			{
				double aux = minCorner.Y;
				minCorner.Y = maxCorner.Y;
				maxCorner.Y = aux;
			}
		}

		#endregion Metodos privados
	}
}
