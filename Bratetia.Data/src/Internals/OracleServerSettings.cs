/*
 * Oracle-specific connection behaviour for the settings object: caching is reported as off, a
 * connection test fetches the catalog, and a single transaction is tracked in tran. Commit and
 * rollback clear tran, so repeated calls do nothing, and rollback swallows any error.
 */
using System.Data;
using System.Windows.Forms;
using Bratetia.Data;

namespace Internals {
  internal partial class OracleServerSettings : ProxyServerSql, ICacheManager {
    private Oracle.DataAccess.Client.OracleTransaction tran = null;

    public override bool isCache {
      get {
        return false;
      }
    }
    public OracleServerSettings() {
      catalogChanged = true;
    }

    public override bool TestConnection() {
      // The DataSet that comes back is not inspected.
      DataSet ds = GetCatalog();
      return true;
    }

    public override void OpenTransaction() {
      // Connection must be an OracleConnection, or the cast throws.
      tran = ( ( Oracle.DataAccess.Client.OracleConnection ) Connection ).BeginTransaction();
    }
    public override void CommitTransaction() {
      if( tran != null ) {
        tran.Commit();
        tran = null;
      }
    }
    public override void RollbackTransaction() {
      try {
        if( tran != null ) {
          tran.Rollback();
          tran = null;
        }
      } catch {
      }
    }
  }
}
