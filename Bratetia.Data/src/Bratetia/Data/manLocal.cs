/*
 * Keeps layer rows in a paged disk file split into a grid of cells, each holding a chain of
 * serialized rows, plus a header at offset 0 written through cacheHeader after most structural
 * changes. The constructor opens the file, checks the header's Level against cacheSt and a
 * configuration signature, and rebuilds the file when either check fails. Reads go through
 * computeBoxVersion, which collects the cells of a range via the preOis callback; getDatCells then
 * walks each cell's row chain through cpOisTest. putDatCells writes inside a paged-stream
 * transaction, places each row in the cells its rectangle covers, removes older copies by key, and
 * commits or rolls back. A fixed ring of recent rows (slotByKey, rowSlots, slotStamps) answers
 * getRecent.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Internals;


namespace Bratetia.Data
{
	/// <summary>
	/// Gestor del cache local en disco.
	/// </summary>
	public class manLocal
	{
		/// <summary>
		/// Gestor de I/O del disco.
		/// </summary>
		IOdisk fichDisk;
		/// <summary>
		/// Fichero en disco paginado del cache.
		/// </summary>
		internal StreamPag pagedStream;
		/// <summary>
		/// lectura del disco de forma compartida.
		/// </summary>
		BinaryReader bReader;

		/// <summary>
		/// Writer de disco de forma compartida
		/// </summary>
		BinaryWriter bWriter;
	
		/// <summary>
		/// Tamano en bytes que se supone que debe ocupar el fichero de cache en disco
		/// </summary>
		long cacheSize;

		/// <summary>
		/// Indica si al leer las celdas se marcan con la transaccion actual.
		/// </summary>
		short cache_st;

		/// <summary>
		/// ultima transaccion que se ha procesado en cache
		/// </summary>
		ulong cache_tr;

		/// <summary>
		/// Area que se tendra en cuenta en la cache local.
		/// </summary>
		Rangee cacheRectangle;

		/// <summary>
		/// Tipo de carga de los datos.
		/// </summary>
		short cacheOp;

		/// <summary>
		/// Capa sobre la que se esta escribiendo.
		/// </summary>
		TableState currentLayer;

		/// <summary>
		/// When set by getDatCells, cpOisTest hands each accepted row to this delegate with
		/// parameters instead of adding it to the returned tables, then clears the row's table.
		/// </summary>
		public DataCallBack funRead;
		public object parameters;

		/// <summary>
		/// Tabla de estructura de la base de datos
		/// </summary>
		internal DataTable templateTable;
		/// <summary>
		/// Per-layer values set by getVersion; createLayerEntry copies a layer's value into
		/// Timestamp, and ConfigLayerComparer deletes the layer when the stored Timestamp no longer
		/// matches.
		/// </summary>
		internal Hashtable userHashes;
		internal int rowCounter;
		/// <summary>
		/// Next ring position for setRecent; it wraps to 0 at maxSlots, so the oldest slot is
		/// overwritten first.
		/// </summary>
		internal int nextSlot;
		/// <summary>
		/// Number of filled ring slots, capped at maxSlots; while it is 0, getRecent returns null
		/// without any lookup.
		/// </summary>
		internal int usedSlots;
		/// <summary>
		/// True when the requested range is a single point (ran[0]==ran[2] and ran[1]==ran[3]);
		/// only then does cpOisTest record rows in the recent ring.
		/// </summary>
		bool samegeo;

		/// <summary>
		/// Memoria que se usara para procesar las peticiones en RAM desde disco.
		/// </summary>
		internal MemoryStream buffer = new MemoryStream(4096000);

		/// <summary>
		/// Para ver lo que se ha pintado en la sesion actual
		/// </summary>
		Hashtable patad = new Hashtable();

		/// <summary>
		/// Lista de las rangee escritas para el grafico.
		/// </summary>
		internal Hashtable rangeByLayer = new Hashtable();
		internal bool enabled = true;

		/// <summary>
		/// Recientes
		/// </summary>
		internal Hashtable slotByKey = new Hashtable(maxSlots+1);
		/// <summary>
		/// Celdas en memoria.
		/// </summary>
		internal object[] rowSlots = new object[maxSlots];
		/// <summary>
		/// Key stored in each slot, so setRecent can remove the old mapping when the slot is
		/// reused; 0 marks a slot never filled.
		/// </summary>
		internal long[] slotStamps = new long[maxSlots];

		/// <summary>
		/// Cabecera del cache.
		/// </summary>
		TableGroup cacheHeader = new TableGroup();
		/// <summary>
		/// Scratch array passed to the row reader and writer.
		/// </summary>
		object[] memDat = new object[512];

		/// <summary>
		/// Estado que marca el cache como valido.
		/// </summary>
		int cacheSt = 78;

		/// <summary>
		/// Recogida de datos de carga de cache en disco
		/// </summary>
		/// <param name="name">Nombre de donde se lee</param>
		/// <param name="catalog">Descripcion de los datos que se usaran implicitamente</param>
		/// <param name="dd">Objeto global de la aplicación</param>
		public manLocal(string name, DataSet catalog, DataDispatcher dd)
		{
			// With no catalog, templateTable stays null and child-row linking is skipped.
			if( catalog != null)
			{
				// A copy is taken so linkChildRows can rewrite values without touching the
				// catalog.
				if(catalog.Tables["Layer_Field"] != null)
				templateTable = catalog.Tables["Layer_Field"].Copy();
			}
			if(templateTable != null && dd != null)
				linkChildRows(templateTable,dd);

			// Without a dispatcher speTam stays 0 and minutos stays 0, which gives the default
			// size and turns off the expiry pass at the end.
			int speTam =0;
			long minutos = 0;
			if(dd!=null)
			{
				speTam = dd.configuration.PathPersonalCache.SizeKb;
				minutos = dd.configuration.PathPersonalCache.PersistDays;
				minutos*=10000000;// en miniticks
				minutos*=86400;// dias
			}
			// Sizes under 1024 fall back to 102400; cacheSize is speTam * 1000, so the default
			// gives 102,400,000 bytes, the bound reserveBlock uses to decide when to evict cells.
			if(speTam<1024)
				speTam=102400;
			cacheSize = speTam*1000;

			IOdisk fd = new IOdisk(8*1024*1024, 4096*2, 2);
			fichDisk = fd;

			pagedStream = new StreamPag(name, -1, 0, fichDisk);
			bReader = new BinaryReader(buffer);
			bWriter = new BinaryWriter(buffer);

			// Signature from the configuration id and catalog hash; a mismatch with the stored
			// Ranges discards the whole cache.
			LongPair cm = dd != null ? new LongPair(dd.configuration.DataConfigurationId, dd.GetCatalogHashCode()) : new LongPair();

			// OpenMode 1 takes the validation path on the stored header; any other mode creates a
			// fresh header.
			if(pagedStream.OpenMode == 1)
			{
				try
				{
					// prueba si el cache es valido
					cacheHeader.ReadData(0, pagedStream, templateTable, cacheSt);
					// If the stored Sum exceeds the configured size and the file is longer than
					// cacheSize, the file is truncated and Level zeroed so the rebuild below runs.
					if(cacheHeader.Sum > speTam)
					{
						if(pagedStream.MainStream.Length>cacheSize)
						{
							pagedStream.MainStream.SetLength(cacheSize);
							cacheHeader.Level=0;
						}
					}
				}
				catch(Exception)
				{
					// Any failure reading the header forces a rebuild.
					cacheHeader.Level=0;
				}
					
				if(cacheHeader.Level==cacheSt)
				{
					// On a signature mismatch every header field is cleared and Level set to 1;
					// since 1 differs from cacheSt, the branch below then deletes and recreates
					// the file.
					if(!cm.PassCacheCheckSum(cacheHeader.Ranges))
					{
						//borrar cache y crear uno nuevo.
						cacheHeader.Generation = 0;
						cacheHeader.Marker = 0;
						cacheHeader.Counter = 0;

						for(int i=0;i<cacheHeader.Pages.Count;i++)
						   cacheHeader.Pages[i]=null;
						cacheHeader.Token = 0;
						cacheHeader.Tally = 0;
						cacheHeader.Flag = 0;
						cacheHeader.Sum = 0;
						cacheHeader.Level=1;
						for(int i=0;i<10;i++)
							cacheHeader.Ranges[i]=null;
						cacheHeader.Depth = 0;
					}
				}
				// The file is closed, the new signature stored in Ranges, the file deleted and a
				// new IOdisk and StreamPag opened under the same name before writing a fresh
				// header.
				if(cacheHeader.Level!=cacheSt) // no vale, lo creamos de nuevo
				{
					int stat = pagedStream.close(0);
					bool sp =cm.PassCacheGenerated(cacheHeader.Ranges);
					System.IO.File.Delete(pagedStream.MainStream.Name);
					System.GC.Collect();
					fd = new IOdisk(8*1024*1024, 4096*2, 2);
					fichDisk = fd;
					pagedStream = new StreamPag(name, -1, 0, fichDisk);
					cacheHeader.Create(pagedStream);
					cacheHeader.WriteData(0, pagedStream);
				}
				else
				{
					// A valid file resumes appending at the end offset that flush saved in
					// Generation.
					pagedStream.EndOffset = cacheHeader.Generation;
				}
			}
			else
			{
				// sacamos la firma del cache
				bool w = cm.PassCacheGenerated(cacheHeader.Ranges);
				// A new file receives the signature computed into Ranges just above before its
				// header is first written.
				cacheHeader.Create(pagedStream);
				cacheHeader.WriteData(0,pagedStream);
			}
			// Records the configured size so the next open can compare it against the stored Sum.
			cacheHeader.Sum = speTam;

			// Level 1 on disk until flush writes cacheSt, so a process that stops before flushing
			// leaves a file the next constructor rebuilds.
			markReady();

			if(dd!=null)
			{
				// Each layer whose MaxOffset (set to Now.Ticks in applyVersion) is older than the
				// persistence window is reported to the dispatcher; minutos is days * 10,000,000 *
				// 86,400 ticks, so 1 day is 864,000,000,000 ticks.
				for(short kp = 0; kp<cacheHeader.Flag; kp++)
				{
					if(minutos>0)
					{
						if(DateTime.Now.Ticks-cacheHeader.Pages[kp].MaxOffset>minutos)
						{
							// es mas viejo
							dd.UpdateLayerVersion(cacheHeader.Pages[kp].Id,cacheHeader.Pages[kp].Version);
						}
					}
				}
			}

		}

		public static int TestValue = 0;
		/// <summary>
		/// Size of the recent-row ring; each instance's arrays are sized from it when the instance
		/// is created.
		/// </summary>
		internal static int maxSlots = 50000;
		internal static int pendingCount = 0;

		/// <summary>
		/// Status del cache local
		/// </summary>
		public int status
		{
			get
			{
				// A disk status of -2 overrides the header level.
				if(pagedStream.Disk.status == -2)
					return -2;
				return cacheHeader.Level;
			}
			set
			{ 
				this.cacheHeader.Level=value;
			}
		}

		/// <summary>
		/// item recent
		/// </summary>
		/// <param name="nulo"></param>
		/// <param name="layer"></param>
		/// <param name="oid"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public DataTable getRecent(out bool nulo,long layer,long oid,DateTime date)
		{
			nulo=false;
			// Key built as in setRecent: the layer's Mode (its header index) plus 256 * oid, so
			// layer 3 and oid 10 give 2563. findOrCreateLayer adds a layer entry if the id is new.
			if(usedSlots==0)
				return null;
			try
			{
				long ticks = date.Ticks;
				TableState mis = this.findOrCreateLayer(layer,null);
				long valRec = mis.Mode+256L*oid;
				object pos = this.slotByKey[valRec];
				if(pos==null)
					return null;
				object[] objs = (object[])this.rowSlots[(int)pos];
				// An empty array is stored by getDatCells for keys known to have no row at the
				// queried point.
				if(objs.Length == 0)
				{
					nulo = true;
					return null;
				}
				// With a time-versioned layer (Scale not 0) and a date given, the row is rejected
				// when its start (Slots[0]) is at or after the date, or its non-null end
				// (Slots[1]) is before it.
				if(mis.Scale != 0 && ticks > 0)
				{
					System.DateTime val = ((System.DateTime)objs[(int)mis.Slots[0]]);
					if( val.Ticks >= ticks || ( objs[(int)mis.Slots[1]]!=DBNull.Value && ((System.DateTime)objs[(int)mis.Slots[1]]).Ticks < ticks ) ) 
						return null;
				}
				// The layer's SourceTable is reused, so the table returned by a previous call
				// loses its row.
				mis.SourceTable.Clear();
				mis.SourceTable.Rows.Add(objs);
				return mis.SourceTable;
			}
			catch{}
			return null;
		}

		/// <summary>
		/// Recent reset
		/// </summary>
		public void resetRecent()
		{
			// Clears mappings and stamps; rowSlots contents are left but become unreachable.
			this.slotByKey.Clear();
			for(int i=0;i<maxSlots;i++)
				this.slotStamps[i]=0;
			this.usedSlots = 0;
		}

		/// <summary>
		/// Stores a copy of row in the ring under layer Mode + 256 * oid; a null row stores an
		/// empty array meaning absent.
		/// </summary>
		void setRecent(TableState col,long oid, DataRow row, int cAct)
		{
			try
			{
				long posRec = col.Mode+256L*oid;
				int posWri;
				object pos = this.slotByKey[posRec];
				if(pos!=null)
				{
					// An existing key is overwritten only when row is non-null, cAct is valid and
					// the row's cAct column is DBNull; otherwise the first stored copy stays.
					if(row==null || cAct<0 || row[cAct]!=DBNull.Value)
						return;
					else
						posWri = (int)pos;
				}
				else
				{
					// New keys take the next ring slot; the key that slot held before is removed
					// from slotByKey so no stale mapping points at the new contents.
					if(this.nextSlot>=maxSlots)
						this.nextSlot=0;
					posWri = this.nextSlot++;
					if(this.usedSlots<maxSlots)
						this.usedSlots++;
					if(this.slotStamps[posWri]>0)
						this.slotByKey.Remove(this.slotStamps[posWri]);
					this.slotByKey.Add(posRec, posWri);
				
				}
				this.rowSlots[posWri]= (row!=null? (object[])row.ItemArray.Clone():new object[0]);
				this.slotStamps[posWri]=posRec;
			}
			catch{}
		}

		/// <summary>
		/// For each template row, finds the layers the dispatcher reports as its children and
		/// copies two column values from the parent row onto every row whose id column matches a
		/// child. Each parent scans the whole table per child.
		/// </summary>
		internal void linkChildRows(DataTable table, DataDispatcher dd)
		{
			foreach(DataRow row in table.Rows)
			{
				long[] childs = dd.GetChildLayers((long)row[Internal.StringTable.GetString(715)], DataDispatcher.RelationType.Feature);
				if(childs!=null)
				{
					foreach(long child in childs)
					{
						foreach(DataRow childRow in table.Rows)
						{
							if((long)childRow[Internal.StringTable.GetString(1859)] == child)
							{
								childRow[Internal.StringTable.GetString(1681)] = row[Internal.StringTable.GetString(1681)];
								childRow[Internal.StringTable.GetString(1658)] = row[Internal.StringTable.GetString(1658)];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mode 1 marks the file as open on disk (Level 1); mode 0 drops any pending transaction,
		/// writes the header and marks the file valid with cacheSt.
		/// </summary>
		internal void switchMode(short mode)
		{
			switch(mode)
			{
				case 1:
					cacheHeader.Level = 1;
					pagedStream.WriteIntAt(0, 1);
					return;
				case 0:
					lock(this)
					{
						if(pagedStream.fsTransac!=null)
							pagedStream.rollback();
						cacheHeader.WriteData(0, pagedStream);
						pagedStream.WriteIntAt(0, cacheSt);
					}
					return;
			}
		}

		/// <summary>
		/// Same as switchMode(1): Level 1 in memory and at offset 0 on disk.
		/// </summary>
		internal void markReady()
		{
			cacheHeader.Level = 1;
			pagedStream.WriteIntAt(0, 1);
		}

		public void close(short op)
		{
			cacheHeader.WriteData(0, pagedStream);
			pagedStream.close(op);
		}

		/// <summary>
		/// Skipped when the stream cannot write. A pending transaction is discarded, the header and
		/// disk buffers are written, the end offset is saved in Generation and at byte 4, and
		/// cacheSt is written at offset 0 only after all that, so a partial flush leaves a marker
		/// the constructor rejects.
		/// </summary>
		public void flush()
		{
			if(pagedStream.MainStream.CanWrite)
			{
				if(pagedStream.fsTransac!=null)
					pagedStream.rollback();			
				cacheHeader.WriteData(0, pagedStream);
				int cac = pagedStream.Disk.flush(pagedStream, 1, 0);
				cacheHeader.Generation = (uint)pagedStream.EndOffset;
				pagedStream.WriteIntAt(4, (int)pagedStream.EndOffset);
				pagedStream.WriteIntAt(0, cacheSt);
				int stat = pagedStream.close(1);
			}
		}

		public void invalidate()
		{
			// A Level of 0 fails the constructor's check, so the file is rebuilt on the next open.
			pagedStream.WriteIntAt(0, 0); // cambiamos el estado de cache a inutil
			int stat = pagedStream.close(1);
		}

		internal void applyVersion(long idLayer, arrayVersion version)
		{
			TableState pag = findOrCreateLayer(idLayer,null);
			if(pag!=null)
			{
				pag.Version.copy(version);
				// The timestamp feeds the constructor's expiry check against the persistence
				// window.
				pag.MaxOffset = System.DateTime.Now.Ticks;
				cacheHeader.WriteData(0, pagedStream);
			}
		}

		/// <summary>
		/// Appends a layer at index Flag with Generation 16000, which caps a request box at 16000
		/// cells (computeBoxVersion throws beyond that) and sizes the per-layer cell lists to
		/// 160001 entries in getBoxVersion.
		/// </summary>
		internal TableState createLayerEntry(long idLayer, DataTable dt)
		{
			TableState col = new TableState(idLayer);
			cacheHeader.Pages.Insert(cacheHeader.Flag, col);

			//
			// Reserva de espcacio en el fichero
			//
			cacheHeader.Pages[cacheHeader.Flag].Generation=16000;
			prepareLayerTable(cacheHeader.Pages[cacheHeader.Flag], dt);

			cacheHeader.Pages[cacheHeader.Flag].LoadColumns(this.templateTable);

			// With userHashes null, Timestamp keeps the value TableState was built with; a missing
			// id gives 0.
			if(this.userHashes!=null)
			{
				object ps = userHashes[idLayer];
				if(ps!=null)
					cacheHeader.Pages[cacheHeader.Flag].Timestamp = (long)ps;
				else
					cacheHeader.Pages[cacheHeader.Flag].Timestamp = 0;
			}
			// Mode is the header index, used as the layer part of recent-row keys; Flag is raised
			// before the header is written so the new entry is saved.
			cacheHeader.Pages[cacheHeader.Flag].Mode = cacheHeader.Flag;
			cacheHeader.Flag++;
			cacheHeader.WriteData(0, pagedStream);

			return cacheHeader.Pages[cacheHeader.Flag-1];
		}

		/// <summary>
		/// Clone copies only the columns; a null structTable leaves the layer as is and only
		/// rewrites the header.
		/// </summary>
		internal void prepareLayerTable(TableState colum, DataTable structTable)
		{
			// Si se carga con un table se tiene la descripción
			if(structTable!=null)
			{
				colum.Table=structTable.Clone();
				UtilidadesBD.ResetColumnValues(colum.Table);
				colum.BindColumns(this.templateTable);
				colum.CurrentRow = structTable.NewRow();
			}
	
			cacheHeader.WriteData(0, pagedStream);
		}

		/// <summary>
		/// Inserts the cell's address into col.Sizes, keeping the first MinIndex entries sorted by
		/// Position ascending; reserveBlock evicts from this list in that order.
		/// </summary>
		void WriteSize(TableState colum, boxCelda cel)
		{
			int ini=-1;
			int len = colum.Sizes.Length;
			// A full list ignores cells at or beyond the largest stored Position.
			if( colum.MinIndex >= len && cel.Position >= colum.Positions[len-1] )
				return;
			// Insertion before an entry shifts entries i..MinIndex-2 right, dropping the last one
			// and leaving MinIndex unchanged. Example: Positions [3,5,9], MinIndex 3, new 4: i=1,
			// index 2 takes 5, index 1 takes 4, giving [3,4,5].
			for(int i=0;ini<0 && i<colum.MinIndex;i++)
			{
				if(colum.Positions[i] > cel.Position)
				{
					for(int ii=colum.MinIndex-2;ii>=i;ii--)
					{
						colum.Sizes[ii+1]=colum.Sizes[ii];
						colum.Positions[ii+1]=colum.Positions[ii];
					}
					ini=i;
				}
			}
			// Only a cell after every stored Position is appended and raises MinIndex.
			if(ini<0)
			{
				ini = colum.MinIndex;
				colum.MinIndex++;
			}
			colum.Sizes[ini] = cel.Address;
			colum.Positions[ini] = cel.Position;
		}

		#region GetCelBox

		/// <summary>
		/// Lectura de la cabecera de una celda del disco.
		/// </summary>
		/// <param name="sp"></param>
		/// <param name="pos"></param>
		/// <param name="nBytes"></param>
		/// <param name="b"></param>
		/// <param name="c"></param>
		/// <param name="d"></param>
		/// <returns></returns>
		short preOis(StreamPag sp, ulong pos, ref uint nBytes, Object b, Object c, Object d)
		{
			// Callback for each cell entry in a layer's directory chain: the header-sized record
			// at pos is read into the reader's buffer, and nBytes reports its size.
			boxCelda[] cam = (boxCelda[])b;
			TableState st = (TableState)c;
			int[] rec = (int[])d;
			sp.Buffer = (MemoryStream)sp.Reader.BaseStream;
			sp.readD(pos, ((MemoryStream)sp.Reader.BaseStream).GetBuffer(), (int)boxCelda.HeaderSize(), sp.Buffer); 
			nBytes = boxCelda.HeaderSize();
			boxCelda bcel = new boxCelda();
			bcel.ReadFrom(sp.Reader);
			bcel.Address = (uint)pos;
			// A null cell array (from resetBox) resets every visited cell; rex is not consulted on
			// that branch.
			if(cam == null)
			{
				this.resetCell(bcel);
			}
			else if(bcel.Kind==1)
			{
				// Kind 1 marks a freed entry; its position is saved in Offsets for writeCellBlocks
				// to reuse, up to the array's length.
				if(st.Total<st.Offsets.Length)
					st.Offsets[st.Total++] = (uint)pos;
			}
			else if( rec[0] <= bcel.Start && rec[1] <= bcel.Size && rec[2] >= bcel.Start && rec[3] >= bcel.Size )
			{
				// comprueba que este en la caja de pintado.
				cam[boxIndex(rec, bcel.Start, bcel.Size)] = bcel;
				// In getDatCells (cache_st 1) each read cell is stamped with the current read
				// counter and rewritten, which sets its eviction order.
				if(this.cache_st == 1)
				{
					bcel.Position = this.cache_tr;
					bcel.WriteTo(sp);
				}
			}
			else if(this.cacheHeader.Marker!=0)
			{
				// During a write pass (Marker not 0) cells outside the box become eviction
				// candidates.
				this.WriteSize(st,bcel);
			}
			return 0;
		}

		internal int boxIndex(int[] ran, int x, int y)
		{
			// Row-major index with the second coordinate varying fastest. Example: ran {2,5,4,7},
			// x=3, y=6 gives (3-2)*(7-5+1)+(6-5) = 4.
			return ((x-ran[0])*(ran[3]-ran[1]+1)+(y-ran[1]));
		}

		/// <summary>
		/// Recupera caja de celdas.
		/// </summary>
		/// <param name="ran"></param>
		/// <param name="layer"></param>
		/// <param name="boxCells"></param>
		/// <param name="dt"></param>
		/// <param name="ranC"></param>
		/// <param name="hashUser"></param>
		/// <returns></returns>
		public arrayVersion getBoxVersion(
			int[] ran, 
			long layer, ref boxCelda[] boxCells, 
			DataTable dt, 
			int[] ranC,Hashtable hashUser)
		{
			// The comparison may delete the layer, so it is looked up again, which recreates an
			// empty entry.
			TableState col = this.findOrCreateLayer(layer,dt);
			if(hashUser!=null)
			{
				ConfigLayerComparer(col,hashUser);
				// volvemos a generar la configuracion si ha habido borrado
				col = this.findOrCreateLayer(layer,dt);
			}
			if(col==null)
				return new arrayVersion();
			// reservamos espcacio para reconocer despues el borrado
			if(col.Offsets==null)
				col.Offsets = new uint[col.Generation*10+1];
			// Offsets, Sizes and Positions are allocated once per layer at Generation*10+1 entries
			// and reused.
			if(col.Sizes==null)
				col.Sizes = new uint[col.Generation*10+1];
			if(col.Positions==null)
				col.Positions = new ulong[col.Generation*10+1];
			int[] aju=null;
			// aju receives the box in cell indexes, which markDuplicateVersions needs to walk the
			// array.
			arrayVersion retorno = this.computeBoxVersion(ran, col, ref boxCells, 0, ranC, ref aju, 0);
			markDuplicateVersions(aju, boxCells, col);
			return retorno;
		}

		public arrayVersion getVersion(int[] ran, long layer, ref int[] ranAjus, ref long[] ranCuad, ref arrayVersion[] aversion, Hashtable hashUserc)
		{
			userHashes = hashUserc;
			int n, i;
			boxCelda[] cells = null;
			int[] ranC = new int[4];
			arrayVersion retorno = getBoxVersion(ran, layer, ref cells, null, ranC, userHashes);
			ranAjus = ranC;
			n = 0;
			// Each cell not merged into a neighbour (MarkerC 0) gets five ranCuad entries: the
			// first is left 0 and the next four are its coordinate bounds. Two such cells give
			// [0,x0,y0,x1,y1,0,...].
			for(i=0;i<cells.Length;i++)
			{
				if(cells[i].MarkerC == 0)
					n += 5;
			}
			// versions keeps one entry per box cell; merged cells leave null.
			int[] squares = new int[n];
			ranCuad = new long[n];
			arrayVersion[] versions = new arrayVersion[cells.Length];
			n = 0;
			for(i=0;i<cells.Length;i++)
			{
				if(cells[i].MarkerC == 0)
				{
					versions[i] = cells[i].Versions;
					for(short k=0;k<4;k++)
						squares[n+1+k] = cells[i].SlotIndexes[k];
					n += 5;
				}
			}
			for(short k=0;k<squares.Length;k++)
				ranCuad[k] = squares[k];
			aversion = versions;
			return retorno;
		}

		/// <summary>
		/// Configuracion y version
		/// </summary>
		/// <param name="ran"></param>
		/// <param name="layer"></param>
		/// <param name="OranAjus"></param>
		/// <param name="OranCuad"></param>
		/// <param name="versions"></param>
		/// <param name="aobversions"></param>
		/// <param name="hUser"></param>
		public void getVersion(
			int[] ran, 
			long[] layer, 
			object[] OranAjus,
			object[] OranCuad,
			arrayVersion[] versions,
			out object[] aobversions,
			Hashtable hUser)
		{
			int[] aux = null;
			long[] auw = null;
			arrayVersion[] avx = null;
			// A pending transaction is rolled back and the header reread, so versions reflect what
			// was last committed.
			if(pagedStream.pagTransaction!=null)
			{
				pagedStream.rollback();
				this.cacheHeader.ReadData(0,pagedStream,this.templateTable,-1);
			}
			// OranAjus, OranCuad and versions are filled by index, so the caller sizes them to
			// layer.Length.
			object[] arc = new object[layer.Length];
			for(short i=0;i<layer.Length;i++)
			{
				versions[i] = this.getVersion(ran,layer[i],ref aux, ref auw, ref avx,hUser);
				OranAjus[i] = aux;
				OranCuad[i] = auw;
				arc[i] = avx;
			}
			aobversions = arc;
		}

		/// <summary>
		/// Merges neighbouring cells whose Versions are the same object (reference identity, not
		/// equal values) into rectangles.
		/// </summary>
		internal void markDuplicateVersions(int[] ran, boxCelda[] cam, TableState col)
		{
			int nx = ran[2]-ran[0]+1;
			int ny = ran[3]-ran[1]+1;
			int i,ii,iii;
			boxCelda rw,rw2;
			bool seguir;
			// First pass along the second axis: a run of consecutive unmerged cells sharing
			// Versions is folded into its first cell, Limit counting the run and the rest marked
			// MarkerC 1; the scan stops at the first different cell.
			for(i=0;i<nx;i++)
			{
				for(ii=0;ii<ny;ii++)
				{
					if((rw = cam[i*ny+ii]).MarkerC==0)
					{
						seguir = false;
						for(iii=ii+1;!seguir && iii<ny;iii++)
						{
							rw2 = cam[i*ny+iii];
							if(rw2.MarkerC==0)
							{
								if(object.ReferenceEquals(rw.Versions,rw2.Versions))
								{
									rw.Limit++;
									rw2.MarkerC=1;
								}
								else
								{
									seguir = true;
								}
							}
						}
					}
				}
			}
			// Second pass along the first axis merges cells sharing Versions and the same Limit,
			// counting in Count. A 2x2 box sharing one Versions ends as cell (0,0) with Limit 2
			// and Count 2.
			for(ii=0;ii<ny;ii++)
			{
				for(i=0;i<nx;i++)
				{
					if((rw = cam[i*ny+ii]).MarkerC==0)
					{
						seguir = false;
						for(iii=i+1;!seguir && iii<nx;iii++)
						{
							rw2 = cam[iii*ny+ii];
							if(rw2.MarkerC==0)
							{
								if(object.ReferenceEquals(rw.Versions,rw2.Versions) && rw.Limit==rw2.Limit)
								{
									rw.Count++;
									rw2.MarkerC=1;
								}
								else
								{
									seguir = true;
								}
							}
						}
					}
				}
			}
			// Converts each cell's indexes and span into coordinate bounds.
			for(i=0;i<cam.Length;i++)
				computeCellBounds(cam[i],col);
		}

		internal bool checkBoxSizes(int[] ran, long[] layer)
		{
			for(short i=0;i<layer.Length;i++)
			{
              TableState pag = findOrCreateLayer(layer[i],null);
              if(pag==null)
				  return false;
              int[] rec = new int[]{0,0,0,0};
			  int[] rex = new int[]{0,0,0,0};
			  
			  // ValueTotal is the cell side length; it is raised to at least BatchSize before
			  // dividing coordinates by it.
			  if(pag.ValueTotal<pag.BatchSize && pag.ValueTotal<pag.BatchSize)
			  {
			     pag.ValueTotal = pag.BatchSize;
			  }
			  
			  if(pag.ValueTotal<pag.BatchSize)
			     pag.ValueTotal=pag.BatchSize;
			  
			  splitRangeBounds(ran,rec,rex,pag);
			  // Same cell limit computeBoxVersion enforces by throwing, so a caller can test a
			  // range first.
			  if((rex[2]-rex[0]+1)*(rex[3]-rex[1]+1) > (long)pag.Generation)
				return false;
			}
			return true;
		}


		/// <summary>
		/// Reseteo de la caja intreccionada
		/// </summary>
		/// <param name="ran"></param>
		/// <param name="idLayer"></param>
		public void resetBox(int[] ran, long idLayer)
		{
			TableState pag = findOrCreateLayer(idLayer,null);
			int[] rec = new int[]{0,0,0,0};
			int[] rex = new int[]{0,0,0,0};
			splitRangeBounds(ran,rec, rex,pag);
			HeadBlock hd = new HeadBlock();
			hd.Set(pag.PageCount, pag.BlockSize);
			// preOis receives a null cell array, so every cell entry of the layer is reset and its
			// row blocks freed, not only those in the box.
			short rs = hd.readElems(pagedStream, pag.PageCount, new HeadBlock.funReadBlock(preOis), null, pag, rex);
		}
		
		
		internal arrayVersion computeBoxVersion(int[] ran, TableState col, ref boxCelda[] cam, short testc, int[] ranC, ref int[] aju, byte method)
		{
			int m,mm;
			arrayVersion retorno = new arrayVersion();
			int[] ranAdj = new int[4];
			int[] rex = new int[4];
			cacheHeader.Marker = method;
			// A write pass (method 1) clears the eviction and free-slot lists so preOis rebuilds
			// them during this read.
			if(method!=0)// leyendo puro
			{
				col.MinIndex = 0;
				col.MaxIndex = 0;
				col.Total = 0;
			}
			// aju is the same array that splitRangeBounds fills below.
			aju = rex;
			this.cache_st = testc;
			if(col.ValueTotal<col.BatchSize && col.ValueTotal<col.BatchSize)
			{
				col.ValueTotal = col.BatchSize;
			}
			if(col.ValueTotal<col.BatchSize)
				col.ValueTotal=col.BatchSize;
			splitRangeBounds(ran, ranAdj, rex, col);
			// Copies 16 bytes, the four ints of the range aligned to cell edges.
			if(ranC!=null)
				System.Buffer.BlockCopy(ranAdj, 0, ranC, 0, 16);
			if((rex[2]-rex[0]+1)*(rex[3]-rex[1]+1) > (long)col.Generation)
				throw new System.Exception("La petición supera el número máximo de celdas permitidas, disminuya la ventana gráfica.");
			boxCelda[] nc = new boxCelda[(rex[2]-rex[0]+1)*(rex[3]-rex[1]+1)];
			cam = nc;

			HeadBlock hd = new HeadBlock();
			hd.Set(col.PageCount, col.BlockSize);
			// Cells found on disk are placed by boxIndex; the rest stay null.
			hd.readElems(pagedStream, col.PageCount, new HeadBlock.funReadBlock(preOis), nc, col, rex);

			// Missing cells are created with fresh versions and Address 0, which makes
			// writeCellBlocks allocate them; the loop order matches boxIndex.
			int cont=0;
			for(m=rex[0];m<=rex[2];m++)
			{
				for(mm=rex[1];mm<=rex[3];mm++)
				{
					if(cam[cont++]==null)
					{
						cam[cont-1] = new boxCelda();
						cam[cont-1].Start = m;
						cam[cont-1].Size = mm;
						cam[cont-1].Versions.init();
					}
				}

			}
			int lcam = cam.Length;
			for(m=0;m<lcam;m++)
			{
				// retorno starts as the first cell's versions and is replaced whenever
				// minusorbadVersion holds for a later cell, so it ends as the box-wide version
				// that comparison selects.
				if(m==0 || cam[m].Versions.minusorbadVersion(retorno)) // Menor o igual si el estado es correcto
					retorno.copy(cam[m].Versions);

				// ChangeVersions keeps the stored versions for markCellsInRange, LastWrite keeps
				// the highest key written before this batch, and merge state is reset for
				// markDuplicateVersions.
				cam[m].ChangeVersions.copy(cam[m].Versions);
				cam[m].LastWrite = cam[m].Stamp;
				cam[m].MarkerC = 0;
				cam[m].Count = cam[m].Limit = 1;
			}
			
			return retorno;
		}

		// pone el offset de las celdas nuevas en disco
		internal void writeCellBlocks(boxCelda[] cam, TableState col)
		{
			// Gives every new cell (Address 0) a directory position.
			ulong ar;
			HeadBlock hd = new HeadBlock();
			int len = cam.Length;
			for(int i=0;i<len;i++)
			{
				if(cam[i].Address == 0)
				{
					hd.Set(col.PageCount, col.BlockSize);
					cam[i].Serialize(pagedStream);
					
					// Freed entries collected in Offsets are reused last-in first-out before the
					// directory chain is extended.
					if(col.Total>0)
					{
						// cogo del hueco de las borradas
						int siz = this.pagedStream.writeD(col.Offsets[(col.Total=col.Total-1)], 
							((MemoryStream)bReader.BaseStream).GetBuffer(), (int)boxCelda.HeaderSize());
						cam[i].Address = col.Offsets[col.Total];
					}
					else
					{
						// The directory chain is extended with putElem from PageCount, using the
						// stored block size or 65536 the first time; the updated chain head and
						// block size are saved back on the layer.
						hd.BlockSize = (uint)(col.RowCount>0 ? (int)col.RowCount : 65536);
						ar = col.PageCount;
						short err = hd.putElem(pagedStream, 
							((MemoryStream)pagedStream.Reader.BaseStream).GetBuffer(), (int)boxCelda.HeaderSize(), ref ar, ref col.BlockSize, 1, null);
						col.PageCount=(uint)ar;
						cam[i].Address = (uint)hd.DataPos;
						col.RowCount = hd.BlockSize;
					}
				}
			}
			cacheHeader.WriteData(0, pagedStream);
		}

		/// <summary>
		/// Converts a coordinate range to cell indexes by dividing by ValueTotal, clamped to
		/// ±1,000,000,000. cu, when given, gets the range aligned to cell edges.
		/// </summary>
		internal void splitRangeBounds(int[] rec, int[] cu, int[] recn, TableState sc)
		{
			int n = 1000000000;
			for(short i=0;i<2;i++)
			{
				recn[i] = (int) ((rec[i]>-n?rec[i]:-n)/sc.ValueTotal);
				// Negative values step down one index because integer division truncates toward
				// zero. With ValueTotal 100, -30 gives index -1 and edge -100, while 150 gives 1
				// and edge 100.
				if(rec[i]<0)
					recn[i]-=1;
				if(cu!=null)
				   cu[i]=(int)(rec[i]<-n?-n:recn[i]*sc.ValueTotal);
			}
			// Upper bounds use the next edge: 420 gives index 4 and edge 500.
			for(short i=2;i<4;i++)
			{
				recn[i] = (int) ((rec[i]>n?n:rec[i])/sc.ValueTotal);
				if(rec[i]<0)
					recn[i]-=1;
				if(cu!=null)
					cu[i]=(int)(rec[i]>n?n:(recn[i]+1)*sc.ValueTotal);
			}
		}

		/// <summary>
		/// Ajuste de posicion de la celda en la caja
		/// </summary>
		/// <param name="cel"></param>
		/// <param name="col"></param>
		internal void computeCellBounds(boxCelda cel, TableState col)
		{
			// Start and Size are the cell's column and row indexes and Count and Limit its merged
			// span. With ValueTotal 100, Start 2, Size 3, Count 2, Limit 1 the bounds are
			// [200,300,400,400].
			cel.SlotIndexes[0] = (int)(cel.Start*col.ValueTotal);
			cel.SlotIndexes[1] = (int)(cel.Size*col.ValueTotal);
			cel.SlotIndexes[2] = (int)(cel.SlotIndexes[0]+(col.ValueTotal*cel.Count));
			cel.SlotIndexes[3] = (int)(cel.SlotIndexes[1]+(col.ValueTotal*cel.Limit));
		}

		/// <summary>
		/// lee el siguiente elemento de la celda
		/// </summary>
		/// <param name="sp"></param>
		/// <param name="pos"></param>
		/// <param name="nBytes"></param>
		/// <param name="b"></param>
		/// <param name="c"></param>
		/// <param name="d"></param>
		/// <returns></returns>
		short cpOisTest(StreamPag sp, ulong pos, ref uint nBytes, Object b, Object c, Object d)
		{
			// Callback for each stored row in a cell's chain; d carries the query date in ticks.
			TableState pcol = (TableState)c;
			DataTable datt = pcol.SourceTable;
			long ticks = (long)d;

			CacheSlot config = null;
			Rangee pn7 = null;
			
			// Records are a 4-byte length followed by that many bytes; nBytes reports 4+length.
			int dw = sp.readD(pos);
			MemoryStream ms = (MemoryStream)bReader.BaseStream;
			int nBytes2 = sp.readD(pos+4, ms.GetBuffer(), dw, ms);
			nBytes = (uint)(4+dw);
			ms.SetLength(dw);
			ms.Position=0;

			// Decodes into the layer's CurrentRow, which is reused for every record.
			bool swc = DataUtils.DataTableStream.ReadRow(bReader, datt.Columns.Count, pcol.ColumnTypes, pcol.CurrentRow, this.memDat);

			// For a point query the row is also remembered in the recent ring.
			if(this.samegeo && pcol.TypeCode>=0)
				this.setRecent(pcol, (long)pcol.CurrentRow[(int)pcol.TypeCode], pcol.CurrentRow, (int)pcol.Slots[1]);
			
			// Outside mode 2, the row's own rectangle comes from the four Ranks columns; mode 1
			// also collects it under the row's TypeCode value.
			if(this.cacheOp != 2)
			{
				pn7 = new Rangee((int)pcol.CurrentRow[(int)pcol.Ranks[0]], (int)pcol.CurrentRow[(int)pcol.Ranks[1]],(int)pcol.CurrentRow[(int)pcol.Ranks[2]],(int)pcol.CurrentRow[(int)pcol.Ranks[3]]);
				if(this.cacheOp == 1 && pcol.TypeCode>=0 )
				{
					long copt = (long)pcol.CurrentRow[(int)pcol.TypeCode];
					if((config = (CacheSlot)this.rangeByLayer[copt])==null)
					{
						config = new CacheSlot(copt);
						this.rangeByLayer.Add(copt,config);
					}
					int dio = config.Items.Add(pn7);
				}
			}
			else if(pcol.TypeCode>=0)
			{
				// In mode 2 only rows whose TypeCode has a slot locked by a mode-1 pass are
				// accepted, and that slot is marked dirty.
				CacheSlot pm = (CacheSlot)this.rangeByLayer[(long)pcol.CurrentRow[(int)pcol.TypeCode]];
				config = pm;
				if(pm==null || ! config.IsLocked)
					return 0;
				config.IsDirty=true;
			}
			
			// Mode 2 builds no rectangle, so it skips this filter.
			if(pn7!=null)
			{
				if(!this.cacheRectangle.Intersec(pn7))
					return 0;
			}

			// Same validity-date filter as getRecent.
			if(pcol.Scale!=0 && ticks>0)
			{
				DateTime diy = (DateTime)pcol.CurrentRow[(int)pcol.Slots[0]];
				if( diy.Ticks >= ticks|| ( pcol.CurrentRow[(int)pcol.Slots[1]] !=DBNull.Value  && ((DateTime)pcol.CurrentRow[(int)pcol.Slots[1]]).Ticks < ticks ) ) 
					return 0;
			}

			// The dedup key is the KeyIndex column, or the TypeCode column when the layer has no
			// key.
			long oisgd;
			if(pcol.KeyIndex>=0)
				oisgd = (long)pcol.CurrentRow[(int)pcol.KeyIndex];
			else
				oisgd = (long)pcol.CurrentRow[(int)pcol.TypeCode];
			if(this.patad[oisgd]!=null)
				return 0;
			this.patad.Add(oisgd,oisgd);

			// A slot is locked only once one of its rows has passed every filter.
			if(this.cacheOp == 1 && config!=null)
			  config.IsLocked = true;

			// The row table is cleared after the callback so rows do not pile up in it.
			if(this.funRead!=null)
			{
				funRead(parameters, pcol.CurrentRow);
				pcol.CurrentRow.Table.Clear();
			}
			else
				datt.Rows.Add(pcol.CurrentRow.ItemArray);
				
			return 0;
		}

		/// <summary>
		/// Caracterización espacial.
		/// </summary>
		/// <param name="ran"></param>
		/// <param name="layers"></param>
		/// <param name="date"></param>
		/// <param name="dcb"></param>
		/// <param name="param"></param>
		/// <param name="opNoGraphic"></param>
		/// <param name="dd"></param>
		/// <returns></returns>
		public DataSet getDatCells(int[] ran, long[] layers, System.DateTime date, DataCallBack dcb, object param, short opNoGraphic, DataDispatcher dd)
		{
			int[] rec = null;
			DataSet retu = new DataSet();
			boxCelda pam;
			boxCelda[] pam2 = null;
			CacheSlot config;
			HeadBlock hd;
			TableState mis;

			// cpOisTest reads these fields, so they must be set before any cell is read.
			this.funRead = dcb;
			this.parameters=param;

			this.samegeo = ran[0]==ran[2] && ran[1]==ran[3];
			
			// Mode 1 on a point starts a fresh set of slots; mode 2 clears IsDirty so this pass
			// shows which locked slots it reached.
			if(opNoGraphic == 1)
			{
				if(this.samegeo)
				{
					this.rangeByLayer.Clear();
				}
			}
			else if(opNoGraphic ==2)
			{
				if(this.rangeByLayer.Count>0)
				{
					System.Collections.IEnumerator myEnumerator = rangeByLayer.Values.GetEnumerator();
					while ( myEnumerator.MoveNext() )
					{
						config = (CacheSlot)myEnumerator.Current;
						config.IsDirty=false;
					}
				}
			}
			this.samegeo = ran[0]==ran[2] && ran[1]==ran[3];
			this.cacheOp = opNoGraphic;
			this.cacheRectangle = new Rangee(ran[0],ran[1],ran[2],ran[3]);
			// Token advances at least once per call plus once per layer, and the header is written
			// at the end so the counter persists; cells read are stamped with it.
			this.cache_tr = (cacheHeader.Token+=1);
			hd = new HeadBlock();
			for(short kl =0;kl<layers.Length;kl++)
			{
				// The structure comes from the dispatcher when the layer has none yet.
				rowCounter = 0;
				mis = findOrCreateLayer(layers[kl],null);
				if(mis.Table==null)
				  mis.Table = dd.GetTableStructure(mis.Id);

				if(mis!=null && mis.Table!=null)
				{
					// SourceTable is rebuilt per layer with loading notifications suspended, so
					// earlier results are not touched.
					mis.SourceTable = mis.Table.Clone();
					mis.SourceTable.BeginLoadData();
					this.patad.Clear();
					this.cache_tr = cacheHeader.Token++;
					// testc 1 makes preOis stamp each read cell with cache_tr, and method 0 keeps
					// the eviction lists as they are.
					this.computeBoxVersion(ran, mis, ref pam2, 1, null, ref rec, 0);
					
					for(short i=0;i<pam2.Length;i++)
					{
						pam = pam2[i];
						// Only cells with a disk entry and versions are read; readElems walks the
						// row chain from Reference, calling cpOisTest per record.
						if(pam.Address!=0)
						{
							if(pam.Versions.withVersion())
							{
								hd.Set(pam.Reference, pam.Revision);
								short rs = hd.readElems(pagedStream, pam.Reference, new HeadBlock.funReadBlock(cpOisTest), pam, mis, date.Ticks);
							}
						}
					}

					// With a callback no tables are returned; rows went to funRead.
					if(this.funRead == null)
						retu.Tables.Add(mis.SourceTable);
				}
				else if(this.funRead == null)
					retu.Tables.Add(dd.GetTableStructure(layers[kl]));
				// After a mode-2 point query, locked slots the pass never reached are stored in
				// the recent ring as absent.
				if(opNoGraphic == 2 && this.samegeo && mis.TypeCode>=0)
				{
					System.Collections.IEnumerator myEnumerator = rangeByLayer.Values.GetEnumerator();
					while ( myEnumerator.MoveNext() )
					{
						config = (CacheSlot)myEnumerator.Current;
						if(!config.IsDirty && config.IsLocked)
						{
							setRecent(mis,config.Key,(DataRow)null,0);
						}
					}
				}
			}
			cacheHeader.WriteData(0, pagedStream);
			
			return retu;
		}

		internal TableState findOrCreateLayer(long cod, DataTable dt)
		{
			// Linear search over the active entries; an unknown id always creates an entry, even
			// on read paths.
			for(short i=0;i<cacheHeader.Flag;i++)
			{
				if(cacheHeader.Pages[i].Id == cod)
				{
					return cacheHeader.Pages[i];
				}
			}
			return createLayerEntry(cod, dt);
		}

		#endregion GetCelBox

		internal void applyRowToCells(boxCelda[] cells, DataRow row, TableState col, long key)
		{
			// The row's version comes from the column at index ColumnCount, or 0 when that index
			// is negative.
			int version = col.ColumnCount >= 0 ? Convert.ToInt32(row[(int)col.ColumnCount]) : 0;
			int[] rec = new int[4];
			for(int i=0;i<cells.Length;i++)
				cells[i].MarkerA = cells[i].MarkerB = 0;
			// Markers from the previous row are cleared first. In mode 2 the target cells come
			// from the ranges recorded for the row's TypeCode value; with none recorded, the row
			// marks no cells and is not written.
			if(cacheOp == 2)
			{
				object slot = rangeByLayer[(long)row[(int)col.TypeCode]];
				if(slot == null)
					return;
				foreach(Rangee rg in ((CacheSlot)slot).Items)
				{
					rec[0] = rg.MinX;
					rec[1] = rg.MinY;
					rec[2] = rg.MaxX;
					rec[3] = rg.MaxY;
					markCellsInRange(rec, col, cells, version, key);
				}
			}
			else
			{
				// Otherwise the target is the row's own rectangle from its four Ranks columns.
				for(short i=0;i<4;i++)
					rec[i] = Convert.ToInt32(row[(int)col.Ranks[i]]);
				markCellsInRange(rec, col, cells, version, key);
			}
		}

		internal void markCellsInRange(int[] ran, TableState col, boxCelda[] cells, int version, long key)
		{
			boxCelda cel;
			int[] rex = new int[4];
			splitRangeBounds(ran, null, rex, col);
			for(int i=0;i<cells.Length;i++)
			{
				cel = cells[i];
				// MarkerA selects cells in the range whose stored versions pass minequal for this
				// row's version.
				if(cel.ChangeVersions.minequal(version) && rex[0] <= cel.Start && rex[2] >= cel.Start && rex[1] <= cel.Size && rex[3] >= cel.Size)
				{
					cel.MarkerA = 1;
					// MarkerB flags cells that already took a key at least as high before this
					// batch, so updateCellsFromBlocks removes the older copy of the row first.
					if(key > 0 && cel.LastWrite >= key)
						cel.MarkerB = 1;
				}
			}
		}

		/// <summary>
		/// Counter heads a list of free blocks linked through next.
		/// </summary>
		ulong reuseFreeBlock(StreamPag sp, ref uint size)
		{
			HeadBlock hd = new HeadBlock();
			uint pos = cacheHeader.Counter;
			hd.ReadHeader(sp, pos);
			// A head block smaller than the request is left in place and new space is reserved
			// instead.
			if(hd.BlockSize < size)
				return sp.reserve(size, 1);
			// The head is unlinked and the header saved before the block is handed out, and size
			// is set to the block's real size.
			cacheHeader.Counter = (uint)hd.next;
			cacheHeader.WriteData(0, sp);
			hd.next = 0;
			hd.sizeWriten = 0;
			hd.write(sp, pos);
			size = hd.BlockSize;
			return pos;
		}

		/// <summary>
		/// Allocator passed to putElem for row blocks.
		/// </summary>
		ulong reserveBlock(StreamPag sp, ref uint size)
		{
			if(cacheHeader.Counter > 0)
				return reuseFreeBlock(sp, ref size);
			// While the file end is past cacheSize and candidates remain in the current layer's
			// list, cells are evicted oldest stamp first: marked Kind 1 so preOis later offers
			// them for reuse.
			while(sp.EndOffset > (ulong)cacheSize && currentLayer.MaxIndex <= currentLayer.MinIndex-1)
			{
				boxCelda cel = new boxCelda();
				cel.Address = currentLayer.Sizes[currentLayer.MaxIndex];
				cel.LoadFrom(sp, cel.Address);
				if(cel.Reference > 0 && cel.Checksum < size)
					return sp.reserve(size, 1);
				// A cell whose first block is smaller than the request stops the eviction and new
				// space is reserved.
				cel.Kind = 1;
				cel.WriteTo(sp);
				currentLayer.MaxIndex++;
				// Counter is 0 here, so the evicted cell's row chain becomes the whole free list
				// and its first block is reused at once.
				if(cel.Reference > 0)
				{
					cacheHeader.Counter = cel.Reference;
					cel.Reference = 0;
					cel.WriteTo(sp);
					cacheHeader.WriteData(0, sp);
					return reuseFreeBlock(sp, ref size);
				}
			}
			return sp.reserve(size, 1);
		}

		/// <summary>
		/// Prepends a whole chain to the free list: the walk finds its last block, links it to the
		/// old head, and the chain's first block becomes Counter; callers pass pos &gt; 0.
		/// </summary>
		void freeBlockChain(uint pos)
		{
			HeadBlock hd = new HeadBlock();
			uint last = 0;
			uint first = pos;
			while(pos > 0)
			{
				last = pos;
				hd.ReadHeader(pagedStream, pos);
				pos = (uint)hd.next;
			}
			hd.ReadHeader(pagedStream, last);
			hd.next = cacheHeader.Counter;
			hd.write(pagedStream, last);
			cacheHeader.Counter = first;
		}

		/// <summary>
		/// Directory callback that frees each cell's row chain; nBytes reports the cell record
		/// size.
		/// </summary>
		short freeCellBlocks(StreamPag sp, ulong pos, ref uint nBytes, Object b, Object c, Object d)
		{
			lock(sp)
			{
				sp.readD(pos, ((MemoryStream)sp.Reader.BaseStream).GetBuffer(), (int)boxCelda.HeaderSize(), sp.Buffer);
				nBytes = boxCelda.HeaderSize();
				boxCelda cel = new boxCelda();
				cel.ReadFrom(sp.Reader);
				if(cel.Reference > 0)
					freeBlockChain(cel.Reference);
			}
			return 0;
		}

		void ConfigLayerComparer(TableState col, Hashtable hashUser)
		{
			object ps = hashUser[col.Id];
			long val = 0;
			if(ps!=null)
				val = (long)ps;
			// A layer missing from hashUser counts as 0.
			if(val != col.Timestamp)
				deleteLayer(col);
		}

		void deleteLayer(TableState col)
		{
			HeadBlock hd = new HeadBlock();
			// The recent ring is cleared whole, since its keys use layer indexes.
			resetRecent();
			if(col.PageCount > 0)
			{
				// Each cell's row chain is freed, then the directory chain itself.
				hd.Set(col.PageCount, col.BlockSize);
				hd.readElems(pagedStream, col.PageCount, new HeadBlock.funReadBlock(freeCellBlocks), col, null, null);
				freeBlockChain(col.PageCount);
			}
			// The search stops before the last active entry; if col is last it stays in Pages, but
			// the decrement of Flag puts it outside every lookup.
			for(short i=0;i<cacheHeader.Flag-1;i++)
			{
				if(cacheHeader.Pages[i] == col)
				{
					cacheHeader.Pages.RemoveAt(i);
					break;
				}
			}
			cacheHeader.Flag--;
			cacheHeader.WriteData(0, pagedStream);
		}

		public void deleteAllLayerLocal()
		{
			// Removes the first layer until none are active.
			while(cacheHeader.Flag > 0)
				deleteLayer(cacheHeader.Pages[0]);
			resetRecent();
		}

		public void initPersonalCache()
		{
			// The file is closed with a Level of 0, so the next constructor rebuilds it.
			resetRecent();
			invalidate();
		}

		public void deleteSingeLayerLocal(long idLayer)
		{
			for(short i=0;i<cacheHeader.Flag;i++)
			{
				if(cacheHeader.Pages[i].Id == idLayer)
					deleteLayer(cacheHeader.Pages[i]);
			}
		}

		void resetCell(boxCelda cel)
		{
			// Frees the row chain, clears versions, stamps and block fields, and writes the cell
			// and header back.
			if(cel.Reference != 0)
				freeBlockChain(cel.Reference);
			cel.Versions.init();
			cel.LastWrite = 0;
			cel.Stamp = 0;
			cel.Reference = 0;
			cel.Checksum = 0;
			cel.Revision = 0;
			cel.WriteTo(pagedStream);
			cacheHeader.WriteData(0, pagedStream);
		}

		bool sameStructure(DataTable a, DataTable b)
		{
			if(a == null)
				return false;
			// Column names compare case-insensitively; types and order must match exactly. A null
			// a fails; b is not checked for null.
			if(a.Columns.Count != b.Columns.Count)
				return false;
			for(short i=0;i<a.Columns.Count;i++)
			{
				if(a.Columns[i].ColumnName.ToUpper() != b.Columns[i].ColumnName.ToUpper())
					return false;
				if(a.Columns[i].DataType != b.Columns[i].DataType)
					return false;
			}
			return true;
		}

		internal void writeRowToBlocks(DataRow row, TableState col, boxCelda[] cells, arrayVersion version, long key)
		{
			HeadBlock hd = new HeadBlock();
			boxCelda cel;
			ulong pos;
			int[] len = new int[1];
			MemoryStream ms;
			lock(pagedStream.Disk)
			{
				// The shared buffer is cut to 4 bytes, the row written after them, and its length
				// then copied into the first 4 bytes, the format cpOisTest and deleteRowByKey
				// read.
				ms = (MemoryStream)bWriter.BaseStream;
				ms.Seek(4, SeekOrigin.Begin);
				ms.SetLength(4);
				if(col.NullFlags == null)
					col.BindColumns(templateTable);
				DataUtils.DataTableStream.WriteRow(bWriter, col.Table, col.Table.Columns.Count, col.NullFlags, col.ColumnTypes, row, memDat, DataRowVersion.Current);
				len[0] = Convert.ToInt32(ms.Length)-4;
				System.Buffer.BlockCopy(len, 0, ms.GetBuffer(), 0, 4);
				// reserveBlock evicts only from this layer's list.
				currentLayer = col;
				for(int i=0;i<cells.Length;i++)
				{
					if((cel = cells[i]).MarkerA == 1)
					{
						cel.Versions.copy(version);
						hd.Set(cel.Reference, cel.Revision);
						// The record is appended to each marked cell's chain; Checksum keeps the
						// block size for later appends and for reserveBlock's size check, and
						// Stamp keeps the highest key written.
						hd.BlockSize = (uint)(cel.Checksum > 0 ? (int)cel.Checksum : 65536);
						pos = cel.Reference;
						short err = hd.putElem(pagedStream, ms.GetBuffer(), (int)ms.Length, ref pos, ref cel.Revision, 1, new HeadBlock.funReserve(reserveBlock));
						cel.Reference = (uint)pos;
						if(cel.Stamp < key)
							cel.Stamp = key;
						cel.Checksum = hd.BlockSize;
						cel.WriteTo(pagedStream);
					}
				}
			}
		}

		short deleteRowByKey(StreamPag sp, ulong pos, ref uint nBytes, Object b, Object c, Object d)
		{
			HeadBlock hd = (HeadBlock)b;
			TableState col = (TableState)c;
			long key = (long)d;
			// Record read in the same length-prefixed format; a layer without KeyIndex deletes
			// nothing.
			int dw = sp.readD(pos);
			MemoryStream ms = (MemoryStream)bReader.BaseStream;
			sp.readD(pos+4, ms.GetBuffer(), dw, ms);
			nBytes = (uint)(4+dw);
			ms.SetLength(dw);
			ms.Position = 0;
			DataUtils.DataTableStream.ReadRow(bReader, col.Table.Columns.Count, col.ColumnTypes, col.CurrentRow, memDat);
			if(col.KeyIndex >= 0)
			{
				if((long)col.CurrentRow[(int)col.KeyIndex] == key)
					hd.delete(sp, pos, (int)nBytes);
			}
			return 0;
		}

		internal void updateCellsFromBlocks(TableState col, boxCelda[] cells, long key, bool all)
		{
			HeadBlock hd = new HeadBlock();
			boxCelda cel;
			lock(pagedStream.Disk)
			{
				for(int i=0;i<cells.Length;i++)
				{
					cel = cells[i];
					// all=true clears the key from every cell in the box; otherwise only cells
					// flagged by markCellsInRange.
					if(cel.MarkerB != 1 && !all)
						continue;
					hd.Set(cel.Reference, cel.Revision);
					hd.readElems(pagedStream, cel.Reference, new HeadBlock.funReadBlock(deleteRowByKey), hd, col, key);
				}
			}
		}

		/// <summary>
		/// Sets and writes the same versions on every cell; null is ignored.
		/// </summary>
		internal void copyVersions(boxCelda[] cells, arrayVersion version)
		{
			if(cells != null)
			{
				for(int i=0;i<cells.Length;i++)
				{
					cells[i].Versions.copy(version);
					cells[i].WriteTo(pagedStream);
				}
			}
		}

		internal bool processChangedTables(ArrayList tables)
		{
			TableState col;
			bool changed = false;
			if(tables != null)
			{
				for(short i=0;i<tables.Count;i++)
				{
					DataTable dt = (DataTable)tables[i];
					for(int r=0;r<dt.Rows.Count;r++)
					{
						// Rows whose status column matches one of four fixed values drop their
						// layer; the first column holds the layer id.
						string s = dt.Rows[r][Internal.StringTable.GetString(2170)].ToString();
						if(s == Internal.StringTable.GetString(2195) || s == Internal.StringTable.GetString(2198) || s == Internal.StringTable.GetString(2201) || s == Internal.StringTable.GetString(2204))
						{
							col = findOrCreateLayer(Convert.ToInt64(dt.Rows[r][0]), null);
							if(col != null)
								deleteLayer(col);
							else
								deleteAllLayerLocal();
							changed = true;
						}
					}
				}
			}
			return changed;
		}

		public bool putDatCells(int[] ran, ArrayList ds, ArrayList dsb, arrayVersion version, DataDispatcher dd)
		{
			boxCelda[] cells = null;
			TableState col;
			DataTable dt;
			long idLayer, key;
			int[] aju = null;
			int pending = 1;
			// Level -2 is written before the transaction begins, so a write that never finishes
			// leaves a header the constructor rejects.
			cacheHeader.Level = -2;
			cacheHeader.WriteData(0, pagedStream);
			pagedStream.beginTransaction();
			try
			{
				// pending is cleared before returning false, so finally commits the layer
				// deletions already made.
				if(processChangedTables(dsb))
				{
					pending = 0;
					return false;
				}
				for(short v=0;v<ds.Count;v++)
				{
					dt = (DataTable)ds[v];
					// Each table's name is its layer id.
					idLayer = Convert.ToInt64(dt.TableName);
					col = findOrCreateLayer(idLayer, null);
					if(dt.Columns.Count > 1 || dt.Rows.Count > 0)
					{
						UtilidadesBD.ResetColumnValues(dt);
						col = findOrCreateLayer(idLayer, dt);
						// A new layer takes this table's structure; a layer with a different
						// stored structure is deleted and the call ends, committing the deletion.
						if(col.ColumnTotal == 0)
							prepareLayerTable(col, dt);
						else if(!sameStructure(col.Table, dt))
						{
							deleteLayer(col);
							pending = 0;
							return false;
						}
					}
					if(col.Table == null)
					{
						col.Table = dd.GetTableStructure(col.Id);
						UtilidadesBD.ResetColumnValues(col.Table);
					}
					// Write pass: rebuilds eviction candidates and free slots, then gives new
					// cells disk entries before rows are placed.
					computeBoxVersion(ran, col, ref cells, 0, null, ref aju, 1);
					writeCellBlocks(cells, col);
					for(int y=0;y<dt.Rows.Count;y++)
					{
						// This column is cleared before the row is serialized.
						dt.Rows[y][Internal.StringTable.GetString(2207)] = DBNull.Value;
						// Without a key column key is -1, so no earlier copy is removed.
						key = col.KeyIndex >= 0 ? Convert.ToInt64(dt.Rows[y][(int)col.KeyIndex]) : -1;
						applyRowToCells(cells, dt.Rows[y], col, key);
						if(key > 0)
							updateCellsFromBlocks(col, cells, key, false);
						writeRowToBlocks(dt.Rows[y], col, cells, version, key);
					}
					// LastWrite takes the stamps of this table so later key checks see its rows.
					foreach(boxCelda cel in cells)
						cel.LastWrite = cel.Stamp;
					copyVersions(cells, version);
				}
				// Deletion tables carry the layer id in column 0 and the row key in column 1; the
				// key is removed from every cell in the box.
				if(dsb != null)
				{
					for(short i=0;i<dsb.Count;i++)
					{
						DataTable del = (DataTable)dsb[i];
						for(int r=0;r<del.Rows.Count;r++)
						{
							cells = null;
							col = findOrCreateLayer(Convert.ToInt64(del.Rows[r][0]), null);
							key = Convert.ToInt64(del.Rows[r][1]);
							computeBoxVersion(ran, col, ref cells, 0, null, ref aju, 0);
							if(col.KeyIndex >= 0)
								updateCellsFromBlocks(col, cells, key, true);
							if(cells != null)
								copyVersions(cells, version);
						}
					}
				}
				pending = 0;
			}
			finally
			{
				// Any exception leaves pending at 1, so the transaction is rolled back and the
				// header reread.
				if(pending != 0)
				{
					pagedStream.rollback();
					cacheHeader.ReadData(0, pagedStream, templateTable, -1);
				}
				else
				{
					pagedStream.commit();
				}
				// Set only in memory; the next header write saves it.
				cacheHeader.Level = -1;
			}
			return true;
		}

		internal bool putDatCellsWithTables(int[] ran, DataSet ds, ArrayList deleted, arrayVersion version, ArrayList tables, short op, DataDispatcher dd)
		{
			ArrayList altas = new ArrayList();
			ArrayList bajas = new ArrayList();
			cacheOp = op;
			// Tables with one fixed name become deletions and all others additions; cacheOp is set
			// first because applyRowToCells reads it.
			foreach(DataTable dt in tables)
			{
				if(dt.TableName == Internal.StringTable.GetString(2242))
					bajas.Add(dt);
				else
					altas.Add(dt);
			}
			if(ds != null)
			{
				foreach(DataTable dt in ds.Tables)
					altas.Add(dt);
			}
			if(deleted != null)
			{
				foreach(object o in deleted)
					bajas.Add((DataTable)o);
			}
			return putDatCells(ran, altas, bajas, version, dd);
		}
	}
}
