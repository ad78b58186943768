/*
 * A mutable point with X, Y and an optional Z that is NaN when absent, ordered and hashed by X and
 * Y only.
 */
using System;
namespace Indexing
{
	internal partial class PlanarPoint : ICloneable, IComparable
	{
		private double m_x = Double.NaN;
		private double m_y = Double.NaN;
		private double m_z = Double.NaN;
		public PlanarPoint(double x, double y, double z)
		{

			this.X = x;
			this.Y = y;
			this.Z = z;
		}
		public PlanarPoint()
			: this(0.0, 0.0, Double.NaN)
		{
		}
		public PlanarPoint(PlanarPoint other)
			: this(other.m_x, other.m_y, other.m_z)
		{
		}
		public PlanarPoint(double x, double y) : this(x,y, Double.NaN)
		{
		}
		public virtual double X
		{
			get { return m_x; }
			set { m_x = value; }
		}
		public virtual double Y
		{
			get { return m_y; }
			set { m_y = value; }
		}
		public virtual double Z
		{
			get { return m_z; }
			set { m_z = value; }
		}
		/// <summary>
		/// Setting Self copies the three fields directly, bypassing any overridden X, Y or Z
		/// setters.
		/// </summary>
		public virtual PlanarPoint Self
		{
			get { return this; }
			set
			{
				m_x = value.m_x;
				m_y = value.m_y;
				m_z = value.m_z;
			}
		}
		public override bool Equals(object other)
		{
			if (other == null)
				return false;
			if (!(other is PlanarPoint))
				return false;
			return SameCoordinates((PlanarPoint)other);
		}
		
		public virtual int CompareTo(object o)
		{
			// The cast throws InvalidCastException for a non-PlanarPoint. Comparisons with NaN are
			// false both ways, so a NaN X falls through to the Y test, and NaN in both gives 0.
			PlanarPoint u=(PlanarPoint)o;
			if (m_x < u.m_x)
				return -1;
			if (m_x > u.m_x)
				return 1;
			if (m_y < u.m_y)
				return -1;
			if (m_y > u.m_y)
				return 1;
			return 0;
		}
		public override string ToString()
		{
			return "[" + m_x + "," + m_y + "," + m_z + "]";
		}
		public virtual object Clone()
		{
			return new PlanarPoint(X, Y, Z);
		}
		/// <summary>
		/// Z is left out of the hash, as it is in CompareTo; the seed 17 and factor 37 fold in X
		/// and then Y.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 17;
			result = 37*result + floatToIntBits(X);
			result = 37*result + floatToIntBits(Y);
			return result;
		}
	}
}
