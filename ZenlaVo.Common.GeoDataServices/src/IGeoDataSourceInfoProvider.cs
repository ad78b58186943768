/*
 * Contract that resolves a GeoDataSourceInfo from a name and an SRID.
 */
using System.Data.SqlClient;

namespace ZenlaVo.Common.GeoDataServices
{
    public interface IGeoDataSourceInfoProvider
    {
        GeoDataSourceInfo GetGeoDataSourceInfo(string name, int srid);
    }
}
