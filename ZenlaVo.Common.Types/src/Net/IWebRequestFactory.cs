/*
 * Creates IWebRequest objects from a URI or a string, with settable AllowCreate, Timeout, Retries
 * and UseGZip options.
 */
namespace ZenlaVo.Common.Types.Net
{
    public interface IWebRequestFactory
    {
        IWebRequest Create(string requestUriString);
        IWebRequest Create(System.Uri requestUri);

        bool AllowCreate { get; set; }
        int Timeout { get; set; }
        int Retries { get; set; }
        bool UseGZip { get; set; }
    }
}
