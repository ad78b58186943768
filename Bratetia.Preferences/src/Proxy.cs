/*
 * Holds proxy settings and builds WebProxy or IWebProxy objects per host name from them. The
 * settings are either the system settings or a manual address, port, user, encrypted password and
 * bypass list. Built proxies are cached in a Hashtable keyed by host, including null results for
 * hosts that need no proxy. The setters for mode, address, port, user and password reset that
 * cache. The password is stored encrypted and is decrypted only when a NetworkCredential is built.
 * If a user is set but no password is stored, a modal form asks for the password.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Collections;
using Bratetia.Cryptography;
using Bratetia.Globalization;

namespace Bratetia.Preferences
{
	public class Proxy : GlobalizedObject
  {
    /// <summary>
    /// Key passed to CryptographyUtils to encrypt and decrypt the stored password. Passwords
    /// encrypted under one value are decrypted with whatever value this holds at the time.
    /// </summary>
    string claveInterna = "<proxy-encryption-key>";

    /// <summary>
    /// A host mapped to null records that no proxy is used for it, which is why lookups test
    /// Contains rather than a non-null value.
    /// </summary>
    Hashtable webProxysByServerName = new Hashtable();

    public Proxy()
    {
    }

    /// <summary>
    /// Called by the setters so that proxies built from the old settings are not reused.
    /// </summary>
    internal void clearProxyCaches()
    {
      webProxysByServerName = new Hashtable();
    }

    bool useIESettings = true;
    public bool UseIESettings
    {
      get { return useIESettings; }
      set
      {
        useIESettings = value;
        clearProxyCaches();
      }
    }

    string address = "";
    public string Address
    {
      get { return address; }
      set
      {
        address = value;
        clearProxyCaches();
      }
    }

    int port = 80;
    public int Port
    {
      get { return port; }
      set
      {
        port = value;
        clearProxyCaches();
      }
    }

    /// <summary>
    /// Host names parsed from IgnoreUrls. This stays null until IgnoreUrls is first set, and while
    /// it is null no host is bypassed.
    /// </summary>
    System.Collections.ArrayList arrayIgnoreUrls;
    string ignoreUrls = "";
    public string IgnoreUrls
    {
      get { return ignoreUrls; }
      set
      {
        ignoreUrls = value;

        arrayIgnoreUrls = new System.Collections.ArrayList();

        string[] arrayUrls = ignoreUrls.ToUpper().Split(new char[] { ';' });

        foreach (string url in arrayUrls)
        {
          if (url.Length > 0)
          {
            // Empty items are skipped. An item that Uri cannot parse makes this setter throw,
            // leaving the list only partly built.
            string hostName = ObtenerServidor(url);

            if (url.Length > 0)
            {
              arrayIgnoreUrls.Add(hostName);
            }
          }
        }
      }
    }

    string user = "";
    public string User
    {
      get { return (user); }
      set
      {
          user = value;
          clearProxyCaches();
      }
    }

    string password = "";
    public string Password
    {
      get { return (password); }
      set
      {
              // Null or empty clears the password. Any other value is encrypted before it is
              // stored, so the getter returns the encrypted text, not the typed text.
              if (value == null || value.Length == 0)
              {
                  password = "";
              }
              else
              {
                  password = Bratetia.Cryptography.CryptographyUtils.EncryptString(value, claveInterna);
              }
              clearProxyCaches();
      }
    }

    #region Obsoleto
    /// <summary>
    /// Returns null in system-settings mode, when no address is set, or when url is null; otherwise
    /// it delegates by host name.
    /// </summary>
    [Obsolete("Este método está obsoleto. Use GetIWebProxyByUrl en su lugar")]
    public WebProxy GetWebProxyByUrl(string url)
    {
        if (UseIESettings) return null;

        if (address.Length == 0) return null;

        if (url == null) return null;

        string hostName = ObtenerServidor(url);

        return GetWebProxyByHostName(hostName);
    }
    [Obsolete("Este método está obsoleto. Use GetIWebProxyByUri en su lugar")]
    public WebProxy GetWebProxyByUri(System.Uri uri)
    {
        if (UseIESettings) return null;

        if (address.Length == 0) return null;

        if (uri == null) return null;

        return GetWebProxyByHostName(uri.Host);
    }
    [Obsolete("Este método está obsoleto. Use GetIWebProxyByHostName en su lugar")]
    public WebProxy GetWebProxyByHostName(string hostAddress)
    {
        if (UseIESettings) return null;

        if (address.Length == 0) return null;

        if (hostAddress == null) return null;

        // A cached result is returned as is, even when it is null.
        if (webProxysByServerName.Contains(hostAddress))
            return (WebProxy)(webProxysByServerName[hostAddress]);

        if (EstaEnListaNoProxys(hostAddress))
        {
            webProxysByServerName[hostAddress] = null;
            return null;
        }

        WebProxy webProxy;
        if (user == null || user.Trim() == "")
        {
            webProxy = new WebProxy(address, port);
        }
        else
        {
            // An empty stored password triggers the modal prompt, which throws if the user
            // cancels.
            if (password == "")
            {
                PedirPassword();
            }

            string[] arrayUsuario = user.Split(new char[] { '\\' });
            NetworkCredential theCredential = null;
            if (arrayUsuario.Length > 1)
            {
                string dominio = arrayUsuario[0];
                theCredential = new NetworkCredential(arrayUsuario[1], Bratetia.Cryptography.CryptographyUtils.DecryptString(password, claveInterna), dominio);
            }
            else
            {
                theCredential = new NetworkCredential(user, Bratetia.Cryptography.CryptographyUtils.DecryptString(password, claveInterna));
            }

            // The credentialed proxy is built from "address:port" with bypass for local addresses
            // turned on.
            string addressAndPort = address + ":" + port.ToString();
            webProxy = new WebProxy(addressAndPort, true, null, theCredential);
        }

        webProxysByServerName[hostAddress] = webProxy;
        return webProxy;
    }
    #endregion
    /// <summary>
    /// In system-settings mode the raw url goes straight to GetIWebProxyByHostName, which parses it
    /// itself; in manual mode the host is extracted first.
    /// </summary>
    public IWebProxy GetIWebProxyByUrl(string url)
    {
        if (UseIESettings) return GetIWebProxyByHostName(url);

        if (address.Length == 0) return null;

        if (url == null) return null;

        string hostName = ObtenerServidor(url);

        return GetIWebProxyByHostName(hostName);
    }
    public IWebProxy GetIWebProxyByUri(System.Uri uri)
    {
        if (UseIESettings) return GetIWebProxyByHostName(uri.Host);

        if (address.Length == 0) return null;

        if (uri == null) return null;

        return GetIWebProxyByHostName(uri.Host);
    }
    /// <summary>
    /// Locks the instance so that cache lookups and proxy builds are serialized. The manual-mode
    /// branch follows the same steps as GetWebProxyByHostName.
    /// </summary>
    public IWebProxy GetIWebProxyByHostName(string hostAdress)
    {
        lock (this)
        {
            if (UseIESettings)
            {
                if (!hostAdress.Contains("://"))
                {
                    hostAdress = "http://" + hostAdress;
                }

                Uri u = new Uri(hostAdress);
                string hostName = u.Host;
                if (webProxysByServerName.Contains(hostName))
                {
                    return (IWebProxy)(webProxysByServerName[hostName]);
                }

                // The system proxy is used with the default credentials of the process, and null
                // is returned when it bypasses this address.
                IWebProxy iwp = WebRequest.GetSystemWebProxy();
                iwp.Credentials = CredentialCache.DefaultCredentials;
                System.Uri uri = new System.Uri(hostAdress);
                if (iwp.IsBypassed(uri))
                {
                    iwp = null;
                }

                // A null result is cached as well, so the bypass check runs once per host.
                webProxysByServerName[hostName] = iwp;
                return iwp;
            }
            else
            {
                if (address.Length == 0) return null;

                if (hostAdress == null) return null;

                if (webProxysByServerName.Contains(hostAdress))
                    return (WebProxy)(webProxysByServerName[hostAdress]);

                if (EstaEnListaNoProxys(hostAdress))
                {
                    webProxysByServerName[hostAdress] = null;
                    return null;
                }

                WebProxy webProxy;
                if (user == null || user.Trim() == "")
                {
                    webProxy = new WebProxy(address, port);
                }
                else
                {
                    if (password == "")
                    {
                        PedirPassword();
                    }

                    string[] arrayUsuario = user.Split(new char[] { '\\' });
                    NetworkCredential theCredential = null;
                    if (arrayUsuario.Length > 1)
                    {
                        string dominio = arrayUsuario[0];
                        theCredential = new NetworkCredential(arrayUsuario[1], Bratetia.Cryptography.CryptographyUtils.DecryptString(password, claveInterna), dominio);
                    }
                    else
                    {
                        theCredential = new NetworkCredential(user, Bratetia.Cryptography.CryptographyUtils.DecryptString(password, claveInterna));
                    }

                    string addressAndPort = address + ":" + port.ToString();
                    webProxy = new WebProxy(addressAndPort, true, null, theCredential);
                }

                webProxysByServerName[hostAdress] = webProxy;
                return webProxy;
            }
        }
    }
    /// <summary>
    /// Writes the password through the Password property, so it is encrypted and the cache is
    /// reset. A cancelled form throws a translated Exception.
    /// </summary>
    private void PedirPassword()
    {
      FormProxyPasswd dlgPasswd = new FormProxyPasswd();
      dlgPasswd.Usuario = user;
      DialogResult res = dlgPasswd.ShowDialog();
      if (res == System.Windows.Forms.DialogResult.OK)
      {
        user = dlgPasswd.Usuario;
        Password = dlgPasswd.Password;
      }
      else
      {
        throw (new Exception(Translator.T("El usuario ha cancelado la petición de la contraseña del proxy")));
      }
    }
    private string ObtenerServidor(string url)
    {
      // If there isn't an http:// at the front, we need to put it in otherwise the Uri parse will fall over
      if (string.Empty == url) return url;
      if (!url.ToUpper().StartsWith("HTTP://") && !url.ToUpper().StartsWith("HTTPS://"))
      {
        url = "http://" + url;
      }

      Uri aUri = new Uri(url);
      return aUri.Host;
    }
    /// <summary>
    /// Tests whether the host starts with each entry, so the entry "srv" also matches "srv2.lan".
    /// </summary>
    private bool EstaEnListaNoProxys(string hostAddress)
    {
      if (arrayIgnoreUrls == null)
        return false;

      for (int iUrl = 0; iUrl < arrayIgnoreUrls.Count; iUrl++)
      {
        if (hostAddress.StartsWith((string)arrayIgnoreUrls[iUrl]))
          return true;
      }

      return false;
    }
	}
}
