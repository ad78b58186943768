/*
 * Opens a file or a URL into an IProvider, with caption and description texts.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public interface IOpenFileUrlProvider
    {
        bool Open(IProvider provider, string caption, string description, string fileDescription, string urlDescription, string fileFilter);
    }
}
