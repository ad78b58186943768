/*
 * A web request whose response can be read as bytes, a stream or a string, with an optional
 * request body and a read-only Retries count.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Net
{
    public interface IWebRequest
    {
        int Retries { get; }

        byte[] GetBytes();
        Stream GetStream();
        string GetString();

        /// <summary>
        /// request contentType (for example "application/x-www-form-urlencoded")
        /// </summary>
        void SetRequestStream(byte[] requestData, string contentType);
    }
}
