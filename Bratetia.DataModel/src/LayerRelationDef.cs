/*
 * Holds parent/child table pairings and typed collections of them and of longs, and hands out
 * DataDispatcher objects borrowed from two object pools. LayerRelationDefCollection and
 * LongCollection are CollectionBase wrappers that store through the inner List and cast on read.
 * PoolDataDisp borrows a dispatcher from a shared pool when constructed, subscribes to the data
 * model's cancel event so that a cancel stops the dispatcher's current request, and returns the
 * dispatcher on Dispose. PoolDataDispDiferido follows the same borrow-and-release pattern with a
 * second pool, which must first be built by CreatePoolDiferido and can be torn down by
 * DestroyPoolDiferido.
 */
using System;
using System.Collections;
using Bratetia.Data;
using Bratetia.Pools;
using Bratetia.ObjectPool;

namespace Bratetia.DataModel
{
	#region LayerRelationDef
    public class LayerRelationDef
    {
        private readonly TableDef parentTable;
        private readonly TableDef childTable;

        /// <summary>
        /// Leaves both tables null; only the two-argument constructor sets them, and being readonly
        /// they cannot change afterwards.
        /// </summary>
        public LayerRelationDef()
        {

        }

        public LayerRelationDef(TableDef parentTable, TableDef childTable)
        {
            this.parentTable = parentTable;
            this.childTable = childTable;
        }

        public TableDef ParentTable
        {
            get { return parentTable; }
        }

        public TableDef ChildTable
        {
            get { return childTable; }
        }
    }
	#endregion

	#region LayerRelationDefCollection
	[Serializable()]
	public class LayerRelationDefCollection : CollectionBase
	{
		public LayerRelationDefCollection()
		{
		}

		public LayerRelationDefCollection(LayerRelationDefCollection value)
		{
			this.AddRange(value);
		}

		public LayerRelationDefCollection(LayerRelationDef[] value)
		{
			this.AddRange(value);
		}

		public LayerRelationDef this[int index] 
		{
			get 
			{
				return ((LayerRelationDef)(List[index]));
			}
			set 
			{ 
				List[index] = value;
			}
		}

		public int Add(LayerRelationDef value) 
		{
			return List.Add(value);
		}

		public void AddRange(LayerRelationDef[] value) 
		{
			for (int i = 0; (i < value.Length); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public void AddRange(LayerRelationDefCollection value) 
		{
			for (int i = 0; (i < value.Count); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public bool Contains(LayerRelationDef value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(LayerRelationDef[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(LayerRelationDef value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, LayerRelationDef value) 
		{
			List.Insert(index, value);
		}

		public void Remove(LayerRelationDef value) 
		{
			List.Remove(value);
		}
	}
	#endregion

	#region LongCollection
	[Serializable()]
	public class LongCollection : CollectionBase
	{
		public LongCollection()
		{
		}

		public LongCollection(LongCollection value)
		{
			this.AddRange(value);
		}

		public LongCollection(long[] value)
		{
			this.AddRange(value);
		}

		public long this[int index] 
		{
			get 
			{
				// Values sit boxed in the inner list, and unboxing needs the stored object to be
				// exactly a long, so a value of another type stored through the untyped IList view
				// throws here.
				return ((long)(List[index]));
			}
			set 
			{ 
				List[index] = value;
			}
		}

		public int Add(long value) 
		{
			return List.Add(value);
		}

		public void AddRange(long[] value) 
		{
			for (int i = 0; (i < value.Length); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public void AddRange(LongCollection value) 
		{
			for (int i = 0; (i < value.Count); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public bool Contains(long value) 
		{
			// Boxed values compare by value through Equals, so after Add(5) a call to Contains(5)
			// is true even though a different box is passed.
			return List.Contains(value);
		}

		public void CopyTo(long[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(long value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, long value) 
		{
			List.Insert(index, value);
		}

		public void Remove(long value) 
		{
			List.Remove(value);
		}
	}
	#endregion

	#region PoolDataDisp
	public class PoolDataDisp : IDisposable
	{
		/// <summary>
		/// Shared by every PoolDataDisp; the pool instance is fetched once, when the class is first
		/// used.
		/// </summary>
		internal static Bratetia.Pools.ObjectPool ddPool = DataDispatcherObjectPool.GetInstance();
		/// <summary>
		/// Identical string literals are interned, so this lock object is the same one
		/// PoolDataDispDiferido locks on, and borrowing from or releasing to either pool is
		/// serialized across both classes.
		/// </summary>
		private const string lockResource = "lock";

		private readonly DataDispatcher dd;

		public PoolDataDisp()
		{
			// Until Dispose removes this handler, the data model's event holds a reference to this
			// wrapper and keeps it reachable.
			DinaNetDataModel.GetInstance().OnCancelRequest += new EventHandler(this.PoolDataDisp_OnCancelRequest);
			lock (lockResource) 
			{
				dd = (DataDispatcher)ddPool.BorrowObject();
				dd.allowUpdateFieldRequired = true;				
			}
		}

		private void PoolDataDisp_OnCancelRequest(object sender, EventArgs e)
		{
			// dd is readonly and assigned in the constructor, so it is null here only if a cancel
			// arrives before BorrowObject has returned.
			if (dd != null)
				dd.CancelCurrentRequest();
		}

		internal static void Clear()
		{
			lock (lockResource) 
			{
				ddPool.Clear();					
			}
		}
 
		public DataDispatcher DataDispatcher
		{
            get { return dd; }
		}

		public void Dispose()
		{
			// A new delegate for the same instance and method compares equal to the one added in
			// the constructor, so this removes that subscription.
			DinaNetDataModel.GetInstance().OnCancelRequest -= new EventHandler(this.PoolDataDisp_OnCancelRequest);
			lock (lockResource) 
			{
				// The dispatcher goes back to the pool only when it reports at least one enabled
				// data source; otherwise the wrapper drops it without releasing it.
				if (this.dd.GetNumberDataSourcesEnabled > 0)
				   ddPool.ReleaseObject(this.dd);
			}
		}
	}
	#endregion

    #region PoolDataDispDiferido
    public class PoolDataDispDiferido : IDisposable
    {
        /// <summary>
        /// Null until CreatePoolDiferido runs and again after DestroyPoolDiferido; the constructor
        /// checks it before borrowing.
        /// </summary>
        internal static Bratetia.Pools.ObjectPool ddPoolDiferido;
        private const string mutex = "lock";

        private readonly DataDispatcher dd;

        /// <summary>
        /// Crea el pool para el DataDispatcher Diferido
        /// </summary>
        internal static void CreatePoolDiferido(string servidor, string database)
        {
            ddPoolDiferido = Bratetia.ObjectPool.DataDispatcherDiferido.DataDispatcherDiferidoObjectPool.CreateInstance(servidor, database);
        }

        /// <summary>
        /// Crea el pool para el DataDispatcher Diferido
        /// </summary>
        internal static void CreatePoolDiferido(string servidor, string database, string user, string password)
        {
            ddPoolDiferido = Bratetia.ObjectPool.DataDispatcherDiferido.DataDispatcherDiferidoObjectPool.CreateInstance(servidor, database, user, password);
        }

        /// <summary>
        /// Inicializa el pool diferido
        /// </summary>
        public PoolDataDispDiferido()
        {
            // Without a pool, the message goes through Utils.ErrorMsg and a SilentException ends
            // construction before any borrow.
            if (ddPoolDiferido == null)
            {
                Utils.ErrorMsg("No se puede utilizar un DataDispatcher Diferido sin establecer la conexión");
                throw new SilentException();
            }

            lock (mutex)
            {
                dd = (DataDispatcher)ddPoolDiferido.BorrowObject();
                dd.allowUpdateFieldRequired = true;
            }
        }

        internal static void Clear()
        {
            lock (mutex)
            {
                ddPoolDiferido.Clear();
            }
        }

        public DataDispatcher DataDispatcher
        {
            get { return dd; }
        }

        /// <summary>
        /// Uses the same release rule as PoolDataDisp; this class never subscribes to the cancel
        /// event, so there is nothing to remove.
        /// </summary>
        public void Dispose()
        {
            lock (mutex)
            {
                if (this.dd.GetNumberDataSourcesEnabled > 0)
                {
                    ddPoolDiferido.ReleaseObject(this.dd);
                }
            }
        }

        /// <summary>
        /// Destruye el pool para el DataDispatcher Diferido
        /// </summary>
        internal static void DestroyPoolDiferido()
        {
            Bratetia.ObjectPool.DataDispatcherDiferido.DataDispatcherDiferidoObjectPool.DestroyInstance();
            // Clearing the field makes later constructors fail with the message above until a new
            // pool is created.
            ddPoolDiferido = null;
        }
    }
    #endregion

}
