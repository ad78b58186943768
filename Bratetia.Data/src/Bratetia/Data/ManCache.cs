/*
 * Keeps a set of cache units, each opened from one file, and answers queries across them: by
 * attribute values, by object id, by spatial box, or for whole layers. Results go into the shared
 * cacheGlob result DataSet or are passed to a callback. Every query follows the same order.
 * DataExtractOthers first clears all use flags and then marks the requested layers. cacheGlob is
 * reset, reset_extract_tables prepares the output tables, and DataExtractTables, DataById or the
 * quad-tree collector then walks the marked units. The class also applies updates taken from
 * another ManCache, rebuilds a catalog DataSet from the units, and writes index, range and
 * manifest files.
 */
using System;
using NSpring.Logging;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using Bratetia.Data.Internal;
using Internals;
using Bratetia.Globalization;


namespace Bratetia.Data
{
    /// <summary>
    /// Maneja arhivos de Cache-catalogo
    /// </summary>
    public class ManCache
    {
        #region " global variables"

        /// <summary>
        /// Caps the number of matching files accepted from one directory, and is also the file
        /// count given to every IOdisk built by the constructors.
        /// </summary>
        private const short MaxCacheFiles = 1024;

        /// <summary>
        /// Set by MarkDirty and cleared at the start of the private Data overload, DataByAttributes
        /// and DataByOid, so it only covers what happened since the last of those queries began.
        /// </summary>
        internal bool ChangesPending;
        /// <summary>
        /// Units in the order they were opened, until orderUnits sorts them by version. Most loops
        /// run up to nunit while others enumerate the whole array, so the two must agree.
        /// </summary>
        public CacheUnit[] matCache;
        /// <summary>
        /// Either the last unit opened by ManCacheGen or the single unit of the one-file
        /// constructors. Its disk supplies the counters for logging, its DataSet serves
        /// loadDataStruct and its hash serves devNumHash.
        /// </summary>
        private CacheUnit baseUnit;
        internal int RowCount;
        public bool out64;
        private DateTime logStart;
        private string[] cacheFiles;
        private int nunit;
        /// <summary>
        /// Row limits that DataExtractOthers copies into each element's PendingCount when it resets
        /// with endExtract true. maxRowsSelPoint goes to elements that need reloading and
        /// maxRowSelGen to all the others.
        /// </summary>
        public int maxRowsSelPoint;
        public int maxRowSelGen;
        /// <summary>
        /// Raised on entry to DataById and DataFun; DataById lowers it again before it returns.
        /// </summary>
        private short posRan;
        /// <summary>
        /// Assigned from instanceCount only by ManCache(string) and ManCache(string, short). Other
        /// constructors leave it at 0, and it begins every log entry built by BeginLogEntry.
        /// </summary>
        private int instanceId;
        /// <summary>
        /// Together with currentPos and currentIndirect, updated by read_block for each record of
        /// the sequential scan, so they describe the record read last.
        /// </summary>
        internal ElemDat currentElem;
        internal ulong currentPos;
        /// <summary>
        /// Assigned by ManCacheGen; readIndexEXtern and readIndexRan open their files through it.
        /// </summary>
        internal IOdisk io;
        internal int currentIndirect;
        /// <summary>
        /// The inline fields are stored by iniInline and read by execInline: the argument list,
        /// flag array, slot index, callback and callback parameter.
        /// </summary>
        internal ArrayList inlineArgs;
        internal ListBox listBox;
        internal int inlineIndex;
        internal bool[] inlineFlags;
        internal DataCallBack inlineCallback;
        internal object inlineParam;
        /// <summary>
        /// Set to 1 only while BoxRan runs its extraction. DataExtractOthers sets it back to 0 on
        /// every reset.
        /// </summary>
        public short onlyBox;
        /// <summary>
        /// Recomputed by execInline for each inline query; it becomes true when any argument starts
        /// with the range marker.
        /// </summary>
        internal bool hasRangeFilter;
        /// <summary>
        /// Date checked by read_block through validSelect. Each public query sets it before
        /// reading.
        /// </summary>
        internal DateTime dateFilter;
        /// <summary>
        /// Rebuilt by BeginLogEntry and extended by the AppendLogEntry methods before the text goes
        /// to LogMessage.
        /// </summary>
        private StringBuilder logBuffer = new StringBuilder(256);
        /// <summary>
        /// Scratch header reused by create_table_changes, both insert methods and the sequential
        /// scan in DataExtractTables.
        /// </summary>
        private HeadBlock workHead = new HeadBlock();
        /// <summary>
        /// Handed to every CacheUnit this instance opens, so the units and the queries share the
        /// callbacks, result tables, row index and accumulated ranges through this one object.
        /// </summary>
        private CacheGlob cacheGlob = new CacheGlob();

        /// <summary>
        /// Static settings shared by every instance. When an IOdisk is built, sizeCache is
        /// multiplied by 1048576 and blockSizeMb by 1024, so the defaults 16 and 8 give 16,777,216
        /// and 8192. LoadConfig may overwrite them once per process.
        /// </summary>
        public static uint sizeCache = 16;
        internal static int blockSizeMb = 8;
        /// <summary>
        /// Set from the pontstest configuration line; it stays -1 when that line is absent.
        /// </summary>
        internal static int fixedRows = -1;
        internal static bool initPending = true;
        internal static bool loggingEnabled = false;

        public static Nullable<DateTime> InitialExtractDate = null;

        /// <summary>
        /// Filled by LoadConfig from fecha lines, with slots 1 to 99 used. It stays null when no
        /// such line parses.
        /// </summary>
        public static System.DateTime[] dateProv = null;

        /// <summary>
        /// Incremented each time a constructor takes an instance id, and never decremented.
        /// </summary>
        private static int instanceCount = 0;
        internal static int defaultRows = 1000;
	
        /// <summary>
        /// Gestión de cache de catálogo
        /// </summary>
        /// <param name="dirFiles"> Directorios de cache de catálogo </param>
        public ManCache(string[] dirFiles, bool mode64) 
        {
            // The IOdisk is built before ManCacheGen calls LoadConfig. This instance therefore
            // uses the static sizes as they stood before this call read any configuration file.
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint) (blockSizeMb * 1024), MaxCacheFiles);
                
            // mode64 is kept in out64. Apart from ManCache(string[]), which sets it to true, the
            // other constructors leave it false.
            out64 = mode64;
            ManCacheGen(dirFiles, io, 1, null);
        }

		    /// <summary>
        /// Constructor base
        /// </summary>
        /// <param name="dirFiles">
        /// Direcciones de los archivos de cache de catálogo
        /// </param>
        /// <param name="exten">
        /// Extensión de los archivos de cache a leer
        /// </param>
        public ManCache(string[] dirFiles, string exten)
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint) (blockSizeMb * 1024), MaxCacheFiles);
            ManCacheGen(dirFiles, io, 1, exten);
        }

        /// <summary>
        /// Constructor base
        /// </summary>
        /// <param name="dirFiles">
        /// Direcciones de los archivos de cache de catálogo
        /// Pueden escribirse varios directorios y extensiones separados por ";"
        /// </param>
        /// <param name="ext">
        /// Extensión de los archivos de cache a leer
        /// </param>
        public ManCache(string dirFiles, string ext)
        {
            IOdisk io = new IOdisk(1048576 * sizeCache, (uint)(blockSizeMb * 1024), MaxCacheFiles);
            // A single string, which may contain a directory and a pattern separated by ';', goes
            // straight to the string overload of ManCacheGen.
            ManCacheGen(dirFiles, io, 1, ext);
        }

        public ManCache(string[] dirFiles) 
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint) (blockSizeMb * 1024), MaxCacheFiles);
            // Same as the mode64 constructor with mode64 set to true.
            out64 = true;
            ManCacheGen(dirFiles, io, 1, null);
        }

        public ManCache(string[] dirFiles, short onlyRead) 
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint) (blockSizeMb * 1024), MaxCacheFiles);
            // onlyRead is passed to every CacheUnit that is opened.
            ManCacheGen(dirFiles, io, onlyRead, null);
        }
        
        public ManCache(short opModo, string nameFile) 
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint) (blockSizeMb * 1024), MaxCacheFiles);
            // Opens exactly one file with opModo as the unit's mode. There is no directory scan
            // and no LoadConfig call, so the logging state is left as it was.
            matCache = new CacheUnit[1];
            baseUnit = matCache[0] = new CacheUnit(nameFile, io, cacheGlob, this, opModo);
            nunit = 1;
        }

        public ManCache (string nameFile, short option) 
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint)(blockSizeMb * 1024), MaxCacheFiles);
            matCache = new CacheUnit[1];
            nunit = 1;
            // Opens one file with mode 1. The short argument does not take part in opening.
            baseUnit = matCache[0]= new CacheUnit (nameFile, io, cacheGlob, this, 1);
            posRan = 0;
            // This instance gets its own id, which shows at the start of its log entries.
            instanceId = instanceCount++;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ManCache(string dirFiles) 
        {
            IOdisk io = new IOdisk (1048576 * sizeCache, (uint)(1024 * blockSizeMb), MaxCacheFiles);
            // The same directory scan as the other string constructors, with the default
            // extension, and in addition a fresh instance id.
            ManCacheGen(dirFiles, io, 1, null);
            posRan = 0;
            instanceId = instanceCount++;
        }

        public ManCache (string dirFiles, IOdisk io) 
        {
            // Uses the IOdisk supplied by the caller, so one disk object can be handed to several
            // instances.
            ManCacheGen(dirFiles, io, 1, null);
        }

        #endregion

        #region " log "

        internal void MarkDirty()
        {
            ChangesPending = true;
        }

        internal void LoadConfig()
        {
            // ResetLogger runs on every call, before the once-only check. A logger enabled by an
            // ilog line is therefore created on the next call. ManCacheGen(string[]) calls
            // LoadConfig and then, through the string overload, calls it again for each directory,
            // so that next call happens during the same construction.
            ResetLogger();
            // The configuration file is read only once per process; the flag is static and shared
            // by every instance, and the finally block clears it even when parsing fails.
            if (!initPending) return;
            try
            {
                Assembly oExecutingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                string dir = Path.GetDirectoryName(oExecutingAssembly.CodeBase);
                // CodeBase is a URI; removing the first six characters strips the "file:/" prefix
                // so the rest can be used as a local path.
                dir = dir.Remove(0, 6);
                string file = Path.Combine(dir, "ManCacheDAT.log");
                // On the first call loggingEnabled is still false unless something set it earlier,
                // so no logger exists yet and this message is dropped.
                LogMessage("log1 -> " + file);

                if (File.Exists(file))
                {
                    string line;
                    // Each line is a comma-separated key followed by values, matched without
                    // regard to case; unknown keys are ignored.
                    StreamReader sr = new StreamReader(file, Encoding.UTF7);
                    // Lines are read until Peek reports the end of the stream.
                    while (sr.Peek() != -1)
                    {
                        line = sr.ReadLine();
                        string[] s = line.Split(',');
                        switch (s[0].ToLower())
                        {
                            case "ilog":
                                ManCache.loggingEnabled = true;
                                break;
                            // Convert.ToUInt16 throws for text that is not a number from 0 to
                            // 65535, and a line with no comma has no s[1]. Either exception leaves
                            // the loop through the outer catch, so the lines after it are not
                            // read.
                            case "sizecache":
                                ManCache.sizeCache = System.Convert.ToUInt16(s[1]);
                                // A zero size would give the disk buffer no memory, so the minimum
                                // is forced to 1 MB.
                                if (ManCache.sizeCache == 0) ManCache.sizeCache = 1;
                                break;
                            case "ntablefiles":
                                blockSizeMb = System.Convert.ToUInt16(s[1]);
                                // A zero value would give IOdisk a zero block size, so it is
                                // raised to 1.
                                if (blockSizeMb == 0) blockSizeMb = 1;
                                break;
                            case "pontstest":
                                fixedRows = System.Convert.ToUInt16(s[1]);
                                break;
                            // Line format: fecha,index,year,month,day. Only indexes 1 to 99 are
                            // stored, in a 100-slot array; a bad line is skipped without error.
                            case "fecha":
                                try
                                {
                                    // Year, month and day each pass through Convert.ToInt16. An
                                    // impossible combination makes the DateTime constructor throw,
                                    // and the inner catch drops only this line.
                                    short i = System.Convert.ToInt16(s[1]);
                                    DateTime d = new DateTime(System.Convert.ToInt16(s[2]), System.Convert.ToInt16(s[3]), System.Convert.ToInt16(s[4]));
                                    if (i >= 1 && i <= 99)
                                    {
                                        if (dateProv == null) dateProv = new DateTime[100];
                                        dateProv[i] = d;
                                    }
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    sr.Close();
                }
                else
                {
                    LogMessage("log2 -> " + file);
                }

                LogMessage(StringTable.di(8217) + (ManCache.loggingEnabled ? StringTable.di(8279) : StringTable.di(8266)));
                LogMessage("sizecache=" + ManCache.sizeCache.ToString());
                LogMessage("ntablefiles=" + blockSizeMb.ToString());
            }
            catch
            {
            }
            finally
            {
                initPending = false;
            }
        }

        internal void ResetLogger()
        {
            // The logger is created only once and only when logging was turned on by the
            // configuration; until then, LogMessage does nothing.
            if (CacheGlob.logger != null || !loggingEnabled) return;

            // LoggerNames is copied into an ArrayList so that Contains can check whether the name
            // is already registered.
            ArrayList names = new ArrayList(Logger.LoggerNames);
            // The named logger is registered only once per process; later instances reuse it
            // through GetLogger.
            if (!names.Contains(StringTable.di(8386)))
            {
                // Output is buffered up to 10000 entries and flushed every 15 seconds, so the most
                // recent lines can be missing from the file if the process ends abruptly.
                Logger logger = Logger.CreateFileLogger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.di(8403)), StringTable.di(8472));
                logger.IsBufferingEnabled = true;
                logger.BufferSize = 10000;
                logger.RegisterAs(StringTable.di(8386));
                logger.AutoFlushInterval = 15000;
                logger.Open();
            }
            // GetLogger returns the registered logger, whether this call created it or another
            // ManCache did earlier.
            CacheGlob.logger = Logger.GetLogger(StringTable.di(8386));
        }

        internal void LogMessage(string cc)
        {
            // Every entry is written at Warning level. With no logger the call returns at once,
            // which is how logging stays off.
            if (CacheGlob.logger == null) return;
            CacheGlob.logger.Log(Level.Warning, cc);
        }

        /// <summary>
        /// Stage 0 starts a timing window and resets the disk counters; any other stage reports the
        /// elapsed milliseconds since the last stage 0 call. Ticks divided by 10000 gives
        /// milliseconds, so 25,000,000 ticks is 2500 ms.
        /// </summary>
        internal void BeginLogEntry(short stage)
        {
            long elapsed = 0;
            // Needs baseUnit to be set; every constructor assigns it.
            IOdisk disk = baseUnit.pageStream.Disk;
            if (stage == 0)
            {
                logStart = DateTime.Now;
                // Zeroing the counters here means a later stage 1 entry reports only the disk
                // activity since this call.
                disk.RequestCount = disk.ReadCount = 0;
                disk.LookupCount = 0;
                disk.MatchCount = 0;
                disk.ValidateCount = 0;
                disk.ProbeCount = 0;
            }
            else
            {
                elapsed = (DateTime.Now.Ticks - logStart.Ticks) / 10000;
            }

            string text;
            if (stage != 0)
            {
                text = StringTable.di(9034) + elapsed.ToString() + StringTable.di(5134) + (disk.TotalLength / 10000).ToString() + StringTable.di(6777);
            }
            else
            {
                text = StringTable.di(9049);
            }
            // The buffer is rebuilt on every call, so each entry starts with the instance id
            // followed by the stage text.
            logBuffer = new StringBuilder(instanceId.ToString() + text);
        }

        internal void AppendLogEntry(short stage, long layer, string[] keys, string[] values)
        {
            // Callers log stage 0 before a query and stage 1 after it, as DataBySelect and
            // DataByAttributes do. The second entry therefore carries the elapsed time and the
            // disk counters for that query alone.
            BeginLogEntry(stage);
            logBuffer.Append(StringTable.di(9068) + layer.ToString() + ";");
            // Keys and values are parallel arrays; values must be at least as long as keys.
            for (short n = 0; n < keys.Length; n++)
            {
                logBuffer.Append(keys[n]);
                logBuffer.Append(";");
                logBuffer.Append(values[n] + ";");
            }
            // Disk counters are added only at stage 1, after the query has updated them.
            if (stage == 1)
            {
                IOdisk disk = baseUnit.pageStream.Disk;
                logBuffer.Append(StringTable.di(9091) + disk.RequestCount + ";" + disk.ReadCount + ";");
                logBuffer.Append(disk.LookupCount + ";" + disk.MatchCount + ";");
                logBuffer.Append(disk.ValidateCount + ";" + disk.ProbeCount + ";");
            }
            LogMessage(logBuffer.ToString());
        }

        internal void AppendLogEntryInt(short stage, long layer, int[] box)
        {
            // Used by the private Data overload before and after a box query. The counters are
            // appended at both stages, and because stage 0 has just zeroed them, the stage 0 entry
            // always shows zeros.
            BeginLogEntry(stage);
            IOdisk disk = baseUnit.pageStream.Disk;
            logBuffer.Append(StringTable.di(9108) + layer.ToString() + ";");
            logBuffer.Append(StringTable.di(9091) + disk.RequestCount + ";" + disk.ReadCount);
            logBuffer.Append(disk.LookupCount + ";" + disk.MatchCount + ";");
            logBuffer.Append(disk.ValidateCount + ";" + disk.ProbeCount + ";");
            LogMessage(logBuffer.ToString());
        }

        internal void AppendLogEntryRange(short stage, long layer, long oid)
        {
            // Used by DataByOid, which passes only the first requested id as oid.
            BeginLogEntry(stage);
            IOdisk disk = baseUnit.pageStream.Disk;
            logBuffer.Append(instanceId.ToString() + (stage != 0 ? StringTable.di(9119) : StringTable.di(9130)));
            logBuffer.Append(StringTable.di(9145) + layer.ToString() + ";" + oid.ToString() + ";");
            logBuffer.Append(StringTable.di(9091) + disk.RequestCount + ";" + disk.ReadCount);
            logBuffer.Append(disk.LookupCount + ";" + disk.MatchCount + ";");
            logBuffer.Append(disk.ValidateCount + ";" + disk.ProbeCount + ";");
            LogMessage(logBuffer.ToString());
        }

        #endregion

        /// <summary>
        /// Row callback used when applying updates. On the first row of a ParamUpdate it builds a
        /// writable quad cell rooted at the owner's stored quad position, then writes each row as a
        /// new element.
        /// </summary>
        private void create_table_changes(object o, DataRow drc)
        {
            // A null row is ignored and nothing is written for it.
            if (drc == null) return;
            
            ParamUpdate p = (ParamUpdate)o;
            if (p.isActive)
            {
                // The incoming table must have the same columns as the cached element; otherwise
                // the update stops before anything is written.
                if (!p.elemData.MatchesColumns(drc.Table.Columns)) throw (new Exception(StringTable.di(8575)));
                // The cell is built on the first row only and reused for every later row of the
                // same ParamUpdate, because isActive is cleared right after.
                p.cell = new Cuad(p.owner.iCuad.param, new HeadBlock(), p.owner.pageStream, p.owner.pageStream);
                p.isActive = false;
                p.cell.cuadIni.ParentPos = p.owner.head.posCuad;
                p.cell.forUpdate = 1;
                p.cell.sp = p.owner.pageStream;
                CuadDisk xx = new CuadDisk();
                // ReadAt loads into cuadIni the root stored at the owner's quad position, before
                // the first procRegDat call uses the cell.
                CellCuad.ReadAt(p.cell.cuadIni.ParentPos, p.cell.sp, p.cell.cuadIni, xx);
            }
            
            ElemDat e = p.elemData;

            object[] obj = drc.ItemArray;

            // The object id is incremented after each row, so ids are given out in sequence
            // starting from the ParamUpdate's initial value.
            int npos = e.compose(null, obj, p.owner.mHash.maxHat, -2, p.objectId++);

            // A full collection every 20000 rows limits memory growth during large imports.
            if ((p.objectId % 20000) == 0)
            {
                // objectId has already been incremented. Starting from 0, the first collection
                // therefore runs after the 20000th row, the next after the 40000th, and so on.
                System.GC.Collect(System.GC.MaxGeneration);
            }

            // The owner's element chain state is copied into workHead, and the procRegDat results
            // are copied back, so the next row appends after this one.
            workHead.next = p.owner.head.posElem;
            workHead.sizeWriten = p.owner.head.sizElem;
            workHead.BlockSize = p.owner.head.sizeNoGraf;
            
            p.elemData.procRegDat(p.cell, workHead, p.owner.head, p.owner.pageStream, p.owner.mHash);

            p.owner.head.posElem = workHead.next;
            p.owner.head.sizElem = workHead.sizeWriten;
            p.owner.head.sizeNoGraf = workHead.BlockSize;
        }

        /// <summary>
        /// Can be called as a DataCallBack with (ParamUpdate, row), or with a null row and an
        /// object array of [ParamUpdate, DataRow].
        /// </summary>
        private void fun_borras_changes(object o, DataRow dr)
        {
            DataRow drx = dr;

            ParamUpdate p;
            if (drx == null)
            {
                object[] ob = (object[])o;
                drx = (DataRow)ob[1];
                p = (ParamUpdate)ob[0];
            }
            else
            {
                p = (ParamUpdate)o;
            }
            // The id is read from the row as a string, the form that DataById casts each id to.
            p.pendingRows.Add(System.Convert.ToString(drx[StringTable.di(1827)]));
            // Ids are gathered and deleted in batches of ParamUpdate.BatchSize; the remainder is
            // flushed by write_version_in_elem_mod.
            if (p.pendingRows.Count >= ParamUpdate.BatchSize)
            {
                // This runs on this cache, not on the cache the row came from. Mode -1 marks the
                // matching records of the element's layer for deletion here.
                DataById(p.elemData.entityName, p.pendingRows, -1, new DateTime(0), StringTable.di(1827), null, null);
                p.pendingRows.Clear();
            }
        }

        /// <summary>
        /// Inserts every row of each table whose name matches an element entity into the first
        /// cache unit only; tables with no matching entity are skipped.
        /// </summary>
        public void uuinsertChanges(DataSet dsm)
        {
            uint ndx = 0;
            CacheUnit man = matCache[0];

            // The Cuad for the first unit is set up with forUpdate set and its subcells read from
            // the unit's stored quad position before any row is composed.
            Cuad cx = new Cuad(man.iCuad.param, new HeadBlock(), man.pageStream, man.pageStream);
            cx.forUpdate = 1;
            cx.cuadIni.readWSubcells(man.head.posCuad, man.pageStream);
            cx.sp = man.pageStream;
            cx.cuadIni.readWSubcells(man.head.posCuad, man.pageStream);

            // Tables in dsm are matched by entity name. If a table's columns do not match, the
            // exception comes after the earlier tables have already been written.
            for (short n = 0; n < man.ntables; n++)
            {
                ElemDat e = man.elemData[n];
                if (e == null) continue;

                DataTable dtm = dsm.Tables[e.entityName];
                if (dtm == null) continue;
                if (!e.MatchesColumns(dtm.Columns)) throw (new Exception(StringTable.di(8575)));

                // ndx restarts at 0 for each table and goes to compose as the running row number.
                ndx = 0;
                foreach (DataRow dr in dtm.Rows)
                {
                    int npos = e.compose(null, dr.ItemArray, man.mHash.maxHat, -1, ndx++);
                    if ((ndx % 20000) == 0)
                    {
                        System.GC.Collect(System.GC.MaxGeneration);
                    }

                    short ret = e.procRegDat(cx, workHead, man.head, man.pageStream, man.mHash);
                }
            }
        }

        public bool IsNewCache()
        {
            return false;
        }

        /// <summary>
        /// Maps each unit's file name to false. Dictionary.Add throws if two units share a name,
        /// and a null matCache gives an empty dictionary.
        /// </summary>
        public IDictionary<string, bool> CacheFilesVersionInfo()
        {
            IDictionary<string, bool> cacheFilesVersionInfo = new Dictionary<string, bool>();
            if (matCache != null && matCache.Length > 0)
            {
                foreach (CacheUnit cacheUnit in matCache)
                {
                    cacheFilesVersionInfo.Add(cacheUnit.nameFile, false);
                }
            }
            return cacheFilesVersionInfo;
        }

        /// <summary>
        /// Returns the elements from every unit that was opened at an older version than e's own
        /// unit, matched by numeric layer id. Entity names must parse as Int64.
        /// </summary>
        internal ArrayList FindMatchingElems(ElemDat e)
        {
            ArrayList tabs = new ArrayList();

            foreach (CacheUnit man in matCache)
            {
                if (man.head.versionOpen < e.CacheEntry.head.version)
                {
                    foreach (ElemDat e1 in man.elemData)
                    {
                        // Both names go through Convert.ToInt64, so names such as 00123 and 123
                        // match as the same layer.
                        if (Convert.ToInt64(e1.entityName) == Convert.ToInt64 (e.entityName))
                        {
                            int npos = tabs.Add(e1);
                        }
                    }
                }
            }
            return tabs;
        }

        private void acum_update_valid_elements(object o, DataRow dr)
        {
            // Same batching as fun_borras_changes, but only for the (ParamUpdate, row) form. Full
            // batches of ParamUpdate.BatchSize ids are deleted on this cache, and a smaller
            // remainder stays in pendingRows.
            ParamUpdate p = (ParamUpdate)o;

            int ant = p.pendingRows.Add(System.Convert.ToString(dr[StringTable.di(1827)]));

            if (p.pendingRows.Count >= ParamUpdate.BatchSize)
            {
                DataById(p.elemData.entityName, p.pendingRows, -1, new DateTime(0), StringTable.di(1827), null, null);
                p.pendingRows.Clear();
            }
        }

        public void DataRepublic(long idLayer, object ob, DataCallBack dcb)
        {
            // Every unit with an ELEMENTO table takes part. Each element of layer idLayer replays
            // its ELEMENTO rows through dcb, tagged with that unit's lastChange and version.
            foreach (CacheUnit man in matCache)
            {
                if (man.dsDat.Tables.Contains("ELEMENTO"))
                {
                    DataTable dte = man.dsDat.Tables["ELEMENTO"];

                    foreach (ElemDat e in man.elemData)
                    {
                        if (idLayer == Convert.ToInt64(e.entityName))
                        {
                            // The five-column table is built once for each matching element. The
                            // layer id and the last two columns are Int64, and the other two copy
                            // their types from ELEMENTO.
                            DataTable dtx = new DataTable();
                            dtx.Columns.Add(StringTable.di(195), System.Type.GetType("System.Int64"));
                            DataColumn dc;
                            dc = dtx.Columns.Add(StringTable.di(2891), dte.Columns[StringTable.di(2891)].DataType);
                            dtx.Columns.Add(StringTable.di(2910), dte.Columns[StringTable.di(2910)].DataType);
                            dc = dtx.Columns.Add(StringTable.di(8646), System.Type.GetType("System.Int64"));
                            dtx.Columns.Add(StringTable.di(8657), System.Type.GetType("System.Int64"));
                            foreach (DataRow dr in dte.Rows)
                            {
                                if (Convert.ToInt16(dr[StringTable.di(8668)]) == e.nTable)
                                {
                                    // The table is cleared before each Add, so dcb always sees a
                                    // one-row table. Any value dcb needs to keep must be copied
                                    // before the next row replaces it.
                                    dtx.Rows.Clear();
                                    DataRow dnew = (dtx.Rows.Add(idLayer, dr[StringTable.di(2891)], dr[StringTable.di(2910)], man.head.lastChange, man.head.version));
                                    dcb(ob, dnew);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each element with province and municipality fields that has older matches, it runs a
        /// delete query by the ELEMENTO row values. The first ELEMENTO column is the table number,
        /// and the remaining columns give the attribute keys.
        /// </summary>
        private void write_version (CacheUnit man)
        {
            if (man.dsDat.Tables.Contains("ELEMENTO"))
            {
                DataTable dte = man.dsDat.Tables["ELEMENTO"];
                // campos takes the column names from the second column on, uppercased. For
                // ELEMENTO columns T, a and b it becomes A and B, and valores is refilled for each
                // row.
                string[] campos = new string[dte.Columns.Count - 1];
                for (short cc = 0; cc < campos.Length; cc++)
                {
                    campos[cc] = dte.Columns[cc + 1].ColumnName.ToUpper();
                }
                string[] valores = new string[dte.Columns.Count - 1];

                foreach (ElemDat e in man.elemData)
                {
                    if (e.FieldProvincia != null && e.FieldMunicipio != null)
                    {
                        ArrayList valws = FindMatchingElems(e);
                        
                        if (dte.Rows.Count > 0)
                        {
                            if (valws.Count > 0)
                            {
                                foreach (DataRow drx in dte.Rows)
                                {
                                    if (Convert.ToInt16(drx[0]) == e.nTable)
                                    {
                                        for (short cc = 0; cc < campos.Length; cc++)
                                        {
                                            valores[cc] = drx[cc + 1].ToString();
                                        }
                                        e.CacheEntry.head.needWrite = true;
                                        long[] layers = new long[1];
                                        layers[0] = Convert.ToInt64(e.entityName);
                                        // The query runs on this cache with borrar set, so records
                                        // of this cache's layer that match the row's attribute
                                        // values are marked for deletion.
                                        DataSet dsprob = DataByAttributes(layers, campos, valores, new DateTime(), null, null, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void count_rows(object o, DataRow dr)
        {
            RowCount++;
        }

        /// <summary>
        /// Counts the elements across all distinct layers. Duplicate layer ids are removed with the
        /// SortedList, and count_rows adds one to RowCount for each row delivered.
        /// </summary>
        public int countAll()
        {
            SortedList sort = new SortedList();

            foreach (CacheUnit man in matCache)
            {
                foreach (ElemDat e in man.elemData)
                {
                    // An indexer lookup that returns null checks whether the key is present,
                    // because SortedList.Add would throw on a repeated key.
                    if (sort[Convert.ToInt64(e.entityName)] == null)
                        sort.Add (Convert.ToInt64(e.entityName), Convert.ToInt64(e.entityName));
                }
            }
            long[] vls = new long[sort.Count];
            short jj = 0;
            foreach (long vx in sort.Values)
                vls[jj++] = vx;
            RowCount = 0;
            // Empty key and value arrays select every row of the listed layers.
            DataSet dsx = DataByAttributes(vls, new string[0], new string[0], new DateTime(), new DataCallBack(count_rows), null);

            return RowCount;
        }

        /// <summary>
        /// Replays each layer of the incoming unit through the callback. While the query runs,
        /// every other unit is flagged with useChanges so that only the incoming unit is read. In
        /// insert mode only the first matching element takes the rows; in delete mode every match
        /// does.
        /// </summary>
        private void write_version_in_elem_mod(ManCache man, DataCallBack dcb, CacheUnit entrada, bool forDelete)
        {
            int nmv = -1;

            foreach (ElemDat e in entrada.elemData)
            {
                bool first = true;
                // FindMatchingElems searches this cache, so e1 is the local element that receives
                // the changes, while the query below runs on the source cache man.
                foreach (ElemDat e1 in this.FindMatchingElems(e))
                {
                    if (first == false && forDelete == false) continue;
                    first = false;

                    e1.CacheEntry.head.needWrite = true;
                    // dcb is bound to this cache's methods and gets p, which holds e1. Rows read
                    // from entrada are therefore deleted from, or written into, e1 in this cache.
                    ParamUpdate p = new ParamUpdate(e1, e1.CacheEntry);
                    foreach (CacheUnit man1 in man.matCache)
                    {
                        if (man1 != entrada)
                            man1.useChanges = 1;
                    }

                    long[] vls = new long[1];
                    vls[0] = Convert.ToInt64(e.entityName);

                    DataSet ds = man.DataByAttributes(vls, new string[0], new string[0], new DateTime(), dcb, p);

                    // The flags are cleared on every unit of the source cache, including the
                    // incoming one, so that later queries read all units again.
                    foreach (CacheUnit man1 in man.matCache)
                    {
                        man1.useChanges = 0;
                    }

                    // The local element's version is raised to the incoming unit's version, never
                    // lowered.
                    if (entrada.head.version > e1.CacheEntry.head.version)
                    {
                        e1.CacheEntry.head.version = entrada.head.version;
                    }
                    // nmv ends as the lowest version among the updated elements, and every local
                    // unit below it is raised to that value.
                    if (nmv == -1 || nmv > e1.CacheEntry.head.version)
                    {
                        nmv = e1.CacheEntry.head.version;
                    }

                    // Deletion batches still below ParamUpdate.BatchSize are flushed here.
                    // create_table_changes adds nothing to pendingRows, so in insert mode this
                    // only flushes what was already there.
                    if (p.pendingRows.Count > 0)
                    {
                        DataById (p.elemData.entityName, p.pendingRows, -1, new DateTime(0), StringTable.di(1827), null, null);
                        p.pendingRows.Clear();
                    }
                }
            }

            if (nmv != -1)
            {
                foreach (CacheUnit man1 in matCache)
                {
                    // For example, if the updated elements end at versions 12 and 9, nmv is 9. A
                    // local unit at version 7 is raised to 9 and flagged for writing, while a unit
                    // at 10 is left alone.
                    if (nmv > man1.head.version)
                    {
                        man1.head.version = nmv;
                        man1.head.needWrite = true;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: stale rows are removed first, and the new rows are inserted after.
        /// Headers are written only once all units have been applied, and only the ones marked
        /// needWrite.
        /// </summary>
        public void updateChanges (ManCache manUpdate)
        {
            ArrayList unstd;
            // Refused unless the update chain is continuous and starts at or below this cache's
            // lowest version; see CanUpdateFrom.
            if (!this.CanUpdateFrom(manUpdate, out unstd)) throw (new Exception(StringTable.di(8685)));
            foreach (CacheUnit man1 in manUpdate.matCache)
            {
                // CanUpdateFrom has sorted the source by version, so the incoming units are
                // applied from lowest to highest, each in full before the next.
                this.write_version (man1);

                this.write_version_in_elem_mod(manUpdate, new DataCallBack(this.fun_borras_changes), man1, true);
                this.write_version_in_elem_mod(manUpdate, new DataCallBack(this.create_table_changes), man1, false);
            }

            foreach (CacheUnit man1 in matCache)
            {
                if (man1.head.needWrite)
                {
                    man1.head.needWrite = false;
                    int ier = man1.head.write(man1.pageStream, 0);
                }
            }
        }

        /// <summary>
        /// Setea grupos de capas válidos para la captura
        /// </summary>
        /// <param name="groupLayers"></param>
        /// <param name="values"></param>
        /// <param name="endExtract"></param>
        private void DataExtractOthers (string groupLayers, SortedList values, bool endExtract)
        {
            if (cacheGlob == null) return;

            if (groupLayers == null)
            {
                bool man = endExtract;

                onlyBox = 0;
                cacheGlob.funRead = null;
                cacheGlob.ranVersion = null;
                cacheGlob.versionMinGet = -1;
                cacheGlob.versionMaxGet = -1;

                foreach (CacheUnit man1 in matCache)
                {
                    man1.use = 0;
                    foreach (ElemDat e in man1.elemData)
                    {
                        if (e == null) continue;
                        e.use = 0;
                        e.forDelete = 0;
                        foreach (fIndex fi in e.groupIndex)
                        {
                            // Clearing IsDirty lets DataById and DataExtractTables walk each range
                            // index again in the next query.
                            if (fi.IndexRef != null) fi.IndexRef.OwnerPage.IsDirty = false;
                        }
                        // When extraction ends, elements that need reloading get the
                        // point-selection limit and the rest get the general limit; otherwise the
                        // limit is 0.
                        if (man)
                        {
                            if (e.NeedsReload)
                            {
                                e.PendingCount = maxRowsSelPoint;
                            }
                            else
                            {
                                e.PendingCount = maxRowSelGen;
                            }
                        }
                        else
                        {
                            e.PendingCount = 0;
                        }
                    }
                }
                return;
            }

            // Only layers registered in cacheGlob.layers can be chosen by name; an unknown name
            // falls through to the check for the "all" group.
            SortedList sl = (SortedList)cacheGlob.layers[groupLayers];

            if (sl != null)
            {
                foreach (CacheUnit man1 in matCache)
                {
                    foreach (ElemDat e in man1.elemData)
                    {
                        // Elements are chosen when their entity name equals groupLayers. When
                        // filter values are given, an element is chosen only if validExtrac
                        // accepts them.
                        if (e != null && e.entityName == groupLayers)
                        {
                            if (values != null)
                            {
                                if (!e.validExtrac(values, false)) continue;
                            }
                            // Both the element and its CacheEntry get use 1. The query loops skip
                            // any unit or element whose use is 0.
                            e.CacheEntry.use = e.use = 1;
                        }
                    }
                }
            }
            else
            {
                // An unregistered name equal to the all-layers marker turns on every unit and
                // element. Any other unregistered name selects nothing.
                if (groupLayers.Equals (StringTable.di(5371)))
                {
                    foreach (CacheUnit man1 in matCache)
                    {
                        man1.use = 1;
                        foreach (ElemDat e in man1.elemData)
                        {
                            if (e == null) continue;
                            e.use = 1;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Prepares the output table for each used element. add becomes 2 when filter values are
        /// present and 0 when they are not.
        /// </summary>
        private void DataExtractSetOthersTables (SortedList values, string[] attribExtract)
        {
            CacheUnit man;
            for (short i = 0; i < nunit; i++)
            {
                man = matCache[i];
                if (man.use == 0) continue;
                // Used units are visited; each element with use 1 gets its select cleared, its
                // field extraction flags set and its output table ensured by EnsureTable.
                for (short j = 0; j < man.ntables; j++)
                {
                    if (man.elemData[j].use != 1) continue;
                        
                    man.elemData[j].select = null;
                    DataExtractSetOthers (man.elemData[j], values, attribExtract);
                    man.elemData[j].add = (short)(values == null ? 0 : 2);
                    man.EnsureTable(man.elemData[j]);
                }
            }
        }

        private void reset_extract_tables()
        {
            // With no values and no attributes, every field of each used element is marked for
            // extraction and add is 0.
            DataExtractSetOthersTables(null, null);
        }

        #region " files "

        /// <summary>
        /// dirFiles is either a single directory, or "directory;pattern" where the second part
        /// replaces the default file mask. Files are counted first so the array can be sized, and
        /// only names ending in the expected suffix plus extension are opened.
        /// </summary>
        public void ManCacheGen(string dirFiles, IOdisk io, short onlyRead, string ext)
        {
            short pos = 0;
            short count = 0;
            this.io = io;
            // Without an explicit extension, the default from the string table is used both for
            // the file pattern and for the suffix check.
            string extension = ext != null ? ext : StringTable.di(7447);
            // With "dir;pattern" the second part replaces the file mask, but the suffix check
            // below still uses the extension.
            string[] parts = dirFiles.Split(';');
            if (parts.Length > 1)
            {
                cacheFiles = Directory.GetFiles(Translator.T(parts[0]), parts[1]);
            }
            else
            {
                cacheFiles = Directory.GetFiles(Translator.T(dirFiles), StringTable.di(8740) + extension);
            }
            // More than 1024 matching files is rejected before any unit is opened.
            if (cacheFiles.Length > MaxCacheFiles) throw (new Exception(StringTable.di(8745)));

            // Called on every scan; only the first call in the process reads the configuration
            // file.
            LoadConfig();

            foreach (string file in cacheFiles)
            {
                // Directory.GetFiles can return names that match the pattern only loosely. Each
                // name is therefore checked again for the expected ending, ignoring case, both
                // when counting and when opening.
                if (file.ToUpper().EndsWith(StringTable.di(2710) + extension.ToUpper())) count++;
            }
            // When count is 0, matCache and baseUnit keep their earlier values, which are null for
            // a new instance.
            if ((nunit = count) > 0)
            {
                matCache = new CacheUnit[count];
                foreach (string file in cacheFiles)
                {
                    if (file.ToUpper().EndsWith(StringTable.di(2710) + extension.ToUpper()))
                    {
                        // baseUnit ends up as the last unit opened.
                        baseUnit = matCache[pos++] = new CacheUnit(file, io, cacheGlob, this, onlyRead);
                    }
                }
            }
        }

        /// <summary>
        /// Each directory overwrites matCache and nunit, so the units are gathered into a list
        /// after every call and the array is rebuilt at the end.
        /// </summary>
        public void ManCacheGen(string[] dirFiles, IOdisk io, short onlyRead, string ext)
        {
            ArrayList units = new ArrayList(3);
            LoadConfig();
            for (short i = 0; i < dirFiles.Length; i++)
            {
                ManCacheGen(dirFiles[i], io, onlyRead, ext);
                // A directory without matching files sets nunit to 0, so the array left over from
                // the previous directory is not added again. Directories with 2, 0 and 3 files
                // give 5 units.
                for (short j = 0; j < nunit; j++)
                {
                    int npos = units.Add(matCache[j]);
                }
            }
            nunit = units.Count;
            matCache = new CacheUnit[nunit];
            for (short i = 0; i < nunit; i++)
            {
                matCache[i] = (CacheUnit)units[i];
            }
        }

        public DataSet loadDataStruct()
        {
            // Returns a copy of the base unit's DataSet, so the caller can change it without
            // touching the unit.
            return baseUnit.dsDat.Copy();
        }

        public void close()
        {
            for (short i = 0; i < nunit; i++)
            {
                // Every unit's page stream is closed with argument 1. forceClose instead closes
                // only the underlying streams that are open.
                int ret = matCache[i].pageStream.close(1);
            }
        }

        public void forceClose()
        {
            for (short i = 0; i < nunit; i++)
            {
                if (matCache[i].pageStream.MainStream != null)
                    matCache[i].pageStream.MainStream.Close();
            }
        }

        #endregion

        #region " versions "

        /// <summary>
        /// Returns the version of the first unit that holds the layer, or a later unit with a lower
        /// version, giving the minimum. Returns -1 when no unit holds the layer.
        /// </summary>
        public int DameVersion(long idLayer)
        {
            // For units holding the layer at versions 5, 7 and 3 in that order, 5 is taken first,
            // 7 is skipped and 3 replaces it, giving 3.
            short n = 1;
            int version = -1;
            foreach (CacheUnit man in matCache)
            {
                foreach (ElemDat e in man.elemData)
                {
                    if (e == null) continue;
                    if (e.entityName != idLayer.ToString()) continue;
                    if (man.head.version >= version && n++ != 1) continue;
                    version = man.head.version;
                }
            }
            return version;
        }

        public arrayVersion DameVersionA(long idLayer)
        {
            short n = 1;
            int version = -1;
            long ident = 0;
            foreach (CacheUnit man in matCache)
            {
                foreach (ElemDat e in man.elemData)
                {
                    if (e == null) continue;
                    if (e.entityName != idLayer.ToString()) continue;
                    // ident is read from the first row of that table for each matching unit, so
                    // the last matching unit that has rows supplies it. version follows the same
                    // minimum rule as DameVersion.
                    DataTable dtv = man.dsDat.Tables[StringTable.di(6561)];
                    if (dtv != null && dtv.Rows.Count > 0)
                    {
                        // The cast to long requires IDENTIFICADOR to be an Int64 column.
                        ident = (long)dtv.Rows[0]["IDENTIFICADOR"];
                    }
                    if (man.head.version >= version && n++ != 1) continue;
                    version = man.head.version;
                }
            }
            arrayVersion av = new arrayVersion();
            av.add(ident, version);
            return av;
        }

        /// <summary>
        /// Non-incremental units push the result toward the lowest version, and incremental ones
        /// toward the highest; the first unit always sets the starting value.
        /// </summary>
        public int DameVersion()
        {
            // For units in order non-incremental 5, incremental 8 and non-incremental 6: 5 is
            // taken, 8 replaces it because it is higher, and 6 replaces that because it is lower,
            // giving 6. With no units the result is -1.
            short n = 1;
            int version = -1;
            foreach (CacheUnit man in matCache)
            {
                if (man.head.incremental == 0)
                {
                    if (n++ != 1 && man.head.version >= version) continue;
                }
                else
                {
                    if (n++ != 1 && man.head.version <= version) continue;
                }
                version = man.head.version;
            }
            return version;
        }

        #endregion

        #region " selection "

        private object find_value(SortedList values, string key)
        {
            // A case-insensitive lookup done as a linear scan. It returns null when no key
            // matches.
            foreach (string k in values.Keys)
            {
                if (k.ToUpper() == key.ToUpper()) return values[k];
            }
            return null;
        }

        /// <summary>
        /// Fills selected with one typed value per filter key, and throws if a key is not a field
        /// of the element. It returns the position of the first index whose fields are all present
        /// in the filter, setting typeIndex and the key. When no index is complete, typeIndex stays
        /// -1.
        /// </summary>
        private byte select_index(ValuesDat[] selected, SortedList values, ElemDat e, ref short typeIndex, uint maxHat,
            ref ValuesDat keyValue, ref fIndex rangeIndex)
        {
            tabCampos field = null;
            typeIndex = -1;
            rangeIndex = null;
            byte pos = 0;

            // selected must have at least values.Count slots. Keys are looked up uppercased, and a
            // key that names no field throws before any index is tried.
            for (short i = 0; i < values.Count; i++)
            {
                if ((field = (tabCampos)e.FieldsByName[values.GetKey(i).ToString().ToUpper()]) == null)
                    throw (new Exception(StringTable.di(8866)));
                selected[i] = new ValuesDat(field, values.GetByIndex(i), field.tipoMem);
            }

            if (e.groupIndex.Count == 0) return 0;

            foreach (fIndex fi in e.groupIndex)
            {
                // For an index on fields A and B with filter values "12" and "7", key becomes
                // "127" and field ends as B. Values must be strings for the cast.
                string key = "";
                bool complete = true;
                foreach (tabCampos tc in fi.fields)
                {
                    object value = find_value(values, tc.name);
                    if (value == null)
                        complete = false;
                    else
                        key += (string)value;
                    field = tc;
                }

                // Indexes are tried in groupIndex order and the first complete one wins. pos
                // counts the incomplete ones skipped before it.
                if (complete)
                {
                    // A range index always reports type 3, and its key is built with the hash size
                    // of the range page rather than the unit's.
                    if (fi.IndexRef != null)
                    {
                        rangeIndex = fi;
                        typeIndex = 3;
                        keyValue = new ValuesDat(field, key, 0);
                        e.SetKeyFromString(key, fi, field, fi.IndexRef.OwnerPage.HashIndex.maxHat);
                    }
                    else
                    {
                        typeIndex = fi.typeIndex;
                        // Composite indexes and type 3 indexes use a string key. A single-field
                        // index of another type keeps the field's memory type and builds its key
                        // through keyGetChar.
                        if (fi.fields.Count > 1 || typeIndex == 3)
                        {
                            keyValue = new ValuesDat(field, key, 0);
                            if (typeIndex == 3)
                                e.SetKeyFromString(key, fi, field, maxHat);
                            else
                                field.keyGet(key, maxHat);
                        }
                        else
                        {
                            keyValue = new ValuesDat(field, key, field.tipoMem);
                            field.keyGetChar(key, maxHat);
                        }
                    }
                    return pos;
                }
                pos++;
            }
            return 0;
        }

        /// <summary>
        /// Looks up the given ids through the first complete index. mode -1 marks hits for deletion
        /// and mode 1 adds them to the output. Only oids[0] is used to choose the index, and
        /// incremental units skip index lookups.
        /// </summary>
        private void DataById(string layer, ArrayList oids, short mode, DateTime date, string field,
            DataCallBack fun, object param)
        {
            // Each id is cast to string below. DataByOid, updateCache and the batch callbacks
            // convert ids to strings before calling.
            fIndex rangeIndex = null;
            SortedList values = new SortedList(1);
            // Only the first id goes into the filter; that is enough for select_index to choose an
            // index on field, and the loops below feed every id.
            values.Add(field, oids[0]);
            dateFilter = date;
            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(layer, values, true);
            cacheGlob.Reset(0);
            reset_extract_tables();

            ValuesDat[] selected = new ValuesDat[values.Count];
            ValuesDat keyValue = null;
            short typeIndex = -1;
            cacheGlob.funRead = fun;
            cacheGlob.parameters = param;
            // posRan counts nested id lookups and is decremented on exit.
            posRan++;
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();

            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                if (man.use == 0 || man.useChanges != 0) continue;
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null || e.use == 0) continue;

                    byte pos = select_index(selected, values, e, ref typeIndex, man.mHash.maxHat, ref keyValue, ref rangeIndex);
                    if (man.head.incremental == 1) typeIndex = -1;
                    e.select = selected;
                    e.nele = 0;
                    // Mode 1 makes the element add its hits to the output, and mode -1 sets
                    // forDelete. Any other mode does neither.
                    e.add = (short)(mode == 1 ? 1 : 0);
                    e.forDelete = (byte)(mode == -1 ? 1 : 0);
                    // Elements with no complete index are skipped, so an id lookup never falls
                    // back to a scan.
                    if (typeIndex < 0) continue;

                    if (rangeIndex != null)
                    {
                        // A range index is walked only once per extraction; IsDirty stays set
                        // until DataExtractOthers clears it on the next reset.
                        if (!rangeIndex.IndexRef.OwnerPage.IsDirty)
                        {
                            uint maxHat = rangeIndex.IndexRef.OwnerPage.HashIndex.maxHat;
                            foreach (object oid in oids)
                            {
                                // selected[0] is rebuilt for every id, so each lookup reuses the
                                // first filter slot.
                                selected[0] = new ValuesDat(keyValue.Column, (string)oid, 1);
                                selected[0].Column.keyGetChar((string)oid, maxHat);
                                e.SetKeyFromString(oid.ToString(), rangeIndex, keyValue.Column, maxHat);
                                short ret = rangeIndex.IndexRef.OwnerPage.HashIndex.ReadMatches(selected[0].Column.key, selected[0].Column.KeyBytes, e, man, typeIndex, pos, rangeIndex.IndexRef.OwnerPage);
                            }
                        }
                        rangeIndex.IndexRef.OwnerPage.IsDirty = true;
                    }
                    else
                    {
                        foreach (object oid in oids)
                        {
                            // A field with memory type 1 takes the id as Int32, and any other type
                            // takes it as Int64. Convert throws for text that is not a number.
                            if (keyValue.Column.tipoMem == 1)
                                selected[0] = new ValuesDat(keyValue.Column, Convert.ToInt32(oid), 1);
                            else
                                selected[0] = new ValuesDat(keyValue.Column, Convert.ToInt64(oid), 3);
                            selected[0].Column.keyGetChar((string)oid, man.mHash.maxHat);
                            selected[0].Column.keyGet(Convert.ToInt64(oid), man.mHash.maxHat);
                            short ret;
                            // Type 3 indexes are searched with the key bytes, and other types with
                            // the typed value bytes.
                            if (typeIndex == 3)
                                ret = man.mHash.ReadMatches(selected[0].Column.key, selected[0].Column.KeyBytes, e, man, typeIndex, pos, null);
                            else
                                ret = man.mHash.ReadMatches(selected[0].Column.key, selected[0].bytesDat, e, man, typeIndex, pos, null);
                        }
                    }
                }
            }
            posRan--;
        }

        /// <summary>
        /// Fields used in the filter, or all fields when there is no filter, get extractOnly 0, and
        /// the rest get 3. Requested attributes are set to 1, and the key lookup table is reset.
        /// </summary>
        private void DataExtractSetOthers(ElemDat e, SortedList values, string[] attribExtract)
        {
            foreach (DictionaryEntry de in e.FieldsByName)
            {
                tabCampos tc = (tabCampos)de.Value;
                if (values == null)
                    tc.extractOnly = 0;
                else if (values[tc.name] != null)
                    tc.extractOnly = 0;
                else
                    tc.extractOnly = 3;
            }

            if (values != null && attribExtract != null)
            {
                foreach (string attrib in attribExtract)
                {
                    // Names are trimmed because DataBySelect splits its attribute list on commas,
                    // which can leave spaces. Names that match no field are skipped.
                    tabCampos field = (tabCampos)e.FieldsByName[attrib.Trim()];
                    if (field == null) continue;
                    field.extractOnly = 1;
                    // BlockIndex ends as the order of the last requested field that was found.
                    e.BlockIndex = field.orden;
                    // KeyLookup is created on first use and emptied for each later attribute
                    // found, so it always starts the query empty.
                    if (e.KeyLookup == null)
                        e.KeyLookup = new Hashtable();
                    else
                        e.KeyLookup.Clear();
                }
            }
        }

        /// <summary>
        /// Index lookup is used when possible. Otherwise graphic tables in non-incremental units
        /// are walked through the quad tree, and everything else through a sequential element scan.
        /// RowsLimitException ends the current table early without error.
        /// </summary>
        private void DataExtractTables(SortedList values, short mode, DateTime date, bool forDelete)
        {
            fIndex rangeIndex = null;
            dateFilter = date;
            // selected is shared by all elements of the query; select_index refills it for each
            // element.
            ValuesDat[] selected = new ValuesDat[values.Count];
            ValuesDat keyValue = null;
            short typeIndex = -1;

            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                if (man.use == 0 || man.useChanges != 0) continue;
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null || e.use == 0) continue;

                    byte pos = select_index(selected, values, e, ref typeIndex, man.mHash.maxHat, ref keyValue, ref rangeIndex);
                    if (man.head.incremental == 1) typeIndex = -1;
                    e.select = selected;
                    e.add = mode;
                    e.forDelete = (byte)(forDelete ? 1 : 0);
                    // Nonzero limits get 2 added. A maxRowSelGen of 1000 copied by
                    // DataExtractOthers becomes 1002, while a limit of 0 stays 0.
                    if (e.PendingCount != 0) e.PendingCount += 2;

                    try
                    {
                        if (typeIndex >= 0)
                        {
                            short ret;
                            if (rangeIndex != null)
                            {
                                // IsDirty is set after the first walk, so a range index shared by
                                // several elements is read once per query.
                                if (!rangeIndex.IndexRef.OwnerPage.IsDirty)
                                {
                                    ret = rangeIndex.IndexRef.OwnerPage.HashIndex.ReadMatches(keyValue.Column.key, keyValue.Column.KeyBytes, e, man, typeIndex, pos, rangeIndex.IndexRef.OwnerPage);
                                    rangeIndex.IndexRef.OwnerPage.IsDirty = true;
                                }
                            }
                            else if (typeIndex == 3)
                            {
                                ret = man.mHash.ReadMatches(keyValue.Column.key, keyValue.Column.KeyBytes, e, man, typeIndex, pos, null);
                            }
                            else
                            {
                                ret = man.mHash.ReadMatches(keyValue.Column.key, keyValue.bytesDat, e, man, typeIndex, pos, null);
                            }
                        }
                        else if (e.isGraf != 0 && man.head.incremental == 0)
                        {
                            int npos = man.iCuad.CollectInRange(null, man);
                        }
                        else
                        {
                            // readElems starts at the unit's first element position and calls
                            // read_block for each record.
                            workHead.readElems(man.pageStream, man.head.posElem, new HeadBlock.funReadBlock(read_block), e, man, null);
                        }
                    }
                    catch (RowsLimitException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Callback for the sequential scan. The table number is saved and restored because reading
        /// a record can overwrite it, and only records that keep the same table and pass the date
        /// filter are processed.
        /// </summary>
        private short read_block(StreamPag sp, ulong pos, ref uint size, object elem, object unit, object param)
        {
            ElemDat e = (ElemDat)elem;
            byte table = e.nTable;
            int ret = e.read(sp, pos);
            // size is passed back to readElems by reference, taken from the record just read.
            size = (uint)e.sizeReg();
            currentElem = e;
            currentPos = pos;
            currentIndirect = e.nIndirect;
            if (e.nTable == table && e.validSelect(dateFilter))
            {
                int npos = ((CacheUnit)unit).ProcessElement(e, null);
            }
            e.nTable = table;
            // Returns 0 for every record, matched or not.
            return 0;
        }

        #endregion

        #region " inline "

        public void iniInline(ArrayList args, int n, bool[] arrb, DataCallBack fun, object param)
        {
            // Must run before execInline, which reads these fields. n is the slot of arrb that
            // execInline clears when it finishes.
            inlineArgs = args;
            inlineFlags = arrb;
            inlineIndex = n;
            inlineCallback = fun;
            inlineParam = param;
        }

        /// <summary>
        /// args[0] selects the query kind. The attribute form takes key/value pairs from index 2
        /// on, skipping the marker arguments. The caller's flag slot is always cleared, even when
        /// the query throws.
        /// </summary>
        public void execInline()
        {
            string[] args = (string[])inlineArgs[0];
            hasRangeFilter = false;
            try
            {
                // The three kinds are checked one after another, not as alternatives. In the id
                // form args[1] is the layer and args[2] the id, which is read as Int32.
                if (args[0] == StringTable.di(8934))
                {
                    long[] layers = new long[] { Convert.ToInt64(args[1]) };
                    long[] oids = new long[] { Convert.ToInt32(args[2]) };
                    DataSet ds = DataByOid(layers, oids, DateTime.Now, inlineCallback, inlineParam);
                }
                if (args[0] == StringTable.di(8953))
                {
                    long[] layers = new long[] { Convert.ToInt64(args[1]) };
                    DataSet ds = DataByAttributes(layers, new string[0], new string[0], DateTime.Now, inlineCallback, inlineParam);
                }
                if (args[0] == StringTable.di(8968))
                {
                    short count = 0;
                    // The first loop counts the arguments that start with neither marker, and
                    // notes whether any argument starts with the range marker.
                    for (short i = 2; i < args.Length; i++)
                    {
                        if (args[i].StartsWith(StringTable.di(9001))) hasRangeFilter = true;
                        if (!args[i].StartsWith(StringTable.di(9016)) && !args[i].StartsWith(StringTable.di(9021))) count++;
                    }
                    // count includes both keys and values, so halving it gives the number of
                    // pairs.
                    string[] keys = new string[count / 2];
                    string[] values = new string[count / 2];
                    count = 0;
                    // For args kind, "15", "A", "x", "B", "y", count is 4, giving two pairs: keys
                    // A and B with values x and y. Pairs are taken at even offsets from index 2.
                    for (short i = 2; i < args.Length; i += 2)
                    {
                        if (!args[i].StartsWith(StringTable.di(9016)) && !args[i].StartsWith(StringTable.di(9021)))
                        {
                            keys[count] = args[i];
                            values[count++] = args[i + 1];
                        }
                    }
                    long[] layers = new long[] { Convert.ToInt64(args[1]) };
                    DataSet ds = DataByAttributes(layers, keys, values, DateTime.Now, inlineCallback, inlineParam);
                }
            }
            finally
            {
                inlineFlags[inlineIndex] = false;
            }
        }

        #endregion

        public DataTable DataBySelect(long layerAlias, string[] keys, string[] valuesAr, DateTime date, string[] fields)
        {
            // Stage 0 is logged before the query and stage 1 after it, each with the layer and the
            // filter pairs.
            AppendLogEntry(0, layerAlias, keys, valuesAr);
            SortedList va = new SortedList(3);
            dateFilter = date;
            for (short i = 0; i < keys.Length; i++)
            {
                // valuesAr must be at least as long as keys, and SortedList.Add throws on a
                // repeated key.
                va.Add(keys[i], valuesAr[i]);
            }
            // Passing false gives every element a PendingCount of 0, so DataExtractTables adds
            // nothing to it.
            DataExtractOthers((string)null, (SortedList)null, false);
            DataExtractOthers(layerAlias.ToString(), va, false);
            cacheGlob.Reset(0);
            // fields[0] holds the requested attribute names separated by commas.
            string[] attribs = fields[0].Split(',');
            DataExtractSetOthersTables(va, attribs);
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();
            // When the special field list value is given, only the empty table structure is
            // returned and no data is read.
            if (fields[0] == StringTable.di(9156)) return cacheGlob.layerData.Tables[0];

            // Mode 2 is stored in each element's add for this query.
            DataExtractTables(va, 2, dateFilter, false);
            AppendLogEntry(1, layerAlias, keys, valuesAr);
            // Only the first table of the shared layerData is returned.
            return cacheGlob.layerData.Tables[0];
        }

        public DataTable GetTableStructure(long layerIdentif)
        {
            string name = Convert.ToString(layerIdentif);
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    if (e.entityName == name)
                    {
                        // Clears the cached rows before copying, so the caller always gets an
                        // empty table with the layer's schema.
                        man.dsDat.Tables[e.tableName].Rows.Clear();
                        return man.dsDat.Tables[e.tableName].Copy();
                    }
                }
            }
            // Returns null when no unit has the layer.
            return null;
        }

        public void DataFun(string groupLayer, SortedList values, 
            ProcRegCache pRc, DateTime dateGet)
        {
            // pRc is stored in cacheGlob.funProc for use by the units during the query that
            // follows.
            cacheGlob.funProc = pRc;
            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(groupLayer, values, true);
            cacheGlob.Reset(0);
            reset_extract_tables();
            posRan++;
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();
            DataExtractTables(values, 1, dateGet, false);
        }

        public uint devNumHash()
        {
            // The hash size comes from the base unit only.
            return baseUnit.mHash.maxHat;
        }

        #region " tests "

        public void listHead(ListBox lb)
        {
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                int npos;
                npos = lb.Items.Add(StringTable.di(9159) + man.nameFile);
                npos = lb.Items.Add(StringTable.di(9168) + matCache[i].head.modifDate);
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    lb.Items.Add(StringTable.di(9181) + e.entityName);
                    // Field names come from OrderedFields and types from FieldsByName by position,
                    // so both collections are read with the same index.
                    for (short n = 0; n < e.FieldsByName.Count; n++)
                    {
                        npos = lb.Items.Add(StringTable.di(9196) + 
                        e.OrderedFields[n].name + ";" + ((tabCampos)e.FieldsByName.GetByIndex(n)).tipoMem);
                    }
                    lb.Items.Add(StringTable.di(9213));
                    foreach (fIndex fi in e.groupIndex)
                    {
                        string xx = StringTable.di(9254);
                        foreach (tabCampos cc in fi.fields)
                        {
                            xx += cc.name + ";";
                        }
                        xx += ";";
                        npos = lb.Items.Add(xx);
                    }
                    lb.Items.Add (";");
                }
            }
        }

        public void listHead()
        {
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                Console.WriteLine(StringTable.di(9159) + man.nameFile);
                Console.WriteLine(StringTable.di(9168) + matCache[i].head.modifDate);
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    Console.WriteLine(StringTable.di(9181) + e.entityName);
                    for (short n = 0; n < e.FieldsByName.Count; n++)
                    {
                        Console.WriteLine(StringTable.di(9196) +
                        e.OrderedFields[n].name + ";" + e.OrderedFields[n].tipoMem);
                    }
                    Console.WriteLine(StringTable.di(9213));
                    foreach (fIndex fi in e.groupIndex)
                    {
                        Console.Write(StringTable.di(9254));
                        foreach (tabCampos cc in fi.fields)
                        {
                            Console.Write(cc.name + ";");
                        }
                        Console.WriteLine (";");
                    }
                    Console.WriteLine(";");
                }
            }

        }

        public string[] getSqlMod (int lastChange)
        {
            CacheUnit man = matCache[0];

            string[] ss;
            short jj;

            // Four slots for each element of the first unit, so three elements give twelve
            // entries. Each element must return at least four strings.
            string[] sb = new string[4 * (man.elemData.Length)];

            jj = 0;
            for (short ii = 0; ii < man.elemData.Length; ii++)
            {
                ss = man.elemData[ii].getSelChanges(lastChange);
                for (short uu = 0; uu < 4; uu++)
                {
                    sb[jj++] = ss[uu];
                }
            }

            return sb;
        }
        #endregion

        #region update


        /// <summary>
        /// Static, so a handler receives progress from every instance; insertChanges raises it.
        /// </summary>
        public static event EventHandler ChangeRowsInserted;

        /// <summary>
        /// Carries the event kind, the running row count and a message naming the table.
        /// </summary>
        public class ArgsInsert
        {
            public EventUpdateCacheType EventType;
            public string message;
            public uint numRowsProcc;
            public ArgsInsert(EventUpdateCacheType type, uint nrows, string msg)
            {
                this.EventType = type;
                this.numRowsProcc = nrows;
                this.message = msg;
			}
        }

        public enum EventUpdateCacheType : byte
        {
            InsertRow = 0,
            DeleteRow = 1,
        }

        public delegate void EventHandler(object sender, ArgsInsert arg);

        public void insertChanges(DataSet dsm)
        {
            uint ndx = 0;
            CacheUnit man = matCache[0];

            Cuad cx = new Cuad(man.iCuad.param, new HeadBlock(), man.pageStream, man.pageStream);
            cx.forUpdate = 1;
            cx.cuadIni.readWSubcells(man.head.posCuad, man.pageStream);
            cx.sp = man.pageStream;
            cx.cuadIni.readWSubcells(man.head.posCuad, man.pageStream);

            for (short n = 0; n < man.ntables; n++)
            {
                ElemDat e = man.elemData[n];
                if (e == null) continue;

                DataTable dtm = dsm.Tables[e.entityName];
                if (dtm == null) continue;
                if (!e.MatchesColumns(dtm.Columns)) throw (new Exception(StringTable.di(8575)));

                ndx = 0;
                foreach (DataRow dr in dtm.Rows)
                {
                    int npos = e.compose(null, dr.ItemArray, man.mHash.maxHat, -1, ndx++);
                    if ((ndx % 20000) == 0)
                    {
                        System.GC.Collect(System.GC.MaxGeneration);
                    }
                    // ndx has already been incremented, so the event fires after rows 500, 1000
                    // and so on, reporting that count.
                    if ((ndx % 500) == 0)
                    {
                        // The handler is copied to a local first, so one removed between the null
                        // check and the call cannot cause a null reference.
                        EventHandler handler = ChangeRowsInserted;
                        if (handler != null)
                            handler(this, new ArgsInsert(EventUpdateCacheType.InsertRow, ndx, StringTable.di(9289) + dtm.TableName));
                    }

                    short ret = e.procRegDat(cx, workHead, man.head, man.pageStream, man.mHash);
                }
            }
        }

        public void updateCache (DataSet dsm, DataSet bajas, SortedList versiones)
        {
            short i;
            short fid = -1;
            DateTime d1 = new DateTime();

            for (i = 0; i < dsm.Tables.Count; i++)
            {
                if (dsm.Tables[i].Rows.Count > 0)
                {
                    fid = -1;
                    short j = 0;
                    // The id column is found by uppercase name. A table with rows but no such
                    // column throws before any of its records are deleted.
                    while (fid == -1 && j < dsm.Tables[i].Columns.Count)
                    {
                        if (dsm.Tables[i].Columns[j].ColumnName.ToUpper() == StringTable.di(1827)) fid = j;
                        j++;
                    }
                    if (fid == -1) throw (new Exception(StringTable.di(9322)));

                    ArrayList borras = new ArrayList(dsm.Tables[i].Rows.Count);
                    int j1 = 0;
                    while (j1 < dsm.Tables[i].Rows.Count)
                    {
                        int npos = borras.Add (System.Convert.ToString(dsm.Tables[i].Rows[j1].ItemArray[fid]));
                        j1++;
                    }
                    // Mode -1 marks every cached record with these ids for deletion in the table's
                    // layer, so the insert below writes the rows again as new records.
                    DataById (dsm.Tables[i].TableName, borras, -1, d1, StringTable.di(1827), null, null); 
                }
            }
            // insertChanges writes into the first unit only, whichever unit the deleted records
            // came from.
            insertChanges(dsm);
        }

        public void updateCache(DataSet dsm)
        {
            updateCache(dsm, null, null);
        }

        #endregion



        #region " Box "

        public Rangee BoxW(string groupLayer, SortedList values, DateTime dateGet, DataCallBack fun, object param)
        {
            dateFilter = dateGet;
            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(groupLayer, values, true);
            cacheGlob.funRead = fun;
            cacheGlob.parameters = param;
            cacheGlob.Reset(0);
            reset_extract_tables();
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();
            DataExtractTables(values, 0, dateGet, false);
            // If nelemsRan is still 0 after the query, nothing matched and null is returned.
            if (cacheGlob.nelemsRan == 0) return null;
            // A new Rangee is built from cacheGlob.ranges rather than handing out the shared
            // object.
            return new Rangee(cacheGlob.ranges);
        }

        public Rangee Box (string groupLayer, SortedList values, DateTime dateGet)
        {
            return BoxW(groupLayer, values, dateGet, null, null);
        }

        public Rangee Box(string groupLayer, SortedList values, DateTime dateGet, DataCallBack fun, object param)
        {
            return BoxW(groupLayer, values, dateGet, fun, param);
        }

        #endregion
	  	
        #region " Data routines "

        public DataRowCollection getRowAlfa(string groupLayer, ArrayList Oids, DateTime DateGet)
        {
            // Mode 1 adds the rows for these ids. The result is the first entry of
            // cacheGlob.rowIndex, so that index must hold at least one entry.
            DataById (groupLayer, Oids, 1, DateGet, StringTable.di(1702), null, null);
            
            return (DataRowCollection)cacheGlob.rowIndex.GetByIndex(0);
        }

        /// <summary>
        /// Devuelve una tabla 
        /// </summary>
        /// <param name="groupLayers"></param>
        /// <param name="ran"></param>
        /// <param name="dateGet"></param>
        /// <param name="fun"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public SortedList DataW(ArrayList groupLayers, Rangee ran, DateTime dateGet, DataCallBack fun, object param)
        {
            dateFilter = dateGet;
            cacheGlob.funRead = fun;
            cacheGlob.parameters = param;
            short i;

            SortedList sl = new SortedList(12);

            cacheGlob.Reset(0);

            DataExtractOthers((string)null, (SortedList)null, true);
            cacheGlob.ranges = null;

            // Each name is marked on top of the single reset, so all the listed layers are read in
            // one pass.
            foreach (string gl in groupLayers)
            {
                DataExtractOthers(gl, (SortedList)null, true);
            }

            reset_extract_tables();
            for (i = 0; i < nunit; i++)
            {
                if (matCache[i].use != 0 && matCache[i].useChanges == 0)
                {
                    // A unit whose total range has MinX equal to MaxY is always searched;
                    // otherwise it is searched only when it intersects the requested range.
                    if (matCache[i].head.TotalRange.MinX == matCache[i].head.TotalRange.MaxY ||
					    ran.Intersec(matCache[i].head.TotalRange))
                    {
                        // Each qualifying unit collects its records within ran through its quad
                        // tree.
                        int npos = matCache[i].iCuad.CollectInRange(ran, matCache[i]);
                    }
                }
            }

            for (i = 0; i < groupLayers.Count; i++)
            {
                // Each layer name maps to its rowIndex entry, which is null if nothing was read
                // for it. A name repeated in groupLayers makes SortedList.Add throw.
                sl.Add(groupLayers[i], cacheGlob.rowIndex[groupLayers[i]]);
            }
            return sl;
        }

        public SortedList Data(ArrayList groupLayers, Rangee ran, DateTime dateGet)
        {
            return DataW(groupLayers, ran, dateGet, null, null);
        }

        public SortedList Data(ArrayList groupLayers, Rangee ran, DateTime dateGet, DataCallBack fun, object param)
        {
            return DataW(groupLayers, ran, dateGet, fun, param);
        }

        public DataRowCollection Data(string layer, Rangee ran, DateTime dateGet)
        {
            ArrayList al = new ArrayList(1);
            dateFilter = dateGet;
            int iii =al.Add(layer);
            SortedList sl = this.Data(al, ran, dateGet);
            // The first rowIndex entry is returned, or null when the index is empty.
            if (cacheGlob.rowIndex != null && cacheGlob.rowIndex.Count > 0)
                return (DataRowCollection)cacheGlob.rowIndex.GetByIndex(0);
            return null;
        }

        public int[] Box(long layerAlias, string[] keys, string[] valuesAr, DateTime date)
        {
            SortedList va = new SortedList(3);
            this.dateFilter = date;
            for (short i = 0; i < keys.Length; i++)
            {
                va.Add(keys[i], valuesAr[i]);
            }

            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(layerAlias.ToString(), va, true);

            cacheGlob.Reset(0);
            reset_extract_tables();
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();
            DataExtractTables(va, 0, date, false);

            if (cacheGlob.nelemsRan == 0) return null;
            // The box comes back as MinX, MinY, MaxX and MaxY.
            int[] kk = new int[4];
            kk[0] = cacheGlob.ranges.MinX;
            kk[1] = cacheGlob.ranges.MinY;
            kk[2] = cacheGlob.ranges.MaxX;
            kk[3] = cacheGlob.ranges.MaxY;
            return kk;
        }

        public Rangee BoxRan(long layerAlias, DateTime date, short nunit)
        {
            SortedList va = new SortedList(3);
            this.dateFilter = date;

            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(layerAlias.ToString(), va, true);

            cacheGlob.Reset(0);
            reset_extract_tables();
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = new Rangee();

            // The parameter nunit selects one unit by index and hides the field of the same name,
            // so the loop bound uses this.nunit.
            for (short i = 0; i < this.nunit; i++)
            {
                // Every unit except the one at index nunit is turned off, so the box is computed
                // for that one unit.
                if (i != nunit) matCache[i].use = 0;
                CacheUnit man = matCache[i];
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    // add is cleared on every element of every unit, in line with the mode 0
                    // passed below.
                    e.add = 0;
                }
            }

            // onlyBox is 1 only for the length of this extraction.
            onlyBox = 1;

            DataExtractTables(va, 0, date, false);
            onlyBox = 0;

            // An empty result gives a zero box, never null, so callers can merge it with addRan.
            if (cacheGlob.nelemsRan == 0) return new Rangee(0, 0, 0, 0);
            return new Rangee(cacheGlob.ranges);
        }

        /// <summary>
        /// Configura los datos a extraer del cache de catalogo
        /// </summary>
        /// <param name="layerAliasForExtracting">capas que se extraeran</param>
        /// <param name="box">rectángulo de extracción</param>
        /// <param name="date"></param>
        /// <param name="fun"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private DataSet Data(long[] layerAliasForExtracting, int[] box, DateTime date, 
            DataCallBack fun, object param, int versionMin, int versionMax, int[] ranVersion)
        {
            ChangesPending = false;
            AppendLogEntryInt(0, layerAliasForExtracting[0], box);
            // box must hold four values, passed in order to the Rangee constructor.
            Rangee r1 = new Rangee (box[0], box[1], box[2], box[3]);
            this.dateFilter = date;
            cacheGlob.Reset(0);
            DataExtractOthers((string)null, (SortedList)null,true);
            cacheGlob.ranges = null;
            cacheGlob.funRead = fun;
            cacheGlob.parameters = param;
            cacheGlob.ranVersion = ranVersion;
            cacheGlob.versionMinGet = versionMin;
            foreach (long layerAlias in layerAliasForExtracting)
            {
                DataExtractOthers(layerAlias.ToString(), (SortedList)null, true);
            }

            reset_extract_tables();
            for (short i = 0; i < nunit; i++)
            {
                if (matCache[i].use != 0 && matCache[i].useChanges == 0)
                {
                    // With versionMin set, units at or below that version are skipped, except
                    // version 0.
                    if (versionMin > -1) 
                    {
                        // For versionMin 5 and units at versions 0, 3, 5 and 8, the units at 3 and
                        // 5 are turned off, and those at 0 and 8 are searched.
                        if (matCache[i].head.version != 0 && matCache[i].head.version <= versionMin)
                        {
                            matCache[i].use = 0;
                        }
                    }
                    if (matCache[i].use != 0)
                    {
                        // A unit whose range is all zeros has MinX equal to MaxY, so it is
                        // searched whatever r1 is.
                        if (matCache[i].head.TotalRange.MinX == matCache[i].head.TotalRange.MaxY ||
						r1.Intersec(matCache[i].head.TotalRange))
                        {
                            int npos = matCache[i].iCuad.CollectInRange(r1, matCache[i]);
                        }
                    }
                }
            }

            cacheGlob.funRead = null;

            AppendLogEntryInt(1, layerAliasForExtracting[0], box);
                        
            return cacheGlob.layerData;
        } 

        /// <summary>
        /// A leading -3 means that ranVersion[1] holds date ticks; both entries are dropped before
        /// the rest is narrowed to int.
        /// </summary>
        public DataSet Data(long[] layerAliasForExtracting, int[] box, int versionMin, int versionMax, long[] ranVersion)
        {
              short shift  = 0;
              DateTime dt = new DateTime ();
              if (ranVersion[0] == -3)
              {
                   dt = new DateTime (ranVersion[1]);
                    shift = 2;
              }
              // For [-3, t, 4, 9] the date comes from ticks t and ranArray is [4, 9]. Without the
              // marker every entry is kept and the date is the DateTime default. Convert.ToInt32
              // throws for values outside the int range.
              int[] ranArray = new int[ranVersion.Length - shift];
              for (short i = 0; i < ranArray.Length; i++)
              {
                    ranArray[i] = Convert.ToInt32(ranVersion[i + shift]);
              }
              return Data (layerAliasForExtracting, box, dt, null, null, versionMin, versionMax, ranArray);
        }

        public DataSet Data(long[] layerAliasForExtracting, int[] box, DateTime date)
        {
            return Data(layerAliasForExtracting, box, date, null, null, -1, -1, null);
        }
        
        public DataSet Data(long[] layerAliasForExtracting, int[] box, DateTime date, DataCallBack fun, object param)
        {
            return Data(layerAliasForExtracting, box, date, fun, param, -1, -1, null);
        }
        
        public ArrayList GetIndexesInfo(long layera)
        {
            ArrayList indexes = new ArrayList();
            string nl = layera.ToString();
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    if (e.entityName != nl || e.groupIndex.Count == 0) continue;
                    foreach (fIndex fi in e.groupIndex)
                    {
                        Hashtable ht = new Hashtable();
                        short jj = 0;
                        foreach (tabCampos tb in fi.fields)
                        {
                            // The first two fields of each index are flagged true and the later
                            // ones false.
                            ht.Add(tb.name, jj < 2);
                            jj++;
                        }
                        int dnew = indexes.Add(ht);
                    }
                }
            }
            return indexes;
        }

        private DataSet DataByAttributes (long[] layerAlias, string[] keys, string[] valuesAr, DateTime date, 
            DataCallBack fun, object param, bool borrar)
        {
            // Only layerAlias[0] is logged and queried.
            AppendLogEntry(0, layerAlias[0], keys, valuesAr);
            SortedList va = new SortedList(3);
            this.dateFilter = date;
            ChangesPending = false;
            for (short i = 0; i < keys.Length; i++)
            {
                va.Add(keys[i], valuesAr[i]);
            }
            DataExtractOthers((string)null, (SortedList)null, true);
            DataExtractOthers(layerAlias[0].ToString(), va, true);
            cacheGlob.funRead = fun;
            // The parameter is stored only when a callback is given, and is null otherwise.
            cacheGlob.parameters = fun != null ? param : null;

            cacheGlob.Reset(0);
            reset_extract_tables();
            cacheGlob.nelemsRan = 0;
            cacheGlob.ranges = null;
            // Mode 1 adds rows to the output; borrar becomes each element's forDelete flag.
            DataExtractTables(va, 1, date, borrar);
            cacheGlob.funRead = null;
            AppendLogEntry(1, layerAlias[0], keys, valuesAr);
            // Returns the shared cacheGlob.layerData itself, not a copy.
            return cacheGlob.layerData;
        }

        public  DataSet DataByAttributes(long[] layerAlias, string[] keys, string[] valuesAr, DateTime date, 
            DataCallBack fun, object param)
        {
            return DataByAttributes(layerAlias, keys, valuesAr, date, fun, param, false);
        }

        public DataSet DataByOid(long[] layerAliasForExtracting, long[] oids, DateTime date)
        {
           return DataByOid(layerAliasForExtracting, oids, date, null, null);
        } 
        
        public DataSet DataByOid(long[] layerAliasForExtracting, long[] oids, DateTime date, DataCallBack fun, object param)
        {      
            AppendLogEntryRange(0, layerAliasForExtracting[0], oids[0]);
            ChangesPending = false;
            ArrayList oidArray = new ArrayList(oids.Length);
            this.dateFilter = date;
            for (int i = 0; i < oids.Length; i++)
            {
                // Ids become strings because DataById casts each one to string.
                oidArray.Add(oids[i].ToString());
            }
            // Only the first layer is queried.
            DataById(layerAliasForExtracting[0].ToString(), oidArray, 1, date, StringTable.di(1702), fun, param);

            AppendLogEntryRange(1, layerAliasForExtracting[0], oids[0]);

            return cacheGlob.layerData;
        }
	
        private void create_structure(DataTable dt)
        {
            // Adds nine columns: seven with fixed types, and two whose type names come from the
            // string table.
            dt.Columns.Add(new DataColumn(StringTable.di(9347), System.Type.GetType("System.Int64")));
            dt.Columns.Add(new DataColumn(StringTable.di(715), System.Type.GetType("System.Int64")));
            dt.Columns.Add(new DataColumn(StringTable.di(5265), System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn(StringTable.di(5292), System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn(StringTable.di(9358), System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn(StringTable.di(5348), System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn(StringTable.di(9381), System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn(StringTable.di(9412), System.Type.GetType(StringTable.di(7027))));
            dt.Columns.Add(new DataColumn(StringTable.di(2798), System.Type.GetType(StringTable.di(6123))));
        }

        private void set_primary_key (DataTable dt, string colname)
        {
            // A null table is ignored, and the key is always a single column.
            if (dt != null)
            {
                DataColumn[] dccols = new DataColumn[1];
                dccols[0] = dt.Columns[colname];
                dt.PrimaryKey = dccols;
            }
        }

        /// <summary>
        /// Extrae del DataSet los datos de catálogo de las capas que contiene
        /// </summary>
        /// <param name="dso"></param>
        /// <returns></returns>
        public static DataSet GetCatalogExtract (DataSet dso)
        {
            DataSet catempty = EmptyCatalogManager.GetEmptyCatalog();
            DataSet destino =  new DataSet();

            ArrayList al = new ArrayList();
            Hashtable htc = new Hashtable();

            // htc collects the layer ids listed in the layer table of dso, read from one of two
            // columns, whichever exists.
            create_hash_entities (htc, dso);

            foreach (DataTable dt in dso.Tables)
            {
                // Tables with no counterpart in the empty catalog are copied unchanged.
                if (catempty.Tables[dt.TableName] == null)
                    destino.Tables.Add(dt.Copy());
            }

            foreach (DataTable dt in catempty.Tables)
            {
                // The catalog table names are collected uppercased for filtering, except for two
                // excluded names.
                if (dt.TableName.ToUpper() != StringTable.di(6561) &&
                    dt.TableName.ToUpper() != StringTable.di(195))
                    al.Add (dt.TableName.ToUpper());
            }

            DataTable dtv = dso.Tables[StringTable.di(2257)].Copy();
            destino.Tables.Add (dtv);

            DataTable dtf = dso.Tables["VERSIONFUENTE"].Copy();
            destino.Tables.Add(dtf);

            foreach (string str in al)
            {
                DataTable dtr;
                // Each such table found in dso goes through set_ptr_table_by_any, and tables left
                // with no rows are not added.
                if ((dtr = dso.Tables[str]) != null)
                    set_ptr_table_by_any(dtr, destino, htc);
            }

            return destino;
            
        }

        private bool QueryCatalog(string layer)
        {
            short j;
            for (j = 0; j < nunit; j++)
            {   
                // A case-insensitive linear scan over every element of every unit.
                foreach (ElemDat e in matCache[j].elemData)
                {
                    if (e.entityName.ToUpper() == layer.ToUpper())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Crea en htc un lista de elementos a buscar
        /// </summary>
        /// <param name="htc"></param>
        private void create_hash_entities(Hashtable htc)
        {
            short i;
            for (i = 0; i < nunit; i++)
            {
                foreach (ElemDat e in matCache[i].elemData)
                {
                    // Keys are uppercased entity names, and each layer is entered once however
                    // many units hold it.
                    if (htc[e.entityName.ToUpper()] == null) htc[e.entityName.ToUpper()] = 1;
                }
            }
        }

        /// <summary>
        /// Crea un Hashtable de las capas para las que la extracción funciono sobre los documentos
        /// </summary>
        /// <param name="htc"></param>
        /// <param name="dso"></param>
        private static void create_hash_entities (Hashtable htc, DataSet dso)
        {
            DataTable dtc = dso.Tables[StringTable.di(195)];
            // The first column name is used when that column exists; otherwise the second is used.
            string colname = dtc.Columns[StringTable.di(9456)] != null ?
                StringTable.di(9456) : StringTable.di(715);
            foreach (DataRow dr in dtc.Rows)
            {
                if (htc[dr[colname].ToString()] == null)
                {
                    htc[dr[colname].ToString()] = 1;
                }
            }


        }

        /// <summary>
        /// Copia los elementos de la tabla dt en el que la clave dt[campo_1] o dt[campo_2] estan en el catálogo
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ds1"></param>
        /// <param name="campo_1"></param>
        /// <param name="campo_2"></param>
        private void set_ptr_table_by_layer (DataTable dt, DataSet ds1, object campo_1, object campo_2)
        {
            // The clone is added to ds1 before filtering, so it is present even when no row
            // passes.
            DataTable dttb = dt.Clone();
            ds1.Tables.Add(dttb);
            foreach (DataRow dr in dt.Rows)
            {
                if (campo_1 != null)
                {
                    // A row is kept only when every reference column given names a layer of some
                    // unit; a null column name skips that check.
                    if (!QueryCatalog(dr[campo_1.ToString()].ToString())) continue;
                }
                    
                if (campo_2 == null || QueryCatalog(dr[campo_2.ToString()].ToString()))
                {
                    dttb.Rows.Add(dr.ItemArray);
                }
            }
        }

        /// <summary>
        /// Crea en ds un DataTable con la información de los elementos que están en htcheck
        /// para utilizarlo en la función que devuelve el catálogo de cada capa
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ds"></param>
        /// <param name="htcheck"></param>
        private static void set_ptr_table_by_layer(DataTable dt, DataSet ds, Hashtable htcheck)
        {
            string campo_1 = null, campo_2 = null;
            DataTable dttb = dt.Clone();
            create_field(dt, ref campo_1, ref campo_2);
            foreach (DataRow dr in dt.Rows)
            {
                if (campo_1 != null)
                {
                    // Both reference columns must be found in htcheck. With values 5 and 5 and
                    // htcheck holding 5 the row is kept, while 5 and 7 drop it.
                    if (htcheck[dr[campo_1].ToString().ToUpper()] == null) continue;
                }

                if ( campo_2 == null || htcheck[dr[campo_2].ToString().ToUpper()] != null )
                {
                    DataRow dtnew = dttb.Rows.Add(dr.ItemArray);
                }
            }
            
            if (dttb.Rows.Count > 0)
            {
                ds.Tables.Add(dttb);
            }
        }

        /// <summary>
        /// Crea en ds un DataTable con los elementos en los que alguno de los campos está en htcheck
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ds"></param>
        /// <param name="htcheck"></param>
        private static void set_ptr_table_by_any(DataTable dt, DataSet ds, Hashtable htcheck)
        {
            string campo_1 = null, campo_2 = null;
            DataTable dttb = dt.Clone();
            create_field(dt, ref campo_1, ref campo_2);
            foreach (DataRow dr in dt.Rows)
            {
                if (campo_1 != null)
                {
                    // A row is kept when either reference column matches. With only one column
                    // found, no row is filtered out.
                    if (htcheck[dr[campo_1].ToString().ToUpper()] == null &&
                        campo_2 != null && htcheck[dr[campo_2].ToString().ToUpper()] == null) continue;
                }

                // For reference values 5 and 7 with htcheck holding only 5, the row is kept. If
                // neither value is present and both columns exist, it is skipped.
                DataRow dtnew = dttb.Rows.Add(dr.ItemArray);
            }

            if (dttb.Rows.Count > 0)
            {
                ds.Tables.Add(dttb);
            }
        }

        /// <summary>
        /// The first two columns whose names contain the marker text become the reference fields;
        /// any later ones are ignored.
        /// </summary>
        private static void create_field(DataTable dt, ref string field1, ref string field2)
        {
            short num_field = 0;
                    
            foreach (DataColumn cl in dt.Columns)
            {
                if (cl.ColumnName.ToUpper().IndexOf(StringTable.di(9473)) >= 0)
                {
                    // With three or more matching columns, each later one overwrites field2, so
                    // field2 ends as the last match.
                    if (num_field++ == 0)
                        field1 = cl.ColumnName;
                    else
                        field2 = cl.ColumnName;
                }
            }
        }


        private void create_others(DataSet ds)
        {
            DataTable dtlayers = ds.Tables[StringTable.di(195)];

            foreach (DataRow dr in dtlayers.Rows)
            {
                long her = Convert.ToInt64(dr[StringTable.di(715)]);

                // GetTableStructure clears that layer's cached rows in its unit and returns an
                // empty copy of the schema, or null when no unit has the layer.
                DataTable dtstr = GetTableStructure(her);
          		
                DataTable dttx = ds.Tables[StringTable.di(477)];

                // Iterates backward because rows are deleted during the loop. Field rows are kept
                // only when the layer's structure has that column.
                for (int j = dttx.Rows.Count - 1; j >= 0; j--)
                {
                    if ((long)dttx.Rows[j][StringTable.di(715)] == her)
                    {
                        string campo = (string)dttx.Rows[j][StringTable.di(5265)];
                        // When no structure is found, every field row of that layer is deleted.
                        if (dtstr != null )
                        {                    
                            if (dtstr.Columns[campo] != null) continue;
                        }
                        dttx.Rows[j].Delete();
                    }
                }
                
            }

        }

        /// <summary>
        /// Each layer is assigned to the first unit that contains it, so later units do not export
        /// it again.
        /// </summary>
        private void create_hash_looked(Hashtable ht, short unit, Hashtable dontlooked)
        {
            ht.Clear();
            foreach (ElemDat e in matCache[unit].elemData)
            {
                if (dontlooked[e.entityName.ToUpper()] == null)
                {
                    ht[e.entityName.ToUpper()] = 1;
                    dontlooked[e.entityName.ToUpper()] = 1;
                }
            }
        }

        /// <summary>
        /// Crea un DataSet sin incluir los datos que son originales en catálogo de cero
        /// </summary>
        /// <returns></returns>
        private DataSet create_cache_catalog_others()
        {
            DataSet estructura = EmptyCatalogManager.GetEmptyCatalog();
            DataSet dst = new DataSet();

            ArrayList unavez = new ArrayList();
            Hashtable htc = new Hashtable();
            Hashtable htlooked = new Hashtable();
            Hashtable dontlooked = new Hashtable();

            // htc holds the layers of all units; it is used for the table filtered against the
            // empty catalog.
            create_hash_entities(htc);
            
            // unavez lists the uppercased catalog table names, apart from two, that are filtered
            // for each unit.
            foreach (DataTable dt in estructura.Tables)
            {
                if (dt.TableName.ToUpper() != StringTable.di(6561) && 
                   dt.TableName.ToUpper() != StringTable.di(195) ) unavez.Add(dt.TableName.ToUpper());
            }

            for (short j = 0; j < nunit; j++)
            {
                // htlooked gets the layers first seen in unit j, and dontlooked stops later units
                // from claiming them again.
                create_hash_looked(htlooked, j, dontlooked);
                // dst is reused for each unit and emptied before that unit's tables are gathered.
                dst.Tables.Clear();
                
                DataTable dtv = matCache[j].dsDat.Tables[StringTable.di(2257)].Copy();
                dst.Tables.Add(dtv);

                ArrayList ids = new ArrayList(3);
                foreach (DataRow dr in dtv.Rows)
                {
                    // ids collects the version identifiers listed in this unit's version table.
                    int npos = ids.Add(dr[StringTable.di(9522)]);
                }

                DataTable fc = matCache[j].dsDat.Tables["VERSIONFUENTE"].Clone();
                dst.Tables.Add(fc);
                // VERSIONFUENTE rows are kept only when their IDENTIFICADOR is among those ids.
                // Both sides are cast to long, so both columns must be Int64.
                foreach (DataRow dr in matCache[j].dsDat.Tables["VERSIONFUENTE"].Rows)
                {
                    bool found = false;
                    long ident = (long)dr["IDENTIFICADOR"];
                    foreach (object id in ids)
                    {
                        if (ident == (long)id) found = true;
                    }
                    if (found) fc.Rows.Add(dr.ItemArray);
                }

                DataTable dtunit = matCache[j].dsDat.Tables[StringTable.di(9541)];
                DataTable dtempty = estructura.Tables[StringTable.di(9541)];
                DataTable dtfiltered = null;
                // Rows of this table that already exist in the empty catalog are dropped, leaving
                // only this unit's additions.
                if (dtunit != null && dtempty != null)
                {
                    dtfiltered = dtunit.Clone();
                    foreach (DataRow dr in dtunit.Rows)
                    {
                        bool exists = false;
                        foreach (DataRow dre in dtempty.Rows)
                        {
                            // A row counts as existing in the empty catalog only when all three
                            // keys match.
                            if ((long)dr[StringTable.di(9564)] == (long)dre[StringTable.di(9564)] &&
                                (long)dr[StringTable.di(9583)] == (long)dre[StringTable.di(9583)] &&
                                Convert.ToInt64(dr[StringTable.di(9602)]) == Convert.ToInt64(dre[StringTable.di(9602)]))
                            {
                                exists = true;
                            }
                        }
                        if (!exists)
                        {
                            DataRow dnew = dtfiltered.Rows.Add(dr.ItemArray);
                        }
                    }
                }

                foreach (string str in unavez)
                {
                    DataTable dtr;

                    if ((dtr = matCache[j].dsDat.Tables[str]) != null)
                    {
                        // That one table is filtered from the reduced copy against the layers of
                        // all units. Every other table is filtered against the layers first seen
                        // in this unit.
                        if (str == StringTable.di(9635) && dtfiltered != null)
                        {
                            set_ptr_table_by_layer(dtfiltered, dst, htc);
                        }
                        else 
                        {
                            set_ptr_table_by_layer(dtr, dst, htlooked);
                        }
                    }
                }
            
                // setCacheProd tags the version table in dst with the source id before the merge.
                setCacheProd(dst);

                // estructura starts as the empty catalog and takes in each unit's filtered tables
                // in turn.
                DataDispatcher.Catalog.MergeIntoTarget(ref estructura, dst, baseUnit.nameFile, baseUnit.nameFile);
            }

            // Once all units are merged, field rows for columns a layer does not have are pruned,
            // and relations whose ends are missing are removed.
            create_others(estructura);
            remove_orphan_relations(estructura);

            // Rows matching the filter expression get the Int64 type name, with long.MinValue and
            // long.MaxValue as bounds.
            DataRow[] rows = estructura.Tables[StringTable.di(477)].Select(StringTable.di(9658));
            foreach (DataRow dr in rows)
            {
                dr[StringTable.di(6176)] = "System.Int64";
                dr[StringTable.di(9358)] = long.MinValue;
                dr[StringTable.di(5348)] = long.MaxValue;
            }

            return estructura;
        }

        private void remove_orphan_relations(DataSet ds)
        {
            Hashtable ids = new Hashtable();
            foreach (DataRow dr in ds.Tables[StringTable.di(2257)].Rows)
            {
                // Hashtable.Add throws if a layer id appears twice.
                ids.Add(Convert.ToInt64(dr[StringTable.di(715)]), Convert.ToInt64(dr[StringTable.di(715)]));
            }

            // Rows are collected first and deleted afterwards, so the row collection is not
            // changed while it is being enumerated.
            List<DataRow> orphans = new List<DataRow>();
            foreach (DataRow dr in ds.Tables[StringTable.di(9731)].Rows)
            {
                long id1 = (long)dr[StringTable.di(9772)];
                long id2 = (long)dr[StringTable.di(9789)];
                // A relation is dropped when either end is missing from the layer table;
                // AcceptChanges then removes the deleted rows.
                if (ids[id2] == null || ids[id1] == null)
                {
                    orphans.Add(dr);
                }
            }

            foreach (DataRow dr in orphans)
            {
                dr.Delete();
            }
            ds.AcceptChanges();
        }

        public DataSet GetCatalog()
        {
            return create_cache_catalog_others();
        }

        public int[] Get_Uniques_Numbers(int count, long layer)
        {
            return null;
        }

        #endregion

        public void DataSave(DataSet dat, ref int ultimoTrabajoRealizado, ref string error)
        {
            return;
        }
        
        #region " others index "

        public void tryLayerBox(long [] layers, int[] box, bool[] findLayer)
        {
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                for (short j = 0; j < man.ntables; j++)
                {
                    for (short k = 0; k < layers.Length; k++)
                    {
                        // Entries of findLayer are only ever set to true, so the caller's array
                        // must start false and hold at least layers.Length entries.
                        if (man.elemData[j].entityName == layers[k].ToString())
                        {
                            findLayer[k] = true;
                        }
                    }
                }
            }
        }
       
        #region " Mantenimiento "

        internal int GetVersionForLayer(long layer)
        {
            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                // Each unit's first VERSIONFUENTE row names its source. The first unit whose id
                // equals layer gives the version, which requires that table to have a row in every
                // unit checked.
                if (Convert.ToInt64(man.dsDat.Tables["VERSIONFUENTE"].Rows[0]["IDENTIFICADOR"]) == layer)
                {
                    return man.head.version;
                }
            }

            return -1;
        }

        public SortedList GetVersionSources()
        {
            SortedList resultado = new SortedList();

            for (short i = 0; i < nunit; i++)
            {
                CacheUnit cu = matCache[i];

                // Keeps the lowest version seen for each source id; each unit's first version row
                // gives its source id.
                long idfuente = Convert.ToInt64(cu.dsDat.Tables["VERSIONFUENTE"].Rows[0]["IDENTIFICADOR"]);

                if (resultado[idfuente] == null)
                {
                    resultado.Add(idfuente, cu.head.version);
                }

                object oversionActual = resultado[idfuente];
                int iversionActual = (int)oversionActual;

                // For a source whose units are at versions 10 and 7, the entry starts at 10 and is
                // lowered to 7.
                if (iversionActual > cu.head.version)
                {
                    resultado[idfuente] = cu.head.version;
                }
            }
            return resultado;
        }

        /// <summary>
        /// Sorts the units by version first, so the manifest lists them in ascending version order.
        /// </summary>
        public void genManifiest (string nameFile)
        {
            DataTable dtmain = new DataTable("MANIFESTO");
            dtmain.Columns.Add ("NOMBRE", System.Type.GetType("System.String"));
            dtmain.Columns.Add("VERSIONMAXIMA", System.Type.GetType("System.Int32"));
            dtmain.Columns.Add("VERSIONMINIMA", System.Type.GetType("System.Int32"));
            DataColumn dc = dtmain.Columns.Add("IDFUENTE", System.Type.GetType("System.Int64"));

            orderUnits();

            foreach (CacheUnit man in matCache)
            {
                // Only the file name of each unit's stream is written, without its directory.
                string name = Path.GetFileName(man.pageStream.MainStream.Name);
                long ident = Convert.ToInt64(man.dsDat.Tables[StringTable.di(195)].Rows[0][StringTable.di(9911)]);
                // VERSIONMAXIMA takes head.version and VERSIONMINIMA takes head.lastChange.
                // IDFUENTE comes from the first row of the unit's layer table.
                DataRow drnew = dtmain.Rows.Add(name, man.head.version, man.head.lastChange, ident);
            }
            DataSet dsmain = new DataSet("MANIFESTO");
            dsmain.Tables.Add(dtmain);
            // The table is written as XML to nameFile.
            dsmain.WriteXml(nameFile);
        }

        public int gentminorVersionCdc(ref long serverId)
        {
            int ii = 0;
            int mm = 0;
            serverId = 0;
            foreach (CacheUnit man in matCache)
            {
                serverId = Convert.ToInt64(man.dsDat.Tables[StringTable.di(195)].Rows[0][StringTable.di(9911)]);
                
                // mm ends as the highest version among the units, so versions 3, 9 and 5 give 9.
                // serverId ends as the last unit's id, and with no units both stay 0.
                if (ii++ == 0 || mm < man.head.version)
                {
                    mm = man.head.version;
                }
            }
            return mm;
        }

        /// <summary>
        /// In-place sort by ascending head.version; it reorders matCache for every later call.
        /// </summary>
        public void orderUnits()
        {
            int count = matCache.Length;
            for (int i = 0; i < count - 1; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    // Each pass swaps any later unit with a lower version into slot i, so versions
                    // 9, 3 and 5 become 3, 9, 5 and then 3, 5, 9. Units with equal versions may
                    // change order.
                    if (matCache[i].head.version > matCache[j].head.version)
                    {
                        CacheUnit maux = matCache[j];
                        matCache[j] = matCache[i];
                        matCache[i] = maux;
                    }
                }
            }
        }

        /// <summary>
        /// After sorting the source by version, each unit's version must reach the next unit's
        /// lastChange, and this cache's lowest version must reach the first unit's lastChange. Any
        /// gap returns false. bajas is always returned empty.
        /// </summary>
        internal bool CanUpdateFrom(ManCache man, out ArrayList bajas)
        {
            int mn = int.MaxValue;

            bajas = new ArrayList();

            // Sorting reorders the source's matCache, which updateChanges then walks in that
            // order.
            man.orderUnits();

            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man1 = matCache[i];

                // mn is this cache's lowest version. With no units it stays int.MaxValue, and the
                // final check passes.
                if(mn > man1.head.version) mn = man1.head.version;
            }

            for (short i = 0; i < man.matCache.Length - 1; i++)
            {
                // Sorted source units at versions 10 and 20, with lastChange 5 and 10, pass
                // because 10 reaches 10. A second lastChange of 12 would fail.
                if (man.matCache[i].head.version < man.matCache[i + 1].head.lastChange)
                {
                    return false;
                }
            }

            if (man.matCache.Length > 0)
            {
                // With mn 7, a first source unit with lastChange 5 passes and one with lastChange
                // 8 fails.
                if (mn < man.matCache[0].head.lastChange)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// The Copy replaces the DataSet created just before it. ELEMENTO tables other than the
        /// kept ones are removed, along with layer rows that have no matching element.
        /// </summary>
        private static DataSet suppress_elements(DataSet dsinsert, ElemDat[] el)
        {
            DataSet ds = new DataSet(dsinsert.DataSetName);
            ds = dsinsert.Copy();
            // The loop walks backward because tables are removed from the collection as it goes.
            for (int i = ds.Tables.Count - 1; i >= 0; i--)
            {
                DataTable dt = ds.Tables[i];
                if (dt.TableName.ToUpper().StartsWith("ELEMENTO"))
                {
                    if (dt.TableName.ToUpper() != StringTable.di(6561) && 
                        dt.TableName.ToUpper() != StringTable.di(92) && 
                        dt.TableName.ToUpper() != StringTable.di(195)
                        )
                    {
                        ds.Tables.Remove(dt);
                    }
                }
            }
            DataTable dtrelaciongrafica = ds.Tables[StringTable.di(195)];
            for (int i = dtrelaciongrafica.Rows.Count - 1; i >= 0; i--)
            {
                short j = 0;
                bool found = false;

                while (!found && j < el.Length)
                {
                    // A layer row is kept when its id text equals the entity name of any element
                    // in el.
                    if (el[j].entityName == dtrelaciongrafica.Rows[i][StringTable.di(715)].ToString())
                        found = true;
                    j++;
                }
                if (!found)
                    dtrelaciongrafica.Rows[i].Delete();
            }
            return ds;
        }

        /// <summary>
        /// Writes one .inx file for each distinct layer. The header space is reserved first and
        /// filled after the rows are written through the callback.
        /// </summary>
        public void reIndexAll (string dirSal, int maxElem, ListBox lb)
        {
            StreamPag sp;
            SortedList tablas = new SortedList();

            this.listBox = lb;

            for (short i = 0; i < nunit; i++)
            {
                CacheUnit man = matCache[i];
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    // Entries are keyed by table name with the entity name as the value, and each
                    // value must parse as Int64 below.
                    if (tablas[e.entityName] == null)
                    {
                        tablas[e.tableName] = e.entityName;
                    }
                }
            }

            EntryBatch y;
            long val;

            foreach (DictionaryEntry de in tablas)
            {
                // keys es nombre y value la tabla
                val = Convert.ToInt64 ((string) de.Value);
                
                // Each index file is named after the layer number inside dirSal, for example
                // 15.inx for layer 15.
                string s2 = dirSal + "\\" + val.ToString() + ".inx";
                // Each file gets its own IOdisk with 16 * 1024 * 1024 and 32 * 1024 as its sizes
                // and a file count of 2.
                IOdisk io = new IOdisk(16 * 1024 * 1024, 32 * 1024, 2);
                if ((sp = new StreamPag (s2, 0, -1, io)) == null)
                {
                    return;
                }
                
                y = new EntryBatch(this, sp);

                if (lb != null)
                {
                    int npos = lb.Items.Add("table=" + val.ToString());
                }

                DataCallBack ss = new DataCallBack (y.AddRow);

                // Header space is reserved at the start before any entry is added.
                ulong pini = sp.reserve((uint) EntryBatch.HeaderSize(), 0);

                y.Generation = 0;
                // When StartPages returns 0, the layer query is skipped and only the header is
                // written.
                int n = y.StartPages(val, this.matCache, (short)nunit, maxElem, sp);
                
                if (n != 0)
                {
                    y.Generation = 0;

                    // Every row of the layer read by the query goes through y.AddRow.
                    DataSet xa = DataByAttributes(new long[] { val }, new string[0], new string[0], 
                        new DateTime(), ss, null);
                }
                
                if (lb != null)
                {
                    lb.Items.Add("Total=" + y.Generation.ToString());
                    lb.Refresh();
                }
                // The header is written into the space reserved at position 0, after all rows have
                // been added.
                int ps = y.Write(sp, 0);
                int nx = sp.close(1);
            }
        }

        public void reIndexRang(string dirSal, int maxElem, ListBox lb)
        {
            StreamPag sp;
            SortedList tablas = new SortedList();
            ArrayList ar = new ArrayList();
            this.listBox = lb;

            // Stored ranges from that directory are applied first, so units whose range was still
            // empty receive one before the boxes are computed.
            readIndexRan(new string[] { StringTable.di(10030) });

            string s2 = dirSal + StringTable.di(10039);
            IOdisk io = new IOdisk(16 * 1024 * 1024, 32 * 1024, 2);
            if ((sp = new StreamPag(s2, 0, -1, io)) == null)
            {
                return;
            }

            // Every unit is scanned.
            for (short i = 0; i < nunit; i++)
            {     
                CacheUnit man = matCache[i];
                tablas.Clear();
                for (short j = 0; j < man.ntables; j++)
                {
                    ElemDat e = man.elemData[j];
                    if (e == null) continue;
                    // Only graphic tables take part in the box.
                    if (e.isGraf == 0) continue;
                    tablas[e.tableName] = e.entityName;
                }
                if (tablas.Count > 0)
                {
                    if (lb != null)
                    {
                        int npos = lb.Items.Add ("CACHE=" + baseUnit.pageStream.MainStream.Name);
                    }

                    Rangee r1 = null;
                    foreach (DictionaryEntry de in tablas)
                    {
                        // BoxRan restricts the query to unit i and returns a zero box when nothing
                        // matched. addRan merges each table's box into the first one.
                        Rangee r2 = BoxRan(Convert.ToInt64 ((string) de.Value), new DateTime(0), i);
                        if (r1 == null)
                            r1 = r2;
                        else
                            r1.addRan(r2);
                    }
                    // Each entry pairs the merged box with the unit's creation time in ticks,
                    // which readIndexRan later uses to find the unit.
                    int pid2 = ar.Add (new RangeEntry(r1, man.head.creationDate.Ticks));
                }
            }

            // A count is written at offset 0, and the fixed-size entries follow from offset 2.
            RangeEntry.WriteCount(sp, (short) ar.Count);
            uint nn = 2;
            foreach (RangeEntry entry in ar)
            {
                entry.Write(nn, sp);
                nn += (uint) RangeEntry.RecordSize();
            }
            int nxx = sp.close(1);
        }

        #endregion

        
        public void readIndexEXtern(string[] dirFilesd)
        {
            StreamPag sp;
            foreach (string dirFiles1 in dirFilesd)
            {
                // A three-character extension in the GetFiles pattern can also match longer
                // extensions, so each name is checked again with EndsWith.
                string[] ficheros = Directory.GetFiles(dirFiles1, "*.inx");

                foreach (string s in ficheros)
                {
                    if (s.ToUpper().EndsWith(".INX"))
                    {
                        // Files are opened through this instance's io field.
                        if ((sp = new StreamPag(s, 1, 1, io)) == null)
                        {
                            return;
                        }
                        EntryBatch cc = new EntryBatch(this, sp);
                        cc.Read (sp);
                        // The loaded index pages are attached to the matching units of this cache.
                        cc.AttachPages(matCache, (short)nunit);
                    }
                }
            }
        }

        public void readIndexRan(string[] dirFilesd)
        {
            StreamPag sp;
            foreach (string dirFiles1 in dirFilesd)
            {
                string[] ficheros = Directory.GetFiles(dirFiles1, "*.pc");

                foreach (string s in ficheros)
                {
                    if (s.ToUpper().EndsWith(".PC"))
                    {
                        if ((sp = new StreamPag(s, 1, 1, io)) == null)
                        {
                            return;
                        }
                        RangeEntry r1 = new RangeEntry();
                        // The file starts with the entry count, and the entries follow from offset
                        // 2, each RecordSize long, as reIndexRang writes them.
                        short cantCache = r1.ReadCount(sp);
                        uint pini = 2;
                        for (short k = 0; k < cantCache; k++)
                        {
                            r1.Read(pini, sp);
                            pini += (uint) RangeEntry.RecordSize();
                            
                            for (short j = 0; j < nunit; j++)
                            {
                                CacheUnit man = matCache[j];
                                // A stored entry belongs to the unit whose creation time in ticks
                                // equals the entry's Index.
                                if (man.head.creationDate.Ticks == r1.Index)
                                {
                                    // A stored range is applied only to units whose own range is
                                    // empty.
                                    if (man.head.TotalRange.MinX == 0 && man.head.TotalRange.MaxX == 0)
                                    {
                                        man.head.TotalRange.SetR(r1.Range);
                                    }
                                }
                            }
                        }
                        int ss = sp.close(0);
                    }
                }
            }
        }
        #endregion

        internal void setCacheProd(DataSet dst)
        {
            // When the column has to be added, the version table in dst must have at least one
            // row, because its first row supplies the id.
            DataTable dtnew = dst.Tables[StringTable.di(6561)];
            DataTable dtov = dst.Tables[StringTable.di(92)];
            if (dtov != null)
            {
                // The column is added only once, and the first row gets the source id from the
                // version table.
                if (dtov.Columns[StringTable.di(9484)] == null)
                {
                    DataColumn dc = dtov.Columns.Add(StringTable.di(9484), System.Type.GetType("System.Int64"));
                    dtov.Rows[0][StringTable.di(9503)] = Convert.ToInt64(dtnew.Rows[0]["IDENTIFICADOR"]);
                }
            }
        }
    }
}
