/*
 * Represents a planar point and is the base for GPoint, supplying coordinates, tolerance-based
 * equality, ordering and distance measures for other geometry types. It also turns points into
 * other forms: a circular buffer polygon, WKT, compact binary records whose width depends on the
 * storage precision, semicolon-separated text in several coordinate systems, and raw base64
 * doubles. Every constructor goes through MySet, which also sets two static DoubleSignature values
 * on first use. Writers and readers come in matched pairs, and each pair must get the same
 * precision or zone argument.
 */
using System;
using System.Globalization;
using System.Text;
using Bratetia.Cryptography;
using System.IO;

namespace Bratetia.Geometry
{
	public class XPoint : IIndexable, IComparable
	{
		/// <summary>
		/// Makes the DoubleSignature setup in MySet run on the first construction only.
		/// </summary>
		private static bool wasStoredSignature = false;
		private static CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;

		#region Constructors
		public XPoint()
		{
			MySet(0, 0);
		}

		public XPoint(double x, double y)
		{
			MySet(x,y);
		}

		public XPoint(XPoint p)
		{
			this.MySet(p.x,p.y);
		}

		#endregion 

		#region Properties
		
		/// <summary>
		/// Built anew on each read as a zero-size box at the point.
		/// </summary>
		[WriteObjectAttribute(false)]
		public XBox Box
		{
			get
			{
				return new XBox(this);
			}
		}
		
		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		/// <summary>
		/// X1 to Y2 present the point as a zero-extent box, so it can go into the same spatial
		/// indexes as larger geometries.
		/// </summary>
		public double X1
		{
			get
			{
				return x;
			}
		}

		public double X2
		{
			get
			{
				return x;
			}
		}

		public double Y1
		{
			get
			{
				return y;
			}
		}

		public double Y2
		{
			get
			{
				return y;
			}
		}
		#endregion 

		#region MySet (Internal method), the following are just hacks to change the readonlyness of x and y
		/// <summary>
		/// All constructors call this; the first call in the process sets the DoubleSignature
		/// values before any coordinates are stored.
		/// </summary>
		void MySet(double a, double b)
		{
			if (!wasStoredSignature)
			{
				DoubleSignature.A = 101;
				DoubleSignature.B = 547;
				wasStoredSignature = true;
			}

			X = a;
			Y = b;
		}
		#endregion

		#region Spatial operators that take XPoint and return Vector 
		/// <summary>
		/// Both operators return a Vector, not a point, and work component by component.
		/// </summary>
		public static Vector operator + (XPoint c1, XPoint c2)
		{
			return new Vector(c1.X + c2.X, c1.Y + c2.Y);
		}

		public static Vector operator - (XPoint c1, XPoint c2)
		{
			return new Vector(c1.X - c2.X, c1.Y - c2.Y);
		}
		#endregion 

		#region Buffer
		public GArea Buffer(double d)
		{
			return this.Buffer(d, 16);
		}

		/// <summary>
		/// The ring starts at X + d on the centre's horizontal line.
		/// </summary>
		public GArea Buffer(double d, int nSegs)
		{
			XPoint p = new XPoint(this.x + d, this.y);
			return this.Buffer(p, nSegs);
		}

		public GArea Buffer(XPoint xp, int nSegs)
		{
			// A negative step makes each rotation clockwise; 16 segments give steps of -22.5
			// degrees.
			double dInc = -2 * Math.PI / nSegs;
			double cA = Math.Cos(dInc);
			double sA = Math.Sin(dInc);


			return this.BufferAround(xp, nSegs, cA, sA);
				
		}

		/// <summary>
		/// Adds the start point, then nSegs - 1 rotated points, then a clone of the first to close
		/// the ring, so the ring holds nSegs + 1 points. With centre (0,0), start (1,0) and nSegs
		/// 4, cA is about 0 and sA is -1, giving (1,0), (0,-1), (-1,0), (0,1) and back to (1,0).
		/// </summary>
		internal GArea BufferAround(XPoint xp, int nSegs, double cA, double sA)
		{
			GArea ga = new GArea();
			GRing gr = new GRing();
			ga.Add(gr);

			gr.Add(xp);

			for(int i = 0; i < nSegs - 1; i++) 
			{
				// Each step rotates the previous point about the centre, so rounding in cA and sA
				// builds up over the steps.
				double dx = xp.x - this.x;
				double dy = xp.y - this.y;

				// rotate v i ( 360 / nSegs )º 
				double nx = this.x + dx * cA - dy * sA; //cos -x sen
				double ny = this.y + dy * cA + dx * sA; //sen +y cen

				xp = new XPoint(nx, ny);
				gr.Add(xp);
			}

			// A clone rather than the same object, so a later edit to the first vertex does not
			// also move the closing vertex.
			gr.Add(gr[0].Clone());
                        
			return ga;
		}
		#endregion

		#region XPoint(null), IsEmpty, Distance2, Distance, RoundInternal, Round, RectangularDistance, X1-Y2,
		/// <summary>
		/// NaN coordinates mark an empty point; each read returns a new instance.
		/// </summary>
		public static XPoint Empty
		{
			get
			{
				return new XPoint(double.NaN, double.NaN);
			}
		}

		public bool IsEmpty
		{
			get
			{
				// NaN never equals itself under ==, so this compares string forms instead; the
				// point is empty only when both coordinates are NaN.
				if (!x.ToString().Equals(double.NaN.ToString()))
					return false;

				if (!y.ToString().Equals(double.NaN.ToString()))
					return false;

				return true;
			}
		}

		/// <summary>
		/// Squared distance, which avoids a square root when comparing against squared tolerances.
		/// </summary>
		public double Distance2(XPoint p)
		{
			double dx = this.X - p.X;
			double dy = this.Y - p.Y;
			return dx * dx + dy * dy;
		}

		public double Distance(XPoint p)
		{
			return Math.Sqrt(Distance2(p));
		}

		public void RoundInternal()
		{
			RoundToPrecision(Params.GeometryStoragePrecision);
		}

		/// <summary>
		/// Normal rounds to whole units and Precise to two decimals, both with Math.Round's default
		/// half-to-even rule, so 2.5 becomes 2 and 3.5 becomes 4; any other value leaves the point
		/// unchanged.
		/// </summary>
		internal void RoundToPrecision(GeometryStoragePrecision GeometryStoragePrecision)
		{
			switch (GeometryStoragePrecision)
			{
				case GeometryStoragePrecision.Normal:
					X = Math.Round(X);
					Y = Math.Round(Y);
					break;
				case GeometryStoragePrecision.Precise:
					X = Math.Round(X, 2);
					Y = Math.Round(Y, 2);
					break;
			}
		}

		/// <summary>
		/// Rounds the same way but returns a new point, and treats every value other than Precise
		/// as Normal.
		/// </summary>
		public XPoint Round()
		{
			if (Params.GeometryStoragePrecision == GeometryStoragePrecision.Precise)
				return new XPoint(Math.Round(X, 2), Math.Round(Y, 2));
			else
				return new XPoint(Math.Round(X), Math.Round(Y));
		}

		/// <summary>
		/// Largest difference on either axis: (0,0) to (3,-5) gives 5.
		/// </summary>
		public Double RectangularDistance(XPoint p)
		{
			double dx = Math.Abs(X - p.X);
			double dy = Math.Abs(Y - p.Y);
			return Math.Max(dx, dy);
		}

		#region Overlaps
		/// <summary>
		/// Dispatches on the runtime type; anything that is neither GArea nor GLine is cast to
		/// XPoint, which throws InvalidCastException for other geometries.
		/// </summary>
		public Boolean Overlaps(IGeometry ig)
		{
			if (ig is GArea) return Overlaps((GArea)ig);
			else if (ig is GLine) return Overlaps((GLine)ig); 
			else return Overlaps((XPoint)ig);
		}

		public Boolean Overlaps(GArea ga)
		{
			return ga.Overlaps(this);
		}

		public Boolean Overlaps(GLine gl)
		{
			return gl.Overlaps(this);
		}

		public bool Overlaps(XPoint gp)
		{
			return this.Equals(gp);
		}

		public bool Overlaps(XBox gb)
		{
			return gb.Contains(this);
		}

		#endregion

		#region Equals method precision
		/// <summary>
		/// Compared with the squared distance, so points count as near when they are less than 0.01
		/// apart.
		/// </summary>
		private const double precision = 0.0001;

		// return true if that p is closer to self than the specified precision

		public bool EqualsOrVeryVeryNear(object obj)
		{
			if (obj is XPoint)
			{
				XPoint that = obj as XPoint;
				return Distance2(that) < precision;
			}

			return false;
		}



		#endregion
		
		/// <summary>
		/// The tolerance depends on the other point's Y: 1e-12 when its absolute value is at most
		/// 100, otherwise 1e-5. (10,20) against (10.000001,20) uses 1e-12 and gives false; with Y
		/// 4000000 in both, the 1e-5 tolerance makes them equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			XPoint that = obj as XPoint;
			if(that != null)
			{
				double prec = 0.00001;
				if(Math.Abs(that.Y) <= 100)
					prec = 0.000000000001;
				if(Math.Abs(this.X - that.X) < prec && Math.Abs(this.Y - that.Y) < prec)
					return true;
				else return false;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Truncates each coordinate toward zero and adds them: (3.7,-2.2) gives 3 + (-2) = 1.
			return ((int)x + (int)y);
		}
		#endregion

		#region ToString
		/// <summary>
		/// The invariant culture keeps '.' as the decimal separator whatever the thread culture.
		/// </summary>
		public override string ToString()
		{
			return x.ToString( cultureInfo ) + " " + y.ToString( cultureInfo );
		}
		#endregion

		#region Clone
		public XPoint Clone()
		{
			return new XPoint(this);
		}
		#endregion

		#region IComparable interface
		/// <summary>
		/// Orders by X, then by Y, with exact comparison; a non-XPoint argument throws
		/// InvalidCastException.
		/// </summary>
		public int CompareTo (object obj){
			XPoint p = (XPoint)obj;
			if (this.X != p.X)
				return this.X.CompareTo(p.X);
			else return this.Y.CompareTo(p.Y);
		}
		#endregion

		#region AsWkt
		public string AsWkt()
		{
			NumberFormatInfo numberFormat = new NumberFormatInfo();
			numberFormat.NumberDecimalSeparator = ".";
			return "POINT(" + X.ToString(numberFormat) + " " + Y.ToString(numberFormat) + ")";
		}
		#endregion

		#region Pack
		/// <summary>
		/// The layout follows Params.GeometryStoragePrecision at call time and must match the
		/// precision later given to ReadPoint.
		/// </summary>
		public void Pack(BinaryWriter bw)
		{
			PackWithPrecision(bw, Params.GeometryStoragePrecision);
		}

		/// <summary>
		/// Este es el método que hay que tocar para cambiar el formato de serialización de los
		/// XPoints a la base de datos.
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="GeometryStoragePrecision"></param>
		internal void PackWithPrecision(BinaryWriter bw, GeometryStoragePrecision GeometryStoragePrecision)
		{
			byte[] buf;
			// Normal writes each coordinate rounded to an Int32 through Utils.EncodeInt. Precise
			// scales by 100 into an Int64, so 12.346 is stored as 1235 and reads back as 12.35.
			// Any other precision writes nothing.
			if (GeometryStoragePrecision == GeometryStoragePrecision.Normal)
			{
				buf = Utils.EncodeInt((int)Math.Round(X));
				bw.Write(buf);

				buf = Utils.EncodeInt((int)Math.Round(Y));
				bw.Write(buf);
			}
			else if (GeometryStoragePrecision == GeometryStoragePrecision.Precise)
			{
				buf = Utils.EncodeInt64((long)Math.Round(X * 100));
				bw.Write(buf);
				buf = Utils.EncodeInt64((long)Math.Round(Y * 100));
				bw.Write(buf);
			}
		}

		//Alternativa:
		internal void PackDoubles(BinaryWriter bw)
		{
			// Raw 8-byte doubles, X first; UnpackDoubles reads them back in the same order without
			// loss.
			bw.Write(X);
			bw.Write(Y);
		}

		internal static XPoint UnpackDoubles(BinaryReader br)
		{
			return new XPoint(br.ReadDouble(), br.ReadDouble());
		}

	
		/// <summary>
		/// Este es el método que hay que tocar para cambiar el formato de serialización de los
		/// XPoints a la base de datos.
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="offset"></param>
		/// <param name="GeometryStoragePrecision"></param>
		/// <returns></returns>
		public static XPoint ReadPoint(byte[] buf, ref int offset, GeometryStoragePrecision GeometryStoragePrecision)
		{
			// Advances offset past both coordinates so that points can be read one after another
			// from one buffer; an unknown precision throws.
			if (GeometryStoragePrecision == GeometryStoragePrecision.Normal)
			{
				double x = Utils.DecodeInt(buf, ref offset);
				double y = Utils.DecodeInt(buf, ref offset);
				return new XPoint(x, y);
			}
			else if (GeometryStoragePrecision == GeometryStoragePrecision.Precise)
			{
				double x = Utils.DecodeInt64(buf, ref offset);
				double y = Utils.DecodeInt64(buf, ref offset);

				return new XPoint(Math.Round(x/100.0,2), Math.Round(y/100.0,2));
			}

			throw new Exception(String.Format("El parámetro GeometryStoragePrecision es interno. parámetro recibido GeometryStoragePrecision={0}",GeometryStoragePrecision));
		}

		[Obsolete("Use el m´todo Unpack para realizar la tarea que hasta ahora realizaba con este.")]
		public static XPoint ReadPoint(byte[] buf, ref int offset)
		{
			// Reads the Normal layout only.
			double x = Utils.DecodeInt(buf, ref offset);
			double y = Utils.DecodeInt(buf, ref offset);
			return new XPoint(x, y);
		}
		#endregion

		#region As Standard / Dinanet SRID

		public XPoint AsStandardGeo()
		{
			// Dividing here and multiplying in AsDinanetGeo means applying one after the other
			// returns the original coordinates up to rounding.
			double newX = (this.X / Params.FacGeo);
			double newY = (this.Y / Params.FacGeo);
			return new XPoint( newX, newY );	
		}

		public XPoint AsDinanetGeo()
		{
			double newX = (this.X * Params.FacGeo);
			double newY = (this.Y * Params.FacGeo);

			return new XPoint( newX, newY );
		}
		#endregion

		#region ED50 TEXT
		public string AsTextED50FromDatabaseSRID(Int16 huso)
		{
			StringBuilder sb = new StringBuilder();
			AsTextED50FromDatabaseSRID(sb,huso);
			return sb.ToString();
		}

		public void AsTextED50FromDatabaseSRID(StringBuilder sb, Int16 huso)
		{
			// With a positive zone, the target SRID is 23000 + huso above 28 and 32600 + huso
			// otherwise, so 30 gives 23030 and 28 gives 32628. The transformed coordinates are
			// scaled by 10000, truncated to integers and each followed by ';'.
			if (huso > 0)
			{
				Int32 srid;
				srid = SRID.GetDinanetSridFromDinanetCoordinate(this);
				Int32 husoED50;
				if (huso > 28)
					husoED50 = 23000 + huso;
				else
					husoED50 = 32600 + huso;

				XPoint p = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(this, srid, husoED50);
				long lX = (long)(p.X * 10000);
				long lY = (long)(p.Y * 10000);
				sb.Append(lX.ToString() + ";");
				sb.Append(lY.ToString() + ";");
				return;
			}

			XPoint ptED50Geo = null;
			// Without a zone, an X below -150000000 is written untouched; otherwise coordinates
			// change from 994258 to 994230 only when SRID.SRIDpeninsula equals 994258. These
			// values use the current culture's number format.
			if (this.X < -150000000)
			{
				sb.Append(this.X.ToString() + ";");
				sb.Append(this.Y.ToString() + ";");
				return;
			}

			if (SRID.SRIDpeninsula == 994258)
				ptED50Geo = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(new XPoint(this.x, this.y), 994258, 994230);
			else
				ptED50Geo = new XPoint(this.x, this.y);
				
			sb.Append(ptED50Geo.X.ToString() + ";");
			sb.Append(ptED50Geo.Y.ToString() + ";");
		}

		public void FromTextED50ToDatabaseSRID(string str, Int16 huso)
		{
			string[] items = str.Split(';');
			int i = 0;
			// Copies the decoded coordinates into this instance and keeps its other state.
			XPoint p = FromTextED50ToDatabaseSRID(ref i, items, huso);
			this.X = p.X;
			this.Y = p.Y;
		}

		/// <summary>
		/// Consumes two items and advances i past them, so a caller can decode a run of points from
		/// one split string; the result is a GPoint.
		/// </summary>
		public static XPoint FromTextED50ToDatabaseSRID(ref int i, string[] items, Int16 huso)
		{
			if (huso > 0)
			{
				// Reverses the writer's scaling by 10000 and picks the source SRID with the same
				// zone arithmetic; the target comes from SRID.GetProjectedSrid.
				long lx = long.Parse(items[i++]);
				long ly = long.Parse(items[i++]);
				double x = lx / 10000.0;
				double y = ly / 10000.0;

				int husoED50;
				if (huso > 28)
					husoED50 = 23000 + huso;
				else
					husoED50 = 32600 + huso;


				XPoint p2 = new XPoint(x, y);
				XPoint p2b = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(p2, husoED50, SRID.GetProjectedSrid(x, y, huso));
				return new GPoint(p2b);
			}

			XPoint p3 = null;
			double parte1 = double.Parse(items[i++]);
			double parte2 = double.Parse(items[i++]);
			// The first value and SRID.SRIDpeninsula choose the transform; the items are parsed
			// with the current culture.
			if (parte1 < -150000000)
				p3 = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(new XPoint(parte1, parte2), 994230, 994326);
			else if (SRID.SRIDpeninsula == 994258)
				p3 = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(new XPoint(parte1, parte2), 994230, 994258);
			else
				p3 = new XPoint(parte1, parte2);
			return new GPoint(p3);
		}
		#endregion

		#region Double precission
		public void AsTextDoublePrecisionWithoutChangeSRID(StringBuilder sb)
		{
			// Each coordinate becomes a 12-character base64 string of its 8 bytes in machine byte
			// order, so the value round-trips exactly.
			sb.Append(DoubleToBase64(X) + ";");
			sb.Append(DoubleToBase64(Y) + ";");
		}

		private static string DoubleToBase64(double d)
		{
			byte[] bytes = new byte[sizeof(double)];
			double[] dd = new double[1];
			dd[0] = d;
			// BlockCopy moves the raw bytes of the double with no numeric conversion.
			System.Buffer.BlockCopy(dd, 0, bytes, 0, sizeof(double));
			return Convert.ToBase64String(bytes);
		}

		private static double Base64ToDouble(string str)
		{
			byte[] bytes = Convert.FromBase64String(str);
			double[] d = new double[1];
			System.Buffer.BlockCopy(bytes, 0, d, 0, sizeof(double));
			return d[0];
		}

		public void FromTextDoublePrecisionWithoutChangeSRID(string str)
		{
			string[] items = str.Split(';');
			int i = 0;
			XPoint p = FromTextDoublePrecisionWithoutChangeSRID(ref i, items);
			this.X = p.X;
			this.Y = p.Y;
		}

		public static XPoint FromTextDoublePrecisionWithoutChangeSRID(ref int i, string[] items)
		{
			double x = Base64ToDouble(items[i++]);
			double y = Base64ToDouble(items[i++]);
			return new XPoint( x, y );
		}
		#endregion

		#region Properties
		/// <summary>
		/// Backing fields for X and Y, protected so derived types such as GPoint can set them
		/// directly.
		/// </summary>
		protected double x, y;

		#endregion
	}
}
