using System;
using System.IO;  //for MemoryStream
using Bratetia.Geometry;

namespace Bratetia
{
	/// <summary>
	/// Summary description for Oid.
	/// </summary>
	public class Oid : IComparable
	{
		private DateTime ticks;
		private double id;
		public Oid()
		{
			// The first 8 bytes of a new Guid are read as a double, so Id can be any bit pattern,
			// including NaN.
			byte[] buffer = Guid.NewGuid().ToByteArray();

			System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer);
			BinaryReader br= new BinaryReader(ms);
			// No queda claro si el id de una asociación
			// es un Int64 o un Double
			id=br.ReadDouble();
			ms.Close();
			br.Close();

			this.ticks= System.DateTime.Now;
		}

		public double Id
		{
			get 
			{
				return this.id;
			}
		}
		public System.DateTime Ticks
		{
			get 
			{
				return this.ticks;
			}
		}

		/// <summary>
		/// Ordering is by creation time first, then Id. A NaN Id never compares equal, so such an
		/// Oid returns 1 even against itself.
		/// </summary>
		public int CompareTo(object t)  //implements IComparable mandatory
		{
			Oid other = (Oid)t;
			if (this.Ticks == other.Ticks) 
			{  // Is Ticks the firthst comparison element? out Id?
				if (this.Id < other.Id)
				{
					return (-1);
				}
				if (this.Id == other.Id) 
				{
					return (0);
				}
				return (1);
			}
			else
			{
				if (this.Ticks < other.Ticks) 
				{
					return (-1);
				}
				else
				{
					return (1);
				}
			}
		}

		/// <summary>
		/// Anything other than an Oid throws InvalidCastException, and null throws
		/// NullReferenceException.
		/// </summary>
		public override bool Equals(Object t)
		{
			Oid other = (Oid)t;
			return ((this.Ticks == other.Ticks) && 
				    (this.Id == other.Id));
		}
		public override int GetHashCode()
		{
			return (this.ToString().GetHashCode());
		}
		public override string ToString()
		{
			return (this.Ticks.ToString() + this.Id.ToString());
		}
	}
}
