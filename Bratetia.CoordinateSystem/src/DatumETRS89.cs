/*
 * Supplies a datum whose name and two numeric parameters are fixed for the base Datum.
 */
namespace Bratetia.CoordinateSystem
{
    public sealed class DatumETRS89 : Datum
    {
        public DatumETRS89(bool calculateConstants) : base("ETRS89", 6378137.0, 0.003352810681182319, calculateConstants)
        {

        }

        /// <summary>
        /// Defaults calculateConstants to true.
        /// </summary>
        public DatumETRS89() : this(true)
        {

        }
    }
}
