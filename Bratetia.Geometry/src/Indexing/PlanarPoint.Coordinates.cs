using System;

namespace Indexing
{
	internal partial class PlanarPoint
	{
		/// <summary>
		/// Same X and Y; Z is not compared, as in CompareTo and GetHashCode.
		/// </summary>
		public bool SameCoordinates(PlanarPoint other)
		{
			return X == other.X && Y == other.Y;
		}

		/// <summary>
		/// The bits of the value as a single-precision float.
		/// </summary>
		private static int floatToIntBits(double value)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0);
		}
	}
}
