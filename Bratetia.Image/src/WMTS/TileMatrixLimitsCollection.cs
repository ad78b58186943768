/*
 * A TileMatrixLimits list whose string indexer returns the first entry whose TileMatrix equals the
 * name, or throws InvalidOperationException when none does.
 */
using System.Linq;

namespace Bratetia.Image.WMTS
{
    public class TileMatrixLimitsCollection : System.Collections.Generic.List<TileMatrixLimits>
    {
        public TileMatrixLimitsCollection() { }
        public TileMatrixLimits this[string Identifier]
        {
            get
            {
                return this.First(s => s.TileMatrix == Identifier);
            }
        }
    }
}
