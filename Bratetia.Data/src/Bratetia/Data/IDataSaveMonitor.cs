using System.Collections;
using System.Data;

namespace Bratetia.Data
{
    /// <summary>Watches a save; can tell a row to break temporality.</summary>
    public interface IDataSaveMonitor
    {
        bool BreakTemporality(long layerId, DataRow row);
    }
}
