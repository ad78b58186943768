/*
 * Describes the settings a proxy is built from, namely address, port, bypass rules, credentials
 * and whether to use the system proxy, together with Create, which turns them into an IWebProxy.
 * In StdWebProxyFactory the Password is passed through CryptoService.Decrypt before use.
 */
using System.Net;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Net
{
    public interface IProxyFactory
    {
        string Address
        {
            get;
        }

        string[] BypassList
        {
            get;
        }

        bool BypassOnLocal
        {
            get;
        }

        ICryptoService CryptoService
        {
            get;
        }

        string Password
        {
            get;
        }

        int Port
        {
            get;
        }

        string User
        {
            get;
        }

        bool UseSystemProxy
        {
            get;
        }

        IWebProxy Create();
    }
}
