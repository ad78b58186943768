/*
 * Checks and rewrites the per-layer change tables of a save against the database and its catalog.
 * DataSave stores the instance id in defaultText, which CheckVersionCompatibility later splits and
 * compares, and passes everything on to SaveChanges. The helpers all take the same ArrayList of
 * DataTables, each named by its layer rowid as a number. They swap temporary ids (zero or
 * negative) on added rows for reserved ones, align feature ids with their tramo rows, flag edits
 * in reserved ranges, run an optional save hook, and rebase modified rows onto repository values.
 */
namespace Bratetia.Data
{
  public abstract partial class ProxyServerSql:ProxyServer, ICacheManager
  {
    /// <summary>
    /// Packs up to four dotted parts into one comparable number, weighting them by 10^12, 10^9,
    /// 10^6 and 10^3; parts past the fourth are ignored. Example: "2,1,3" becomes "2.1.3", giving
    /// 2000000000000 + 1000000000 + 3000000 = 2001003000000. Ordering holds only while each part
    /// after the first stays below 1000. A non-numeric part makes long.Parse throw.
    /// </summary>
    private long ParseVersion(string version)
    {
      version = version.Replace(',', '.');
      string[] v = version.Split('.');
      long value = 0;
      for (int i = 0; i < v.Length; i++)
      {
        if (i == 0)
          value += 1000000000000L * (long.Parse(v[i]));
        else if (i == 1)
          value += 1000000000L * (long.Parse(v[i]));
        else if (i == 2)
          value += 1000000L * (long.Parse(v[i]));
        else if (i == 3)
          value += 1000L * (long.Parse(v[i]));
      }
      return value;
    }

    /// <summary>
    /// Expects defaultText in the form name:version and stores both halves in akj and akk. It then
    /// looks up a supported-versions list in the catalog. That list holds name:version entries
    /// separated by ';'. The check passes when an entry with the same name has a version at or
    /// below the requested one. If the catalog filter matches no row, no check is made.
    /// </summary>
    private void CheckVersionCompatibility()
    {
      string[] v;
      string aclkey = defaultText.ToUpper().Trim();
      v = aclkey.Split(':');
      // Anything other than exactly one ':' is rejected before the catalog is read.
      if (v.Length != 2)
        throw new System.Exception(Internal.StringTable.di(18919) + defaultText + Internal.StringTable.di(18964));
      string basename = v[0];
      string version = v[1];
      akj = basename.ToUpper();
      akk = version;
      bool s = false;

      System.Data.DataSet ds = GetCatalog();
      System.Data.DataRow[] dr = ds.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(52974));
      if (dr.Length > 0)
      {
        if (aclkey != "")
        {
          long ver = ParseVersion(version);
          long bdver = 0;

          // Upper-cased like aclkey, so the name comparison below ignores case.
          string supportedVersions = dr[0][Internal.StringTable.di(178)].ToString().ToUpper().Trim();
          foreach (string basver in supportedVersions.Split(';'))
          {
            v = basver.Split(':');
            if (v[0] == basename)
            {
              bdver = ParseVersion(v[1]);
              // One matching entry is enough. Example: requested 3.2 against an entry at 3.0
              // passes, because 3002000000000 >= 3000000000000.
              if (ver >= bdver)
              {
                s = true;
                break;
              }
            }
          }
        }
        // Also fails when no entry carries the same name.
        if (!s)
          throw new System.Exception(Internal.StringTable.di(53019));
      }
    }

    /// <summary>
    /// Returns false when any modified or deleted row falls in a reserved range. Each such row is
    /// also appended to dtVersiones as (layer, id, 1, text). Added rows are never checked, and the rowid
    /// and id come from the original values so later edits can't move a row out of a range.
    /// </summary>
    private bool CheckProxyConflicts(System.Collections.ArrayList lstLayerChanges, System.Data.DataTable dtVersiones)
    {
      // Once the range table has failed to load, proxyRangesAvailable stays false and later calls skip the query
      // entirely.
      if (!proxyRangesAvailable)
        return true;
      bool existConflicto = false;
      // The boundaries come from a table that may not exist. A failed fill is treated as "no
      // ranges" rather than as an error.
      string sSQL = Internal.StringTable.di(53144);
      System.Data.DataTable dtProxys = new System.Data.DataTable();
      try
      {
        System.Data.IDataAdapter da = CreateAdapter(sSQL);
        FillTable(da, dtProxys);
      }
      catch
      {
        proxyRangesAvailable = false;
        return true; // no existe el table de proxys
      }
      // An empty range table means nothing is reserved.
      if (dtProxys.Rows.Count == 0)
        return true;
      /*para cada table de las cambiadas (lstLayerChanges)
        tratar para cada registro cambiado (diferente a added)
          si su rowid esta entre dos de proxy (PROXYBLOCK_START y PROXYBLOCK_END)
            error conflicto
      */
      int PROXYLISTSTART = 0;
      int PROXYLISTEND = 0;
      int PROXYBLOCKSTART = 0;
      int PROXYBLOCKEND = 0;
      // All four boundaries are read from the same value column, each from the first row its
      // filter selects.
      System.Data.DataRow[] rowsProxyStart = dtProxys.Select(Internal.StringTable.di(53414));
      if (rowsProxyStart.Length > 0)
        PROXYLISTSTART = int.Parse(rowsProxyStart[0][Internal.StringTable.di(53459)].ToString());
      rowsProxyStart = dtProxys.Select(Internal.StringTable.di(53476));
      if (rowsProxyStart.Length > 0)
        PROXYLISTEND = int.Parse(rowsProxyStart[0][Internal.StringTable.di(53459)].ToString());
      rowsProxyStart = dtProxys.Select(Internal.StringTable.di(53521));
      if (rowsProxyStart.Length > 0)
        PROXYBLOCKSTART = int.Parse(rowsProxyStart[0][Internal.StringTable.di(53459)].ToString());
      rowsProxyStart = dtProxys.Select(Internal.StringTable.di(53588));
      if (rowsProxyStart.Length > 0)
        PROXYBLOCKEND = int.Parse(rowsProxyStart[0][Internal.StringTable.di(53459)].ToString());

      // The loop keeps going after the first hit, so every conflicting row is recorded in
      // dtVersiones.
      for (int t = 0; t < lstLayerChanges.Count; t++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[t];
        for (int r = 0; r < dt.Rows.Count; r++)
        {
          System.Data.DataRow row = dt.Rows[r];
          if (row.RowState == System.Data.DataRowState.Modified || row.RowState == System.Data.DataRowState.Deleted)
          {
            int layerRowId = System.Convert.ToInt32(row[Internal.StringTable.di(6927), System.Data.DataRowVersion.Original]);
            long id = System.Convert.ToInt64(row[Internal.StringTable.di(6864), System.Data.DataRowVersion.Original]);
            // The table name must parse as a number, or Convert throws.
            long layer = System.Convert.ToInt64(dt.TableName);
            // The list range excludes its start and includes its end, while the block range
            // includes both ends. Example: list 100..200 flags rowid 101 through 200 but not 100;
            // block 300..400 flags 300 through 400.
            if ((PROXYLISTSTART > 0 && PROXYLISTEND > 0 && PROXYLISTSTART < layerRowId && layerRowId <= PROXYLISTEND) ||
                (PROXYBLOCKSTART > 0 && PROXYBLOCKEND > 0 && layerRowId >= PROXYBLOCKSTART && layerRowId <= PROXYBLOCKEND))
            {
              existConflicto = true;
              System.Data.DataRow rowC = dtVersiones.Rows.Add(new object[] { layer, id, 1, Internal.StringTable.di(53655) });
            }
          }
        }
      }
      if (existConflicto)
      {
        return false;
      }
      return true;
    }
		
    /// <summary>
    /// Picks which query supplies the version number. If the user flag is set, or the server is a
    /// cache or read-only, the first query's value is returned directly. Otherwise the second query
    /// wins when it returns a positive value, and the first query is the fallback.
    /// </summary>
    private int GetWorkingVersion()
    {
      string sSQL = "";
      System.Data.DataTable tmp = null;
      System.Data.IDataAdapter da = null;

      bool r = CheckUserFlag();
      if (r || isCache || _readOnly)
      {
        sSQL = Internal.StringTable.di(53863);
        da = CreateAdapter(sSQL);
        tmp = new System.Data.DataTable();
        FillTable(da, tmp);
        // This read assumes the query returns at least one row.
        return System.Convert.ToInt32(tmp.Rows[0][0]);
      }

      sSQL = Internal.StringTable.di(54003);
      da = CreateAdapter(sSQL);
      tmp = new System.Data.DataTable();
      FillTable(da, tmp);
      // A missing row, DBNull or a value of 0 or less all fall through to the first query.
      if (tmp.Rows.Count > 0)
        if (tmp.Rows[0][0] != System.DBNull.Value)
          if (System.Convert.ToInt32(tmp.Rows[0][0]) > 0)
            return System.Convert.ToInt32(tmp.Rows[0][0]);

      sSQL = Internal.StringTable.di(53863);
      da = CreateAdapter(sSQL);
      tmp = new System.Data.DataTable();
      FillTable(da, tmp);
      return System.Convert.ToInt32(tmp.Rows[0][0]);
    }

    /// <summary>
    /// Returns the layers tied to a layer by the given relation, read from the catalog table by
    /// layer and relation number. When nothing matches, Select gives an empty array. The callers in
    /// this file treat that the same as null.
    /// </summary>
    public long[] GetParentLayer(long layer, RelationType relation)
    {
      long[] capasJson;

      System.Data.DataRow[] drCamposCapa = dsCatalogos.Tables[Internal.StringTable.di(9541)].Select(Internal.StringTable.di(11802) + layer.ToString() + Internal.StringTable.di(11823) + ((int)relation).ToString());
      if (drCamposCapa != null)
      {
        capasJson = new long[drCamposCapa.Length];
        for (int i = 0; i < drCamposCapa.Length; i++)
          capasJson[i] = (long)drCamposCapa[i][Internal.StringTable.di(9564)];
      }
      else
        return null;
      return capasJson;
    }

    /// <summary>
    /// Makes each added or changed feature row carry an id that exists among the tramo rows with
    /// the same rowid. Both tables must be in the change list, or nothing happens.
    /// </summary>
    private void AlignFeatureIds(System.Collections.ArrayList lstLayerChanges)
    {
      string RED_TRAMO_ID = GetCatalogEntryId(Internal.StringTable.di(17803)).ToString();
      string FEATURE_ID = GetCatalogEntryId(Internal.StringTable.di(19045)).ToString();
      // Stops when either catalog entry id equals the marker string compared here.
      if (RED_TRAMO_ID == Internal.StringTable.di(54108) || FEATURE_ID == Internal.StringTable.di(54108))
        return;

      System.Data.DataTable dtRED_TRAMO = null;
      System.Data.DataTable dtFEATURE = null;
      for (int i = 0; i < lstLayerChanges.Count; i++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
        if (dt.TableName == RED_TRAMO_ID)
          dtRED_TRAMO = (System.Data.DataTable)lstLayerChanges[i];
        if (dt.TableName == FEATURE_ID)
          dtFEATURE = (System.Data.DataTable)lstLayerChanges[i];
      }
      if (dtRED_TRAMO == null || dtFEATURE == null)
        return;

      //agrupa por rowid
      System.Collections.Hashtable hashLayer = new System.Collections.Hashtable();
      System.Collections.Hashtable hashMaxValues = new System.Collections.Hashtable();
      // Deleted rows are skipped because reading their current values throws.
      for (int r = 0; r < dtRED_TRAMO.Rows.Count; r++)
      {
        if (dtRED_TRAMO.Rows[r].RowState == System.Data.DataRowState.Deleted)
          continue;
        // For each rowid, hashLayer collects the set of tramo ids. hashMaxValues maps each geom
        // value to [first id seen, count]. Example: rows (10,A), (11,A), (12,B) under rowid 5 give
        // ids {10,11,12} and {A:[10,2], B:[12,1]}.
        int rowid = System.Convert.ToInt32(dtRED_TRAMO.Rows[r][Internal.StringTable.di(6927)]);
        long id = System.Convert.ToInt64(dtRED_TRAMO.Rows[r][Internal.StringTable.di(6864)]);
        string geom = dtRED_TRAMO.Rows[r][Internal.StringTable.di(18161)].ToString();
        if (hashLayer.ContainsKey(rowid))
        {
          System.Collections.Hashtable tmp = (System.Collections.Hashtable)hashLayer[rowid];
          if (!tmp.ContainsKey(id))
            tmp.Add(id, null);
        }
        else
        {
          System.Collections.Hashtable tmp2 = new System.Collections.Hashtable();
          tmp2.Add(id, null);
          hashLayer.Add(rowid, tmp2);
        }

        if (hashMaxValues.ContainsKey(rowid))
        {
          System.Collections.Hashtable tmp = (System.Collections.Hashtable)hashMaxValues[rowid];
          if (tmp.ContainsKey(geom))
          {
            long[] arrId = (long[])tmp[geom];
            arrId[1]++;
          }
          else
            tmp.Add(geom, new long[] { id, 1 });
        }
        else
        {
          System.Collections.Hashtable tmp2 = new System.Collections.Hashtable();
          tmp2.Add(geom, new long[] { id, 1 });
          hashMaxValues.Add(rowid, tmp2);
        }
      }
      for (int r = 0; r < dtFEATURE.Rows.Count; r++)
      {
        if (dtFEATURE.Rows[r].RowState == System.Data.DataRowState.Deleted)
          continue;
        int rowid = System.Convert.ToInt32(dtFEATURE.Rows[r][Internal.StringTable.di(6927)]);
        long id = System.Convert.ToInt64(dtFEATURE.Rows[r][Internal.StringTable.di(6864)]);
        if (hashLayer.ContainsKey(rowid))
        {
          System.Collections.Hashtable tmp = (System.Collections.Hashtable)hashLayer[rowid];
          // Example: a feature under rowid 5 with id 99 becomes 10, the first id of the most
          // common geom. A feature with id 11 is kept.
          if (!tmp.ContainsKey(id))
          {
            System.Collections.Hashtable maxvalues = (System.Collections.Hashtable)hashMaxValues[rowid];
            id = GetMostFrequentId(maxvalues);
            dtFEATURE.Rows[r][Internal.StringTable.di(6864)] = id;
          }
        }
        else if (dtRED_TRAMO.Rows.Count > 0 && dtRED_TRAMO.Rows[0].RowState != System.Data.DataRowState.Deleted)
        {
          dtFEATURE.Rows[r][Internal.StringTable.di(6864)] = System.Convert.ToInt64(dtRED_TRAMO.Rows[0][Internal.StringTable.di(6864)]);
        }
      }
    }

    /// <summary>
    /// Returns the stored id of the entry with the highest count, or 0 for an empty table. The
    /// strict &lt; means ties go to whichever key the Hashtable enumerates first.
    /// </summary>
    private long GetMostFrequentId(System.Collections.Hashtable tab)
    {
      long max = 0;
      long resul = 0;
      System.Collections.IEnumerator itor = tab.Keys.GetEnumerator();
      while (itor.MoveNext())
      {
        string geom = (string)itor.Current;
        long[] ids = (long[])tab[geom];
        if (max < ids[1])
        {
          resul = ids[0];
          max = ids[1];
        }
      }
      return resul;
    }

    /// <summary>
    /// Runs in ordered passes, and every later pass reads the hashcount filled by the first. Keys
    /// in hashcount are layer rowid + separator + temporary id, and values are the new ids.
    /// insertedIds receives the reverse mapping for the caller.
    /// </summary>
    private void AssignNewIds(System.Collections.ArrayList lstLayerChanges, System.Collections.Hashtable insertedIds, bool upload)
    {
      // calcule el comienzo de los ids de las entidades que se insertaron por dependencia
      // put negative ids in successive order
      int i;
      long rowid;
      long[] layerstable = null;
      long idseed;
      long max = 0;
      long od = 0;
      int count = 0;
      System.Collections.Hashtable hashcount = new System.Collections.Hashtable();
      string key = "";
      long RED_TRAMOROWID = GetCatalogEntryId(Internal.StringTable.di(17803));
      long FEATUREROWID = GetCatalogEntryId(Internal.StringTable.di(19045));
      long NETWORKROWID = GetCatalogEntryId(Internal.StringTable.di(54113));
      for (i = 0; i < lstLayerChanges.Count; i++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
        rowid = long.Parse(dt.TableName);
        // it's a primary table? not a dependent table
        layerstable = GetParentLayer(rowid, RelationType.Feature);
        if (layerstable != null && layerstable.Length > 0)
          continue;
        if (rowid == FEATUREROWID)
          continue;

        // Counts every added row with id <= 0, duplicates included. With upload on, ids reserved
        // for a repeated temporary id stay unused.
        count = 0;
        for (int r = 0; r < dt.Rows.Count; r++)
        {
          if (dt.Rows[r].RowState == System.Data.DataRowState.Added)
          {
            od = long.Parse(dt.Rows[r][Internal.StringTable.di(6864)].ToString());
            if (od <= 0)
            {
              count++;
            }
          }
        }
        if (count == 0)
          continue;
        // Reserves count consecutive ids starting at idseed for this layer.
        idseed = System.Convert.ToInt64(GetNextLayerId(rowid, count));
        for (int r = 0; r < dt.Rows.Count; r++)
        {
          if (dt.Rows[r].RowState == System.Data.DataRowState.Added)
          {
            od = long.Parse(dt.Rows[r][Internal.StringTable.di(6864)].ToString());
            if (od <= 0)
            {
              key = rowid.ToString() + Internal.StringTable.di(18235) + od.ToString();
              // Example: added ids -1, -2, -1 with idseed 500 map to 500, 501 and 500 when upload
              // is true. Without upload, the repeated -1 throws instead.
              if (hashcount.ContainsKey(key))
              {
                if (!upload)
                  throw new System.Exception(string.Format(Bratetia.Globalization.Translator.T(Internal.StringTable.di(18238)), rowid.ToString()));
                else
                  max = System.Convert.ToInt64(hashcount[key]);
              }
              else
              {
                max = idseed;
                hashcount.Add(key, idseed);
                insertedIds.Add(idseed, key);
                idseed++;
              }
              dt.Rows[r][Internal.StringTable.di(6864)] = max;
            }
          }
        }
      }
      // second step the dependent tabled old ids must refers to the primary tables change they previous ids.
      for (i = 0; i < lstLayerChanges.Count; i++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
        rowid = long.Parse(dt.TableName);
        layerstable = GetParentLayer(rowid, RelationType.Feature);
        // The feature layer is handled as a child of the tramo layer.
        if (rowid == FEATUREROWID)
          layerstable = new long[] { RED_TRAMOROWID };
        // it's a table without parent or none of
        if (layerstable == null || layerstable.Length == 0)
          continue;

        // run over the records to set the new ids
        for (int r = 0; r < dt.Rows.Count; r++)
        {
          if (dt.Rows[r].RowState == System.Data.DataRowState.Added)
          {
            od = long.Parse(dt.Rows[r][Internal.StringTable.di(6864)].ToString());
            if (od <= 0)
            {
              key = layerstable[0].ToString() + Internal.StringTable.di(18235) + od.ToString();
              if (hashcount.ContainsKey(key))
              {
                dt.Rows[r][Internal.StringTable.di(6864)] = System.Convert.ToInt64(hashcount[key]);
              }
              else
              {
                throw new System.Exception(Bratetia.Globalization.Translator.T(Internal.StringTable.di(54132)));
              }
            }
          }
        }
      }
      // third step the dependent tabled old relatedoid must refers to the primary tables change they previous relatedoid.
      for (i = 0; i < lstLayerChanges.Count; i++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
        if (dt.Columns[Internal.StringTable.di(11461)] == null)
          continue;
        rowid = long.Parse(dt.TableName);
        layerstable = GetParentLayer(rowid, RelationType.RelatedOid);
        // it's a table without parent or none of
        if (layerstable == null || layerstable.Length == 0)
          continue;

        // run over the records to set the new ids
        for (int r = 0; r < dt.Rows.Count; r++)
        {
          if (dt.Rows[r].RowState == System.Data.DataRowState.Added)
          {
            od = System.Convert.ToInt64(dt.Rows[r][Internal.StringTable.di(11461)]);
            if (od <= 0)
            {
              key = layerstable[0].ToString() + Internal.StringTable.di(18235) + od.ToString();
              if (hashcount.ContainsKey(key))
              {
                dt.Rows[r][Internal.StringTable.di(11461)] = System.Convert.ToInt64(hashcount[key]);
              }
              else
              {
                throw new System.Exception(Bratetia.Globalization.Translator.T(Internal.StringTable.di(54312)));
              }
            }
          }
        }
      }
      // Fourth pass: remaps the feature layer's column to new network ids. An unmatched value is
      // left alone here, not thrown.
      if (FEATUREROWID > 0 && NETWORKROWID > 0)
      {
        for (i = 0; i < lstLayerChanges.Count; i++)
        {
          System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
          if (dt.TableName != FEATUREROWID.ToString())
            continue;
          for (int k = 0; k < dt.Rows.Count; k++)
          {
            if (dt.Rows[k].RowState == System.Data.DataRowState.Added)
            {
              od = System.Convert.ToInt64(dt.Rows[k][Internal.StringTable.di(36278)]);
              if (od <= 0)
              {
                key = NETWORKROWID.ToString() + Internal.StringTable.di(18235) + od.ToString();
                if (hashcount.ContainsKey(key))
                {
                  dt.Rows[k][Internal.StringTable.di(36278)] = System.Convert.ToInt64(hashcount[key]);
                }
              }
            }
          }
        }
      }
      // Last pass: any non-deleted feature row, not only added ones, whose column is still <= 0
      // gets 0. That covers values the fourth pass could not match.
      if (FEATUREROWID > 0)
      {
        for (i = 0; i < lstLayerChanges.Count; i++)
        {
          System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
          if (dt.TableName != FEATUREROWID.ToString())
            continue;
          for (int k = 0; k < dt.Rows.Count; k++)
          {
            if (dt.Rows[k].RowState == System.Data.DataRowState.Deleted)
              continue;

            od = System.Convert.ToInt64(dt.Rows[k][Internal.StringTable.di(36278)]);
            if (od <= 0)
            {
              dt.Rows[k][Internal.StringTable.di(36278)] = 0;
            }
          }
        }
      }
    }

    /// <summary>
    /// Loads the hook at most once: it takes the first file matching the pattern in the application
    /// directory and the first type in it implementing IDataSaveHook. When no hook is found,
    /// SaveHook stays null and each call scans again.
    /// </summary>
    private void LoadSaveHook()
    {
      if (SaveHook != null)
        return;
      string dllPath = System.AppDomain.CurrentDomain.BaseDirectory;
      // BaseDirectory normally ends with a separator, so GetDirectoryName returns that same
      // directory without it.
      dllPath = System.IO.Path.GetDirectoryName(dllPath);
      System.IO.DirectoryInfo aclpathInfo = new System.IO.DirectoryInfo(dllPath);
      System.IO.FileInfo[] fis = aclpathInfo.GetFiles(Internal.StringTable.di(54466));
      if (fis.Length == 0)
        return;
      string pathfile = fis[0].FullName;
      if (!System.IO.File.Exists(pathfile))
        return;
      Bratetia.Data.ObjAssembly ass = new Bratetia.Data.ObjAssembly(pathfile);
      System.Collections.ArrayList lst = ass.GetInheritesTypes(typeof(Bratetia.Data.IDataSaveHook), Internal.StringTable.di(54521));
      if (lst.Count == 0)
        return;

      // Needs a public parameterless constructor on the found type.
      SaveHook = (Bratetia.Data.IDataSaveHook)System.Activator.CreateInstance(lst[0] as System.Type);
    }

    /// <summary>
    /// If any changed table's rowid is linked, the hook is skipped for the whole save. When saveHookRequired is
    /// set, a missing hook is an error.
    /// </summary>
    private void RunPreSaveHook(System.Collections.ArrayList lstLayerChanges)
    {
      for (int i = 0; i < lstLayerChanges.Count; i++)
      {
        System.Data.DataTable dt = (System.Data.DataTable)lstLayerChanges[i];
        long rowid = System.Convert.ToInt64(dt.TableName);
        if (IsLinkedKey(rowid))
          return;
      }

      // Runs only when no changed table belongs to a linked layer.
      LoadSaveHook();
      if (saveHookRequired && SaveHook == null)
      {
        throw new System.Exception(Internal.StringTable.di(54548));
      }
      // The hook gets the current Connection and Transaction, so its work shares them with the
      // save.
      if (SaveHook != null)
        SaveHook.PreDataSave(lstLayerChanges, Connection, Transaction, currentDate);
    }
		
    /// <summary>
    /// defaultText must be set before SaveChanges, because CheckVersionCompatibility reads it.
    /// </summary>
    public override void DataSave(
      System.Collections.ArrayList lstLayersChanges,
      System.DateTime date,
      ref System.Data.DataSet dsRespuesta,
      bool upload,
      bool masiveImport,
      bool romperTemporalidadEnUpdate,
      bool romperTemporalidadEnMasiveImport,
      string InstanceApplicationId
    )
    {
      defaultText = InstanceApplicationId;
      // Call Private DataSave
      SaveChanges(lstLayersChanges, date, ref dsRespuesta, upload, masiveImport, romperTemporalidadEnUpdate, false, romperTemporalidadEnMasiveImport);
    }

    /// <summary>
    /// Applies the per-table check to each table in the change list.
    /// </summary>
    private void ResolveSmallChanges(System.Collections.ArrayList tables, bool upload)
    {
      for (int i = 0; i < tables.Count; i++)
      {
        System.Data.DataTable t = (System.Data.DataTable)tables[i];
        ResolveSmallChanges(t, upload);
      }
    }

    private void ResolveSmallChanges(System.Data.DataSet ds, bool upload)
    {
      for (int t = 0; t < ds.Tables.Count; t++)
      {
        ResolveSmallChanges(ds.Tables[t], upload);
      }
    }

    /// <summary>
    /// Acts only on layers whose catalog attribute equals the expected flag value. layer is built
    /// as a name from another attribute plus a suffix, for use in the repository query.
    /// </summary>
    private void ResolveSmallChanges(System.Data.DataTable dt, bool upload) 
    {
      long rowid = System.Convert.ToInt64(dt.TableName);
      string sDoEmpty = GetAttributeLayer(rowid, Internal.StringTable.di(715), rowid, Internal.StringTable.di(11550)).ToString();
      if (sDoEmpty != Internal.StringTable.di(15182))
        return;
      string layer = GetAttributeLayer(rowid, Internal.StringTable.di(715), rowid, Internal.StringTable.di(379)).ToString() + Internal.StringTable.di(31593);
      bool exitPS_GUID = dt.Columns[Internal.StringTable.di(6906)] != null;

      //establish the added
      System.Collections.Hashtable hashidxAdded = new System.Collections.Hashtable();
      // Added rows with a null value in the GUID-like column are indexed by id. A repeated id
      // abandons the whole table, because pairing would be ambiguous. When the column is absent,
      // the index stays empty.
      for (int i = 0; i < dt.Rows.Count; i++)
      {
        System.Data.DataRow row = dt.Rows[i];
        if (row.RowState == System.Data.DataRowState.Added)
        {
          long id = System.Convert.ToInt64(row[Internal.StringTable.di(6864)]);
          if (exitPS_GUID)
            if (row[Internal.StringTable.di(6906)] == System.DBNull.Value)
              if (!hashidxAdded.ContainsKey(id))
                hashidxAdded.Add(id, row);
              else
                // hay dos id iguales no continuar
                return;
        }
      }


      // check if the row was changed regarding to repository version
      for (int i = 0; i < dt.Rows.Count; i++)
      {
        System.Data.DataRow row = dt.Rows[i];
        if (row.RowState == System.Data.DataRowState.Modified)
        {
          long idcurrent = System.Convert.ToInt64(row[Internal.StringTable.di(6864)]);
          // A row without that column value is compared directly against the repository. Otherwise
          // it is paired with the added row of the same id. With upload on, the row is sent even
          // when unpaired, and rowAdded is then null, so the row itself is compared.
          if (!exitPS_GUID || row[Internal.StringTable.di(6906)] == System.DBNull.Value)
            ResolveRowAgainstRepository(layer, exitPS_GUID, row, null);
          else if (upload || hashidxAdded.ContainsKey(idcurrent))
          {
            System.Data.DataRow rowAdded = (System.Data.DataRow)hashidxAdded[idcurrent];
            ResolveRowAgainstRepository(layer, exitPS_GUID, row, rowAdded);
          }
        }
      }
    }

    /// <summary>
    /// Loads the repository row by the row's original id. If the compared row matches it and Utils
    /// reports only small changes, the row is rebased. Rebasing makes the repository values the
    /// row's original version, keeps the edited values as current, and adds 1 to a counter column.
    /// </summary>
    private void ResolveRowAgainstRepository(string layer, bool exitPS_GUID, System.Data.DataRow row, System.Data.DataRow rowAdded)
    {
      long rid = System.Convert.ToInt64(row[Internal.StringTable.di(6864), System.Data.DataRowVersion.Original]);
      string sSQL = Internal.StringTable.di(6677) + layer + Internal.StringTable.di(7347) + rid.ToString();
      if (exitPS_GUID)
        sSQL = sSQL + Internal.StringTable.di(54680);
      System.Data.DataTable dt = new System.Data.DataTable();
      System.Data.IDataAdapter da = CreateAdapter(sSQL);
      FillTable(da, dt);
      // With no repository row, there is nothing to rebase against.
      if (dt.Rows.Count == 0)
        return;
      System.Data.DataRow rowrepo = dt.Rows[0];
      bool resolved = false;
      if (rowAdded == null)
      {
        if (RowsDiffer(row, rowrepo))
          // the row suffer changes with respect to the repository
          return;
        if (Utils.HasOnlySmallChanges(row, rowrepo))
          resolved = true;
      }
      else
      {
        if (RowsDiffer(rowAdded, rowrepo))
          // the row suffer changes with respect to the repository
          return;
        if (Utils.HasOnlySmallChanges(rowAdded, rowrepo))
          resolved = true;
      }


      if (resolved)
      {
        // The snapshot is needed because the AcceptChanges calls below would otherwise lose the
        // edited values.
        System.Collections.Hashtable hashfiels = new System.Collections.Hashtable();
        for (int i = 0; i < row.Table.Columns.Count; i++)
        {
          string colname = row.Table.Columns[i].ColumnName;
          hashfiels.Add(colname, row[colname]);
        }
        // The first AcceptChanges clears the pending edit. The repository values then become the
        // original version after the second AcceptChanges.
        row.AcceptChanges();
        for (int i = 0; i < row.Table.Columns.Count; i++)
        {
          string colname = row.Table.Columns[i].ColumnName;
          if (colname != Internal.StringTable.di(2207))
            row[colname] = rowrepo[colname];
        }
        row.AcceptChanges();
        // Restoring the snapshot makes the row Modified again, with the repository values as its
        // baseline. The excluded column never changes in this sequence.
        for (int i = 0; i < row.Table.Columns.Count; i++)
        {
          string colname = row.Table.Columns[i].ColumnName;
          if (colname != Internal.StringTable.di(2207))
            row[colname] = hashfiels[colname];
        }
        row[Internal.StringTable.di(18109)] = System.Convert.ToInt64(row[Internal.StringTable.di(18109)]) + 1;
      }
    }

    /// <summary>
    /// Compares values as strings, skipping columns whose upper-cased name contains the given text.
    /// row2 must have every column of row1, or the indexer throws.
    /// </summary>
    private bool RowsDiffer(System.Data.DataRow row1, System.Data.DataRow row2)
    {
      System.Data.DataTable dt = row1.Table;
      for (int i = 0; i < dt.Columns.Count; i++)
      {
        string colName = dt.Columns[i].ColumnName.ToUpper();
        if (colName.IndexOf(Internal.StringTable.di(9930)) >= 0)
          continue;

        if (row1[colName].ToString() != row2[colName].ToString())
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns true when the query gives back any row at all.
    /// </summary>
    private bool HasAnyRow()
    {
      string sSQL = Internal.StringTable.di(54727);
      System.Data.DataTable dt = new System.Data.DataTable();
      System.Data.IDataAdapter da = CreateAdapter(sSQL);
      FillTable(da, dt);
      if (dt.Rows.Count == 0)
        return false;
      return true;
    }

    // return true if id exists in layer
    private bool IdExistsInLayer(long id, string layer)
    {
      System.Data.DataTable t = new System.Data.DataTable();
      System.Data.IDataAdapter da = this.CreateAdapter(Internal.StringTable.di(52871) + layer + Internal.StringTable.di(52914) + id.ToString());
      this.FillTable(da, t);
      // Reads the first cell of the count query, so the query must return a row.
      return (System.Convert.ToInt32(t.Rows[0][0]) > 0);
    }
  }
}
