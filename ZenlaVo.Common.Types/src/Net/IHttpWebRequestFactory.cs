/*
 * Web request factory that adds a settable integer socket count.
 */
namespace ZenlaVo.Common.Types.Net
{
    public interface IHttpWebRequestFactory : IWebRequestFactory
    {
        int Sockets { get; set; }
    }
}
