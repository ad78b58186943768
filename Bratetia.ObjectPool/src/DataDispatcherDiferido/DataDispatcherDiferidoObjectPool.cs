/*
 * Builds and holds one static pool of DataDispatcher objects for a given SQL Server and database,
 * reached with just server and database or also with a user and password. Each CreateInstance call
 * replaces the held pool with a new one whose factory creates dispatchers on demand and disposes
 * them when asked. Both factories share one static counter, raised on each creation, which
 * ObjectsAlive reports. DestroyInstance clears the queued dispatchers and drops the reference, so
 * it needs a prior CreateInstance.
 */
using System;
using Bratetia.Pools;
using Bratetia.Data;

namespace Bratetia.ObjectPool.DataDispatcherDiferido
{

	/// <summary>
	/// Descripción breve de DataDispatcherDiferidoObjectPool.
	/// </summary>
	#region DataDispatcherDiferidoObjectPool

	public class DataDispatcherDiferidoObjectPool
	{
		/// <summary>
		/// Shared by both CreateInstance overloads and DestroyInstance; the most recent
		/// CreateInstance call replaces whatever pool was held.
		/// </summary>
		private static Bratetia.Pools.ObjectPool instance;

		public static Bratetia.Pools.ObjectPool CreateInstance(string servidor, string database)
		{
			try
			{
				instance = new Bratetia.Pools.ObjectPool(typeof(DataDispatcher), new FactoryWithAuthentication(servidor, database));
			}
			catch(Exception ex)
			{
				// A failed construction leaves the field null before rethrowing, so an earlier
				// pool is no longer held.
				instance = null;
				throw ex;
			}
			return instance;
		}

		public static Bratetia.Pools.ObjectPool CreateInstance(string servidor, string dataBase, string user, string password)
		{
			try
			{
				instance = new Bratetia.Pools.ObjectPool(typeof(DataDispatcher), new FactoryWithOutAuthentication(servidor, dataBase, user, password));
			}
			catch(Exception ex)
			{
				instance = null;
				throw ex;
			}
			return instance;
		}

		public static void DestroyInstance()
		{
			// Se destruyen los datadispatcher que estan en la cola
			instance.Clear();

			instance = null;
		}

		public static int ObjectsAlive
		{
			get
			{
				// Both factories raise this same base-class counter, so it covers either kind of
				// pool.
				return FactoryWithAuthentication.objectsAlive;
			}
		}

	}
	#endregion

	#region Factory WithAuthentication
	public class FactoryWithAuthentication : IPoolObjectFactory
	{
		/// <summary>
		/// Raised by each CreateObject of either factory and set back to zero whenever a factory is
		/// constructed.
		/// </summary>
		internal static int objectsAlive = 0;

		private string servidor;
		private string dataBase;

		protected string Servidor
		{
			get
			{
				return this.servidor;
			}
			set
			{
				this.servidor = value;
			}
		}

		protected string DataBase
		{
			get
			{
				return this.dataBase;
			}
			set
			{
				this.dataBase = value;
			}
		}

		public FactoryWithAuthentication(string servidor, string database)
		{
			this.Servidor = servidor;
			this.DataBase = database;

			// The derived constructor also runs this, so ObjectsAlive counts creations since the
			// latest CreateInstance.
			FactoryWithAuthentication.objectsAlive = 0;
		}

		#region IPoolObjectFactory Members

		public virtual object CreateObject()
		{
			DataDispatcher dataDispatcher = DataDispatcher.DataDispatcherFactory.SqlServer(Servidor, DataBase);

			// Interlocked keeps the count exact when several threads create dispatchers at once.
			System.Threading.Interlocked.Increment(ref FactoryWithAuthentication.objectsAlive);
			return dataDispatcher;
		}

		public virtual void DisposeObject(object o)
		{
			DataDispatcher dataDispatcher = o as DataDispatcher;
			dataDispatcher.Dispose();
		}

		#endregion
	}
	#endregion

	#region Factory OutAuthentication
	public class FactoryWithOutAuthentication : FactoryWithAuthentication
	{
		private string user;
		private string password;

		public string User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = value;
			}
		}

		public string Password
		{
			get
			{
				return this.password;
			}
			set
			{
				this.password = value;
			}
		}
		/// <summary>
		/// The base constructor stores server and database and resets the shared counter.
		/// </summary>
		public FactoryWithOutAuthentication(string servidor, string dataBase, string user, string password) : base(servidor, dataBase)
		{
			this.User = user;
			this.Password = password;
		}

		#region IPoolObjectFactory Members
		public override object CreateObject()
		{
			// Passes the stored user and password as well as server and database.
			DataDispatcher dataDispatcher = DataDispatcher.DataDispatcherFactory.SqlServer(Servidor, DataBase, User, Password);

			System.Threading.Interlocked.Increment(ref FactoryWithAuthentication.objectsAlive);
			return dataDispatcher;
		}

		public override void DisposeObject(object o)
		{
			DataDispatcher dataDispatcher = o as DataDispatcher;
 			dataDispatcher.Dispose();
		}

		#endregion

	}
	#endregion
}
