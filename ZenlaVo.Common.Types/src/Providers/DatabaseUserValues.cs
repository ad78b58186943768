/*
 * Holds the connection details for one database user entry as XML elements: server, port,
 * database, user, password and the integrated-security and read-only flags.
 */
#region Imports

using System.Xml.Serialization;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class DatabaseUserValues
    {
        #region Constructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it sets the properties after
        /// construction.
        /// </summary>
        public DatabaseUserValues()
        {
        }

        /// <summary>
        /// Copies each argument into its property unchanged; pass is stored in Password as given
        /// and serialized as a plain element.
        /// </summary>
        public DatabaseUserValues(string server, int port, string database, string user, string pass, bool integratedSecurity, bool readOnly)
        {
            Server = server;
            Port = port;
            Database = database;
            User = user;
            Password = pass;
            IntegratedSecurity = integratedSecurity;
            ReadOnly = readOnly;
        }

        #endregion

        #region Properties

        [XmlElement("Server")]
        public string Server { get; set; }

        [XmlElement("IntegratedSecurity")]
        public bool IntegratedSecurity { get; set; }

        [XmlElement("ReadOnly")]
        public bool ReadOnly { get; set; }

        [XmlElement("Database")]
        public string Database { get; set; }

        [XmlElement("Port")]
        public int Port { get; set; }

        [XmlElement("User")]
        public string User { get; set; }

        [XmlElement("Password")]
        public string Password { get; set; }

        #endregion
    }
}
