/*
 * Provides an Access database as a data source. It keeps a connection string whose password is
 * held decrypted in memory and encrypted in the public text form, opens an OLE DB connection
 * through AccessDatabase, and serves table lists, columns and row values through Helper. Open must
 * run before any query or save, because those calls use the connection and the table dictionary
 * that Open creates; Close disposes the connection. Row edits are kept in that dictionary and
 * written back only by SaveChanges.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Access;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.DataSourceProviders
{
	public class AccessDataSource : IDataSourceProvider
	{
		private readonly AccessDatabase database;
		private ISqlConnection con;
		private Dictionary<string, TableGeneralInfo> dictTables;
		private string connectionString;

		public AccessDataSource()
		{
			database = new AccessDatabase();
		}

		public string Name { get { return "Access"; } }

		public bool ReadOnly { get { return false; } }

		public Document Document { get; set; }

		public string ConnectionString
		{
			get
			{
				if (string.IsNullOrEmpty(connectionString))
					return "";

				// Re-encrypts the stored plain password, so callers only ever see the encrypted
				// form.
				AccessConnectionStringBuilder builder = new AccessConnectionStringBuilder(Document, connectionString);
				if (!string.IsNullOrEmpty(builder.Password))
					builder.Password = Passwords.Encrypt(builder.Password);

				return builder.ConnectionString;
			}
			set
			{
				connectionString = value;
				if (string.IsNullOrEmpty(connectionString))
					return;

				// Document must be set before this, because the builder resolves paths against its
				// project path; the field then keeps the decrypted form.
				AccessConnectionStringBuilder builder = new AccessConnectionStringBuilder(Document, connectionString);
				if (!string.IsNullOrEmpty(builder.Password))
					builder.Password = Passwords.Decrypt(builder.Password);

				connectionString = builder.ConnectionString;
				database.ConnectionString = builder.OleDbConnectionString;
			}
		}

		public bool Modified { get; set; }

		public bool Open()
		{
			AccessConnectionStringBuilder connectionBuilder = new AccessConnectionStringBuilder(Document, connectionString);
			// When neither an MDB nor a UDL file is known, the user picks a database; cancelling
			// makes Open return false without connecting.
			if (RequestConnectionData(connectionBuilder))
			{
				using (FormSelectAccessDatabase dlg = new FormSelectAccessDatabase())
				{
					dlg.MDbFile = connectionBuilder.MdbFile;
					dlg.Password = connectionBuilder.Password;
					if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
						return false;

					connectionBuilder.MdbFile = dlg.MDbFile;
					// A non-empty password is encrypted here because the ConnectionString setter
					// decrypts it again.
					connectionBuilder.Password = string.IsNullOrEmpty(dlg.Password) ? dlg.Password : Passwords.Encrypt(dlg.Password);
					ConnectionString = connectionBuilder.ConnectionString;
				}
			}

			con = database.OpenConnection();
			dictTables = Helper.GetDictTable(this);
			return true;
		}

		private static bool RequestConnectionData(AccessConnectionStringBuilder builder)
		{
			return string.IsNullOrEmpty(builder.MdbFile) && string.IsNullOrEmpty(builder.UdlFile);
		}

		public void Close()
		{
			if (con != null)
			{
				con.Dispose();
				con = null;
			}
		}

		public string[] GetTables()
		{
			return con.GetTables();
		}

		public string[] GetViews()
		{
			return con.GetViews();
		}

		public ColumnInfo[] GetColumns(string tableName)
		{
			return con.GetColumns(tableName);
		}

		public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
		{
			DataSourceRow[] rows = Helper.GetValues(con, table, metadata, entity, columns, criteria);
			return Helper.GetModValues(dictTables, table.Name, rows);
		}

		public void UpdateValues(DataSourceTable table, DataSourceRow row)
		{
			// Modified takes whatever Helper.UpdateValues returns for this call.
			Modified = Helper.UpdateValues(dictTables, table, row);
		}

		public void SaveChanges()
		{
			Helper.SaveModifiedTables(con, dictTables);
			Modified = false;
		}
	}
}
