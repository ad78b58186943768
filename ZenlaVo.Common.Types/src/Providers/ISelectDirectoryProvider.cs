/*
 * Selects a directory for an IProvider under a title and returns a bool.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public interface ISelectDirectoryProvider
    {
        bool Open(IProvider provider, string title);
    }
}
