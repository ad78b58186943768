namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// WGS84 datum on its own ellipsoid.
    /// </summary>
    public sealed class DatumWGS84 : Datum
    {
        public DatumWGS84(bool calculateConstants) : base("WGS84", 6378137.0, 1.0 / 298.257223563, calculateConstants)
        {

        }

        public DatumWGS84() : this(true)
        {

        }

        /// <summary>
        /// WGS84 to ED50 parameters by box, in the layout of DatumED50.ParameterMatriz, whose rows these match.
        /// </summary>
        public new static readonly double[][] ParameterMatriz =
        {
            new double[] { 0, 29, 84, 107, 120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
            new double[] { 1, 30, 84, 107, 120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
            new double[] { 2, 31, 84, 107, 120, 1, 0, 0, 0, 0, 5000000, 1000000, 5000000, 1000000, 3000000, 0, 3000000 },
        };
    }
}
