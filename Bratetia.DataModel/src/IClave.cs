/*
 * Key contract: query parameters as an object array, plus a Poligono key.
 */
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
    public interface IClave
    {
        object[] GetQueryParams();


        IClave Poligono { get; }
    }

}
