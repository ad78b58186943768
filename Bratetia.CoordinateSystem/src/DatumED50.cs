namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// ED50 datum on the International 1924 ellipsoid.
    /// </summary>
    public sealed class DatumED50 : Datum
    {
        public DatumED50(bool calculateConstants) : base("ED50", 6378388.0, 1.0 / 297.0, calculateConstants)
        {

        }

        public DatumED50() : this(true)
        {

        }

        /// <summary>
        /// ED50 to WGS84 parameters by box, rows aligned with DatumWGS84.ParameterMatriz:
        /// [0] row, [1] UTM zone, [2..4] translations (m), [5] scale, [6..8] rotations (arc seconds),
        /// [9..16] box corners UL, UR, LR, LL in ED50 UTM metres. One box a zone, with the shift that
        /// CoordinateGeographic uses for Molodensky.
        /// </summary>
        public new static readonly double[][] ParameterMatriz =
        {
            new double[] { 0, 29, -84, -107, -120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
            new double[] { 1, 30, -84, -107, -120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
            new double[] { 2, 31, -84, -107, -120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
        };
    }
}
