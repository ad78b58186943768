extern alias BratetiaMath;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using BratetiaMath::Bratetia.Math;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Bilinear mapping between a world plane and screen pixels: x' = a0 + a1·x + a2·y + a3·x·y,
	/// same form for y, with forward coefficients in xa/ya and reverse ones in ax/ay.
	/// </summary>
	public class Trf4Points
	{
		#region variables miembro

		// we store the translation coefficients in private
		// arrays of length four, with subscripts 0..3
		private double[] xa = new double[4], ya = new double[4];
		private double[] ax = new double[4], ay = new double[4];
		#endregion

		#region Constructor
		/// <summary>
		/// Callers must pass at least four points in each array; only the first four are used.
		/// </summary>
		internal Trf4Points(XPoint[] toBeTransformed, PointF[] transformed)
		{
            FitLeastSquares(toBeTransformed, transformed);
		}
        internal Trf4Points(XBox toBeTransformed, PointF[] transformed)
		{
			// build the two point arrays
			XPoint[] _gp = new XPoint[4];
			// Corners go counter-clockwise from P1 so they pair up with the four screen points by
			// index.
			_gp[0] = toBeTransformed.P1;
			_gp[1] = new XPoint(toBeTransformed.P2.X, toBeTransformed.P1.Y);
			_gp[2] = toBeTransformed.P2;
			_gp[3] = new XPoint(toBeTransformed.P1.X, toBeTransformed.P2.Y);
            FitLeastSquares(_gp, transformed);
		}
        internal Trf4Points(XBox toBeTransformed, RectangleF transformed)
        {
           	// build the point arrays from the rectangles
			XPoint[] _gp = new XPoint[4];
			PointF[] _vp = new PointF[4];

            _gp[0] = toBeTransformed.P1;
            _gp[1] = new XPoint(toBeTransformed.P2.X, toBeTransformed.P1.Y);
            _gp[2] = toBeTransformed.P2;
            _gp[3] = new XPoint(toBeTransformed.P1.X, toBeTransformed.P2.Y);

            // The lowest Y world corner is matched to the rectangle's bottom, since screen Y grows
            // downward.
            _vp[0] = new PointF(transformed.Left, transformed.Top + transformed.Height);
			_vp[1] = new PointF(transformed.Left + transformed.Width, 
				transformed.Top + transformed.Height);
			_vp[2] = new PointF(transformed.Left + transformed.Width, 
				transformed.Top);
			_vp[3] = new PointF(transformed.Left, transformed.Top);
	
			FitDirect(_gp, _vp);
        }

		internal Trf4Points(XPoint[] toBeTransformed, RectangleF transformed)
		{
			// build the two point arrays
			PointF[] _vp = new PointF[4];

			_vp[0] = new PointF(transformed.Left, transformed.Bottom);
			_vp[1] = new PointF(transformed.Left + transformed.Width, 
				transformed.Bottom);
			_vp[2] = new PointF(transformed.Left + transformed.Width, 
				transformed.Top);
			_vp[3] = new PointF(transformed.Left, transformed.Top);
	
			FitLeastSquares(toBeTransformed, _vp);
		}
		#endregion

		#region helping methods


		/// <summary>
		/// Setter and getter methods
		/// </summary>

		internal double[] XCoefficients
		{
			// Returns the live array, so callers can change the fitted coefficients.
			get
			{
				return xa;
			}
		}

		internal double[] YCoefficients
		{
			get
			{
				return ya;
			}
        }

        #endregion

		/// <summary>
		/// Uses only the translation and axis scale terms; valid for fits from FitDirect, where
		/// skew terms are zero. Results are rounded to whole pixels.
		/// </summary>
		internal PointF ToView(XPoint p) 
		{
			// apply the translation coefficients to create a transformed point
			return new PointF(
				(float)System.Math.Round((xa[1]*p.X + xa[0])), 
                (float)System.Math.Round((ya[2]*p.Y + ya[0])));//enteros
		}

        /// <summary>
        /// Full bilinear form including the cross term; also rounded to whole pixels.
        /// </summary>
        internal PointF ToViewAt(double x, double y) 
        {
            return new PointF(
                (float)System.Math.Round(xa[0] + (xa[1] + xa[3] * y) * x + xa[2] * y),
                (float)System.Math.Round(ya[0] + (ya[1] + ya[3] * y) * x + ya[2] * y));//enteros

        }

		internal PointF[] ToViewArray(XPoint[] p) 
		{
			// apply the transformation to create transformed point arrays
			PointF[] result = new PointF[p.Length];

			int i = 0;
			foreach(XPoint _p in p) 
			{
				result[i++] = this.ToView(_p);
			}
			return result;
		}

		/// <summary>
		/// Inverts only the axis-aligned part, so it is exact only when xa[2], xa[3], ya[1] and
		/// ya[3] are zero.
		/// </summary>
		internal XPoint ToUtm(PointF p) 
		{
			// apply the inverse translation coefficients to create a transformed point
			return new XPoint(
				(p.X-xa[0])/xa[1], 
				(p.Y-ya[0])/ya[2]);
		}

		internal RectangleF ToViewRect(XBox toConvert) 
		{
			PointF p1 = ToViewAt(toConvert.P1.X, toConvert.P1.Y);
			PointF p2 = ToViewAt(toConvert.P2.X, toConvert.P2.Y);
			
			// Bottom-left and top-right world corners give Y swapped on screen, hence p2.Y as top
			// and p1.Y − p2.Y as height.
			return new RectangleF(
				p1.X, 
				p2.Y,
				p2.X - p1.X,
				p1.Y - p2.Y
				);
		}

		internal XBox ToUtmBox(RectangleF r) 
		{
			// apply the transformation to create transformed point arrays

			XPoint left   = ToUtm(new PointF(r.Left, r.Bottom));
			// Screen bottom-left and top-right map to the world minimum and maximum corners.
			XPoint right  = ToUtm(new PointF(r.Right, r.Top));

            // XBox(XPoint P1, XPoint P2)
			return new XBox(left, right);
		}

		#region ArrayOfPoints Methods

        /// <summary>
        /// With exactly four points this is an exact solve of a 4×4 system, not a fit; the Solve
        /// results are not checked, so a singular matrix leaves the coefficients as Solve leaves
        /// them.
        /// </summary>
        private void FitLeastSquares(XPoint[] gp, 
                        PointF[] vp) 
		{
			// performs a least squares fit to get the 
			// four translation coefficients
			GaussJordan g = new GaussJordan();
			// get forward (paper (x,y) => (screen x,y)) coefficients

			double[,] m = this.BuildMatrix(
				gp[0], gp[1], gp[2], gp[3]);
	
			double[] b = this.BuildVector(
				this.ToXPoint(vp[0]), 
				this.ToXPoint(vp[1]), 
				this.ToXPoint(vp[2]), 
				this.ToXPoint(vp[3]), 0);

			bool r = g.Solve(m, b, xa);


			m = this.BuildMatrix(
				gp[0], gp[1], gp[2], gp[3]);

			b = this.BuildVector(
				this.ToXPoint(vp[0]), 
				this.ToXPoint(vp[1]), 
				this.ToXPoint(vp[2]), 
				this.ToXPoint(vp[3]), 1);

			r = g.Solve(m, b, ya);

			// solve for reverse (screen x,y => paper (x,y)) 
			// coefficients; this is the same as above, but 
			// with the arguments interchanged

			m = this.BuildMatrix(
				this.ToXPoint(vp[0]), 
				this.ToXPoint(vp[1]), 
				this.ToXPoint(vp[2]), 
				this.ToXPoint(vp[3]));
	
			b = this.BuildVector(
				gp[0], 
				gp[1], 
				gp[2], 
				gp[3], 0);

			r = g.Solve(m, b, ax);

			m = this.BuildMatrix(
				this.ToXPoint(vp[0]), 
				this.ToXPoint(vp[1]), 
				this.ToXPoint(vp[2]), 
				this.ToXPoint(vp[3]));

			b = this.BuildVector(
				gp[0], 
				gp[1], 
				gp[2], 
				gp[3], 1);

			g.Solve(m, b, ay);
		}


		/// <summary>
		/// Needs gp[0] and gp[1] with different X and gp[0], gp[2] different Y, otherwise the
		/// divisions give infinity or NaN. The reverse coefficients ax/ay stay zero.
		/// </summary>
		private void FitDirect(XPoint[] gp, PointF[] vp) 
		{
            // crude, but works about as well as the least-squares
            // procedure for simple coordinate transformations
            xa[1] = (vp[0].X - vp[1].X) / (gp[0].X - gp[1].X);
            ya[2] = (vp[0].Y - vp[2].Y) / (gp[0].Y - gp[2].Y);
            xa[0] = (vp[0].X * gp[1].X - vp[1].X * gp[0].X) / (gp[1].X - gp[0].X);
            // Uses the points with index 3 and 1, which differ in Y given the corner order from
            // the RectangleF constructor.
            ya[0] = (vp[3].Y * gp[1].Y - vp[1].Y * gp[3].Y) / (gp[1].Y - gp[3].Y);

            // all the rest may have error, but these are the least
            // important (there is only a tilt or skew making the coordinates
            // non-orthonormal); I question whether any application really needs these
            xa[2] = 0.0;
            xa[3] = 0.0;

			ya[1] = 0.0;
			ya[3] = 0.0;
		}

		private double[,] BuildMatrix(XPoint xp1, XPoint xp2, XPoint xp3, XPoint xp4) 
		{
			// four-point setup form for solving for xa and ya
			/*
				[1.0 xp1.x xp1.y xp1.x*xp1.y]
				[1.0 xp2.x xp2.y xp2.x*xp2.y]
				[1.0 xp3.x xp3.y xp3.x*xp3.y]
				[1.0 xp4.x xp4.y xp4.x*xp4.y]

				where the 1.0 is not part of the matrix
			*/
			double[,] m = new double[,]{
				{1.0,
				0.0, 
				0.0, 
				0.0},
				{1.0,	0.0,	0.0,	0.0},
				{1.0,	0.0,	0.0,	0.0},
				{1.0,	0.0,	0.0,	0.0}};

			m[0, 1] = xp1.X; 
			m[0, 2] = xp1.Y; 
			m[0, 3] = xp1.X * xp1.Y;

			m[1, 1] = xp2.X; 
			m[1, 2] = xp2.Y;
			m[1, 3] = xp2.X * xp2.Y;

			m[2, 1] = xp3.X;
			m[2, 2] = xp3.Y;
			m[2, 3] = xp3.X * xp3.Y;

			m[3, 1] = xp4.X;
			m[3, 2] = xp4.Y;
			m[3, 3] = xp4.X * xp4.Y;

			return m;
		}

		/// <summary>
		/// ky 0 selects X values, any other value selects Y.
		/// </summary>
		private double[] BuildVector(XPoint xp1, XPoint xp2, XPoint xp3, XPoint xp4, int ky) 
		{
			// four-point setup form for solving for xa and ya
			/*
				[xp1.x]	 [1.0]	  [1.0 xp1.x xp1.y xp1.x*xp1.y]
				[xp2.x]	=[1.0]*A+[1.0 xp2.x xp2.y xp2.x*xp2.y]
				[xp3.x]	 [1.0]	  [1.0 xp3.x xp3.y xp3.x*xp3.y]
				[xp4.x]	 [1.0])	  [1.0 xp4.x xp4.y xp4.x*xp4.y]

				where the terms in brackets are normal matrices, 1.0 is a single 
				cell matrix, and * is normal scalar product. The last matrix is the same as 
				the matrix m, above.
			*/

            if (ky == 0)
            {
                return new double[] { xp1.X, xp2.X, xp3.X, xp4.X };
            }
            else
            {
                return new double[] { xp1.Y, xp2.Y, xp3.Y, xp4.Y };
            }
		}

		private XPoint ToXPoint(PointF p) 
		{
			return new XPoint(p.X, p.Y);
		}

		#endregion

		#region Biun GDI+
		internal GraphicsPath BuildAreaPath(GArea ga)
		{
			GraphicsPath gpOut = new GraphicsPath();

			// not perform actions when GArea is null
			if (ga == null) return gpOut;
			 
			PointF[] ps;
			// add rings to graphics path
			foreach (GRing gr in ga)
			{


				ps = this.ToViewArray(gr);

				// add only visible <rings>
				if (ps.Length >= 3)
				{
					gpOut.StartFigure();
					gpOut.AddLines(ps);
					gpOut.CloseFigure();
				}
				
			}

			return gpOut;
		}
		internal GraphicsPath BuildLinePath(GLine gl)
		{
			GraphicsPath gpOut = new GraphicsPath();

			
			PointF[] ps = this.ToViewArray(gl);

			// add only visible <line>s
			if (ps.Length > 1)
			{
				gpOut.StartFigure();
				gpOut.AddLines(ps);

			}

			return gpOut;
		}
		#endregion
	}
}
