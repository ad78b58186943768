/*
 * Holds one process-wide, writable folder path, which stays null until a caller sets it.
 */
namespace ZenlaVo.Common.Types.AppSupport
{
    [System.CLSCompliant(false)]
    public static class AppSettings
    {
        public static string ConfigFolder { get; set; }
    }
}
