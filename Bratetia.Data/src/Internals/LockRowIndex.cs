using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Internals
{
    /// <summary>
    /// The structures of the data rows the catalogue describes, one XML document a row of its
    /// first column, searched by path.
    /// </summary>
    internal class LockRowIndex
    {
        private readonly List<XmlDocument> documents = new List<XmlDocument>();

        public LockRowIndex(DataTable structures)
        {
            foreach (DataRow row in structures.Rows)
            {
                if (row[0] == System.DBNull.Value)
                    continue;
                XmlDocument document = new XmlDocument();
                document.LoadXml(row[0].ToString());
                documents.Add(document);
            }
        }

        /// <summary>The texts of the elements at the path, in document order; null when there are none.</summary>
        public List<string> getElementValuesByPath(string path)
        {
            List<string> values = new List<string>();
            foreach (XmlDocument document in documents)
                foreach (XmlNode node in document.SelectNodes(path))
                    values.Add(node.InnerText);
            return values.Count == 0 ? null : values;
        }
    }
}
