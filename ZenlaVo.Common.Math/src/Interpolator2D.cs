using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Math
{
    /// <summary>
    /// Maps points of one plane to another from a grid of sample pairs src[i, j] -> dst[i, j]: a
    /// polynomial in x and y, of degree up to 2 along each grid axis (bilinear for 2 by 2 samples,
    /// biquadratic from 3 by 3 on: corners, edge midpoints and centre), fitted by least squares,
    /// so a 2 by 2 or 3 by 3 grid is reproduced exactly and larger grids are approximated.
    /// </summary>
    public class Interpolator2D
    {
        /// <summary>
        /// A fit that misses a sample by more than this part of the size of the destination grid
        /// is flagged Incorrect.
        /// </summary>
        private const double Tolerance = 1e-4;

        private readonly int degreeX, degreeY, srid;
        private readonly double centerX, centerY, scale;
        private double[] coefX, coefY;

        private Interpolator2D(int degreeX, int degreeY, int srid, double centerX, double centerY, double scale)
        {
            this.degreeX = degreeX;
            this.degreeY = degreeY;
            this.srid = srid;
            this.centerX = centerX;
            this.centerY = centerY;
            this.scale = scale;
        }

        /// <summary>
        /// True when the fitted polynomial misses a sample by more than the tolerance, as where the
        /// transformation bends too much over the grid: the exact transformation should be used.
        /// </summary>
        public bool Incorrect { get; private set; }

        /// <summary>
        /// Null when the grids are missing, differ in size, have fewer than 2 by 2 points, hold a
        /// missing or non-finite point, or when the source points do not determine the polynomial.
        /// </summary>
        public static Interpolator2D Create(DoublePoint[,] src, DoublePoint[,] dst)
        {
            if (src == null || dst == null)
                return null;
            int n = src.GetLength(0), m = src.GetLength(1);
            if (n != dst.GetLength(0) || m != dst.GetLength(1) || n < 2 || m < 2)
                return null;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            double dMinX = double.MaxValue, dMinY = double.MaxValue, dMaxX = double.MinValue, dMaxY = double.MinValue;
            foreach (var p in src)
            {
                if (!IsFinite(p))
                    return null;
                minX = System.Math.Min(minX, p.X); maxX = System.Math.Max(maxX, p.X);
                minY = System.Math.Min(minY, p.Y); maxY = System.Math.Max(maxY, p.Y);
            }
            foreach (var p in dst)
            {
                if (!IsFinite(p))
                    return null;
                dMinX = System.Math.Min(dMinX, p.X); dMaxX = System.Math.Max(dMaxX, p.X);
                dMinY = System.Math.Min(dMinY, p.Y); dMaxY = System.Math.Max(dMaxY, p.Y);
            }
            // Coordinates are centred and scaled to about [-1, 1] so the powers stay well
            // conditioned whatever the units.
            double scale = System.Math.Max(maxX - minX, maxY - minY) / 2;
            if (!(scale > 0))
                return null;
            var result = new Interpolator2D(System.Math.Min(n - 1, 2), System.Math.Min(m - 1, 2), dst[0, 0].SRID,
                (minX + maxX) / 2, (minY + maxY) / 2, scale);
            int terms = (result.degreeX + 1) * (result.degreeY + 1);
            // Normal equations of the least squares fit, both coordinates at once.
            var a = new double[terms, terms + 2];
            var row = new double[terms];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                {
                    result.Terms(src[i, j], row);
                    for (int r = 0; r < terms; r++)
                    {
                        for (int c = 0; c < terms; c++)
                            a[r, c] += row[r] * row[c];
                        a[r, terms] += row[r] * dst[i, j].X;
                        a[r, terms + 1] += row[r] * dst[i, j].Y;
                    }
                }
            if (!Solve(a, terms, out result.coefX, out result.coefY))
                return null;
            double size = System.Math.Max(dMaxX - dMinX, dMaxY - dMinY);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                {
                    var p = result.Trf(src[i, j]);
                    if (System.Math.Abs(p.X - dst[i, j].X) > Tolerance * size || System.Math.Abs(p.Y - dst[i, j].Y) > Tolerance * size)
                        result.Incorrect = true;
                }
            return result;
        }

        public DoublePoint Trf(DoublePoint p)
        {
            var row = new double[coefX.Length];
            Terms(p, row);
            double x = 0, y = 0;
            for (int k = 0; k < row.Length; k++)
            {
                x += coefX[k] * row[k];
                y += coefY[k] * row[k];
            }
            return new DoublePoint(srid, x, y);
        }

        /// <summary>
        /// The powers x^i * y^j (i up to degreeX, j up to degreeY) of the normalised point.
        /// </summary>
        private void Terms(DoublePoint p, double[] row)
        {
            double x = (p.X - centerX) / scale, y = (p.Y - centerY) / scale;
            int k = 0;
            for (int i = 0; i <= degreeX; i++)
            {
                double xi = i == 0 ? 1 : (i == 1 ? x : x * x);
                for (int j = 0; j <= degreeY; j++)
                    row[k++] = xi * (j == 0 ? 1 : (j == 1 ? y : y * y));
            }
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting of the system held in a, whose last two
        /// columns are the right-hand sides for X and Y; false when it is singular.
        /// </summary>
        private static bool Solve(double[,] a, int size, out double[] x, out double[] y)
        {
            x = y = null;
            double largest = 0;
            for (int r = 0; r < size; r++)
                largest = System.Math.Max(largest, System.Math.Abs(a[r, r]));
            for (int c = 0; c < size; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < size; r++)
                    if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[pivot, c]))
                        pivot = r;
                if (!(System.Math.Abs(a[pivot, c]) > largest * 1e-12))
                    return false;
                for (int k = 0; k < size + 2; k++)
                {
                    double t = a[c, k]; a[c, k] = a[pivot, k]; a[pivot, k] = t;
                }
                for (int r = 0; r < size; r++)
                {
                    if (r == c || a[r, c] == 0)
                        continue;
                    double f = a[r, c] / a[c, c];
                    for (int k = c; k < size + 2; k++)
                        a[r, k] -= f * a[c, k];
                }
            }
            x = new double[size];
            y = new double[size];
            for (int r = 0; r < size; r++)
            {
                x[r] = a[r, size] / a[r, r];
                y[r] = a[r, size + 1] / a[r, r];
            }
            return true;
        }

        private static bool IsFinite(DoublePoint p)
        {
            return p != null && !double.IsNaN(p.X) && !double.IsInfinity(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.Y);
        }
    }
}
