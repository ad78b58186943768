using System;
using System.Collections.Generic;
using System.Text ;
using Bratetia.Geometry ;
using Indexing;
using Bratetia.CoordinateSystem;

namespace Bratetia.Geometry							   
{
	/// <summary>
	/// A segment from P0 to P1. Equality ignores direction. A result with P1 null stands for a
	/// single point.
	/// </summary>
	public class GSegment : IIndexable
	{
        private XPoint p0;
        private XPoint p1;
        /// <summary>
        /// queremos un ángulo de 1 grado, este es su seno
        /// </summary>
        double min_sin_difference = Math.Sin(Math.PI / 180.0);
		/// <summary>
		/// constructor with two parameters
		/// </summary>
        public GSegment(XPoint gP0, XPoint gP1)
		{
			p0 = gP0;
			p1 = gP1;
		}
		public virtual XPoint P1
		{
			get { return p1;}
			set { p1 = value;}
		}

		public virtual XPoint P0
		{
			get { return p0;}
			set { p0 = value;}
		}

		/// <summary>
		/// A new box is built on every call, so changing it does not change the segment.
		/// </summary>
		public XBox XBox
		{
			get {return new XBox(Math.Min(P0.X,P1.X),Math.Min(P0.Y,P1.Y),Math.Max(P0.X,P1.X),Math.Max(P0.Y,P1.Y));}
		}
        public bool Overlaps(XBox b)
        {
            return XBox.Overlaps(b);
        }
        public bool Overlaps(GSegment gs)
        {
            return XBox.Overlaps(gs.XBox);
        }
		/// <summary>
		/// Calcula el cuadrado de la longitud del segmento
		/// </summary>
		public double Length2()
		{
            return P0.Distance2(P1);
		}

		public double Length() 
		{
			return P0.Distance(P1);
		}

		/// <summary>
		/// Calculate distance from a point to the segment
		/// </summary>
		/// <param name="p">Point</param>
		public double Distance(XPoint p)
		{
			// return the distance of the closest point
			Vector v  = P1 - P0;
			Vector w  = p - P0;
    
			double c1 = w.Dot(v);
			if (c1 <= 0)
				return p.Distance(P0);

			double c2 = v.Dot(v);
			if (c2 <= c1)
				return p.Distance(P1);

			// b is in (0,1). Example: P0=(0,0), P1=(10,0), p=(3,4) gives b=0.3, foot (3,0),
			// distance 4.
			double b = c1 / c2;
			Vector Pb = b * v;
			XPoint pt = new XPoint(P0.X +Pb.X,P0.Y+Pb.Y);
			return p.Distance(pt);
		}
		/// <summary>
		/// Same projection as Distance, returning the squared value (16 for the example above).
		/// </summary>
		public double Distance2(XPoint p)
		{
            // return the distance2 of the closest point
            Vector v = P1 - P0;
            Vector w = p - P0;

            double c1 = w.Dot(v);
            if (c1 <= 0)
                return p.Distance2(P0);

            double c2 = v.Dot(v);
            if (c2 <= c1)
                return p.Distance2(P1);

            double b = c1 / c2;
            Vector Pb = b * v;
            XPoint pt = new XPoint(P0.X + Pb.X, P0.Y + Pb.Y);
            return p.Distance2(pt);
		}

		/// <summary>
		/// Returns P0 or P1 itself, not a copy, when the projection falls outside the segment.
		/// </summary>
		public XPoint ClosestPoint(XPoint p)
		{
			Vector v  = P1 - P0;
			Vector w  = p - P0;
    
			double c1 = w.Dot(v);
			if (c1 <= 0)
				return P0;

			double c2 = v.Dot(v);
			if (c2 <= c1)
				return P1;

			double b = c1 / c2;
			Vector Pb = b * v;
		    return new XPoint(P0.X + Pb.X, P0.Y + Pb.Y);
		}

		public GSegment Intersect(GSegment s)
		{
		    // The other box is grown by 1 unit, so segments up to 1 apart pass this quick reject
		    // and go to the exact test.
		    XBox b = s.XBox;
		    b.Inflate(1);
		    XBox a = XBox;
           
		    if (!a.Overlaps(b))
				return null;
			Vector u = P1 - P0;
			Vector v = s.P1 - s.P0;
			Vector w = P0 - s.P0;
		  	
			// The cross product of the two direction vectors is zero exactly when they are
			// parallel.
			double D = u.Cross(v);

			XPoint ptint,ptsec;
			bool enParalelo = false;
			// A small D can come from short segments rather than a small angle, so the sine of the
			// angle decides.
			if (Math.Abs(D) < 0.001)  // Not exactly paralela
			{
                enParalelo = true;
				if (Math.Abs(D) > 0)     // They are skew?
				{
					double LongitudSegmentoPri = u.Length();
					double LongitudSegmentoSec = v.Length();
					if ((LongitudSegmentoSec > 0) && (LongitudSegmentoPri > 0))
					{
						// sinaux = D / (|u|·|v|). Example: u=(10,0), v=(10,0.0001) gives D=0.001,
						// sin=1e-5, so the pair is parallel.
						double sinaux = (D) / (LongitudSegmentoSec * LongitudSegmentoPri);
					    if (Math.Abs(sinaux) > min_sin_difference)
							// no están en paralelo
                            enParalelo = false;
					}
				}
			}
			if (enParalelo) //Están en paralelo!!!!
			{
				// Parallel but offset, so there is no common point.
				if (u.Cross(w) != 0 || v.Cross(w) != 0)
				    return null;                    // they are NOT collinear

				// they are collinear or degenerate
				// check if they are degenerate point or collinear
				double uu = u.Dot(u);         // always >= 0
				double vv = v.Dot(v);         // always >= 0

				// u y v son vectores nulos, es decir, los dos segmentos son puntos
				if (uu == 0 && vv == 0)
				{
					if (!P0.Equals(s.P0))
						return null;
					// Both are points. The result is that shared point, with P1 null.
					return new GSegment(P0.Clone(),null);
				}
				// U es un vector nulo, y V no lo es.
				if (uu == 0)
				{
					if (!s.Contains(P0))
						return null;
					return new GSegment(P0.Clone(),null);
				}
				if (vv == 0)
				{
					if (!this.Contains(s.P0))
						return null;
					return new GSegment(s.P0.Clone(),null);
				}
				// the segments are collinear
				Vector w2 = P1 - s.P0;
				// they are collinear segments - get overlap (or not)
				double t0, t1;                   // endpoints of S1 in eqn for S2
				// t0 and t1 place this segment's ends on s as s.P0 + t·v. A vertical s has v.X =
				// 0, so Y is used instead.
				if (v.X != 0)
				{
					t0 = w.X / v.X;
					t1 = w2.X / v.X;
				}
				else
				{  
					t0 = w.Y / v.Y;
					t1 = w2.Y / v.Y;
				}

				if (t0 > t1)
				{    
					// must have t0 smaller than t1
					// swap if necessary
					double tmp = t0; t0 = t1; t1 = tmp;
				}
				// Example: t0=0.5, t1=2 clamps to [0.5,1], which is the overlap from the middle of
				// s to s.P1.
				if (t0 > 1 || t1 < 0)
				{
					return null;     // NO overlap
				}

				// the actual intersection of the segment is in [0,1] 
				t0 = t0 < 0? 0 : t0;   
				t1 = t1 > 1? 1 : t1;   

				if (t0 == t1)
				{   
					// intersect is a point
					ptint = new XPoint(s.P0.X + t0 * v.X, s.P0.Y + t0 * v.Y);
					return new GSegment(ptint.Clone(),null);
				}
				// they overlap in a valid subsegment
                ptint = new XPoint(s.P0.X + t0 * v.X, s.P0.Y + t0 * v.Y);
			    ptsec = new XPoint(s.P0.X + t1 * v.X, s.P0.Y + t1 * v.Y);
				return new GSegment(ptint.Clone(),ptsec.Clone());
            }
			// Las líneas se intersectan en algún punto
			// s = (V x W) / (U x V)
			double s1 = v.Cross(w) / D;
			// s1 is the parameter on this segment, and t is the parameter on s. Both must lie in
			// [0,1].
			if (s1 < 0 || s1 > 1)                // not on Segment S1
				return null;

			// t = (U x W) / (U x V)
			double t = u.Cross(w) / D;
			if (t < 0 || t > 1)              // not on Segment S2
				return null;
			ptint = new XPoint(P0.X + s1 * u.X, P0.Y + s1 * u.Y);
			return new GSegment(ptint.Clone(),null);
		}

		/// <summary>
		/// Checks only the range of X (or of Y when vertical). Collinearity must be known
		/// beforehand, as in Intersect.
		/// </summary>
		public bool Contains(XPoint p)
		{
			// El punto está en el segmento ? .Coincide con X o Y
			if (P0.X != P1.X) // X no vertical
			{
				if (P0.X <= p.X && p.X <= P1.X) // compara los X
					return  true;
				if (P0.X >= p.X && p.X >= P1.X) // compara los X
					return  true;
			}
			else
			{
				if (P0.Y <= p.Y && p.Y <= P1.Y) // compara los Y
					return  true;
				if (P0.Y >= p.Y && p.Y >= P1.Y) // compara los Y
					return  true;
			}
			return false;
		}

		/// <summary>
		/// Sign of the cross product: 1 when p is left of P0→P1, -1 when right, and 0 within ±0.01.
		/// That band is in squared units, so it scales with segment length.
		/// </summary>
		public int IsLeft(XPoint p)
		{
		    double v = (P1.X - P0.X) * (p.Y - P0.Y) -
		                (p.X - P0.X) * (P1.Y - P0.Y);
		    if (v > 0.01)
		        return 1;
		    if (v < -0.01)
                return -1;
		    return 0;
		}

		/// <summary>
		/// Returns the first matching end of this segment, or null when they share none.
		/// </summary>
		public XPoint CommonVertexWith(GSegment seg)
		{
			if (P0.Equals(seg.P0))
		 		return P0;
			if (P0.Equals(seg.P1))
                return P0;

			if (P1.Equals(seg.P0))
				return P1;
			if (P1.Equals(seg.P1))
				return P1;
			return null;
		}

		/// <summary>
		/// Needs at least two segments. Each later segment is checked against the first one with
		/// the != operator.
		/// </summary>
		public static XPoint CommonVertexOfGSements(List<GSegment> lstSeg)
		{
			if (lstSeg.Count < 2)
				return null;

			XPoint xpt = lstSeg[0].CommonVertexWith(lstSeg[1]);
			if (xpt == null)
				return null;

			for (Int32 i= 2; i<lstSeg.Count;i++)
			{
				GSegment seg = lstSeg[i];
				XPoint xpt1 =lstSeg[0].CommonVertexWith(seg);
				if (xpt!=xpt1)
					return null;
			}
			return xpt;
            
		}



		////////////////////////////////////////////////////////////
		public double Angle()
		{
			// Direction in radians in (-π, π], measured from the X axis.
			return Math.Atan2(P1.Y - P0.Y, P1.X - P0.X) ;
		}
		
		/// <summary>
		/// Moves only P1 outward along the direction. A negative dist shortens the segment.
		/// Example: (0,0)-(3,4) with dist 5 becomes (0,0)-(6,8).
		/// </summary>
		public void StretchP1(double dist)
		{
			double ang      = Angle();
			double dX       = dist * Math.Cos(ang) ;
			double dY       = dist * Math.Sin(ang) ; 
			P1 = new XPoint(P1.X + dX, P1.Y + dY);
			return;
		}
		/// <summary>
		/// Both ends move by dist, so the length grows by 2·dist.
		/// </summary>
		public void StretchP0andP1(double dist)
		{
			double ang      = Angle();
			double dX       = dist * Math.Cos(ang) ;
			double dY       = dist * Math.Sin(ang) ; 
			P1 = new XPoint(P1.X + dX, P1.Y + dY);
			P0 = new XPoint(P0.X - dX, P0.Y - dY);
			return;
		}
        /// <summary>
        /// A→B equals B→A, which lets shared edges of neighbouring rings, traversed in opposite
        /// directions, match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GSegment)
            {
                GSegment otro = obj as GSegment;
                if (object.Equals(this.P0, otro.P0) && object.Equals(this.P1, otro.P1))
                    return true;
                else if (object.Equals(this.P0, otro.P1) && object.Equals(this.P1, otro.P0))
                    return true;
                else
                    return false;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// serves as a hash function for a particular type. 
        /// GetHashCode is suitable for use in hashing algorithms 
        /// and data structures like a hash table
        /// como los puntos ya están redondeados no nos asseguramos de dar el mismo resultado para
        /// coordenadas equivalentes
        /// </summary>
        /// <returns>A hash code for the current ComplexObject.
        /// dónde el orden de los puntos no importa usamosmos el mismo resultado
        /// </returns>
        public override int GetHashCode()
        {
            return (p0 == null ? 0 : p0.GetHashCode()) + (p1 == null ? 0 : p1.GetHashCode());
        }

        /// <summary>
        /// Either end may be null, as in the point results from Intersect.
        /// </summary>
        public override String ToString()
        {
            if (P0 != null && P1 != null)
            {
                return String.Format(EmbeddedResources.GetString(135), P0.X, P0.Y, P1.X, P1.Y);
            }
            String e;
            String s;
            if (P0 == null)
                e = EmbeddedResources.GetString(199);
            else
                e = String.Format(EmbeddedResources.GetString(184),P0.X,P0.Y);
            if (P1 == null)
                s = EmbeddedResources.GetString(218);
            else
                s = String.Format(EmbeddedResources.GetString(184),P1.X,P1.Y);
            return EmbeddedResources.GetString(237) + e +
                        EmbeddedResources.GetString(256) + s;
        }

        /// <summary>
        /// mínimo X de los vértices
        /// </summary>
        public double X1
        {
            get { return Math.Min(p0.X, p1.X); }
        }
        /// <summary>
        /// máximo x de los vértices
        /// </summary>
        public double X2
        {
            get { return Math.Max(p0.X, p1.X); }
        }
        /// <summary>
        /// mínimo y de los vertices
        /// </summary>
        public double Y1
        {
            get { return Math.Min(p0.Y, p1.Y); }
        }
        /// <summary>
        /// máximo y de los vertices
        /// </summary>
        public double Y2
        {
            get { return Math.Max(p0.Y, p1.Y); }
        }
	} // end class segment
}
