using System;
using System.IO;
using Bratetia.Db_DataManager;

namespace Bratetia.Preferences
{
	/// <summary>
	/// Almacén de preferencias en una base de datos: una fila por clave con el objeto escrito por
	/// Utils.WriteObject y, si la tiene, su caducidad (ticks). Los indexadores con el parámetro
	/// "abierto" a true escriben sobre la conexión que el llamador abrió con Open; los demás la
	/// abren y la cierran.
	/// </summary>
	internal abstract class PreferencesBase : IPreferencesHash
	{
		internal string path;
		internal string con;
		internal string password = "";
		private DbDataManager db;

		private static readonly string[] KeyType = { "System.String" };

		internal abstract DbDataManager GetDbDataManager();

		public void Open()
		{
			if (db == null)
			{
				db = GetDbDataManager();
				db.ExecuteSql("CREATE TABLE IF NOT EXISTS PREFERENCIAS (CLAVE VARCHAR(255) PRIMARY KEY, VALOR BLOB, CADUCIDAD BIGINT)");
			}
		}

		public void Close()
		{
			if (db != null)
			{
				db.Close();
				db = null;
			}
		}

		public object this[string key]
		{
			get { return Read(key); }
			set { this[key, false] = value; }
		}

		public object this[string key, TimeSpan ExpireGap]
		{
			get { return Read(key); }
			set { this[key, ExpireGap, false] = value; }
		}

		public object this[string key, bool abierto]
		{
			set { Write(key, value, null, abierto); }
		}

		public object this[string key, TimeSpan ExpireGap, bool abierto]
		{
			set { Write(key, value, DateTime.Now.Add(ExpireGap).Ticks, abierto); }
		}

		public void Remove(string key)
		{
			bool abierto = db != null;
			Open();
			try
			{
				db.ExecuteSql("DELETE FROM PREFERENCIAS WHERE CLAVE = @P0", new object[] { key }, KeyType);
			}
			finally
			{
				if (!abierto)
					Close();
			}
		}

		/// <summary>
		/// El valor guardado, o null si no hay o ha caducado.
		/// </summary>
		private object Read(string key)
		{
			bool abierto = db != null;
			Open();
			try
			{
				using (System.Data.IDataReader dr = db.SelectInDataReader("SELECT VALOR, CADUCIDAD FROM PREFERENCIAS WHERE CLAVE = @P0", new object[] { key }, KeyType))
				{
					if (!dr.Read())
						return null;
					if (!dr.IsDBNull(1) && dr.GetInt64(1) < DateTime.Now.Ticks)
						return null;
					return Utils.ReadObject((byte[])dr.GetValue(0));
				}
			}
			finally
			{
				if (!abierto)
					Close();
			}
		}

		private void Write(string key, object value, long? expire, bool abierto)
		{
			if (!abierto)
				Open();
			try
			{
				MemoryStream ms = new MemoryStream();
				Utils.WriteObject(value, ms);
				db.ExecuteSql("DELETE FROM PREFERENCIAS WHERE CLAVE = @P0", new object[] { key }, KeyType);
				db.ExecuteSql("INSERT INTO PREFERENCIAS (CLAVE, VALOR, CADUCIDAD) VALUES (@P0, @P1, @P2)",
					new object[] { key, ms.ToArray(), expire.HasValue ? (object)expire.Value : DBNull.Value },
					new string[] { "System.String", "System.Byte[]", "System.Int64" });
			}
			finally
			{
				if (!abierto)
					Close();
			}
		}
	}
}
