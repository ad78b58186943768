/*
 * Lists three database kinds, Oracle, PostGre and SqlServer, with Oracle as zero.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public enum BBDDTypes
    {
        Oracle,
        PostGre,
        SqlServer
    }
}
