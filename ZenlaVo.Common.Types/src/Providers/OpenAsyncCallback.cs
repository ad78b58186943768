/*
 * Gives the signature of a callback that receives an OpenAsyncState from an asynchronous open.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public delegate void OpenAsyncCallback(OpenAsyncState state);
}
