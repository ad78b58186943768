/*
 * Wraps a string-keyed dictionary so DbfWriter reads each field by source key; values pass through
 * unchanged, and GetStringFormattedValue is plain ToString.
 */
using System.Collections.Generic;

namespace Bratetia.DataServer.Shape
{
    internal class Record
    {
        private IDictionary<string, object> dic;

        internal Record(IDictionary<string, object> rec)
        {
            dic = rec;
        }

        public object this[string field]
        {
            get { return dic[field]; }
            set { dic[field] = value; }
        }

        internal string GetStringFormattedValue(string field)
        {
            string valor = dic[field].ToString();

            return valor;
        }
    }
}
