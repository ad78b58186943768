/*
 * Lists the datums a map can use, each with a fixed numeric code.
 */
namespace ZenlaVo.Common.ReportSharpShooter
{
    public enum Datum
    {
        None = 0,
        ED50 = 4230,
        WGS84 = 4326,
        ETRS89 = 4258
    }
}
