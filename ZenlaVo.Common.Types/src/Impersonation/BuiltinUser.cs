/*
 * Lists built-in Windows accounts; None, the zero value, is the default.
 */
namespace ZenlaVo.Common.Types.Impersonation
{
    public enum BuiltinUser
    {
        None,
        LocalService,
        NetworkService,
        System    
    }
}
