using System;
using Bratetia.Data;
using Bratetia.Pools;
using System.Threading;

namespace Bratetia.ObjectPool
{
	#region Clase
	/// <summary>
	/// Descripción breve de DataDispatcherObjectPool.
	/// </summary>
	public class DataDispatcherObjectPool
	{

		// Venta del objeto ObjectPool. no tendria que ser sicronizado porque el objeto ObjectPool es inmutable
		private static Bratetia.Pools.ObjectPool instance = null;

		/// <summary>
		/// The pool is built lazily on first use from the project configuration. Later calls return
		/// the same instance.
		/// </summary>
		public static Bratetia.Pools.ObjectPool GetInstance()
		{
			if(instance == null)
			{
				try
				{
					instance = new Bratetia.Pools.ObjectPool(typeof(DataDispatcher),  new DataDispFactory());
				}
				catch(Exception ex)
				{
					// After a failed construction the field stays null, so the next call tries to
					// build the pool again.
					instance = null;
					throw ex;
				}
			}
			
			return instance;
		}

		public static int ObjectsAlive
		{
			get
			{
				// This count only grows with each dispatcher created. Disposal does not decrement
				// it, so it is not the number currently held.
				return DataDispFactory.objectsAlive;
			}
		}
		#region Factoria
		/// <summary>
		/// Dispatcher settings come from ProjectCfg rather than from arguments, so every pooled
		/// object uses the current project configuration.
		/// </summary>
		private class DataDispFactory: IPoolObjectFactory
		{
			
			internal static int objectsAlive = 0;

			#region Metodos de IPoolObjectFactory

			/// <summary>
			/// Crea un DataDispatcher
			/// </summary>
			public object CreateObject()
			{
				// Se crea el DataDispatcher
				DataDispatcher dataDispatcher = ProjectCfg.GetInstance().CreateDataDispatcher();

				Interlocked.Increment(ref DataDispFactory.objectsAlive);
				return dataDispatcher;
			}

			/// <summary>
			/// Destruye un objecto
			/// </summary>
			public void DisposeObject(object o)
			{
				// Se destruye el DataDispatcher
				DataDispatcher dataDispatcher = o as DataDispatcher;

				// se hace un cancelar por si alguna vez hay una llamada anterior 
				// que falla y se queda el bloqueo de la conexión
				dataDispatcher.CancelCurrentRequest();
				// Dispose runs after the cancel, so a pending request is stopped before the
				// connection is released.
				dataDispatcher.Dispose();
			}
			#endregion
		}
		#endregion
	}
	#endregion

	#region ImageDispatcher
	public class ImageDispatcherObjectPool
	{

		// Venta del objeto ObjectPool. no tendria que ser sicronizado porque el objeto ObjectPool es inmutable
		private static Bratetia.Pools.ObjectPool instance = null;
		private static object init = new object();

		/// <summary>
		/// This follows the same lazy creation as DataDispatcherObjectPool, with its own pool and
		/// counter.
		/// </summary>
		public static Bratetia.Pools.ObjectPool GetInstance()
		{
			if(instance == null)
			{
				try
				{
					instance = new Bratetia.Pools.ObjectPool(typeof(Bratetia.Image.ImageDispatcher),  new ImageDispFactory());
				}
				catch(Exception ex)
				{
					instance = null;
					throw ex;
				}
			}
			
			return instance;
		}

		public static int ObjectsAlive
		{
			get
			{
				return ImageDispFactory.objectsAlive;
			}
		}
		#region Factoria
		private class ImageDispFactory: IPoolObjectFactory
		{
			
			internal static int objectsAlive = 0;

			#region Metodos de IPoolObjectFactory

			/// <summary>
			/// Crea un ImageDispatcher
			/// </summary>
			public object CreateObject()
			{
				// Se crea el ImageDispatcher
				Bratetia.Image.ImageDispatcher dataDispatcher = ProjectCfg.GetInstance().CreateImageDispatcher();

				Interlocked.Increment(ref ImageDispFactory.objectsAlive);
				return dataDispatcher;
			}

			/// <summary>
			/// Destruye un objecto
			/// </summary>
			public void DisposeObject(object o)
			{
				// Se destruye el ImageDispatcher
				Bratetia.Image.ImageDispatcher dataDispatcher = o as Bratetia.Image.ImageDispatcher;
				// Unlike data dispatchers, image dispatchers are disposed without cancelling
				// pending work first.
				dataDispatcher.Dispose();
			}
			#endregion
		}
		#endregion
	}
	#endregion
}
