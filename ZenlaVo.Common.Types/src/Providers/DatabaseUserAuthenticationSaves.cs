/*
 * Keeps lists of database user entries keyed by server type in the Saves dictionary. It loads the
 * dictionary from an XML stream and writes it back to a file through the serializer from the
 * injected factory. Only ReadDatabaseUserAuthenticationSaves creates Saves, so call it before Add
 * or Write unless Saves is assigned directly.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class DatabaseUserAuthenticationSaves
    {
        #region Constants

        public static string MSG_EmptyName = "No hay valor en 'Type'";

        #endregion

        #region Constructors

        public DatabaseUserAuthenticationSaves(IXmlSerializationFactory xmlSerializationFactory)
        {
            serializer = xmlSerializationFactory.CreateXmlSerialization();
        }

        #endregion

        #region Methods

        public void ReadDatabaseUserAuthenticationSaves(Stream stream)
        {
            // Replaces any previous contents; a null or zero-length stream leaves an empty
            // dictionary.
            Saves = new Dictionary<BBDDTypes, List<DatabaseUserElem>>();

            if (stream != null && stream.Length > 0)
            {
                var xml = serializer.DeserializeFromStream<ListDatabaseUserAuthentication>(stream);

                foreach (DatabaseUserAuthenticationDic d in xml.List)
                {
                    {
                        // Dictionary.Add throws ArgumentException on a repeated Server value, so
                        // each type may appear only once in the XML.
                        Saves.Add(d.Server, d.DictSaves);
                    }
                }
            }
        }

        /// <summary>
        /// Each dictionary entry becomes one DatabaseUserAuthenticationDic in the root list before
        /// serialization.
        /// </summary>
        public void WriteDatabaseUserAuthenticationSaves(string file)
        {
            var xml = new ListDatabaseUserAuthentication();
            foreach (KeyValuePair<BBDDTypes, List<DatabaseUserElem>> d in Saves)
            {
                xml.List.Add(new DatabaseUserAuthenticationDic(d.Key, d.Value));
            }

            serializer.SerializeToFile(xml, file);
        }

        public void Add(BBDDTypes server, DatabaseUserElem databaseUserElem)
        {
            // The server key must already exist: the indexer throws KeyNotFoundException
            // otherwise, and no list is created here.
            Saves[server].Add(databaseUserElem);
        }

        #endregion

        #region Members

        public Dictionary<BBDDTypes, List<DatabaseUserElem>> Saves;

        private readonly IXmlSerialization serializer;

        #endregion
    }
}
