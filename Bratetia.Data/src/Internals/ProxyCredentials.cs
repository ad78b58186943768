namespace Internals
{
    /// <summary>The user and password a data server connects with.</summary>
    internal class ProxyCredentials
    {
        internal readonly string UserName;
        internal readonly string Password;

        internal ProxyCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>The credentials given; when no password is given the user is asked for them.</summary>
        internal static ProxyCredentials GetProxyCredentials(Bratetia.Data.ProxyServer server, string userName, string password)
        {
            if (string.IsNullOrEmpty(password))
                new PasswordPrompt().QueryPassword(server.Category, server.ToString(), ref userName, ref password);
            return new ProxyCredentials(userName, password);
        }
    }
}
