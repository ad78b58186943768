using System;
using System.Collections;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Closed line: area and centroid code assumes the last point repeats the first.
	/// </summary>
	public class GRing : GLine
	{
		#region constants
		/// <summary>
		/// Compared against RectangularDistance, so it is a per-axis limit, not squared.
		/// </summary>
		private const double RING_LOOP_TOLERANCE = 0.01;

		// if p1.Distance2(p2) < this then segments of a ring can be considered
		// as non overlaping and non contiguous
		private const double NONZERO_DISTANCE_TOLERANCE = 0.0001;
		#endregion
		#region Constructors
		public GRing () : base()
		{ }

		public GRing (XPoint[] pnt) : base(pnt)
		{ }
		
		public GRing (GLine l) : base(l)
		{ }
		
		public GRing (XPointCollection l) : base(l)
		{ }
		
		//Copia constructora.
		public GRing (GRing r) : base((GLine)r)
		{ }

		public GRing Clone()
		{
			GRing newGRing = new GRing();
			// Capacity is preset so the copy loop does not reallocate.
			newGRing.InnerList.Capacity = this.InnerList.Count;
			for(int i=0;i<this.Count; i++)
				newGRing.Add(this[i].Clone());
			return newGRing;
		}
		#endregion
    
		#region Surface and others
		public double Surface
		{
			get
			{
				// Projects to the UTM zone of the box before measuring; sign depends on winding,
				// negated so clockwise rings come out positive.
				UtmProjector up = UtmProjector.GetInstance();
				Int16 huso = up.GetUtmZone(this.Box);
				XPoint[] p = up.GeoToUtm(this, huso);
				
				double d = 0;

				// Offsets by the first point to keep products small and limit cancellation with
				// large coordinates.
				XPoint first_p = p[0];
				for (int i = 0; i < Count - 1; i++)
					d += - ( (p[i].X - first_p.X) * (p[i+1].Y - first_p.Y) - (p[i].Y - first_p.Y) * (p[i+1].X - first_p.X));

				d = d / 2;

				return d;
			}
		}

		public double SurfaceGeometryNoUtmTransform
		{
			get
			{
				double d = 0;

				XPoint first_p = this[0];
				for (int i = 0; i < Count - 1; i++)
					d += - ( (this[i].X - first_p.X) * (this[i+1].Y - first_p.Y) - (this[i].Y - first_p.Y) * (this[i+1].X - first_p.X));

				d = d / 2;

				return d;
			}
		}

		public double SurfaceZonePredefined(Int16 huso)
		{
			UtmProjector up = UtmProjector.GetInstance();
			XPoint[] p = up.GeoToUtm(this, huso);
				
			double d = 0;

			// No offset here, so large projected values lose more precision than in Surface.
			for (int i = 0; i < Count - 1; i++)
				d += - ( p[i].X * p[i+1].Y - p[i].Y * p[i+1].X);

			d = d / 2;
			return d;
		}

		public GravityCenterData GravityCenterData
		{
			get
			{
				// Requires at least three points and a closed ring; an open ring throws.
				if (Count < 3 || !(this[0].Equals(this[Count-1])))
					throw new Exception("El punto inicial y el final deben coincidir!");
				UtmProjector up = UtmProjector.GetInstance();
				Int16 huso = up.GetUtmZone(this.Box);
				XPoint[] gp = up.GeoToUtm(this, huso);
				// objeto necesario para los calculos usando utm con valores absolutos
				// (muy grandes) que no mejoran el calculo pero lo dificultan
				XPoint psr = new XPoint(gp[0]);
				for (int i = 0; i < Count; i++)
				{
					gp[i].X -= psr.X;
					gp[i].Y -= psr.Y;
				}
				double sx, sy, s, sToCalc;
				s = sx = sy = 0;
				for (int i = 0; i < Count - 1; i++)
				{
					sToCalc = (gp[i].X * gp[i+1].Y - gp[i].Y * gp[i+1].X);
					s += - (sToCalc);
					sx += - ((gp[i].X + gp[i+1].X) * sToCalc);
					sy += - ((gp[i].Y + gp[i + 1].Y) * sToCalc);
				}
				s = s / 2;
				// Standard polygon centroid: sums divided by 6 times the signed area; a zero area
				// gives infinity or NaN.
				XPoint gc = new XPoint( sx/(6*s), sy/(6*s));
				gc.X += psr.X;
				gc.Y += psr.Y;
				if ( !Box.Contains(this[0]) || !Box.Contains(this[Count - 1]) )
					throw new Exception("Los puntos están mal, mircoordenados!" );
				GravityCenterData ret;
				ret.Surface = s;
				ret.GravityCenterPoint = up.UtmToGeo(gc, huso);
				return ret;
			}
		}
		#endregion

		#region Contained
		public bool Contains(XPoint gp)
		{
			bool c = false;
			int count = Count;

			int i = 0;
			int j = count - 1;
			// Even-odd ray test along X; each crossing toggles c. The loop needs at least one
			// point, and an empty ring throws.
			do
			{
				XPoint p_i = this[i];
				XPoint p_j = this[j];
				
				if(gp.Y < p_j.Y) //Caso par
				{
					if (p_i.Y <= gp.Y) //Caso inverso
					{
						// Create a new segment from gp in the axe X (P <=> a+b*f) and takes the 
						// component in the axe X (P.X) and convert it to Y. If the result is bigger
						// to the absolute value or the segment we know for sure that the point is
						// outside the polygon... Impar!!!
						
						double a = (gp.Y - p_i.Y) * (p_j.X - p_i.X);
						double b = (gp.X - p_i.X) * (p_j.Y - p_i.Y);
						if (a > b)
							c = !c;
					}
				}

				else if (gp.Y < p_i.Y)	//Caso inverso
				{
					double a = (gp.Y - p_i.Y) * (p_j.X - p_i.X);
					double b = (gp.X - p_i.X) * (p_j.Y - p_i.Y);
					if (a < b)
						c = !c;
				}

				// j trails i by one, starting with the closing edge from the last point to the
				// first.
				j = i++;
			} while ( i < count );

			return c;
		}

		public ArrayList CheckLoops()
		{
			ArrayList res = new ArrayList();

			// Loops only happens when the same node is visited
			//  more than once, looping 

			// Let's gather the set of different nodes

			XPointCollection ingns	= new XPointCollection();

			// Now, observe the current point
			// if any XPoint is inside any of the segments --> LOOP!
			// Segmento	= [current, next]
			// Punto	= Point to check = current + 2
			int i = 0;
			// Each step checks segment [i, i+1] against the following point and against later
			// segments.
			while (i < Count - 2)
			{
				//Building segment = [current, next]
				GSegment line	= new GSegment( 
					this [i], 
					this [i+1]);

				//Is the point inside segment?
				if (line.Overlaps( new XBox (this [i+2])))

				{	//Overlaps and, also, intersection
					GSegment colline = new GSegment(
						this [i+1],
						this [i+2]);

					GSegment intersection = line.Intersect( colline );

					if (intersection.P1 != null)
						//As intersection and overlaps, LOOP!
						res.Add(intersection);

						
				}

				// ONLY OVERLAPING, Looking for other non intersecting 
				// segments overlaped by my segment

				// Get near nodes to i+1 (next)
				int next = i + 2;
				// Skips following nodes lying within tolerance of i+1 so neighbouring segments are
				// not reported as overlaps.
				while (next < this.Count - 1)
				{
					double dxy;
					if ((dxy = this [i+1].RectangularDistance(this[next])) > GRing.RING_LOOP_TOLERANCE)
						break;

					next ++;
				}

				// Remember that GRings are closed and we must exclude the last one from
				// SEGMENTS, because of overlapping fails... 1 -> 0 --- N-2 -> N-1 = 0
				// if there is a loop there, it will be discovered in my segment going from 
				//   some i+ncells-1 -> 0
				// by the other segment N-2 -> N-1 = 0
				// So, we exclude the last one from checking.


				int j = next;	// Existen 2 poss.	: En el propio anillo -> j = i
								//					: En otros anillos -> j = 0
				while (j < this.Count - 1)
				{
					GSegment seg2 = new GSegment(this[j], this [j+1]);

					// Attend all of the possible intersections or
					// to extremely nearer points
					if (line.Overlaps(seg2))
					{
						GSegment intern = line.Intersect(seg2);
						// An Intersection and a LOOP!
						if (intern != null)
						{
							if (intern.P1 != null)
							{
								res.Add(intern);
							}

								//Can't be a real overlaping but a simple contact point for two 
								// different segments in the same Ring.
								// Take that point as elemented to be added with the pertinent other
							else if (!(i == 0
								&& j == Count - 2
								&& (intern.P0.Distance2(this[0]) < GRing.NONZERO_DISTANCE_TOLERANCE)
								))
							{
								if ( ! ingns.Contains(intern.P0) && isPointInWantedOverlap(i,j,intern.P0))
								{
									ingns.Add(intern.P0);
								}
							}
						}
					}
					j ++;
				}
				i ++;
			}

			//Look for the points, those like overlaping points and no intersection
			// those with more than 2 conencted Segments.
			int count = res.Count;

			// Contact points already at an end of a reported intersection are not added again.
			foreach (XPoint p in ingns)
			{
				// Check if it copulates with any of the other segments.
				bool find = false;
				for (int j = 0; j < count && !find ; j++)
				{
					GSegment seg = (GSegment) res[j];
					if ( !(seg.P0.Distance2(p) < NONZERO_DISTANCE_TOLERANCE) 
						&& !(seg.P1.Distance2(p) < NONZERO_DISTANCE_TOLERANCE))
					{continue;}
					find = true;
				}

				if (find == false)
					res.Add(p);
			}
			return res;
		}

		// This method is look for cases when segments copulate to another one
		// contiguously, we dont' want them because, they are the same arc actually!
		private bool isPointInWantedOverlap(int arcone, int arctwo, XPoint p)
		{
			int arcoIni = -1, arcoFin = -1;

			// Find the correct ArcIndex in Arc One
			if (p.Distance2(this[arcone]) < NONZERO_DISTANCE_TOLERANCE)
				arcoIni = arcone;
			else if (p.Distance2(this[arcone+1]) < NONZERO_DISTANCE_TOLERANCE)
				arcoIni = arcone+1;

			// Find the correct ArcIndex in Arc Two
			if (p.Distance2(this[arctwo]) < NONZERO_DISTANCE_TOLERANCE)
				arcoFin = arctwo;
			else if (p.Distance2(this[arctwo+1]) < NONZERO_DISTANCE_TOLERANCE)
				arcoFin = arctwo+1;

			if (arcoIni == -1 || arcoFin == -1)
				return false;


			GSegment seg1 = new GSegment(this[arcoIni], this[arcoIni+1]);

			// Incoming node for Arc ONE
			int node_1_i = arcone - 1;
			// Wraps to Count - 2 because the last point duplicates the first.
			if (node_1_i < 0)
				node_1_i = this.Count - 2;

			int left = seg1.IsLeft(this[node_1_i]);
			int left2 = seg1.IsLeft(this[arctwo - 1]);

			// if multipy is positive mean that both arcs are in the same direction
			// if result from multiply is 0 means that colinear complete

			if ( (left * left2) >= 0)
				return true;
			else return false;
		}
		#endregion

		#region Not documented (Internal)

		// Move the full Ring to the specified point moving it in the space
		private void Move(XPoint p)
		{
			// Skips the closing point, which is the same coordinate but a separate instance, so
			// the ring ends up open.
			for (int i = 0; i < this.Count - 1; i++)
			{
				this[i].X += p.X;
				this[i].Y += p.Y;
			}
		}

		#endregion 

		#region As Standard / Dinanet SRID
		public new GRing AsStandardGeo()
		{
			GRing gr = new GRing();
			for (int i = 0; i < this.Count; i ++)
				gr.Add(this[i].AsStandardGeo());
			
			return gr;
		}

		public new GRing AsDinanetGeo()
		{
			GRing gr = new GRing();
			for (int i = 0; i < this.Count; i ++)
				gr.Add(this[i].AsDinanetGeo());
			
			return gr;
		}
		#endregion 

		#region force last=first
		/// <summary>
		/// makes last = first
		/// </summary>
		internal void CloseRing()
		{
			// Copies the values in place, so the last point keeps its own instance.
			this[this.Count - 1].X = this[0].X;
			this[this.Count - 1].Y = this[0].Y;
		}
		#endregion
	}
}
