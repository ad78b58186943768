/*
 * Pairs a numeric key with a BlockTimerInfo so arrays of pairs can be sorted by that key.
 */
using System;

namespace Bratetia
{
	public class DoubleBlockTimerInfoPair : IComparable
	{
		double		first;
		public double First
		{
			get	{return first;}
			set	{first = value;}
		}

		BlockTimerInfo second;
		public BlockTimerInfo Second
		{
			get	{return second;}
			set	{second = value;}
		}

		public DoubleBlockTimerInfoPair(double first, BlockTimerInfo second)
		{
			this.first = first;
			this.second = second;
		}

		#region IComparable Members
		public int CompareTo(object obj)
		{
			if (obj is DoubleBlockTimerInfoPair)
			{
				DoubleBlockTimerInfoPair o = (DoubleBlockTimerInfoPair)obj;
				// Ordering uses only the number; Second plays no part, so equal keys compare as
				// equal.
				return first.CompareTo(o.first);
			}
			// Comparing with any other type, including null, throws instead of returning an order.
			throw new ApplicationException("El objeto a comparar no es DoubleBlockTimerInfoPair");
		}
		#endregion
	}
}
