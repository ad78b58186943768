/*
 * Builds a cache file from the layers of a database group or from an existing cache, and when type
 * is 1 builds a modification file limited to a version range. Every constructor runs buildCache,
 * which opens the paged output streams, writes the parameter block, then calls extract (database)
 * or extractFromCache; both load the layer catalog into dsEx, create one ElemDat per layer in eArr
 * and push each row through processRows and procReg. For a full cache countRows first sizes the
 * hash table, and afterwards writeIndex writes the cell tree, the hash table and finally the
 * header whose offsets were gathered in headCache. The serialized DataSet is appended, the streams
 * are closed and the temporary file is moved to its final name, which for type 1 carries the
 * version range and is also compressed.
 */
namespace Bratetia.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.Common;
	using Oracle.DataAccess.Client;
	using System.Data.OleDb;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using Bratetia.Geometry;
	using Bratetia.Data.DataUtils;
	

	/// <summary>
	/// Summary description for CacheCreate.
	/// </summary>
	public class CacheCreate : ProcRegCache
	{
		/// <summary>
		/// Static, so subscribers receive progress text from every instance; raised only through
		/// reportProgress.
		/// </summary>
		public static event ExtractProgress OnExtractProgress;
		/// <summary>
		/// Only tested for null in processRows, where it decides whether the periodic progress
		/// message is reported; the list box is not written to here.
		/// </summary>
		private ListBox txlog;
		/// <summary>
		/// Upper bound of the version range, used only when type is 1; a value below 1 makes the
		/// queries use maxVersionInExt instead.
		/// </summary>
		private int maxVersion;
		/// <summary>
		/// Lower bound of the version range for type 1; it appears in the queries, in the output
		/// file name and in headCache.lastChange.
		/// </summary>
		private int minVersion;
		/// <summary>
		/// 0 builds a full cache; 1 selects procRegMod in procReg, skips countRows, the cell
		/// write-down and writeIndex, and gives the output a version-range name.
		/// </summary>
		private int type = 0; // type =0 cache
		/// <summary>
		/// Running record number passed to ElemDat.compose; reset to 0 before each layer, so
		/// numbering restarts per layer.
		/// </summary>
		private uint iReg;
		/// <summary>
		/// Stream the cells are written to while rows are extracted: a separate temporary file when
		/// finalPass is 1, otherwise the same object as osC.
		/// </summary>
		private StreamPag os;
		/// <summary>
		/// Stream of the cache file itself; header, parameters, cell index, hash table and
		/// serialized DataSet all go here.
		/// </summary>
		private StreamPag osC;
		/// <summary>
		/// Used by wtCell to read a cell's blocks back from os when they are copied into osC.
		/// </summary>
		private HeadBlock headBlock = new HeadBlock();
		/// <summary>
		/// Used by copyBlock to append copied blocks to osC.
		/// </summary>
		private HeadBlock headBlockWrite = new HeadBlock();
		/// <summary>
		/// Block header handed to every record write; once all layers are done, its next and
		/// sizeWriten become posElem and sizElem of the cache header.
		/// </summary>
		public  HeadBlock hbnoGraf = new HeadBlock();
		/// <summary>
		/// Copied from ParamCuad in buildCache and used to reset hbnoGraf before records are
		/// written.
		/// </summary>
		public uint sizeRanDat;
        /// <summary>
        /// When 1, countRows divides the hash table capacity by 5.
        /// </summary>
        public short modoHash;
		private FormatRan formatRanDesc = new FormatRan();
		/// <summary>
		/// Filled during extraction and written last, once all the offsets it stores are known.
		/// </summary>
		private HeadCache headCache;

        /// <summary>
        /// Created by countRows or extractFromCache; for type 1 it stays null, so processRows
        /// passes 0 as maxHat.
        /// </summary>
        public ManHash hashTable = null;
		/// <summary>
		/// One instance reused for every cell record written by wtCell.
		/// </summary>
		private CuadDisk cuadWR = new CuadDisk();

		/// <summary>
		/// Holds the catalog tables first (ntabCabec of them) and then one schema table per layer,
		/// so layer j sits at index j + ntabCabec.
		/// </summary>
		DataSet dsEx= new DataSet(Internal.StringTable.di(6853));
		/// <summary>
		/// One ElemDat per layer row, indexed by element number; buildElements sizes it with one
		/// spare slot.
		/// </summary>
		private ElemDat[] eArr;
		private Cuad cuad;
		/// <summary>
		/// Count of blocks moved by copyBlock.
		/// </summary>
		private uint nReadAll;
		/// <summary>
		/// Filter values consumed in order by buildGroupFilter against the fields of each group.
		/// </summary>
		private string[] projFilter;
		/// <summary>
		/// Set to 6 by loadDataStructCom and raised to 7 in extract, matching the seven catalog
		/// tables that method adds ahead of the per-layer schema tables.
		/// </summary>
		private short ntabCabec = 0;
		/// <summary>
		/// Maximum version read by readMaxVersion; stands in for maxVersion whenever maxVersion is
		/// below 1.
		/// </summary>
		private int maxVersionInExt;
		/// <summary>
		/// Upper-case name of the modification table read in extract for type 1; each layer's table
		/// name is compared with it. Being static, it is shared by all instances.
		/// </summary>
		private static string modTableName = string.Empty;

		/// <summary>
		/// Payload for InsertRows: a processed row count and a message.
		/// </summary>
		public class ArgsEvent 
		{
			public  ArgsEvent( uint nrows ,string msg)
			{
				 numRowsProcc = nrows;
				 message = msg;
			}
			public string message;
			public uint numRowsProcc;
		}
		/// <summary>
		/// Handler signature for InsertRows, with the sender and an ArgsEvent.
		/// </summary>
		public delegate void EventHandler(Object sender,ArgsEvent arg);
		public static event EventHandler InsertRows;
	
        /// <summary>
        /// Builds a full cache (type 0) with no id code, no object ids and hash mode 0; all work
        /// happens inside the constructor, so creating the object writes the file.
        /// </summary>
        public CacheCreate(ListBox txlog1,ParamCuad pc1, string cTmp, string cOut, object con, 
			   short work, IOdisk io, short finalPass,byte modeCluster,int keySel,string[] strSel,
				string Selcomu,string wher1,string sc1,string sc2)
		{
			type = 0;
			txlog=txlog1;

			this.buildCache(pc1,cTmp,cOut,con,work,io,finalPass,modeCluster,keySel,strSel, 0,
				  Selcomu,wher1,sc1,sc2,-1,null);
		}

        /// <summary>
        /// Type and version range variant; when typ is 1 finalPass is forced to 0, so os aliases
        /// osC and no temporary cell file is used.
        /// </summary>
        public CacheCreate(int typ, int minv, int maxv, ListBox txlog1, ParamCuad pc1, string cTmp, string cOut, object con,
             short work, IOdisk io, short finalPass, byte modeCluster, int keySel, string[] strSel,
              string Selcomu, string wher1, string sc1, string sc2)
		{
		   type =typ;            
			maxVersion = maxv;
			minVersion =minv;
			txlog=txlog1;

			this.buildCache(pc1,cTmp,cOut,con,work,io,(typ==1) ? (short)0:finalPass,modeCluster,keySel,strSel,0,Selcomu,wher1,sc1,sc2,-1,null);
		}


        /// <summary>
        /// Same as the previous constructor, but idCode and oids are passed through to the
        /// per-layer filters.
        /// </summary>
        public CacheCreate(int typ, int minv, int maxv, ListBox txlog1, ParamCuad pc1, string cTmp, string cOut, object con,
             short work, IOdisk io, short finalPass, byte modeCluster, int keySel, string[] strSel,
              string Selcomu, string wher1, string sc1, string sc2, long idCode,long[] oids)
		{
		   type =typ;      
		   maxVersion = maxv;
		   minVersion =minv;
		   txlog=txlog1;

		   this.buildCache(pc1,cTmp,cOut,con,work,io,(typ==1) ? (short)0:finalPass,modeCluster,keySel,strSel,0,Selcomu,wher1,sc1,sc2,idCode,oids);
		}


		/// <summary>
		/// Takes a hash mode but no log or filter strings; txlog stays null, so processRows never
		/// sends its periodic progress message.
		/// </summary>
		public CacheCreate(ParamCuad pc1,string cTmp,string cOut,object con,short work,IOdisk io,
			           short finalPass,byte modeCluster,int keySel,string[] strSel,short modHash)
		{
			type = 0;
			this.buildCache(pc1,cTmp,cOut,con,work,io,finalPass,modeCluster,keySel,strSel,modHash,
				    null,null,null,null,-1,null);
		}

        /// <summary>
        /// Opens one ManCache over dirs and a second over dirs plus their direct subdirectories,
        /// applies the second's changes through manC.updateChanges, then closes both.
        /// </summary>
        public void updateChanges(string[] dirs, string dirUpd)
		{
			ManCache manC=new ManCache(dirs,0);
			ArrayList dirs1 = new ArrayList();
			foreach(string dirAux in dirs)
			{
				dirs1.Add(dirAux);
				// Only one level of subdirectories is added; deeper folders are not searched.
				string[] dirsr = Directory.GetDirectories(dirAux);
				foreach(string dirsAux in dirsr)
					dirs1.Add(dirsAux);
			}
			string[] diru = new string[dirs1.Count];
			for(int j=0; j<dirs1.Count; j++)
				diru[j] = dirs1[j].ToString();
			ManCache manA=new ManCache(diru,Internal.StringTable.di(2929));
			manC.updateChanges(manA);
			manC.close();
			manA.close();
		}
		   
		/// <summary>
		/// Order matters: streams and parameter block first, extraction next, then the cell
		/// write-down, index and header, and only after closing the streams the rename, because the
		/// file must be closed before File.Move.
		/// </summary>
		private void buildCache(ParamCuad pR,string cTmp,string cOut,object con,
			short work,IOdisk io,short finalPass,byte modeCluster,int keySel,string[] strSel,short modHash,
			string Selcomu,string wher1,string sc1,string sc2,long idCode,long[] oids)
		{
			uint      sizeRanBlock;

			sizeRanBlock = pR.sizeRanBlock;
			sizeRanDat   = pR.sizeRanDat;

			// Temporary name the cache is written under; it is moved to the final name at the end.
			string   cachefN = cOut + Internal.StringTable.di(2936);

			headCache = new HeadCache();

			modoHash = modHash;
			
			try
			{
				projFilter = strSel;
				// Creation and modification dates start out identical.
				headCache.creationDate = headCache.modifDate = new DateTime(DateTime.Now.Ticks);
			
				osC = new StreamPag(cachefN,0,-1,io);
			
				// With finalPass 1 the cells go to a separate temporary stream whose first
				// sizeRanBlock bytes are reserved; wtCell later copies their blocks into osC.
				if(finalPass == 1)
				{
					os  = new StreamPag(cTmp,0,-1,io);
					ulong iniC = os.reserve(sizeRanBlock,1);
				}
				else
					os = osC;

				cuad = new Cuad(pR,headBlock,os,osC);
                
				// Header space is reserved before anything else; the header is written last at
				// position 0 once its offsets are filled in.
				ulong iCF = osC.reserve((uint)HeadCache.HeaderSize(),1);

				// Parameter block is reserved and written immediately, and its position kept in
				// the header.
				headCache.posParam  = osC.reserve((uint)cuad.paramC.ParamSize(),1);
				int rew1   = cuad.paramC.write(osC,headCache.posParam);
				
				// work of -1 means con is a ManCache to read from; any other value means con is a
				// database connection and work selects the group.
				if(work == -1)
				{
					short arg2 = this.extractFromCache(cuad,(ManCache)con,work,null,null);
				}
				else
				{
					short arg3 = this.extract(cuad,con,work,Selcomu,wher1, sc1, sc2, idCode, oids);
				}

				// Pending cells are flushed only when the temporary stream is in use and this is a
				// full cache.
				if(finalPass == 1 && type != 1)
					cuad.writedownCel();

				// Type 1 has no hash table or cell index, so only the header is written.
				if(type != 1)
				{
					int rew3    = writeIndex(headCache,hashTable,finalPass);
				}
				else
				{
					int rh = headCache.write(osC,0);
				}
                
				int rgc     = this.closeStreams(finalPass);

				string newFileCache = null;

				// For type 1 the name is cOut, minVersion, a separator, maxVersion and a suffix;
				// with versions 3 and 7 it holds "3", the separator, then "7".
				if(type == 1)
				{
					newFileCache = cOut + this.minVersion + Internal.StringTable.di(1648) +  this.maxVersion + Internal.StringTable.di(2945);
				}
				else
				{
					newFileCache = cOut;
				}

				// An existing target is removed first because File.Move throws when the
				// destination already exists.
				if(File.Exists(newFileCache))
					File.Delete(newFileCache);


				if(File.Exists(cachefN)) 
				{
					File.Move(cachefN,newFileCache);

					if(type == 1)
					{
						// The type 1 file is also compressed to a second name built from the same
						// version range.
						Utilidad.compressFile(newFileCache, cOut + this.minVersion + Internal.StringTable.di(1648) +  this.maxVersion + Internal.StringTable.di(2954));
					}
				}					

				System.GC.Collect(); 
			}
			catch(Exception eRR)
			{
				// On any failure the underlying streams of both files are closed before the
				// exception is passed on.
				if(osC!=null && osC.MainStream!=null) 
					osC.MainStream.Close();

				if(os!=null && os.MainStream!=null) 
					os.MainStream.Close();

				throw eRR;
			}

		}


		/// <summary>
		/// Runs a stored query and puts the first column of the first row into
		/// headCache.lastChange; with no rows, lastChange keeps its value.
		/// </summary>
		private void readLastChange(IDbCommand cmd)
		{
			IDataReader oraDR;

			try
			{
				cmd.CommandText = Internal.StringTable.di(2963);
				cmd.CommandTimeout = 3600000;
				oraDR = cmd.ExecuteReader();
			}
			catch(Exception er)
			{
				throw er;
			}
			if(oraDR.Read())
				headCache.lastChange = Convert.ToInt32(oraDR.GetValue(0));
			oraDR.Close();
		}


        /// <summary>
        /// Picks the provider by comparing the connection's runtime type name with two stored
        /// names: the first gives a SqlCommand, the second an OleDbCommand, and any other type is
        /// treated as Oracle.
        /// </summary>
        public static IDbCommand GetCommand(IDbConnection con)  
        {
            IDbCommand comm;
            if (con.GetType().Name == Internal.StringTable.di(3028))
            {
                comm = new SqlCommand("");
            }
            else if (con.GetType().Name == Internal.StringTable.di(3055))
            {
                comm = new OleDbCommand();
            }
            else
            {
                comm = new OracleCommand();
                ((OracleCommand)comm).ArrayBindCount = 1000;
            }
            comm.Connection = con;
            return comm;   
        }
         
         /// <summary>
         /// Same dispatch on comm.Connection; comm is cast to the matching command type, so it must
         /// come from GetCommand for the same connection.
         /// </summary>
         public static DbDataAdapter GetDataAdapter(IDbCommand comm)
         {
             DbDataAdapter adapte;

             if (comm.Connection.GetType().Name == Internal.StringTable.di(3028))
             {
                 adapte = new SqlDataAdapter((SqlCommand)comm);
             }
             else if (comm.Connection.GetType().Name == Internal.StringTable.di(3055))
             {
                 adapte = new OleDbDataAdapter((OleDbCommand)comm);
             }
             else
             {
                 adapte = new OracleDataAdapter((OracleCommand)comm);
             }
             return adapte;
         }

		/// <summary>
		/// Casts con1 to IDbConnection and creates a command and an adapter with empty text for its
		/// provider; tipo is set to 1 for OleDb and Oracle and left as passed for Sql. The
		/// command's connection is set later by the caller.
		/// </summary>
		public static IDbConnection setConex(object con1,ref IDbCommand oraComm,ref IDbDataAdapter sqa,ref short tipo)
		{
			IDbConnection con;
			con = (IDbConnection)con1;
            
            if (con.GetType().Name == Internal.StringTable.di(3028))
            {
                oraComm = new SqlCommand("");
                sqa = new SqlDataAdapter("", (SqlConnection)con);
            }
            else if (con.GetType().Name == Internal.StringTable.di(3055))
            {
                oraComm = new OleDbCommand();
                sqa = new OleDbDataAdapter("", (OleDbConnection)con);
                tipo = 1;
            }
            else
            {
                oraComm = new OracleCommand();
                ((OracleCommand)oraComm).ArrayBindCount = 1000;
                sqa = new OracleDataAdapter("", (OracleConnection)con);
                tipo = 1;
            }

			return con;
		}
		/// <summary>
		/// Overload with no id code (-1) and no object ids.
		/// </summary>
		private short extract(Cuad cuadr,object con,
			short work,string Selcomu,string wher1, string sc1, string sc2)
		{
			return this.extract(cuadr,con,work,Selcomu,wher1, sc1, sc2,-1,null);
		}
		
		/// <summary>
		/// Raises the static event only when it has subscribers.
		/// </summary>
		private void reportProgress (string a)
		{
			if (OnExtractProgress != null)
				OnExtractProgress (a);
		}		

		private void recieveState ()
		{
		}
		
		/// <summary>
		/// Reads every layer of group work from the database: catalog and elements first, row
		/// counts for a full cache, then per layer the schema table, filtered query and row
		/// processing, then the dataset written to osC.
		/// </summary>
		private short extract(Cuad cuadr,object con,
			short work,string Selcomu,string wher1, string sc1, string sc2,long idCode,long[] oids)
		{
			byte  dCount=0;
			short tipo=0;
			
			DataTable lyr = null;

			// Room for 512 layer ids; buildElements writes one entry per layer row.
			long[] noLayerIDS = new long[512];
			long noLayerID = 0;
			
			IDataReader     oraDR;
			IDbCommand      oraComm=null;
			IDbDataAdapter  adapter=null;
			IDbConnection   conn = setConex(con,ref oraComm,ref adapter,ref tipo);

			string wher = null;
			string wherCac = null;
			string wherDMod = null;

			oraComm.Connection=conn;

            // loadGroups does not change noLayerID, so buildElements gets an offset of 0 and keeps
            // the layer ids as read.
            loadGroups(adapter, dsEx, work, ref noLayerID);
            short rv = readMaxVersion(adapter);
			this.buildElements(ref dCount,noLayerIDS,noLayerID);
			// Record block header is reset before any rows are written.
			hbnoGraf.Set(sizeRanDat,0,0);
			int lastVersion=0;
			this.reportProgress(string.Concat(Internal.StringTable.di(3086), System.DateTime.Now));
            adapter.SelectCommand.CommandTimeout = 3600000;

			// Only a full cache needs the row counts, which also create the hash table.
			if(type != 1)
			{
                this.countRows(oraComm, dCount, wher, wherCac, Selcomu, wher1, sc1, idCode, oids, noLayerIDS, conn, sc2);
			}

            // Brings ntabCabec from 6 to 7, the number of catalog tables ahead of the schema
            // tables FillSchema appends.
            ntabCabec++;

			// Type 1 reads the current version, then the modification table name (column 0) and
			// lastVersion for that version; an empty result in either query throws.
			if(type == 1)
			{				
				IDbCommand nvC = GetCommand(conn);
				nvC.CommandText = Internal.StringTable.di(3165);
				DataSet dsNv = new DataSet();
				DbDataAdapter dap2 = GetDataAdapter(nvC);
				int ir=dap2.Fill(dsNv);

				if(dsNv.Tables[0].Rows.Count==0)
                    throw new Exception(Internal.StringTable.di(3311));

				long	  cacVersion = Convert.ToInt64(dsNv.Tables[0].Rows[0][0]);
				
				dsNv = new DataSet();
                IDbCommand ordenEx = GetCommand(conn);
                ordenEx.CommandText = Internal.StringTable.di(3475) + cacVersion;
				DbDataAdapter dapOrdenEx = GetDataAdapter(ordenEx);
				int ir1=dapOrdenEx.Fill(dsNv);

                if (dsNv.Tables[0].Rows.Count == 0)
                    throw new Exception(Internal.StringTable.di(3625) + cacVersion);

                modTableName = dsNv.Tables[0].Rows[0][0].ToString().ToUpper();
               
                lastVersion = Convert.ToInt32(dsNv.Tables[0].Rows[0][Internal.StringTable.di(3718)]);
			}

            short j;

			for(j=0;j<dCount;j++)
			{
                if (type == 1)
                {
                    // In type 1, a layer lacking either of two named fields only gets its schema
                    // table, named so that later indices still line up, and no rows are read.
                    if (eArr[j].FieldsByName[Internal.StringTable.di(1827)] == null || eArr[j].FieldsByName[Internal.StringTable.di(1838)] == null)
                    {
                        adapter.SelectCommand.CommandText = eArr[j].genSelect(0,wher,wherCac,Internal.StringTable.di(3770));
                        adapter.FillSchema(dsEx,SchemaType.Source);
                        dsEx.Tables[j+ntabCabec].TableName=eArr[j].tableName;
                        continue;
                    }
                }

                this.reportProgress(string.Concat(Internal.StringTable.di(3747), eArr[j].tableName, System.DateTime.Now));

                string filterMod = String.Empty;

                if (type == 1)
                {
                    ExtracUtils.GetFilterForLayer(conn, idCode, oids, noLayerIDS[j], false);

                    // filterMod feeds both loadModifications and the extra statements run for the
                    // modification table.
                    filterMod = ExtracUtils.GetFilterForDmod(conn, idCode, oids, noLayerIDS[j], false);

                    // Writes the deletion records for this layer and sets wherDMod, which is added
                    // to the main query below.
                    this.loadModifications(tipo, ref lyr, noLayerIDS, oraComm, adapter, j, ref wherDMod, filterMod);
                }

                adapter.SelectCommand.CommandTimeout = 3600000;
                // The same generated select gives the schema table and the row query; FillSchema
                // appends a table that is renamed to the layer name.
                adapter.SelectCommand.CommandText = oraComm.CommandText = eArr[j].genSelect(0,wher,wherCac,Internal.StringTable.di(3770));
                DataTable[] tbAux2 = adapter.FillSchema(dsEx,SchemaType.Source);
                dsEx.Tables[j+ntabCabec].TableName=eArr[j].tableName;

                // Group filter, common filter and layer filter are appended in the same order as
                // in countRows, so counts and rows cover the same set.
                oraComm.CommandText += this.buildGroupFilter(eArr[j], projFilter, Internal.StringTable.di(3770));
                oraComm.CommandText += this.buildCommonFilter(eArr[j], sc2);

                oraComm.CommandTimeout = 3600000;
                // Record numbering restarts for each layer.
                iReg = 0;
                this.appendLayerFilter(Selcomu, wher1, sc1, idCode, oids, noLayerIDS, oraComm, conn, j);

                if (type == 1)
                {
                    // Upper version bound: maxVersion when at least 1, else maxVersionInExt; with
                    // maxVersion 0 and maxVersionInExt 42, r is 42.
                    int r = maxVersion < 1 ? maxVersionInExt : maxVersion;

                    // IndexOf below 1 covers both "not found" (-1) and a match at position 0, and
                    // picks which connector precedes the version clause.
                    if (oraComm.CommandText.IndexOf(Internal.StringTable.di(3773)) < 1)
                        oraComm.CommandText += Internal.StringTable.di(2274);
                    else
                        oraComm.CommandText += Internal.StringTable.di(2732);

                    // Version clause from minVersion up to r.
                    oraComm.CommandText += Internal.StringTable.di(3784) + this.minVersion + Internal.StringTable.di(3813) + r + Internal.StringTable.di(2167);


                    // Added only when loadModifications built a clause from version rows.
                    if (wherDMod != null)
                        oraComm.CommandText += Internal.StringTable.di(3846) + wherDMod;

                    oraComm.CommandText += Internal.StringTable.di(2167);
                }

                oraDR = oraComm.ExecuteReader();
				
				// final 0 means each row is composed and written through procReg.
				int rd  = this.processRows(oraDR,eArr[j],headCache,tipo,j,0);
						
				oraDR.Close();

                if (type == 1)
                {
                    // For the modification table: a non-query over the version range and
                    // lastVersion (narrowed by filterMod if set), then a reselect with minVersion
                    // appended whose rows are processed, then a second stored non-query; the read
                    // happens between the two statements.
                    if (eArr[j].tableName.ToUpper() == modTableName)
                    {
                        oraComm.CommandText = Internal.StringTable.di(3853) + this.minVersion + Internal.StringTable.di(4009) + maxVersionInExt + Internal.StringTable.di(4040) + lastVersion;

                        if (!string.IsNullOrEmpty(filterMod))
                        {
                            oraComm.CommandText += string.Format(Internal.StringTable.di(4075), filterMod);
                        }

                        int hj = oraComm.ExecuteNonQuery();

                        oraComm.CommandText = eArr[j].genSelect(0,wher,wherCac,Internal.StringTable.di(3770));
                        oraComm.CommandText += this.buildGroupFilter(eArr[j], projFilter, Internal.StringTable.di(3770));
                        oraComm.CommandText += this.buildCommonFilter(eArr[j], sc2);
       
                        oraComm.CommandText += Internal.StringTable.di(4092) + this.minVersion;


                        oraDR = oraComm.ExecuteReader();

                        rd = this.processRows(oraDR,eArr[j],headCache,tipo,j,0);

                        oraDR.Close();

                        oraComm.CommandText = Internal.StringTable.di(4282);
                        hj = oraComm.ExecuteNonQuery();
                    }
                }



                // The catalog is reloaded per layer to set MaxLength on this layer's schema
                // columns.
                DataSet dsAux1=new DataSet();
				this.loadCatalog(adapter,ref dsAux1,true);
                this.adjustMaxLengths(noLayerIDS[j], dsAux1, j);
				
			}

            // Record area position and size are taken from hbnoGraf once every layer is done.
            headCache.posElem = hbnoGraf.next;
            headCache.sizElem = hbnoGraf.sizeWriten;

			DataSet ds = null;
			
			// A full cache copies the remaining catalog tables into dsEx and writes the set
			// returned by GetCatalogExtract; type 1 writes dsEx itself, plus the versions table
			// when one was built.
			if(type != 1)
			{
				this.loadCatalog(adapter,ref dsEx, false);
				ds = ManCache.GetCatalogExtract(dsEx);
			}
			else
			{
				ds = dsEx;

                if (lyr != null)
                {
				    ds.Tables.Add(lyr);     
				}
			}
			
			// Must precede the header write, since it sets headCache.posDataSet.
			short wpt = this.writeDataSet(ds,headCache);		
			return 0; 
		}


        /// <summary>
        /// Reads deletion rows for layer j in the version range and writes them with processRows
        /// final 1, marks the header incremental with lastChange minVersion and version r, then
        /// collects version rows into versions and builds a where clause from them.
        /// </summary>
        private void loadModifications(short tipo, ref DataTable versions, long[] idlayer, IDbCommand oraComm, IDbDataAdapter adapter, short j, ref string where, string filterDmod)
        {
            where = null;

            adapter.SelectCommand.CommandTimeout = 3600000;

            // Row 0, column 0 of this result is used in both queries below; an empty result makes
            // Rows[0] throw.
            adapter.SelectCommand.CommandText = Internal.StringTable.di(4325) + idlayer[j];

            IDataReader oraDR;

            DataSet dCatalog = new DataSet();

            int ir = adapter.Fill(dCatalog);

            int r = maxVersion < 1 ? maxVersionInExt : maxVersion;

            string wherDMod = null;

            // filterDmod is used only when its upper-case form contains a stored token, and then
            // with another token replaced.
            if (filterDmod != null)
            {
                if (filterDmod.ToUpper().Contains(Internal.StringTable.di(2891)))
                    wherDMod = filterDmod.ToUpper().Replace(Internal.StringTable.di(4442),Internal.StringTable.di(2289));
            }

            oraComm.CommandText = Internal.StringTable.di(4453) + this.minVersion + Internal.StringTable.di(4564) + r + Internal.StringTable.di(4577) + dCatalog.Tables[0].Rows[0][0].ToString() + Internal.StringTable.di(4618);

            if (wherDMod != null)
            {
                oraComm.CommandText += Internal.StringTable.di(4665) + wherDMod;
            }

            oraComm.CommandTimeout = 3600000;
            oraDR = oraComm.ExecuteReader();

            this.processRows(oraDR, eArr[j], headCache, tipo, j, 1);
            // Header now describes an incremental range: lastChange = minVersion, version = r.
            headCache.incremental = 1;
            oraDR.Close();

            headCache.lastChange = minVersion;
            headCache.version = r;

            adapter.SelectCommand.CommandText = Internal.StringTable.di(4674) + this.minVersion + Internal.StringTable.di(4564) + r + Internal.StringTable.di(4577) + dCatalog.Tables[0].Rows[0][0].ToString() + Internal.StringTable.di(4840);

            if (wherDMod != null)
            {
                adapter.SelectCommand.CommandText += Internal.StringTable.di(4665) + wherDMod;
            }

            adapter.SelectCommand.CommandText += Internal.StringTable.di(4959);

            // The same DataSet is reused; clearing its tables makes Fill create a fresh Tables[0].
            dCatalog.Tables.Clear();

            ir = adapter.Fill(dCatalog);

            // Cloned once from the first result and then shared across layers through ref, so
            // every layer's version rows end up in one table.
            if (versions == null)
            {
                versions = dCatalog.Tables[0].Clone();
                versions.TableName = Internal.StringTable.di(5117);
            }

            if (dCatalog.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow Dver in dCatalog.Tables[0].Rows)
                {
                    // The first column is replaced by the element number before the row is copied.
                    Dver[0] = eArr[j].nTable;

                    DataRow incDrow = versions.Rows.Add(Dver.ItemArray);       

                    // The clause opens with a stored text, later rows add a separator, each row
                    // adds a term built from its two named columns, and one closing text follows
                    // the loop; two rows give opening, term, separator, term, closing.
                    if (where == null)
                    {
                        where = Internal.StringTable.di(5134);
                    }
                    else
                    {
                        where += Internal.StringTable.di(2014);
                    }

                    where += Internal.StringTable.di(5137) + Dver[Internal.StringTable.di(2891)].ToString() + Internal.StringTable.di(5160) + Dver[Internal.StringTable.di(2910)].ToString() + Internal.StringTable.di(2167);
                }

                where += Internal.StringTable.di(2167);
            }

            // If either special field is missing after AssignSpecialFields, the clause is dropped
            // so extract adds nothing.
            eArr[j].AssignSpecialFields();

            if (eArr[j].FieldMunicipio == null || eArr[j].FieldProvincia == null)
                where = null;
        }

        /// <summary>
        /// Callers pass (Selcomu, wher1, sc1, idCode, oids, …), so where1 is Selcomu, sc1 is wher1,
        /// whereSpecial is sc1 and noLayerID is idCode.
        /// </summary>
        private void appendLayerFilter(string where1, string sc1, string whereSpecial, long noLayerID, long[] thislayer, long[] noLayers, IDbCommand oraComm, IDbConnection conn, short j)
        {
            // A positive id code uses the filter from ExtracUtils, appended after a connector only
            // when not empty; otherwise the branch depends on the table name and on which special
            // fields the element has.
            if (noLayerID > 0)
            {
                string filter = ExtracUtils.GetFilterForLayer(conn, noLayerID, thislayer, noLayers[j]);

                if (filter != "")
                {
                    oraComm.CommandText = oraComm.CommandText + Internal.StringTable.di(5191) + filter;
                }
            }
            else
            {
                if (eArr[j].tableName.ToUpper() == Internal.StringTable.di(5204)
                    || eArr[j].tableName.ToUpper() == Internal.StringTable.di(5213))
                {
                    oraComm.CommandText += whereSpecial;
                }
                else if (eArr[j].FieldProvincia != null && eArr[j].FieldMunicipio != null)
                {
                    if (where1 == null)
                        where1 = string.Empty;
                
                    // The whole text is upper-cased, so literal values inside the filter become
                    // upper case too.
                    where1 = where1.ToUpper().Replace(Internal.StringTable.di(2891), eArr[j].FieldProvincia.name);
                    where1 = where1.ToUpper().Replace(Internal.StringTable.di(2910), eArr[j].FieldMunicipio.name);

                    oraComm.CommandText += where1;
                }
                else  if (eArr[j].FieldProvincia != null && sc1 != null)
                {
                    sc1 = sc1.ToUpper().Replace(Internal.StringTable.di(2891), eArr[j].FieldProvincia.name);
                    oraComm.CommandText += sc1;
                }
            }
        }
       
		/// <summary>
		/// For the schema table of layer jjj, compares every column with every catalog field row of
		/// this layer; a matching name whose type string equals a stored value gets MaxLength from
		/// the length column.
		/// </summary>
		private void adjustMaxLengths(long noLayerID,DataSet ds2,short jjj)
		{
			DataTable    dtSchema = dsEx.Tables[jjj+ntabCabec];

			DataRow[] dr21=ds2.Tables[Internal.StringTable.di(477)].Select(Internal.StringTable.di(5232)+noLayerID);

			foreach(DataColumn dc in dtSchema.Columns)
			{	
				foreach(DataRow dr in dr21)
				{
					if(dr[Internal.StringTable.di(5265)].ToString()==dc.ColumnName)
					{
						if(dr[Internal.StringTable.di(5292)].ToString()==Internal.StringTable.di(5321))
							dc.MaxLength = Convert.ToInt32(dr[Internal.StringTable.di(5348)]);
					}
				}
			}
		}

        /// <summary>
        /// Rebuilds from an existing cache: takes its data structure, builds elements without layer
        /// ids, sizes the hash table from the source, and for each element calls manC.DataFun with
        /// this instance before naming the element's table.
        /// </summary>
        private short extractFromCache(Cuad cuadr, ManCache manC, short work, string Selcomu, string wher1)
        {
            byte nElems = 0;

            dsEx = manC.loadDataStruct();

            this.buildElements(ref nElems, null, 0);

            hbnoGraf.Set(sizeRanDat, 0, 0);

            // Capacity comes from the source cache rather than from row counts.
            hashTable = new ManHash(1, manC.devNumHash(), osC, 0, 0);

            for (short j = ntabCabec; j < nElems; j++)
            {
                SortedList sortList = new SortedList(5);

                iReg = 0;

                manC.DataFun(Internal.StringTable.di(5371), sortList, this, System.DateTime.Now);

                dsEx.Tables[j + ntabCabec].TableName = eArr[j].tableName;
            }

            headCache.posElem = hbnoGraf.next;
            headCache.sizElem = hbnoGraf.sizeWriten;

            short wpt = writeDataSet(dsEx, headCache);
            return 0;
        }

        /// <summary>
        /// Makes the named column the single-column primary key of dt.
        /// </summary>
        private void setPrimaryKey(DataTable dt, string key)
        {
            DataColumn[] loc = new DataColumn[1];
            loc[0] = dt.Columns[key];

            dt.PrimaryKey = loc;
        }

		/// <summary>
		/// maxVersionInExt becomes the first column only when the result has exactly one table and
		/// one row; otherwise it is 0. It is also stored as the header version.
		/// </summary>
		private short readMaxVersion(IDbDataAdapter adapter)
		{
			DataSet ds1 = new DataSet();

            adapter.SelectCommand.CommandText = Internal.StringTable.di(5378);
            adapter.Fill(ds1);
			maxVersionInExt = 0;
			if(ds1.Tables.Count==1)
				if(ds1.Tables[0].Rows.Count==1)
                    maxVersionInExt = Convert.ToInt32(ds1.Tables[0].Rows[0][0]);

            headCache.version = maxVersionInExt;

			return 0;
		}
		
		/// <summary>
		/// Reads the layer ids of group modo from column 0, clears DSret and rebuilds it from the
		/// full catalog through loadDataStructCom, which also sets ntabCabec.
		/// </summary>
		private void loadGroups(IDbDataAdapter adapter,DataSet DSret,short modo,ref long iniGraf)
		{
			DataSet dsDian = new DataSet();
			adapter.SelectCommand.CommandText=Internal.StringTable.di(5514) + modo;
			int r1 = adapter.Fill(DSret);
			long[] layIds = new long[DSret.Tables[0].Rows.Count];
			short ic=0;
			foreach(DataRow dri in DSret.Tables[0].Rows)
				layIds[ic++] = Convert.ToInt64(dri[0]);

			DSret.Tables.Clear();
			this.loadCatalog(adapter,ref dsDian,true);
            loadDataStructCom(DSret, dsDian, layIds, ref ntabCabec);
		}

        /// <summary>
        /// Adds one row per kept field of a group under a shared index. Pass 0 takes only groups
        /// whose flag column is 1, passes 1 and 2 only the others. Pass 1 needs every field to have
        /// a stored name and other passes need none to have it; two other names reject the group,
        /// and null or two further names are skipped.
        /// </summary>
        private static void addFieldRows(ref int index, short pass, long layer, long group, DataRow groupRow, DataRow[] fieldRows, DataTable table, Hashtable fieldNames, string label)
        {
            if (pass == 0)
            {
                if (Convert.ToInt16(groupRow[Internal.StringTable.di(5818)]) != 1)
                    return;
            }

            if (pass != 0)
            {
                if (Convert.ToInt16(groupRow[Internal.StringTable.di(5818)]) == 1)
                    return;
            }

            int count = fieldRows.Length;
            int nNames = 0;
            // Room for at most 16 kept field names per group.
            string[] names = new string[16];

            for (short k = 0; k < fieldRows.Length; k++)
            {
                string name = ((string)fieldNames[Convert.ToInt64(fieldRows[k][Internal.StringTable.di(5833)])]).ToUpper();

                if (name == Internal.StringTable.di(1702) && pass != 1 || name != Internal.StringTable.di(1702) && pass == 1)
                    return;

                if (name == Internal.StringTable.di(5864))
                    return;

                if (name == Internal.StringTable.di(1838))
                    return;

                if (name == null || name == Internal.StringTable.di(5875) || name == Internal.StringTable.di(5892))
                    count--;
                else
                    names[nNames++] = name;
            }

            // Index rises once per group that added rows: a group keeping fields A and B adds two
            // rows with index 5, and the next group starts at 6.
            if (nNames > 0)
            {
                for (int n = 0; n < nNames; n++)
                {
                    table.Rows.Add(new Object[] { index, layer, (short)3, pass, names[n], label });
                }

                index = index + 1;
            }
        }

		/// <summary>
		/// Builds the structure tables for the given layers: a layers table, a field table related
		/// to it, a group-field table filled by addFieldRows, a copy of the model's layer rows, an
		/// empty table and copies of two model tables, seven in all.
		/// </summary>
		public static void loadDataStructCom(DataSet ds, DataSet model, long[] layerId, ref short ntabCabec)
		{
            int index = 1;
            ntabCabec = 6;

            Hashtable hLayer = new Hashtable(layerId.Length);

            Hashtable hLayerIds = new Hashtable();

			// Hashtable.Add throws on a duplicate key, so layerId must not repeat.
			foreach(long i in layerId)
				hLayer.Add(i, i);

            DataTable dLayers;
			DataRow[] rC;

			DataRelation rLayer1;
			DataRelation rField;

			dLayers = new DataTable(Internal.StringTable.di(5901));
			ds.Tables.Add(dLayers);

            dLayers.Columns.Add(Internal.StringTable.di(5928), Type.GetType(Internal.StringTable.di(5935)));
            dLayers.Columns.Add(Internal.StringTable.di(5960), Type.GetType(Internal.StringTable.di(5321)));
            dLayers.Columns.Add(Internal.StringTable.di(5969), Type.GetType(Internal.StringTable.di(5321)));

			DataTable model2;

			DataTable tLayers = model.Tables[Internal.StringTable.di(195)];
			DataTable dtLayers = tLayers.Clone();
            
            // Layers missing from the model's layer table get no row in either layers table.
            foreach (long ilayer in layerId)
            {
                rC = tLayers.Select(string.Format(Internal.StringTable.di(5990), ilayer));

                if (rC.Length > 0)
                {
                    DataRow drLayer = dtLayers.Rows.Add(rC[0].ItemArray);
                    dLayers.Rows.Add(new Object[] { ilayer, ilayer.ToString(), rC[0][Internal.StringTable.di(6033)] });
                }
            }

			ds.Tables.Add(model2 = new DataTable(Internal.StringTable.di(6058)));

			model2.Columns.Add(Internal.StringTable.di(6083), Type.GetType(Internal.StringTable.di(5935)));
			model2.Columns.Add(Internal.StringTable.di(6104), Type.GetType(Internal.StringTable.di(5935)));
			model2.Columns.Add(Internal.StringTable.di(5960), Type.GetType(Internal.StringTable.di(5321)));
			model2.Columns.Add(Internal.StringTable.di(2743), Type.GetType(Internal.StringTable.di(6123)));
			model2.Columns.Add(Internal.StringTable.di(2764), Type.GetType(Internal.StringTable.di(6123)));
			model2.Columns.Add(Internal.StringTable.di(6148), Type.GetType(Internal.StringTable.di(6123)));
		
			DataTable dtCampos = model.Tables[Internal.StringTable.di(477)];

            // For every field row of a requested layer, type and format codes are derived;
            // hLayerIds maps each field code to the first name seen for it.
            foreach (DataRow dr in dtCampos.Rows)
            {
                long lt = Convert.ToInt64(dr[Internal.StringTable.di(1859)]);
                long cod = Convert.ToInt64(dr[Internal.StringTable.di(6165)]);
                
                short flags = 0;

                if (dr[Internal.StringTable.di(6148)] != System.DBNull.Value)
                {
                    flags = Convert.ToInt16(dr[Internal.StringTable.di(6148)]);                      
                }

                if (hLayer[lt] != null)
                {
                    short tyr = types_extract.findType(dr[Internal.StringTable.di(513)].ToString());

                    short fmr = format_extract.findFormat(dr[Internal.StringTable.di(6176)].ToString(),dr[Internal.StringTable.di(5348)]);

                    DataRow drr = model2.Rows.Add(new Object[] {lt,cod,dr[Internal.StringTable.di(513)],tyr,fmr,flags});

                    if(hLayerIds[cod] == null)
                      hLayerIds.Add(cod,dr[Internal.StringTable.di(513)]);
                }
            }
			
			// With constraints, the parent column must be unique and every field row must refer to
			// an existing layer row.
			rLayer1= new DataRelation(Internal.StringTable.di(6205), 
				ds.Tables[Internal.StringTable.di(5901)].Columns[Internal.StringTable.di(5928)],
				ds.Tables[Internal.StringTable.di(6058)].Columns[Internal.StringTable.di(6220)],true);
			ds.Relations.Add(rLayer1);

			// Extra column that buildElements fills with each layer's element number.
			DataColumn dcVap = ds.Tables[Internal.StringTable.di(5901)].Columns.Add(Internal.StringTable.di(6241), Type.GetType(Internal.StringTable.di(6258)));

			ds.Tables.Add(model2 = new DataTable(Internal.StringTable.di(6283)));
           
            model2.Columns.Add(Internal.StringTable.di(6306), Type.GetType(Internal.StringTable.di(5935)));
            model2.Columns.Add(Internal.StringTable.di(6083), Type.GetType(Internal.StringTable.di(5935)));
            model2.Columns.Add(Internal.StringTable.di(6325), Type.GetType(Internal.StringTable.di(6123)));
            model2.Columns.Add(Internal.StringTable.di(6344), Type.GetType(Internal.StringTable.di(6123)));
            model2.Columns.Add(Internal.StringTable.di(5960), Type.GetType(Internal.StringTable.di(5321)));
            model2.Columns.Add(Internal.StringTable.di(6367), Type.GetType(Internal.StringTable.di(5321)));

            ds.Tables.Add(dtLayers);

            DataTable dGroups = model.Tables[Internal.StringTable.di(6380)];

            DataRow[] drs1;
            long lt1;
            DataRow[] lbr;

            // Layers are visited in Hashtable key order; within a layer, all groups go through
            // pass 0, then pass 1, then pass 2, which fixes the index order.
            foreach (object key in hLayer.Keys)
            {
                long l = (long)key;

                drs1 = dGroups.Select(Internal.StringTable.di(6397) + l.ToString());

                for (short pass = 0; pass < 3; pass++)
                {
                    foreach (DataRow dr in drs1)
                    {
                        lt1 = Convert.ToInt64(dr[Internal.StringTable.di(6430)]);

                        lbr = model.Tables[Internal.StringTable.di(6441)].Select(Internal.StringTable.di(6472) + lt1.ToString());

                        addFieldRows(ref index, pass, l, lt1, dr, lbr, model2, hLayerIds, dr[Internal.StringTable.di(6497)].ToString());
                    }
                }
            }
			
			rField= new DataRelation(Internal.StringTable.di(6522), 
				ds.Tables[Internal.StringTable.di(5901)].Columns[Internal.StringTable.di(6537)], 
				ds.Tables[Internal.StringTable.di(6283)].Columns[Internal.StringTable.di(6220)],true);

			ds.Relations.Add(rField);

			ds.Tables.Add(model2 = new DataTable(Internal.StringTable.di(6544)));

			ds.Tables.Add(model.Tables[Internal.StringTable.di(92)].Copy());
            ds.Tables.Add(model.Tables[Internal.StringTable.di(6561)].Copy());
		}
		
		/// <summary>
		/// Fills a list of tables, then loads each listed table and renames the result after it; a
		/// query that fails for one table is ignored and the loop continues.
		/// </summary>
		private void loadTables(IDbDataAdapter adapter,DataSet DSret)
		{
            adapter.SelectCommand.CommandText = Internal.StringTable.di(6580);

            adapter.Fill(DSret);

            // The table Fill just created is renamed so the next Fill can again create one under
            // the default name.
            DSret.Tables[Internal.StringTable.di(6637)].TableName = Internal.StringTable.di(6648);

            foreach (DataRow Dr in DSret.Tables[Internal.StringTable.di(6648)].Rows)
            {
                adapter.SelectCommand.CommandText = Internal.StringTable.di(6677) + Dr[Internal.StringTable.di(6706)];

                try
                {
                    int r1= adapter.Fill(DSret);
                    DSret.Tables[Internal.StringTable.di(6637)].TableName = Dr[Internal.StringTable.di(6706)].ToString();
                }
                catch 
                {
                }
            }
		}

		/// <summary>
		/// With accedeCatalog true DSret is replaced by the whole catalog (hence ref); with false,
		/// copies of every catalog table except three named ones are appended.
		/// </summary>
		private void loadCatalog(IDbDataAdapter adapter,ref DataSet DSret,bool accedeCatalog)
		{
			DnCatalogBuilder manCache = new DnCatalogBuilder(adapter.SelectCommand.Connection, true);

            DataSet dSrc = manCache.GetCatalog();
            
            if (accedeCatalog)
            {
                DSret = dSrc;
                return;
            }

            else
            {
                DataTable Dm;

                foreach (object Don in dSrc.Tables)
                {
                    Dm = (DataTable)Don;
                    if (Dm.ToString().ToUpper().Equals(Internal.StringTable.di(6561)) == false &&
                        Dm.ToString().ToUpper().Equals(Internal.StringTable.di(92)) == false &&
                        Dm.ToString().ToUpper().Equals(Internal.StringTable.di(195)) == false)
                        DSret.Tables.Add(Dm.Copy());
                }
            }

		}


        /// <summary>
        /// Array length is layer rows + elementCount + 1. Per layer row it creates an ElemDat,
        /// optionally adds idOffset to the id column, records the id in layerIds, writes the
        /// element number to the row and nTable, and loads the description through three relations.
        /// </summary>
        private void buildElements(ref byte elementCount, long[] layerIds, long idOffset)
        {
            eArr = new ElemDat[dsEx.Tables[Internal.StringTable.di(5901)].Rows.Count + elementCount + 1];

            foreach (DataRow dr in dsEx.Tables[Internal.StringTable.di(5901)].Rows)
            {
                eArr[elementCount] = new ElemDat(4096000, null);

                eArr[elementCount].tableName = dr[Internal.StringTable.di(5969)].ToString();

                if (idOffset != 0)
                {
                    dr[Internal.StringTable.di(5960)] = Convert.ToString(Convert.ToInt64(dr[Internal.StringTable.di(5960)]) + idOffset);
                }

                if (layerIds != null)
                    layerIds[elementCount] = Convert.ToInt64(dr[Internal.StringTable.di(5960)]);
                dr[Internal.StringTable.di(6241)] = eArr[elementCount].nTable = elementCount;
                short rv2 = eArr[elementCount].addDesc(dr, dsEx.Relations[Internal.StringTable.di(6205)], dsEx.Relations[Internal.StringTable.di(6522)], dsEx.Relations[Internal.StringTable.di(6727)]);
                // elementCount is a byte, so it wraps after 255 layers.
                elementCount++;
            }
        }

        /// <summary>
        /// paso de registro especifico
        /// </summary>
        /// <param name="eDat"></param>
        /// <returns></returns>
        public short procReg(ElemDat eDat)
		{
			// Type 1 writes modification records; otherwise records go through the cell structure
			// and the hash table.
			if(type == 1)
				return eDat.procRegMod(hbnoGraf,headCache,osC);
			else
				return eDat.procRegDat(cuad, hbnoGraf, headCache, osC,hashTable);
		}

        /// <summary>
        /// Reads every row: final 1 writes a deletion record, otherwise the row is composed and
        /// written via procReg. Rows that compose marks as not to be written are counted in nAbs.
        /// </summary>
        private short processRows(IDataReader oraDR,ElemDat ed,HeadCache headC,short tipo,short jj,short final)
		{
			int ndd  = 0 ;
			int naa  = 0;
            int nAbs = 0;
			long tt1 = 0 , tt2 = 0,tt;
			long tt3 = 0;
			long tt4 = 0 ;
			long tt5, tt6;
			long tt1a=0,tt1b=0;
			// Progress batch size: 10000 rows when the layer count exceeds 1,000,000, else 1000.
			long aa=ed.nReadGen>1000000 ? 10000 : 1000;

			tt1 = tt2 = DateTime.Now.Ticks;

            while (oraDR.Read())
			{
				ed.graba = true;

				if(final == 1)
					ed.composebaja(oraDR);
				else
				{
                    ed.compose(oraDR, null, hashTable != null ? hashTable.maxHat : 0, tipo, iReg++);
				}

				tt4 = DateTime.Now.Ticks;

                if (ed.graba == true)
                {
                    bool upd = true;

                    // When the row has the named date field and an initial extract date is set,
                    // rows created before that date are skipped; a null date is still written.
                    if (ed.FieldsByName.ContainsKey(Internal.StringTable.di(1806)))
                    {
                        if (ManCache.InitialExtractDate.HasValue)
                        {
                            DateTime? dataCreate = null;

                            if (oraDR[Internal.StringTable.di(1806)] != DBNull.Value)
                                dataCreate = (DateTime?)oraDR[Internal.StringTable.di(1806)];

                            if (dataCreate.HasValue)
                            {
                                if (dataCreate.Value.Ticks < ManCache.InitialExtractDate.Value.Ticks)
                                {
                                    upd = false;
                                }
                            }
                        }
                    }
                    if (upd == true)
                    {
                        short as2 = this.procReg(ed);
                    }
                }
                else
                {
                    nAbs++;
                }

				tt5 = tt6 = DateTime.Now.Ticks;
				tt1a += tt5 - tt4;
				tt1b += tt6 - tt5;
				naa++;

				// Reports every aa rows, but only once at least 60,000,000 ticks (6 seconds at 100
				// ns per tick) have passed since the last report.
				if((naa%aa==0) &&(naa>0)&&(tt5-tt1>60000000))
				{
					tt1=tt5;
					tt=System.DateTime.Now.Ticks;
					// Ticks divided by aa and by 10 give microseconds per row: 20,000,000 ticks
					// over 1000 rows gives 2000.
					tt2 = (tt-tt2)/aa/10;
					tt1a = tt1a/aa/10;
					tt1b = tt1b/aa/10;
					tt3+=tt2;
					
					if(txlog!=null)
                        reportProgress(string.Concat(Internal.StringTable.di(6742), naa, Internal.StringTable.di(6763), ed.nReadGen, Internal.StringTable.di(2289), System.DateTime.Now, Internal.StringTable.di(6772), tt2 * aa / 1 / (naa - ndd), Internal.StringTable.di(6777), 
						       (short)(ed.sizeDats / 1000000), Internal.StringTable.di(6782), nAbs));
					ndd=naa;
					tt2 = tt;
					tt1a=tt1b=0;
				}

				// Full collection every 200,000 rows.
				if(naa%200000==0)System.GC.Collect(System.GC.MaxGeneration);
			}
			return 0;
		}

		/// <summary>
		/// Splits filter on ':'; only entries with a stored marker count. "[name]rest" is split on
		/// ']'; if name is not a field of ed the entry is skipped. Kept entries are a grid filter
		/// (last one wins), a code list, or text joined with connectors.
		/// </summary>
		private string buildCommonFilter(ElemDat ed, string filter)
		{
			if(filter == null) 
				return "";

            string[] filters = filter.Split(':');
            string filtersFields = "";
            string filtersGrids = "";

            bool first = true;

            // ed.provs is cleared on every call, so it reflects the last filter built for this
            // element.
            ed.provs.Clear();
            for (short i = 0; i < filters.Length; i++)
            {
                string field = "";
                string ins = filters[i];

                if (filters[i].Contains(Internal.StringTable.di(6807)))
                {
                    string[] fs = filters[i].Split(']');
                    if (fs.Length == 2)
                    {
                        field = fs[0].Replace('[', ' ');
                        ins = fs[1];
                        field = field.Trim();
                    }

                    if (field != "")
                    {
                        for (short j = 0; j < ed.FieldsByName.Count; j++)
                        {
                            tabCampos tC = (tabCampos)ed.FieldsByName.GetByIndex(j);
                            if (tC.name.ToUpper() == field.ToUpper())
                            {
                                field = "";
                                break;
                            }
                        }
                    }

                              
                    if (field == "")
                    {
                        if (ins.ToUpper().Contains(Internal.StringTable.di(6810)))
                        {
                            filtersGrids = ins;
                            continue;
                        }

                        if (ins.ToUpper().Contains(Internal.StringTable.di(6819)))
                        {
                            string ii = ins.ToUpper().Replace(Internal.StringTable.di(6819), "");

                            string[] code = ii.Split(';');

                            foreach (string codeAux in code)
                            {
                                // Codes are split on ';' and must be numeric, or Convert.ToInt16
                                // throws; only 1 to 50 are kept.
                                short s1 = Convert.ToInt16(codeAux);

                                if (s1 > 0 && s1 < 51)
                                    ed.provs.Add(s1);
                            }

                            continue;
                        }

                        
                        {
                            if (first)
                            {
                                first = false;

                                filtersFields += Internal.StringTable.di(2274);
                            }
                            else
                            {
                                filtersFields += Internal.StringTable.di(2732);
                            }

                            filtersFields += Internal.StringTable.di(2289) + ins;
                        }
                    }


                }

            }

            // ';' inside field conditions becomes ','; the grid filter is placed before the field
            // conditions.
            filtersFields = filtersFields.Replace(';', ',');

            filtersFields = filtersGrids + Internal.StringTable.di(2289) + filtersFields;

            return filtersFields;
		}

		/// <summary>
		/// Returns a stored text when there are no groups or values. Otherwise each group gets an
		/// opening, then per field the optional table prefix, name and next value, then a closing,
		/// repeating groups until values run out. Groups of 1 and 2 fields with two values take v0,
		/// then v1 for the second group's first field.
		/// </summary>
		private string buildGroupFilter(ElemDat ed,string[] filterCol,string table)
		{
			string wher = Internal.StringTable.di(2274);
			short ih=0;
			short ij=0;
            short lp = 0;

            if (ed.groupSelec == null || ed.groupSelec.Count == 0 || filterCol == null || filterCol.Length == 0)
            {
                return Internal.StringTable.di(2289);
            }
            else
            {

                int lengthFilter = filterCol.Length;
                while (lengthFilter > 0)
                {
                    foreach (fIndex gp in ed.groupSelec)
                    {
                        if (ih != 0)
                            wher += Internal.StringTable.di(6834);
                        else
                            wher += Internal.StringTable.di(6845);

                        lp = 0;

                        foreach (tabCampos tC in gp.fields)
                        {
                            if (lengthFilter != 0)
                            {
                                if (lp++ != 0)
                                    wher += Internal.StringTable.di(2732);

                                if (table != null)
                                {
                                    wher = wher + table + Internal.StringTable.di(2710);
                                }
                               
                                wher +=  tC.name + Internal.StringTable.di(6850) + filterCol[ij++];
                                
                                --lengthFilter;
                            }
                        }

                        wher += Internal.StringTable.di(6777);

                        ih++;
                    }
                }
            
            }

			return wher;

		}
		
		/// <summary>
		/// Serializes the DataSet, reserves length + 4 bytes in osC, writes the 4-byte length and
		/// then the bytes after it, and stores the start in posDataSet.
		/// </summary>
		private short writeDataSet(DataSet ds,HeadCache headC)
		{
			byte[] wMot=DataTableStream.WriteDataSet(ds);
						
			headC.posDataSet = osC.reserve((uint)(wMot.Length+4),0);
				
			int rw1=osC.writeD(headC.posDataSet,wMot.Length);
			int rw2=osC.writeD((ulong)((long)headC.posDataSet+4),wMot,wMot.Length);
			return 0;
		}
		
		/// <summary>
		/// Counts rows per element with the same filters extract will use, stores each count in
		/// nReadGen and sizes the hash table from the largest count among elements with a group
		/// index.
		/// </summary>
		private void countRows(IDbCommand oraComm, byte dCount, string wher, string wherCac, string Selcomu, string wher1, string sc1, long idCode, long[] oids, long[] noLayerIDS, IDbConnection conn, string sc2)
		{
			uint u1;
			uint maxu1 = 0;
			IDataReader oraDR=null;
			int noLine =0;
			for(byte j=0;j<dCount;j++)
			{
				oraComm.CommandTimeout = 3600000;
				oraComm.CommandText = eArr[j].genSelect (1,wher,wherCac,Internal.StringTable.di(3770));
				oraComm.CommandText += this.buildGroupFilter (eArr[j], projFilter, Internal.StringTable.di(3770));
				oraComm.CommandText += this.buildCommonFilter (eArr[j], sc2);

				appendLayerFilter (Selcomu, wher1, sc1, idCode, oids, noLayerIDS, oraComm, conn, j);
					
				oraDR=oraComm.ExecuteReader();
				if(oraDR.Read())
				{
					u1 = Convert.ToUInt32(oraDR.GetValue(0));
					if(eArr[j].groupIndex.Count!=0&&u1 > maxu1)
						maxu1 = u1;
					eArr[j].nReadGen = u1; 
					noLine += eArr[j].groupIndex.Count;
				}
				oraDR.Close();
			}
			// Capacity is max + 100, divided by 5 in hash mode 1, capped at 10,000,000 and at
			// least 1: a maximum of 4900 in mode 1 gives 1000.
			maxu1+= 100;
			maxu1/=(uint)(modoHash==1 ? 5 : 1);
			if(maxu1 > 10000000)
				maxu1=10000000;
			if(maxu1 == 0)
				maxu1=1;
			hashTable = new ManHash(1,maxu1,osC,0,0);
		}

		/// <summary>
		/// The temporary stream is closed only when it exists as a separate file; osC is always
		/// closed.
		/// </summary>
		private int closeStreams(short complete)
		{
            if (complete == 1)
            {
                if (type != 1)
                {
                    os.close(0);
                }
            }

			int rik=osC.close(1);					
			return 0;
		}

		/// <summary>
		/// Callback for readElems: reads one range from the temporary stream and appends it to osC
		/// through headBlockWrite, which updates the cell's range start and size by ref.
		/// </summary>
		private short copyBlock(StreamPag iCC,ulong iniRa,ref uint sizeRa,object param0,object param1,object param2)
		{
			CellCuad iC=(CellCuad)param0;
			int rew = cuad.fmRan.read(iCC,iniRa);
			sizeRa = (uint)cuad.fmRan.sizeR();
			
			headBlockWrite.Set(cuad.paramC.sizeRanBlock,iC.RangeStart,iC.sizeRan);
			short r_v=headBlockWrite.putElem(osC,cuad.fmRan.readB(0),cuad.fmRan.sizeR(),ref iC.RangeStart,ref iC.sizeRan);
			++nReadAll;
			
			return 0;
		}
		
		/// <summary>
		/// Reserves a disk slot for the cell; when op is 1 it first moves the cell's blocks from os
		/// to osC, resetting the range so putElem rebuilds it. Subcells are written before the
		/// parent so their ParentPos is known; 1 propagates a failure.
		/// </summary>
		public short wtCell(CellCuad iC,uint level,Rangee ran,object param,short op)
		{
			iC.ParentPos=osC.reserve((uint)CuadDisk.DiskSize(),1);
			if(op == 1)
			{
				ulong aux = iC.RangeStart;
				iC.RangeStart = 0;
				iC.sizeRan = 0;
				if(headBlock.readElems(os,aux,new  HeadBlock.funReadBlock(this.copyBlock),iC,null,null)!=0)
					return 1;
			}
			for(short j=0;j<2;j++)
			{
				if(iC.subCells[j]!=null && this.wtCell(iC.subCells[j],level,ran,param,op)!=0)
					return 1;
			}
			cuadWR.Set(iC.RangeStart,iC.DataStart,iC.sizeRan,iC.sizeDat,(iC.subCells[0]!=null ? iC.subCells[0].ParentPos : 0),
				(iC.subCells[1]!=null ? iC.subCells[1].ParentPos : 0),iC.nElem);
			cuadWR.write(osC,iC.ParentPos);
			return 0;
		}
		
		/* =WRITE INDEX=
		*=Parameters=
		*hC .- HeadCache structure that allows access to the cache 
		*
		*/
		public int writeIndex(HeadCache hC, ManHash mH,short finalPass)
		{
			// Cell tree first, then the hash table (returning 1 if that fails), then the header at
			// position 0, which needs posCuad, posHash and posDataSet.
			short rtwr=this.wtCell(cuad.cuadIni,0,null,null,finalPass);
			hC.posCuad = cuad.cuadIni.ParentPos;
		
			if(mH.write(osC)!=0) return 1;
			hC.posHash = mH.posFic; 

			int rhc = hC.write(osC,0);
			return 0;
		}
	}
}
