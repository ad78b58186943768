/*
 * Creates IGeoTrf instances, either blank or from the same projector arguments
 * IGeoTrf.CreateProjector takes, with the same Malla2009 default.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IGeoTrfFactory
    {
        IGeoTrf CreateProjector();

        IGeoTrf CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009);

        IGeoTrf CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009);
        IGeoTrf CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009);
        IGeoTrf CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009);
    }
}
