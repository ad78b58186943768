/*
 * Solves square linear systems A·X = B by Gaussian elimination with scaled partial pivoting, then
 * back-substitution. The matrix overload finds each row's largest absolute entry as its scale.
 * Triangulate then reduces A to upper-triangular form, calling pivot before each column.
 * BackSubstitute then fills X from the last row up. The vector overload wraps b and x as
 * one-column matrices around that path. A and B are overwritten in place.
 */
using System;


namespace Bratetia.Math
{
	public class GaussJordan
	{
		public GaussJordan()
		{
		}

		public bool Solve(
		double[,] A,
		double[] b,
		double[] x)
		{
			double[,] B = new double[b.Length, 1];
			double[,] X = new double[x.Length, 1];

			convertToMatrix(b, B);
			Solve(A, B, X);
			convertToArray(X, x);

			return true;
		}

		public bool Solve(
		double[,] A,
		double[,] B,
		double[,] X)
		{
			int n;
			int rowMax;
			bool argsOK;
			double[,] S;

			n = A.GetLength(1);
			rowMax = A.GetLength(0);
			S = new double[rowMax, n];

			argsOK = checkArguments(A, B, X);

			if (!argsOK)
			{
				throw new ArgumentException();
			}

			// The scale of row i is its largest absolute entry; for example, row [2, -5] gets
			// scale 5. Only column 0 of S is used.
			for (int i = 0; i < n; i++)
			{
				S.SetValue(System.Math.Abs((double)A.GetValue(i, 0)), i, 0);

				for (int j = 1; j < n; j++)
				{
					if (System.Math.Abs((double)A.GetValue(i, j)) > (double)S.GetValue(i, 0))
					{
						double d = System.Math.Abs((double)A.GetValue(i, j));

						S.SetValue(d, i, 0);
					}
				}
			}

			Triangulate(A, B, S);
			BackSubstitute(A, B, X);

			return true;
		}
		private void Triangulate(double[,] a, double[,] b, double[,] s)
		{
			{
				int n;
				int i;
				int j;
				int k;
				double temp;

				n = a.GetLength(1);
				// Column k is eliminated below the diagonal, but the entries of column k under the
				// pivot are left unchanged, since back-substitution never reads them.
				for (k = 0; k <= n - 2; k++)
				{
					pivot(a, b, s, k);

					for (i = k + 1; i <= n - 1; i++)
					{
						double factor = (double)a.GetValue(i, k) / (double)a.GetValue(k, k);

						for (j = k + 1; j <= n - 1; j++)
						{
							temp = (double)a.GetValue(i, j) - factor * (double)a.GetValue(k, j);
							a.SetValue(temp, i, j);
						}

						temp = (double)b.GetValue(i, 0) - factor * (double)b.GetValue(k, 0);
						b.SetValue(temp, i, 0);
					}
				}
			}
		}
		private void BackSubstitute(
		double[,] a,
		double[,] b,
		double[,] X)
		{
			int lenA1 = b.GetLength(1);
			int i;
			int j;
			double sum;
			double temp;

			int n = a.GetLength(1);
			int rowMax = a.GetLength(0);

			// Rows are solved bottom-up, so each X[j] for j > i is already set when row i reads
			// it.
			for (i = rowMax - 1; i >= 0; i--)
			{
				sum = 0.0;
				for (j = i + 1; j <= n - 1; j++)
				{
					sum += (double)a.GetValue(i, j) * (double)X.GetValue(j, 0);
				}
				temp = ((double)b.GetValue(i, 0) - sum) / (double)a.GetValue(i, i);

				X.SetValue(temp, i, 0);
			}
		}

		private void pivot(
		double[,] a,
		double[,] b,
		double[,] s,
		int k)
		{
			int p;
			int i;
			int j;
			double temp;
			double ratio;
			double ratioMax;

			int n = a.GetLength(1);

			p = k;
			// Picks the row whose column-k entry is largest relative to that row's own scale, so a
			// row with big coefficients elsewhere does not win by magnitude alone.
			ratioMax = System.Math.Abs((double)a.GetValue(k, k) / (double)s.GetValue(k, 0));
			for (i = k + 1; i <= n - 1; i++)
			{
				ratio = System.Math.Abs((double)a.GetValue(i, k) / (double)s.GetValue(i, 0));
				if (ratio > ratioMax)
				{
					ratioMax = ratio;
					p = i;
				}
			}
			if (p != k)
			{
				for (j = k; j <= n - 1; j++)
				{
					temp = (double)a.GetValue(p, j);
					a.SetValue(a.GetValue(k, j), p, j);
					a.SetValue(temp, k, j);
				}

				temp = (double)b.GetValue(p, 0);
				b.SetValue(b.GetValue(k, 0), p, 0);
				b.SetValue(temp, k, 0);

				// Scales are swapped along with their rows so that later pivots compare each row
				// against its own scale.
				temp = (double)s.GetValue(p, 0);
				s.SetValue(s.GetValue(k, 0), p, 0);
				s.SetValue(temp, k, 0);
			}
		}

		private bool checkArguments(
		double[,] A,
		double[,] B,
		double[,] X)
		{
			int rowMaxA;
			int lenA1;
			int rowMaxB;
			int lenB1;
			int rowMaxX;
			int lenX1;

			rowMaxA = A.GetLength(0);
			lenA1 = A.GetLength(1);
			rowMaxB = B.GetLength(0);
			lenB1 = B.GetLength(1);
			rowMaxX = X.GetLength(0);
			lenX1 = X.GetLength(1);

			if (rowMaxA != lenA1)
			{
				return false;
			}
			if ((rowMaxA != rowMaxB) && (rowMaxA != rowMaxX))
			{
				return false;
			}
			return true;
		}

		private void convertToMatrix(
		double[] b,
		double[,] B)
		{
			for (int i = 0; i < b.Length; i++)
			{
				B[i, 0] = b[i];
			}
		}

		private void convertToArray(
		double[,] B,
		double[] b)
		{
			for (int i = 0; i < B.GetLength(0); i++)
			{
				b[i] = B[i, 0];
			}
		}
	}


}
