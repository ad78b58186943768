/*
 * Exports cached spatial data for each layer the database lists, and loads one cache file into
 * memory. The static ChangesCache entry points query the layer list, a version number and a mode
 * string, create the output directory and pass each layer row to a new CacheCreate; the changes
 * exports then write a manifest. CacheUnit opens one cache file. It reuses a unit already held in
 * the static instances table when the file name or the leading bytes match; otherwise it builds
 * one ElemDat per manifest row. It registers those ElemDat objects in a CacheGlob shared by the
 * units opened with it. ProcessElement turns each element it receives into rows of the shared
 * CacheGlob tables or hands it to a callback, and throws when a row limit runs out.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.IO.Compression;
using Bratetia.Spatial;
using Bratetia.Geometry;
using Bratetia.Data.DataUtils;


namespace Bratetia.Data
{
	/// <summary>
	/// Holds only static entry points; the public constructor keeps no state.
	/// </summary>
	public class ChangesCache
	{
        public ChangesCache() { }
        /// <summary>
        /// Returns every layer row when layerOid is empty; otherwise it returns the rows selected
        /// by appending layerOid to the query text. setConex supplies the command and adapter for
        /// the connection, and the connection is assigned before Fill runs.
        /// </summary>
        private static DataSet getLayersG(IDbConnection con, string layerOid)
        {
            DataSet ds = new DataSet("layerG");
            short itypeC = 0;
            IDbCommand cmd = null;
            IDbDataAdapter da = null;
             
            CacheCreate.setConex(con,ref cmd,ref da, ref itypeC);
            cmd.Connection = con;
            if (layerOid == "")
            {
                da.SelectCommand.CommandText = lang.tag0299;
            }
            else
            {
                da.SelectCommand.CommandText = lang.tag0300 + layerOid;
            }
            da.Fill(ds);
            return ds;
        }
        /// <summary>
        /// Builds a name from the first row the query on nameLayer returns for oid. The name starts
        /// with the geomCol value, which gets lang.tag0035 in front when it is shorter than two
        /// characters. When codeCol is neither null nor empty, lang.tag0003 and the codeCol value
        /// are appended. Example: a value "7" becomes lang.tag0035 + "7". A query that returns no
        /// row makes Rows[0] throw.
        /// </summary>
        private static string genName( IDbConnection con,string geomCol,  string codeCol, 
          int oid, string nameLayer) 
        {
            DataSet ds = new DataSet("genName");
            short itypeC = 0;
            IDbCommand cmd = null;
            IDbDataAdapter da = null;
            
            CacheCreate.setConex(con,ref cmd,ref da, ref itypeC);
            cmd.Connection = con;
            da.SelectCommand.CommandText = lang.tag0033 + nameLayer + lang.tag0034 + oid.ToString(); 
            int nr = da.Fill(ds);

            string namefile = ds.Tables[0].Rows[0][geomCol].ToString();
            if (namefile.Length < 2)
                namefile = lang.tag0035 + namefile;
            if (codeCol!=null)
            {
                if (codeCol != "")
                {
                    namefile += lang.tag0003 + ds.Tables[0].Rows[0][codeCol].ToString();
                }
            }
            return namefile;
        
        }

        /// <summary>
        /// Reads the first column of the first row as an Int32. getCachesAll uses it as maxversion
        /// when it is given -1, and getChangesAllGen passes it to CacheCreate in the same argument
        /// position.
        /// </summary>
        private static int getLatMax( IDbConnection con) 
        {
            DataSet ds = new DataSet();
            short itypeC = 0;
            IDbCommand cmd = null;
            IDbDataAdapter da = null;
            
            CacheCreate.setConex(con,ref cmd,ref da, ref itypeC);
            cmd.Connection = con;
        
            da.SelectCommand.CommandText = lang.tag0036;
            int nr = da.Fill(ds);
            return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
        }
		
		/// <summary>
		/// Returns the first cell of its query as a string; the cast throws when that cell is
		/// DBNull or not a string. The result becomes part of every output file path.
		/// </summary>
		private static string getModeOracle(IDbConnection con)
		{
            DataSet ds = new DataSet();
            short itypeC = 0;
            IDbCommand cmd = null;
            IDbDataAdapter da = null;
            IDbConnection corA =CacheCreate.setConex(con,ref cmd,ref da, ref itypeC);
            cmd.Connection = con;
        
            da.SelectCommand.CommandText = lang.tag0037;
            int nr = da.Fill(ds);
            return (string)(ds.Tables[0].Rows[0].ItemArray[0]);
		}

        /// <summary>
        /// Exports changes from minvp for every layer into dirOut, then writes a manifest there.
        /// With minvp of -1 the start version is read first from dirCache and then from dirOut, so
        /// a readable dirOut overrides dirCache. A failure to open either one is swallowed and
        /// keeps the previous value, so -1 remains when neither opens.
        /// </summary>
        public static void getChangesAllGen(IDbConnection con, int minvp,
            string dirCache, string dirOut, long layerCode, long[] oids) 
        {
        
            int versionIni = minvp;
            DataSet dsC1 = getLayersG(con, "");
            // One disk helper is shared by every CacheCreate in the loop; its first two sizes are
            // 64 MiB (67,108,864 bytes) and 4 KiB (4,096 bytes).
            IOdisk iod = new IOdisk(64 * 1024 * 1024, 4 * 1024, 3);

            System.GC.Collect();

            ParamCuad pc;
            string PathLib = System.Environment.GetEnvironmentVariable(lang.tag0040 );
            string modeMan = getModeOracle(con);
            int latMax = getLatMax(con);

            ManCache mcac = null;
            if (versionIni == -1)
            {
                mcac = null;
                if (dirCache != null)
                {
                    try
                    {
                        mcac = new ManCache(dirCache, lang.tag0041);
                        versionIni = mcac.DameVersion();
                        // The cache is closed right away because only its version is needed here.
                        mcac.close();
                        mcac = null;
                    }
                    catch
                    {
                        // forceClose releases a cache that opened but failed while its version was
                        // read; mcac is still null when the constructor itself threw.
                        if (mcac != null) mcac.forceClose();
                        mcac = null;
                    }
                }

                try
                {
                    mcac = new ManCache(dirOut, lang.tag007);
                    versionIni = mcac.DameVersion();
                    mcac.close();
                    mcac = null;
                }
                catch
                {
                    if (mcac != null) mcac.forceClose();
                    mcac = null;
                }

            }

            // Each layer row supplies four unsigned values and one double for its ParamCuad, plus
            // the name and short values for its CacheCreate; a null or non-numeric cell makes
            // these Convert calls throw.
            foreach (DataRow fila in dsC1.Tables[0].Rows)
            {
                pc = new ParamCuad(Convert.ToUInt32(fila[lang.tag0042]),
                    Convert.ToUInt32(fila[lang.tag0043]), Convert.ToUInt32(fila[lang.tag0044]),
                    Convert.ToUInt32(fila[lang.tag0045]), Convert.ToDouble(fila[lang.tag0046]));

                // CreateDirectory has no effect when dirOut already exists, so the calls after the
                // first row change nothing.
                System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(dirOut);

                // Passes mode 1, versionIni and latMax, with an output path built from dirOut,
                // lang.tag0099, the mode string, lang.tag0003 and the trimmed layer name; the
                // object is not referenced after construction.
                CacheCreate cc = new CacheCreate(1, versionIni, latMax, null, pc, PathLib + lang.tag0098,
                        dirOut + lang.tag0099 + modeMan + lang.tag0003 +
                        Convert.ToString(fila[lang.tag0047]).Trim(), con, 
                        Convert.ToInt16(fila[lang.tag0048])
                        , iod, Convert.ToInt16(fila[lang.tag0049]), 0, -1, null, null, 
                        null, null, null, layerCode, oids );
            }
            // Runs once, after the loop has handled every layer row.
            genManifiest(dirOut);
        }
		
		/// <summary>
		/// Función que exporta los elementos cacheados de una conexión
		/// </summary>
		/// <param name="con">Conexión de la que queremos recuperar los elementos</param>
		/// <param name="maxversion">máxima versión que se recuperará</param>
		/// <param name="dirOut">directorio de salida</param>
		/// <param name="layerCode">oid del layer del cual queremos recuper elementos</param>
		/// <param name="oids">lista oids de elementos que deseamos exportar</param>
        public static void getCachesAll(IDbConnection con, int maxversion, string dirOut,
            long layerCode, long[] oids)
        {
            DataSet dsC1 = getLayersG(con, "");
            IOdisk iod = new IOdisk(64 * 1024 * 1024, 4 * 1024, 3);

            

            ParamCuad pc;
            string PathLib = System.Environment.GetEnvironmentVariable(lang.tag0040);
            string modeMan = getModeOracle(con);
            // A maxversion of -1 is replaced by getLatMax. This export starts at version 0 in mode
            // 0, and unlike the changes exports it neither forces a collection nor writes a
            // manifest.
            if (maxversion==-1)
            {
                maxversion = getLatMax(con);
            }

            foreach (DataRow fila in dsC1.Tables[0].Rows)
            {
                pc = new ParamCuad(Convert.ToUInt32(fila[lang.tag0042]),
                    Convert.ToUInt32(fila[lang.tag0043]), Convert.ToUInt32(fila[lang.tag0044]),
                    Convert.ToUInt32(fila[lang.tag0045]), Convert.ToDouble(fila[lang.tag0046]));

                DirectoryInfo di = Directory.CreateDirectory(dirOut);
                                
                // The path here gets lang.tag0050 after the layer name, which the changes exports
                // do not add.
                CacheCreate cc = new CacheCreate(0, 0, maxversion, null, pc, PathLib + lang.tag0098,
                        dirOut + lang.tag0099 + modeMan + lang.tag0003 +
                        Convert.ToString(fila[lang.tag0047]).Trim() + lang.tag0050, con, 
                        Convert.ToInt16(fila[lang.tag0048])
                        , iod, Convert.ToInt16(fila[lang.tag0049]), 0, -1, null, null, null, 
						null, null,
						layerCode, oids  );
			}
		}
		/// <summary>
        ///  Función que exporta los elementos cacheados de una conexión y de distintos ficheros
        /// </summary>
        /// <param name="con">Conexión de la que queremos recuperar los elementos</param>
        /// <param name="minvp">mínima versión que se recuperará </param>
        /// <param name="dirCache">Directorio que utiliza la aplicación para cachear índices y datos </param>
        /// <param name="dirOuts">directorio del proyecto en el que se exportarán los ficheros y de la tabla (elemento administrativo)</param>
        /// <param name="layerCode">identificador del grupo de tablas</param>
        /// <param name="oids">lista de identificadoreas de Oids</param>
        /// <param name="prefixDir">prefijo de los directorios de salida</param>
        public static void getChangesAll(IDbConnection con, int minvp,
            string dirCache, string dirOuts, long layerCode, long[] oids,string prefixDir) 
        {
            if (layerCode > 0)// Si tenemos preseleccionada el layer
            {
                string modeMan = "";
                string dirOut;


                // The table name for the layer comes from the first row of this lookup; when the
                // lookup returns no row, Rows[0] throws.
                DataTable dtNameTabla = ExtracUtils.SelectInDataTable(con, lang.tag0901 + layerCode);


                modeMan = dtNameTabla.Rows[0][lang.tag0902].ToString();// cargamos el nombre de la tabla

                // Buscamos
                string geomCol, dnOidCol, codeCol, nameTab;
                // Only codeCol and nameTab are used below. genName receives codeCol as the column
                // for the base name, nameTab as the column for the appended part, and modeMan as
                // the table.
                ExtracUtils.GetCodeColumns(con, layerCode, out geomCol, out dnOidCol, out codeCol, out nameTab);

                // Each oid gets its own directory and a full single-oid export, including its own
                // manifest. Example: prefixDir "p" and a generated name "N" give dirOuts +
                // lang.tag0099 + "pN".
                foreach (long eoid in oids) {
                    // The unchecked cast keeps only the low 32 bits, so an oid above int.MaxValue
                    // becomes a different, possibly negative number.
                    int oid = (int)eoid;

                   
                    string namefile = genName( con,codeCol, nameTab, oid, modeMan);
                    dirOut = dirOuts +  lang.tag0099 + prefixDir + namefile;

                    // The directory is created here before the export; the second CreateDirectory
                    // inside getChangesAllGen then has no effect.
                    DirectoryInfo di = Directory.CreateDirectory(dirOut);

                    
                    getChangesAllGen(con, minvp,
                          dirCache, dirOut, layerCode, new long[] { oid });
                    
                }
                return;
            }
            // When layerCode is zero or less, all oids go to one export in dirOuts, with no
            // per-oid directories and without prefixDir.
            getChangesAllGen(con, minvp,
                 dirCache, dirOuts, layerCode, oids);
		}

        /// <summary>
        /// Same flow as the single-directory overload, except that ManCache receives the whole
        /// dirCache array when the start version is looked up; a null array skips that step.
        /// </summary>
        public static void getChangesAllGen(IDbConnection con, int minvp,
            string[] dirCache, string dirOut, long layerCode, long[] oids) 
        {

            int versionIni = minvp;
            DataSet dsC1 = getLayersG(con, "");
            IOdisk iod = new IOdisk(64 * 1024 * 1024, 4 * 1024, 3);

            System.GC.Collect();

            ParamCuad pc;
            string PathLib = System.Environment.GetEnvironmentVariable(lang.tag0040);
            string modeMan = getModeOracle(con);
            int latMax = getLatMax(con);

            ManCache mcac = null;
            if (versionIni == -1)
            {
                mcac = null;
                if (dirCache != null)
                {
                    try
                    {
                        mcac = new ManCache(dirCache, lang.tag0041);
                        versionIni = mcac.DameVersion();
                        mcac.close();
                        mcac = null;
                    }
                    catch
                    {
                        if (mcac != null) mcac.forceClose();
                        mcac = null;
                    }
                }

                try
                {
                    // A version read from dirOut overrides whatever the dirCache list gave.
                    mcac = new ManCache(dirOut, lang.tag007);
                    versionIni = mcac.DameVersion();
                    mcac.close();
                    mcac = null;
                }
                catch {
                    if (mcac != null) mcac.forceClose();
                    mcac = null;
                }

            }

            foreach (DataRow fila in dsC1.Tables[0].Rows)
            {
                pc = new ParamCuad(Convert.ToUInt32(fila[lang.tag0042]),
                    Convert.ToUInt32(fila[lang.tag0043]), Convert.ToUInt32(fila[lang.tag0044]),
                    Convert.ToUInt32(fila[lang.tag0045]), Convert.ToDouble(fila[lang.tag0046]));

                System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(dirOut);

                CacheCreate cc = new CacheCreate(1, versionIni, latMax, null, pc, PathLib + lang.tag0098,
                        dirOut + lang.tag0099 + modeMan + lang.tag0003 +
                        Convert.ToString(fila[lang.tag0047]).Trim(), con, 
                        Convert.ToInt16(fila[lang.tag0048])
                        , iod, Convert.ToInt16(fila[lang.tag0049]), 0, -1, null, null,
                        null, null, null, layerCode, oids );
            }
            genManifiest(dirOut);
        }
		
		/// <summary>
        ///  Función que exporta los elementos cacheados de una conexión y de distintos ficheros
        /// </summary>
        /// <param name="con">Conexión de la que queremos recuperar los elementos</param>
        /// <param name="minvp">mínima versión que se recuperará </param>
        /// <param name="dirCache">Lista de los directorios que utiliza la aplicación para cachear índices y datos </param>
        /// <param name="dirOuts">directorio del proyecto en el que se exportarán los ficheros y de la tabla (elemento administrativo)</param>
        /// <param name="layerCode">identificador del grupo de tablas</param>
        /// <param name="oids">lista de identificadoreas de Oids</param>
        /// <param name="prefixDir">prefijo de los directorios de salida</param>
        public static void getChangesAll(IDbConnection con, int minvp,
            string[] dirCache, string dirOuts, long layerCode, long[] oids,string prefixDir ) 
        {
            if (layerCode > 0)// Si tenemos preseleccionada el layer
            {
                string modeMan = "";
                string dirOut;


                DataTable dtNameTabla = ExtracUtils.SelectInDataTable(con, lang.tag0901 + layerCode);


                modeMan = dtNameTabla.Rows[0][lang.tag0902].ToString();// cargamos el nombre de la tabla

                // Buscamos
                string geomCol, dnOidCol, codeCol, nameTab;
                ExtracUtils.GetCodeColumns(con, layerCode, out geomCol, out dnOidCol, out codeCol, out nameTab);

                // Same per-oid split as the single-directory overload; the dirCache array is
                // passed through unchanged.
                foreach (long eoid in oids) {
                    int oid = (int)eoid;

                    string namefile = genName( con,codeCol, nameTab, oid, modeMan);
                    dirOut = dirOuts + lang.tag0099 + prefixDir + namefile;

                    

                    DirectoryInfo di = Directory.CreateDirectory(dirOut);

                    
                    getChangesAllGen(con, minvp,
                          dirCache, dirOut, layerCode, new long[] { oid } );
                    
                }
                return;
            }
            getChangesAllGen(con, minvp,
                 dirCache, dirOuts,layerCode, oids);

		}
		/// <summary>
		/// Función que genera el fichero con todos los ficheros de IS-DATOS existentens
		/// </summary>
		/// <param name="directory">Directorio en el que se generará el fichero.</param>
		private static void  genManifiest(string directory) 
		{
			ManCache mc = null;
			// Clearing the shared CacheUnit registry stops the ManCache opened here from reusing
			// units registered by earlier opens, so its units are built from the files as they are
			// now.
			CacheUnit.instances.Clear();
            try
            {
                mc = new ManCache(directory, lang.tag007);

				// The manifest path is the directory followed by lang.tag0051.
				mc.genManifiest(directory + lang.tag0051);
				
				mc.close();
			} 
			catch (Exception ex ) 
			{
				if (mc != null )
					mc.forceClose();
				mc=null;
				// Rethrows as a plain Exception that carries only the original's message and stack
				// trace as text; the original is not set as InnerException.
				throw new Exception(lang.tag0052 + ex.Message + ex.StackTrace);
			}
		}

       
	}

	/// <summary>
	/// State shared by the CacheUnits opened with it: the layer registry that AddNewLayer fills,
	/// the output tables that EnsureTable creates, and the filters and callbacks that
	/// ProcessElement checks.
	/// </summary>
	public class CacheGlob
	{

		/// <summary>
		/// Keyed by entity name. Each value is a SortedList keyed by the same name that holds the
		/// ElemDat, so only the first ElemDat registered for a name is kept.
		/// </summary>
		public System.Collections.SortedList layers = new System.Collections.SortedList(16);
		internal System.Data.DataSet layerData;
		/// <summary>
		/// Maps an entity name to the Rows collection of its table in layerData.
		/// </summary>
		internal System.Collections.SortedList rowIndex;
		internal Rangee ranges;
		public int nelemsRan = 0;
		public DataCallBack funRead = null;
		public object parameters = null;
		/// <summary>
		/// Flat groups of five ints per entry, read by CheckRangeVersion: a version, then four
		/// bounds compared with the element's MinX, MinY, MaxX and MaxY.
		/// </summary>
		public int[] ranVersion = null;
		/// <summary>
		/// A value of -1 turns the bound off; otherwise CheckRangeVersion keeps versions above
		/// versionMinGet and up to versionMaxGet.
		/// </summary>
		public int versionMinGet;
		public int versionMaxGet;
		public byte[] bufele ;
		public byte[] bufele1;
		public ProcRegCache funProc = null;


		public static NSpring.Logging.Logger logger;

		/// <summary>
		/// op 0 or 1 disposes layerData with its tables and starts a new empty DataSet. Any other
		/// op keeps the tables and their columns but removes their rows. Both paths start a new,
		/// empty rowIndex.
		/// </summary>
		internal void Reset(short op)
		{
			
			if (op == 1 || op == 0)
			{
				if (layerData != null) layerData.Dispose();
				rowIndex = new System.Collections.SortedList(3);
				layerData = new DataSet("cacheglob");
			}
			else
			{
				if (layerData != null)
				{
					if (layerData.Tables != null)
					{
                        for (short i = 0; i < layerData.Tables.Count; i++)
                        {
                            layerData.Tables[(int)i].Clear();
                        }
					}
				}
				rowIndex = new System.Collections.SortedList(3);
			}
			
		}
	}

	/// <summary>
	/// One open cache file. Its tables are described by the BRATETIA_MANIFIEST table stored inside
	/// the file.
	/// </summary>
	public class CacheUnit
	{
        public IndexCuad iCuad;
        public HeadCache head = new HeadCache();
        public ManHash mHash = new ManHash(0);
        public StreamPag pageStream;
        public DataSet dsDat = new DataSet();
        public ElemDat[] elemData;
        public short use = 0;
        public short useChanges = 0;
        public short ntables = 0;
        public CacheGlob glob;
        public System.String nameFile;
        /// <summary>
        /// Registry shared by all units, keyed by main stream name and also by byte-sum hash when
        /// that sum is positive. Hashset looks units up here, and genManifiest clears it.
        /// </summary>
        internal static System.Collections.Hashtable instances = new System.Collections.Hashtable();
        internal static bool synchronizedFlag = false;
        /// <summary>
        /// Counts ProcessElement calls; gcCounter drives a forced collection every 20000 calls.
        /// </summary>
        private int processedCount = 0;
        private int gcCounter = 0;
        /// <summary>
        /// Number of DataSet tables beyond the manifest rows; ProcessElement adds it to a table
        /// index to find the matching table in dsDat.
        /// </summary>
        int numTVirtual = 0;
        public ManCache manCache;
        /// <summary>
        /// Holds up to the first 16000 bytes of the serialized DataSet, padded with zeros, so that
        /// units with the same hash can be compared byte for byte.
        /// </summary>
        private byte[] hList;

		internal CacheUnit(string PathIndexData, IOdisk iod, CacheGlob cg, ManCache mc, short rowsLimit)
		{
			byte indConst = 0;
			bool firstExt = true;
			
			CacheUnit cu = null;
			long hashSet = 0;
			bool ensameHash = false;

			glob = cg;
			this.manCache = mc;
			manCache.LogMessage(lang.tag0053 + PathIndexData);
			pageStream = new StreamPag(PathIndexData,1, rowsLimit, iod);
			if (pageStream==null) return;

			manCache.LogMessage(lang.tag0054);

			// Hashset reads the header and returns an already-loaded unit when the file name or
			// the leading bytes match. It returns null when dsDat was just loaded from this file,
			// so the descriptions must be built from its manifest.
			if ((cu = Hashset(ref hashSet,ref ensameHash)) == null)
			{


				ntables = (short)dsDat.Tables["BRATETIA_MANIFIEST"].Rows.Count;
				elemData = new ElemDat[ntables];
				// Reset(1) replaces the shared layerData and rowIndex, so tables left by any unit
				// opened earlier on this glob are dropped.
				glob.Reset(1);

				nameFile = PathIndexData;

				foreach (DataRow iRow in dsDat.Tables["BRATETIA_MANIFIEST"].Rows)
				{
					elemData[indConst] = new ElemDat(2048000, glob);
					elemData[indConst].tableName = iRow["TABLE_NAME"].ToString();
					elemData[indConst].entityName = iRow["MODE_"].ToString();
					elemData[indConst].nTable = indConst;
					elemData[indConst].CacheEntry=this ;
					// The relations must exist before the first addDesc, which receives them by
					// name; they are added only once for this DataSet.
					if(firstExt)
					{
						firstExt = false;
						addRelations(dsDat);
					}

					short errorCode = elemData[indConst].addDesc(iRow,dsDat.Relations["ESTRUCTURA"],
						dsDat.Relations["CAMPO"],dsDat.Relations["LAYER_COLUMNS"]);

					elemData[indConst].entityName = iRow["MODE_"].ToString();
					AddNewLayer(elemData[indConst]);
					elemData[indConst].NeedsReload = elemData[indConst].HasDynamicField () ;

					indConst++;
				}

				
				// Tables beyond the manifest-described ones are counted here; with 12 tables and 9
				// manifest rows this gives 3.
				numTVirtual = dsDat.Tables.Count -  indConst;
				indConst = 0;
				// A sum of zero is not registered by hash, but the stream name key is added on
				// this path every time; Hashtable.Add throws when a key is already present.
				if (hashSet > 0) 
				{ 
					instances.Add(hashSet, this); 
				}
				instances.Add(pageStream.MainStream.Name, this); 
			}
			else 
			{
				// Reuse path: copies names and descriptions from the matching unit and shares its
				// dsDat, while each new ElemDat still points at this unit and the shared glob.
				ntables = cu.ntables;
				elemData = new ElemDat[ntables];

				glob.Reset(1);

				nameFile = PathIndexData;
				
				for (indConst = 0; indConst < ntables; ++indConst)
				{
					elemData[indConst] = new ElemDat(2048000, glob);
					elemData[indConst].tableName = cu.elemData[indConst].tableName;
					elemData[indConst].entityName = cu.elemData[indConst].entityName;
					elemData[indConst].nTable = indConst;
					elemData[indConst].CacheEntry=this;

                    short errorCode = elemData[indConst].addDesc(cu.elemData[indConst]);

					AddNewLayer(elemData[indConst]);
					elemData[indConst].NeedsReload = cu.elemData[indConst].NeedsReload;
				}

				numTVirtual = cu.numTVirtual;
				dsDat = cu.dsDat;

				// A match by name means this name is already registered, so only a match by hash
				// adds the new name.
				if (!ensameHash) {
					instances.Add(pageStream.MainStream.Name, this); 
				}
			}

			
			// A non-zero result from loading the hash index ends construction early and leaves
			// iCuad null.
			if (mHash.Load(pageStream,head.posHash, 0,0)!=0) return;

			iCuad = new IndexCuad(head.posCuad, pageStream, glob);
			iCuad.param = new ParamCuad();

			// A posParam of 0 means no stored parameters, so ParamCuad keeps its defaults.
			if (head.posParam != 0) iCuad.param.ReadParams(pageStream,head.posParam);
			manCache.LogMessage(lang.tag0055);
		
		}

		/// <summary>
		/// Creates the per-entity list on first use; a later ElemDat whose entity name is already
		/// present is not added.
		/// </summary>
		private void AddNewLayer(ElemDat eDatN)
		{
            SortedList l;
            if ((l = (SortedList)glob.layers[eDatN.entityName]) == null)
            {
                glob.layers.Add(eDatN.entityName, l = new SortedList(4));
            }
            if (l[eDatN.entityName] == null)
            {
                l.Add(eDatN.entityName, eDatN);
            }
		}

        /// <summary>
        /// Runs only for grouped tables (add == 2). It drops every column whose field is not marked
        /// extractOnly == 1, leaving the columns in the order ProcessElement fills them.
        /// </summary>
        private void fillMano(DataTable dr, ElemDat eDatW)
        {
            if (eDatW.add == 2)// Solo contiene informacion de un campo
            {
                for (short i = 0; i < eDatW.FieldsByName.Count; i++)
                {
                    tabCampos dw = eDatW.OrderedFields[i];
                    if (dw.extractOnly != 1){
                        dr.Columns.Remove(dw.name);
                    }
                
                }
                
            }
        }
		/// <summary>
		/// Creates the output table for an entity once, as a schema-only clone of the source table
		/// renamed to entityName and registered in rowIndex; later calls for that entity do
		/// nothing. Except when add == 22, constraints are removed and BeginLoadData suspends
		/// notifications, index upkeep and constraint checks while rows load.
		/// </summary>
		internal void EnsureTable(ElemDat eDatP)
		{
			if (this.glob.layerData.Tables[eDatP.entityName] == null) 
			{
                DataTable dn;
                this.glob.layerData.Tables.Add(dn = this.dsDat.Tables[eDatP.tableName].Clone());

                if (eDatP.add != 22)
                {
                    dn.Constraints.Clear();
                    fillMano(dn, eDatP);
                    dn.BeginLoadData();
                }
                else{
                    fillMano(dn, eDatP);
                }
                dn.TableName = eDatP.entityName;
                this.glob.rowIndex.Add(eDatP.entityName, dn.Rows);
            }
		}

		private CacheUnit Hashset(ref long hashSet, ref bool ensameHash)
		{
			int xlen;
			int lenarr=16000;
			CacheUnit r = null;

			// The header supplies the positions used later: posDataSet here, and posHash, posCuad
			// and posParam in the constructor.
			head.ReadHeader(pageStream,0);

			hashSet = 0;
			// ensameHash stays true only when the unit is found by stream name.
			ensameHash = true;
			if (!synchronizedFlag)
			{
				Hashtable.Synchronized(instances);
				synchronizedFlag = true;
			}

			if ((r = (CacheUnit)instances[pageStream.MainStream.Name]) != null)
			{
				return r;
			}
			ensameHash = false;
			
			// The DataSet is stored at posDataSet as a length, followed by that many bytes from
			// posDataSet + 4.
			xlen = pageStream.readD(head.posDataSet);
			
			// GetBuffer returns the stream's underlying array, which this capacity sizes to xlen +
			// 1 bytes.
			System.IO.MemoryStream ms = new MemoryStream(xlen+1);
			long mm = ms.Seek(0,SeekOrigin.Begin);
			pageStream.readD(head.posDataSet + 4L,ms.GetBuffer (),xlen,ms);
			hList = new byte [lenarr];
		  
			// For data shorter than 16000 bytes only the buffer length is copied; hList keeps its
			// 16000 length with a zero tail, so sameBytes compares arrays of equal length.
			if (lenarr > ms.GetBuffer().Length) lenarr = ms.GetBuffer().Length;
			
			Buffer.BlockCopy(ms.GetBuffer() ,0,hList,0,lenarr);
		
			int hi = hList.GetHashCode();
			hashSet = 0;
			// The hash key is the plain sum of the copied bytes; for example, leading bytes 1, 2,
			// 3 give 6. Different files can share a sum, so a hit is confirmed with sameBytes.
			for (int hindex =0;hindex < lenarr;hindex++) hashSet += hList[hindex];

			if ((r = (CacheUnit)instances[hashSet]) != null)
			{
				
				if (sameBytes(r.hList, hList))
				{
					return r;
				}
			}
			// Not found: dsDat is replaced with the tables deserialized from the file.
			dsDat.Tables.Clear();
			// With out64, DN_OID and DN_ENTITYID columns are widened to Int64. The type is changed
			// on an empty clone because a DataColumn's DataType cannot change once it holds data,
			// and the rows are then imported.
			if (manCache.out64)
			{
                DataSet m = new DataSet();
				m = Bratetia.Data.DataUtils.DataTableStream.ReadDataSet(ms.GetBuffer());
                
				for (short ki =0;ki <m.Tables.Count;ki++) 
				{
					DataTable cm = m.Tables[ki];
					if (cm.Columns["DN_OID"] != null || cm.Columns["DN_ENTITYID"] != null)
					{
						DataTable src = cm;
						cm = cm.Clone();
						if (cm.Columns["DN_OID"] != null) cm.Columns["DN_OID"].DataType = System.Type.GetType("System.Int64");
						if (cm.Columns["DN_ENTITYID"] != null) cm.Columns["DN_ENTITYID"].DataType = System.Type.GetType("System.Int64");
						foreach (DataRow srcRow in src.Rows) cm.ImportRow(srcRow);
					}
					dsDat.Tables.Add(cm.Copy());
				}
			}
			else
				dsDat = Bratetia.Data.DataUtils.DataTableStream.ReadDataSet(ms.GetBuffer());

			// null tells the constructor to build descriptions from the freshly loaded dsDat.
			return null;
		}

		/// <summary>
		/// False when either array is null or the lengths differ; otherwise true only if every byte
		/// matches.
		/// </summary>
		private static bool sameBytes(byte[] a, byte[] b)
		{
			if (a == null || b == null || a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
			return true;
		}

		/// <summary>
		/// Adds ESTRUCTURA, from manifest TABLE_NAME to BRATETIA_ESTRUCTURA.DN_MODE, and CAMPO,
		/// from manifest ID_DATOS to BRATETIA_CAMPO.DN_MODE. With createConstraints true, each
		/// relation adds a unique constraint on the parent and a foreign key on the child, so
		/// adding fails on repeated parent values or orphan child values.
		/// </summary>
		private void addRelations(DataSet dst)
		{
            DataRelation drn = new DataRelation("ESTRUCTURA", dst.Tables["BRATETIA_MANIFIEST"].Columns["TABLE_NAME"],
                dst.Tables["BRATETIA_ESTRUCTURA"].Columns["DN_MODE"], true);
			
          
            this.dsDat.Relations.Add(drn);
            DataRelation dre = new DataRelation("CAMPO", dst.Tables["BRATETIA_MANIFIEST"].Columns["ID_DATOS"],
                dsDat.Tables["BRATETIA_CAMPO"].Columns["DN_MODE"], true);
			dst.Relations.Add(dre);
		}

        internal int ProcessElement(ElemDat eDatP, Rangee ran)
		{
         
			// nTable from eDatP selects this unit's own ElemDat, which holds the read state,
			// delete flag, add mode and row limit checked below.
			ElemDat eDatM = elemData[eDatP.nTable];
			System.Data.DataTable dtM = dsDat.Tables[eDatP.nTable + numTVirtual];

			// Pending changes abort processing with OperationCanceledException before either
			// counter moves.
			if (manCache.ChangesPending) throw new System.OperationCanceledException();
			this.processedCount++;
            int  orden;
            this.gcCounter++;
			// Collects on the first call and on every 20000th call after it: gcCounter 1, 20001,
			// 40001.
			if ((this.gcCounter - 1) % 20000 == 0) System.GC.Collect();

			// A funProc callback replaces all other handling: no read, range tracking, delete or
			// row insert takes place, and its result is ignored.
			if (glob.funProc !=null)
			{
				short er = glob.funProc.procReg(eDatP);
				return 0;
			}




			if (eDatM.needRead != 0) 	
			{ 
				int errorcode = eDatM.getRow(); 
			}
			
			// Para trazar el rango máximo
			if (glob.ranges!=null)
			{
				glob.ranges.addRan(eDatM.Ranges);
				glob.nelemsRan++;
			}
		
			if (eDatM.forDelete == 1)// Las lineas borradas
			{
				int forDelete = eDatM.delete();
			}
			else if (eDatM.add != 0)
			{
                if (eDatM.PendingCount != 0)// Si existe limitación
                {
                    // orden gets the count from before the decrement, so a limit of 3 lets two
                    // rows through and throws on the third (orden 3, 2, then 1). The count is then
                    // 0, and later calls skip the check.
                    if ((orden=eDatM.PendingCount--) < 2) // Controlamos filas máximas para filtros
                    {
                        if (eDatM.add == 1)// Elementos geométricos
                        {
                            // For geometric layers the rows gathered so far are discarded before
                            // the limit exception is thrown.
                            DataTable dtm = glob.layerData.Tables[eDatP.entityName];
                            if (dtm != null){
                                dtm.Clear();
                            }
                            
                        }
                        if (glob.funRead != null)//Si existe función de callback, devuelve exception tipo callback
                        {
                            throw new RowsLimitCallbackException(lang.tag0057);

                        }
                        else
                        {
                            throw new RowsLimitException();
                        }
                    }
                }

                // A missing table means EnsureTable was not called for this entity, so the element
                // is skipped.
                DataTable dt = this.glob.layerData.Tables[eDatP.entityName];
                if (dt == null){ 
                    return 0;
                }

				if (this.glob.funRead != null)
				{
                    long t1 = System.DateTime.Now.Ticks;
                    Object[] cbPar;
      
					if (glob.parameters != null && eDatP.operacion == 5)// Hecho por compatibilidad con versiones anteriores
					{
						// Passes four values (the parameters, the new row, the file version and
						// the last change) with null as the second argument, and leaves the row in
						// the table.
						cbPar = new Object[4];
						cbPar[0]= glob.parameters;
						DataRow dy = dt.Rows.Add(eDatP.val);		
						cbPar[1]= dy ;
						cbPar[2] = eDatP.CacheEntry.head.version;
						cbPar[3] = eDatP.CacheEntry.head.lastChange;
						glob.funRead(cbPar,null);
					}
					else
					{
						// Other callback cases go through fill_dr, which leaves the table empty
						// afterwards.
						fill_dr(dt,eDatP);
					}



                    // Time spent in the callback, measured in DateTime ticks of 100 ns, is added
                    // to the disk's TotalLength.
                    pageStream.Disk.TotalLength = pageStream.Disk.TotalLength + (System.DateTime.Now.Ticks - t1);
				}
				else if (eDatM.add == 1)
				{

                    if (eDatM.KeyLookup == null)
                    {
                        eDatM.KeyLookup = new System.Collections.Hashtable();
                    }

                    // A row is added when no version ranges are set or CheckRangeVersion accepts
                    // the element. A non-negative ManCache.fixedRows caps the table; for example,
                    // 100 stops adding once 100 rows exist, and 0 adds none.
                    if (this.glob.ranVersion == null || CheckRangeVersion(this.glob.ranVersion,ran, eDatP) )
					{
                        if (ManCache.fixedRows < 0 || ManCache.fixedRows > dt.Rows.Count)
							dt.Rows.Add(eDatP.val);
					}

				}
                // Si es de tipo 2 (Agrupado)
                else if (eDatM.add == 2)
				{

                    if (eDatM.KeyLookup == null)
                    {
                        eDatM.KeyLookup = new System.Collections.Hashtable();
                    }

                    // Grouped tables keep one row per distinct value at BlockIndex, checked
                    // against eDatP.KeyLookup with a linear ContainsValue scan.
                    if (eDatP.KeyLookup.ContainsValue(eDatP.val[eDatP.BlockIndex])== false )
                    {
                        // A one-column table gets just the key value; otherwise the values of the
                        // extractOnly fields are copied in field order, matching the columns that
                        // fillMano left.
                        if (dt.Columns.Count == 1)
                        {
                            object[] miarr = new object[1];
                            miarr[0] = eDatP.val[eDatP.BlockIndex];
                            dt.Rows.Add(miarr);
                        }
                        else
                        {
                            object[] eldatRed = new object[dt.Columns.Count];

                            short cj = 0;
                            for (short Nc = 0; Nc < eDatP.FieldsByName.Count;Nc++ )
                            {
                                tabCampos qr = eDatP.OrderedFields[Nc];
                                if (qr.extractOnly == 1)
                                {
                                    eldatRed[cj++]   = eDatP.val[Nc];
                                }
                            }

                            DataRow dr = dt.Rows.Add(eldatRed);
                        }

                        // The value is stored under its hash code, while ContainsValue above
                        // compares the values themselves.
                        eDatP.KeyLookup.Add(eDatP.val[eDatP.BlockIndex].GetHashCode(), eDatP.val[eDatP.BlockIndex]);
                    }
                    else if (eDatM.PendingCount != 0)
                    {
                        eDatM.PendingCount++;
                    }
                    

				}

			}		
			return 0;
		}
		/// <summary>
		/// Adds the element as a row so the callback receives a DataRow bound to the table's
		/// columns, then clears the table, so it never holds more than that one row.
		/// </summary>
		private void fill_dr(System.Data.DataTable dc, ElemDat df)
		{
			DataRow dw = dc.Rows.Add(df.val);					

			
			// Generamos evento
			this.glob.funRead(this.glob.parameters,dw);
			dc.Rows.Clear();

		}
		
		 /// <summary>
		 ///  Función que determina si se localiza dentro del rango de versión.
		 /// </summary>
		 /// <param name="arrVersion"></param>
		 /// <param name="ran"></param>
		 /// <param name="edp"></param>
		 /// <returns></returns>
        bool CheckRangeVersion(int[] arrVersion, Rangee ran, ElemDat edp)
        {   
            // Every element passes when there is no version field.
            if (edp.FieldVersion != null)
            {
                int version = System.Convert.ToInt32(edp.val[edp.FieldVersion.orden]);
                // versionMinGet is exclusive and versionMaxGet inclusive: with 10 and 20, version
                // 10 is rejected, 11 and 20 pass, and 21 is rejected.
                if (glob.versionMinGet != -1)
                {
                    if (glob.versionMinGet >= version) return false;
                }
                if (glob.versionMaxGet != -1)
                {
                    if (version > glob.versionMaxGet) return false;
                }
                 // Reads glob.ranVersion in groups of five; an element is rejected when its
                 // version is at most the group's version and its range lies strictly inside the
                 // group's box. Example: with group {15, 0, 0, 100, 100}, version 12 and range
                 // 10..20 on both axes is rejected, while version 16 passes. A length that is not
                 // a multiple of five makes the last group index past the end.
                 int[] ran1 = glob.ranVersion;
                 for (short kd = 0; kd < ran1.Length; kd = (short)(kd + 5)) {
                     if (version < ran1[kd] + 1 && ran.MinX > ran1[kd + 1] && ran.MinY > ran1[kd + 2] && ran.MaxX < ran1[kd + 3] && ran.MaxY < ran1[kd + 4])
                         return false;

                 }
            
                
            }
            return true;
        }

	}
	/// <summary>
	/// Pairs an ElemDat with the CacheUnit that owns it; the constructor sets only these two, and
	/// the other fields keep their initial values.
	/// </summary>
	public class ParamUpdate
	{
        internal ElemDat elemData;
        internal Cuad cell;
	    internal CacheUnit owner;
        internal uint objectId;
		internal bool isActive = true;
        internal bool isNew;
        internal int sequence;
		internal static int BatchSize = 10000;
        public bool isdelete;
		internal System.Collections.ArrayList pendingRows = new System.Collections.ArrayList();
		internal ParamUpdate(ElemDat ed,CacheUnit c)
		{
			elemData = ed;
            owner = c;
		}

       
		
	}
}
