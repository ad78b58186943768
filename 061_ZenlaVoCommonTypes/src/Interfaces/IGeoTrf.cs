using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Interfaces
{
    public enum Mallas
    {
        /// <summary>
        /// Each value equals the year in the grid's name.
        /// </summary>
        Malla2005 = 2005,
        Malla2009 = 2009,
        /// <summary>
        /// No grid: ED50 coordinates are not shifted.
        /// </summary>
        SinDefinir = 0,
        /// <summary>
        /// Names the drawing and editing code gives the 2009 grid.
        /// </summary>
        MGN = Malla2009,
        Single = Malla2009,
        NETWORK = Malla2009,
        MAGNA = Malla2009,
        Carta = Malla2009
    }

    public interface IGeoTrf
    {
        int FromSRID { get; }
        int ToSRID { get; }
        Mallas Malla { get; }

        /// <summary>
        /// Every overload defaults malla to Malla2009, so leaving it out silently picks the 2009
        /// grid.
        /// </summary>
        void CreateProjector(int fromSRID, int toSRID, Mallas malla=Mallas.Malla2009);

        void CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009);
        void CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009);
        void CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009);

        DoublePoint Trf(DoublePoint x);

        /// <summary>
        /// Maps from ToSRID back to FromSRID.
        /// </summary>
        DoublePoint TrfInv(DoublePoint point);

        DoubleBox Trf(DoubleBox box);

        DoubleBox TrfInv(DoubleBox box);
    }
}
