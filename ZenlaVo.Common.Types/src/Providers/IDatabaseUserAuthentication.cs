/*
 * Checks a DatabaseUserAuthenticationData value and returns a boolean result.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public interface IDatabaseUserAuthentication
    {
        bool Authenticate(DatabaseUserAuthenticationData userAuthentication);
    }
}
