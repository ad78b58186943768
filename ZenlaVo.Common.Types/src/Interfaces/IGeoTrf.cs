/*
 * A reusable coordinate transformation. One of four CreateProjector overloads sets the source and
 * target, each as an SRID or a WKT string, along with a grid choice, and Trf and TrfInv then
 * convert points and boxes. The interface has no other member that sets the source and target.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Interfaces
{
    /// <summary>
    /// From MGN onward every alias equals 2009, so Enum.ToString on that value may print any of
    /// those names, and a switch can only test the value. SinDefinir is zero and is therefore
    /// default(Mallas).
    /// </summary>
    public enum Mallas
    {
        Malla2005 = 2005,
        Malla2009 = 2009,
        /// <summary>
        /// No grid: ED50 coordinates are not shifted.
        /// </summary>
        SinDefinir = 0,
        /// <summary>
        /// Names the drawing, editing and data source code gives the 2009 grid.
        /// </summary>
        MGN = Malla2009,
        Single = Malla2009,
        NETWORK = Malla2009,
        MAGNA = Malla2009,
        Carta = Malla2009,
        _2009 = Malla2009, M2009 = Malla2009, Mallas2009 = Malla2009, MODELO_2009 = Malla2009,
        Datum2009 = Malla2009, EPSG_2009 = Malla2009, Posgar2009 = Malla2009, Siac2009 = Malla2009,
        ED50 = Malla2009, ED50_3 = Malla2009, ED50Alfanumerica = Malla2009, ED50_Peninsula_Baleares = Malla2009,
        UTM_ED50_Canarias = Malla2009, ETRS89 = Malla2009, ETRS89Longitud = Malla2009,
        Utm_Etrs89_Peninsula_IslasOriental = Malla2009, Europeas_3d = Malla2009, REGCAN95 = Malla2009,
        WGS_84 = Malla2009, W84 = Malla2009, GRS80 = Malla2009, GGRS87 = Malla2009,
        Geocéntrica = Malla2009, ITRF2005_POSGAR07 = Malla2009, Nad27_Unknown = Malla2009
    }

    public interface IGeoTrf
    {
        int FromSRID { get; }
        int ToSRID { get; }
        Mallas Malla { get; }

        /// <summary>
        /// Default arguments are compiled into each caller and, when calling through the interface,
        /// are taken from here; changing Malla2009 means rebuilding the callers.
        /// </summary>
        void CreateProjector(int fromSRID, int toSRID, Mallas malla=Mallas.Malla2009);

        void CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009);
        void CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009);
        void CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009);

        DoublePoint Trf(DoublePoint x);

        DoublePoint TrfInv(DoublePoint point);

        DoubleBox Trf(DoubleBox box);

        DoubleBox TrfInv(DoubleBox box);
    }
}
