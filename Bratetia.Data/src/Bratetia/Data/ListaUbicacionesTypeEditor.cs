using System;
using System.ComponentModel.Design;
using Bratetia.Data.Server.SpatialLite;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Property editor of the list of data servers: adds, removes and edits servers of the kinds
    /// DataConfiguration offers by default.
    /// </summary>
    public class ListaUbicacionesTypeEditor : CollectionEditor
    {
        public ListaUbicacionesTypeEditor() : base(typeof(ProxyServerList))
        {
        }

        protected override Type[] CreateNewItemTypes()
        {
            return new Type[] { typeof(SQLDataBase), typeof(OracleServerSettings), typeof(AccesoCache), typeof(AccesoASPX), typeof(OleDbDataBase), typeof(SpatialLiteDataBase) };
        }
    }
}
