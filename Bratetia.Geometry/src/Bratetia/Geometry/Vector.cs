namespace Bratetia.Geometry
{
	/// <summary>
	/// Plane vector: the sum or difference of two points (XPoint operators + and -). The
	/// operator * between vectors is the dot product and ^ the cross product (its z component).
	/// </summary>
	public class Vector
	{
		public readonly double X;
		public readonly double Y;

		public Vector(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// The vector going from one point to another.
		/// </summary>
		public Vector(XPoint from, XPoint to) : this(to.X - from.X, to.Y - from.Y)
		{
		}

		public double Dot(Vector v)
		{
			return X * v.X + Y * v.Y;
		}

		public double Cross(Vector v)
		{
			return X * v.Y - Y * v.X;
		}

		public double Length()
		{
			return System.Math.Sqrt(Dot(this));
		}

		public static Vector operator *(double k, Vector v)
		{
			return new Vector(k * v.X, k * v.Y);
		}

		public static Vector operator *(Vector v, double k)
		{
			return k * v;
		}

		public static double operator *(Vector a, Vector b)
		{
			return a.Dot(b);
		}

		public static double operator ^(Vector a, Vector b)
		{
			return a.Cross(b);
		}
	}
}
