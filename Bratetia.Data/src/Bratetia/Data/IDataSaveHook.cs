using System;
using System.Collections;
using System.Data;

namespace Bratetia.Data
{
    /// <summary>
    /// Code a client assembly runs before the changes are saved, on the connection and in the
    /// transaction of the save.
    /// </summary>
    public interface IDataSaveHook
    {
        void PreDataSave(ArrayList changedTables, IDbConnection connection, IDbTransaction transaction, DateTime saveDate);
    }
}
