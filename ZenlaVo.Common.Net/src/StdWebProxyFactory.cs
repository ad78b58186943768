/*
 * Builds the IWebProxy used for web requests, either the operating system's proxy or an explicit
 * one made from stored settings. SetSettings and the GetSettings overloads copy those settings in
 * and out. Create reads them each time it is called, so it reflects the last SetSettings. For an
 * explicit proxy, the user name is split into user and domain, the stored password is decrypted
 * with CryptoService, and the address plus port becomes an absolute URI.
 */
using System;
using System.Net;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.Net
{
    public class StdWebProxyFactory : IProxyFactory, Settings.IConfigurable<WebProxyPreferences>
    {
        #region Constructors

        /// <summary>
        /// The defaults use the system proxy, so the empty address, user and password are read only
        /// after SetSettings turns UseSystemProxy off.
        /// </summary>
        public StdWebProxyFactory(ICryptoService cryptoService)
        {
            CryptoService = cryptoService;
            Address = "";
            BypassList = new string[0];
            BypassOnLocal = true;
            Password = "";
            Port = 80;
            User = "";
            UseSystemProxy = true;
        }
        #endregion

        #region Constants

        private const char BACKSLASH_SEPARATOR = '\\';
        private const char AT_SEPARATOR = '@';

        #endregion

        #region Private methods

        private IWebProxy GetProxy()
        {
            string domain;
            string user = GetUserDomain(User, out domain);
            // Password is stored in the form CryptoService decrypts; only the decrypted text goes
            // into the credential.
            string pwd = CryptoService.Decrypt(Password);
            NetworkCredential myCredentials = new NetworkCredential(user, pwd, domain);
            return new WebProxy(GetProxyUri(Address, Port), BypassOnLocal, BypassList, myCredentials);
        }

        private static Uri GetProxyUri(string address, int port)
        {
            if (!address.StartsWith(Uri.UriSchemeHttp))
            {
                address = string.Format("{0}{1}{2}", Uri.UriSchemeHttp, Uri.SchemeDelimiter, address);
            }
            return new Uri(string.Format("{0}:{1}", address, port), UriKind.Absolute);
        }

        private static string GetUserDomain(string user, out string domain)
        {
            domain = string.Empty;
            if (string.IsNullOrEmpty(user))
            {
                user = string.Empty;
            }
            else
            {
                string[] userParts = user.Split(BACKSLASH_SEPARATOR);
                if (userParts.Length > 1)
                {
                    domain = userParts[0];
                    user = userParts[1];
                }
                else
                {
                    string[] otherUserParts = user.Split(AT_SEPARATOR);
                    if (otherUserParts.Length > 1)
                    {
                        user = otherUserParts[0];
                        domain = otherUserParts[1];
                    }
                }
            }
            return user;
        }

        #endregion

        #region Public methods

        public IWebProxy Create()
        {
            return UseSystemProxy ? GetSystemProxy() : GetProxy();
        }

        private static IWebProxy GetSystemProxy()
        {
            return WebRequest.GetSystemWebProxy();
        }
        
        #endregion

        #region Properties

        public string Address
        {
            get;
            private set;
        }

        public string[] BypassList
        {
            get;
            private set;
        }

        public bool BypassOnLocal
        {
            get;
            private set;
        }

        public ICryptoService CryptoService
        {
            get;
            private set;
        }

        public string Password
        {
            get;
            private set;
        }

        public int Port
        {
            get;
            private set;
        }

        public string User
        {
            get;
            private set;
        }

        public bool UseSystemProxy
        {
            get;
            private set;
        }

        #endregion

        #region IConfigurable<WebProxyPreferences> Members

        /// <summary>
        /// CryptoService is not part of the settings and stays as given to the constructor.
        /// BypassList is assigned by reference, so later changes to the settings' array show up
        /// here.
        /// </summary>
        public void SetSettings(WebProxyPreferences settings)
        {
            Address = settings.Address;
            BypassList = settings.BypassList;
            BypassOnLocal = settings.BypassOnLocal;
            Password = settings.Password;
            Port = settings.Port;
            User = settings.User;
            UseSystemProxy = settings.UseSystemProxy;
        }

        public WebProxyPreferences GetSettings()
        {
            WebProxyPreferences currentSettings = new WebProxyPreferences();
            GetSettings(currentSettings);
            return currentSettings;
        }
        
        public void GetSettings(WebProxyPreferences settings)
        {
            settings.Address = Address;
            settings.BypassList = BypassList;
            settings.BypassOnLocal = BypassOnLocal;
            settings.Password = Password;
            settings.Port = Port;
            settings.User = User;
            settings.UseSystemProxy = UseSystemProxy;
        } 

        #endregion
    }
}
