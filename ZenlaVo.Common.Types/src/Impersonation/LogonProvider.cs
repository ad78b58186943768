/*
 * Holds a single logon provider value, Default, equal to zero.
 */
namespace ZenlaVo.Common.Types.Impersonation
{
    public enum LogonProvider
    {
        Default = 0, // LOGON32_PROVIDER_DEFAULT
    }
}
