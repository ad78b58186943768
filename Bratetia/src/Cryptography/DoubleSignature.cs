using System;

namespace Bratetia.Cryptography
{
	/// <summary>
	/// Firma de números double: cada número se deja con dos decimales y en los tres siguientes se
	/// escribe una firma calculada de la parte entera (en centésimas) y de los valores A y B.
	/// </summary>
	public class DoubleSignature
	{
		private static int a = 101;
		private static int b = 337;

		/// <summary>
		/// Establece el valor A
		/// </summary>
		public static int A
		{
			set { a = value; }
		}

		/// <summary>
		/// Establece el valor B
		/// </summary>
		public static int B
		{
			set { b = value; }
		}

		/// <summary>
		/// Firma los números del array
		/// </summary>
		public static double[] SignDoubleArr(double[] x)
		{
			double[] res = new double[x.Length];
			for (int i = 0; i < x.Length; i++)
			{
				int peso = (int)(x[i] * 100);
				res[i] = (peso + ((double)SignInt(peso)) / 1000) / 100;
			}
			return res;
		}

		private static int SignInt(int v)
		{
			int seed = (int)(((double)b / (double)a > 1 ? (double)a / (double)b : (double)b / (double)a) * v);
			return new Random(seed).Next(999);
		}
	}
}
