/*
 * Serves read-only vector layers from a remote tile server. Opening downloads an XML catalog from
 * the base URL plus "/Catalog.aspx", either synchronously through WebFactory or asynchronously
 * through WebClient. From it the class builds layer names and per-SRID bounding boxes, and it
 * probes a fixed list of attribute tables. A geometry request first maps an alias to its internal
 * name. It then turns the requested box into an inclusive range of tile indices at the layer's
 * level of detail and builds one URL per tile, spread over the sourceUrl mirrors. The tiles are
 * fetched either synchronously through SendAndReceive or asynchronously through one WebClient
 * each, and the results are reprojected to the caller's SRID. The catalog, sourceUrl and the
 * cancel flag are shared by all of these paths, and sourceUrl is set only by Open, so Open must
 * run before any URL is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.GeoTilesService.Catalog;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Globalization;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.Vector.StdRemoteKmlSource
{
  public class KmlVectorServerProvider : IVectorProvider, IProvider
  {
    /// <summary>
    /// Appended to the base URL by both catalog loaders: GetGeoTilesServiceCfg (synchronous) and
    /// LoadGeoDataSridInfo (asynchronous).
    /// </summary>
    private const string CATALOG_URL = "/Catalog.aspx";
    /// <summary>
    /// Slots: 0 mirror base, 1 kind segment, 2 "layer@srid", 3 level of detail, 4 tile column i, 5
    /// tile row j, 6 file extension.
    /// </summary>
    private const string TILE_URL_TEMPLATE = "{0}/{1}/{2}/{3}.{4}.{5}.{6}";
    private const string tileExtension = "gzip";
    /// <summary>
    /// Static, so it is shared by every instance. It becomes true only after a successful
    /// registration, so a failed attempt is retried by the next instance built with a container.
    /// </summary>
    private static bool registeredSettings;
    /// <summary>
    /// Searched by GetLayerMetadata by case-insensitive layer name; a matching entry is reused and
    /// updated instead of building new metadata.
    /// </summary>
    private readonly IList<LayerMetadata> metadatas = new List<LayerMetadata>();
    private readonly IGeoTrfFactory geoTrfFactory;
    private readonly IOpenUrlProvider openUrlProvider;
    private readonly VectorProviderInfo providerInfo;
    /// <summary>
    /// WebClients started by DoRequestData, kept so that CancelRequest can cancel them and then
    /// empty the list.
    /// </summary>
    private readonly IList<WebClient> request = new List<WebClient>();
    /// <summary>
    /// Cleared at the start of each DoRequestData call and checked before every tile request is
    /// queued.
    /// </summary>
    private bool cancelled;
    /// <summary>
    /// Holds one entry per layer name (compared trimmed and case-insensitively), each with the
    /// distinct boxes found for that name. Built by LoadKmlServerConfig and read by GetExtension,
    /// Open and LoadSettings.
    /// </summary>
    private List<GeoDataSridInfo> geoDataSridInfo;
    /// <summary>
    /// Stays null until a catalog is loaded. LoadKmlServerConfig skips reloading once it is set,
    /// and several lookups return empty or null results while it is null.
    /// </summary>
    private GeoTilesServiceCatalog geoTilesServiceCatalog;
    /// <summary>
    /// Filled only by ReadTables. GetMetadata checks it before the catalog.
    /// </summary>
    private readonly IList<LayerMetadata> tableMetadatas = new List<LayerMetadata>();
    /// <summary>
    /// Mirror base URLs; a tile's column index picks the mirror. Open sets exactly one entry, so in
    /// that path every tile goes to the same host.
    /// </summary>
    private string[] sourceUrl;
    /// <summary>
    /// The tables probed by ReadTables; only those that answer with a column list appear in Tables.
    /// </summary>
    private readonly string[] CTables = new string[] { "PROVINCIA", "MUNICIPIO_SP", "T$RECINTO" };
    private static string MSG_LayerChangeForbidden = "Sólo se permite cambiar la estructura de una capa cuando está vacía";
    private static string MSG_SearchNotSupported = "El servicio KmlServer de datos vectoriales para esta capa no soporta busquedas.";

    #region Constructors

    /// <summary>
    /// Sets only the collaborators and ReadOnly. providerInfo and WebFactory stay unset on this
    /// path; only the four-argument constructor assigns them.
    /// </summary>
    public KmlVectorServerProvider(IOpenUrlProvider openUrlProvider, IGeoTrfFactory geoTrfFactory)
    {
      this.openUrlProvider = openUrlProvider;
      this.geoTrfFactory = geoTrfFactory;
      ReadOnly = true;
    }

    /// <summary>
    /// Chains to the two-argument constructor first, so ReadOnly is already true when it is copied
    /// into providerInfo.
    /// </summary>
    public KmlVectorServerProvider(IOpenUrlProvider openUrlProvider, IGeoTrfFactory geoTrfFactory, IDependencyContainer container, IHttpWebRequestFactory webFactory) : this(openUrlProvider, geoTrfFactory)
    {
      WebFactory = webFactory;
      providerInfo = new VectorProviderInfo
      {
        Name = Name,
        DisplayName = DisplayName,
        HintAllowReselectLayers = true,
        ReadOnly = ReadOnly,
        SupportsTemporality=false
      };
      // Any exception from registration is swallowed, and the flag stays false so a later instance
      // tries again.
      if (!registeredSettings)
      {
        try
        {
          container.AddComponent("KmlVectorServerProviderSettings", typeof(IProviderSettings),
                                 typeof(KmlVectorServerProviderSettings), Lifestyle.Transient);
          registeredSettings = true;
        }
        catch
        {
        }
      }
    }

    #endregion

    #region Properties

    public Uri Url { get; set; }
    public string Name
    {
      get { return "KmlServer"; }
    }

    public string DisplayName
    {
      get { return "Kml Server"; }
    }

    public bool Tiled
    {
      get { return true; }
    }

    public int ID { get; set; }

    /// <summary>
    /// Set by Open and LoadSettings from geoDataSridInfo names, and by the asynchronous catalog
    /// completion from distinct catalog layer names.
    /// </summary>
    public string[] Layers { get; private set; }

    /// <summary>
    /// Recomputed on every read from the tables that ReadTables managed to describe.
    /// </summary>
    public string[] Tables
    {
      get { return tableMetadatas.Select(tableMetadata => tableMetadata.LayerName).ToArray(); }
    }

    private IHttpWebRequestFactory WebFactory { get; set; }

    #endregion

    #region IProvider Members

    public VectorProviderInfo GetProviderInfo()
    {
      return providerInfo;
    }

    /// <summary>
    /// Always replaces properties.Settings with a fresh settings object. A URL is stored, as a
    /// one-element array, only when Url has been set.
    /// </summary>
    public void StoreSettings(string projectName, VectorProviderProperties properties)
    {
      KmlVectorServerProviderSettings kmlVectorServerProviderSettings = new KmlVectorServerProviderSettings();
      properties.Settings = kmlVectorServerProviderSettings;
      if (Url != null)
      {
        kmlVectorServerProviderSettings.Settings.Url = new[] { Url.OriginalString };
      }
    }

    /// <summary>
    /// Only the first stored URL is used. The cast throws if Settings holds another type. The
    /// catalog load is skipped when a catalog is already present, and the layer names are then read
    /// from geoDataSridInfo.
    /// </summary>
    public void LoadSettings(string projectName, VectorProviderProperties properties)
    {
      KmlVectorServerProviderSettings kmlVectorServerProviderSettings =
          (KmlVectorServerProviderSettings)properties.Settings;
      if (kmlVectorServerProviderSettings != null && kmlVectorServerProviderSettings.Settings.Url.Length >= 1)
      {
        Url = new Uri(kmlVectorServerProviderSettings.Settings.Url[0]);
        LoadKmlServerConfig();
        Layers = geoDataSridInfo.Select(geoData => geoData.ImageName).ToArray();
      }
    }

    public bool ConfigureOpen()
    {
      return openUrlProvider.Open(this, Translator.T("Proveedor de datos vectoriales Servidor Kml"));
    }

    /// <summary>
    /// Returns false without any network access when Url is null. Otherwise it loads the catalog,
    /// fixes sourceUrl to the absolute URL, and probes the tables.
    /// </summary>
    public bool Open()
    {
      bool result = false;
      if (Url != null)
      {
        LoadKmlServerConfig();
        Layers = geoDataSridInfo.Select(dataSridInfo => dataSridInfo.ImageName).ToArray();
        sourceUrl = new[] { Url.AbsoluteUri };
        result = true;
        // Must come after sourceUrl is assigned, because GetUrlDataByAttribute builds every
        // request from sourceUrl[0].
        ReadTables();
      }
      return result;
    }

    /// <summary>
    /// Sends one DataByAttributes request per entry of CTables. A table is recorded only when its
    /// reply contains Data/AttributeColumns, and every column is typed as System.String. The list
    /// is cleared first, so calling this again does not duplicate entries.
    /// </summary>
    private void ReadTables()
    {
      // The same fixed criterion is sent for every table; only the column list of each reply is
      // used.
      Dictionary<string, string> criteria = new Dictionary<string, string> { { "PROVINCIA", "100" } };
      tableMetadatas.Clear();
      foreach (string table in CTables)
      {
        SendAndReceive send = new SendAndReceive(WebFactory);
        string url = GetUrlDataByAttribute(table, criteria);
        XmlDocument response = send.GetXmlRequest(url);
        if (response != null && response["Data"] != null && response["Data"]["AttributeColumns"] != null)
        {
          AttributeInfo[] attributeInfos = response["Data"]["AttributeColumns"].ChildNodes.Cast<XmlNode>().Select(
            xn => new AttributeInfo { Name = xn.InnerText, TypeFullName = "System.String" }).ToArray();
          LayerMetadata tableMetadata = new LayerMetadata { AttributeInfos = attributeInfos, Browsable = false, LayerName = table };
          tableMetadatas.Add(tableMetadata);
        }
      }
    }

    /// <summary>
    /// When sourceUrl is unset or its first entry is empty, nothing happens and the callback is
    /// never invoked.
    /// </summary>
    public void OpenAsync(object userData, OpenAsyncCallback callback)
    {
      if (sourceUrl != null && sourceUrl.Length > 0 && !string.IsNullOrEmpty(sourceUrl[0]))
      {
        LoadGeoDataSridInfo(sourceUrl[0], userData, callback);
      }
    }

    #endregion

    #region Implementation of IVectorProvider

    public bool CreateLayer(LayerMetadata layerName)
    {
      return false;
    }

    /// <summary>
    /// Renames the catalog entry in place. Afterwards GetInternalName maps the alias back: after
    /// AssignAlias("X", "Roads"), GetInternalName("Roads") returns "X".
    /// </summary>
    public void AssignAlias(string internalLayerName, string alias)
    {
      LayerCatalog layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(internalLayerName, -1);
      if(layerCatalog!=null)
      {
        layerCatalog.LayerName = alias;
        layerCatalog.InternalName = internalLayerName;
      }
    }

    /// <summary>
    /// The name, internal name and the two copy and overlap flags are always copied first. Any
    /// other difference is allowed only when TolerableChangesInMetadata finds the same structure;
    /// the attribute list is then rebuilt in the new order.
    /// </summary>
    public void ModifyLayer(string layerName, LayerMetadata metadata)
    {
      LayerMetadata metadata0 = GetMetadata(layerName);
      metadata0.LayerName = metadata.LayerName;
      metadata0.InternalName = metadata.InternalName;
      metadata0.CanOverlap = metadata.CanOverlap;
      metadata0.CopyOnDivide = metadata.CopyOnDivide;
      // Equality is tested after the four fields have been copied, so a change limited to those
      // fields returns here and skips the structural check.
      if (metadata0.Equals(metadata)) return;
      if (!TolerableChangesInMetadata(metadata0, metadata))
        throw new Exception(MSG_LayerChangeForbidden);

      metadata0.EntityType = metadata.EntityType;
      metadata0.SRID = metadata.SRID;
      metadata0.ClearAllAttributes();

      foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
      {
        metadata0.AddAtributeInfo(attributeInfo);
      }
    }

    /// <summary>
    /// Returns null when Layers is empty. The union is built by calling Expand on the box returned
    /// for the first layer.
    /// </summary>
    public DoubleBox GetTotalExtension(int srid)
    {
      DoubleBox totalExtension = null;

      foreach (string layer in Layers)
      {
        DoubleBox extension = GetExtension(layer, srid);
        if (totalExtension == null) totalExtension = extension;
        else totalExtension.Expand(extension);
      }

      return totalExtension;
    }

    /// <summary>
    /// Uses the box whose SRID equals the request; failing that, it uses the layer's first box and
    /// projects it with the ED50 grid. Example: with boxes in SRIDs A and B, a request for B
    /// returns box B as stored, while a request for C returns box A projected to C. An unknown
    /// layer gives null.
    /// </summary>
    public DoubleBox GetExtension(string layerName, int srid)
    {
      DoubleBox extension = null;
      GeoDataSridInfo dataSridInfo = geoDataSridInfo.FirstOrDefault(
        dataSridInfo1 => dataSridInfo1.ImageName == layerName);
      if(dataSridInfo!=null)
      {
        // The fallback default. LoadKmlServerConfig creates every entry with one box, so the list
        // is never empty.
        DoubleBoxSRID boxSrid = dataSridInfo.BoxSRID[0];

        foreach (DoubleBoxSRID doubleBoxSrid in dataSridInfo.BoxSRID)
        {
          if (doubleBoxSrid.SRID==srid)
          {
            boxSrid = doubleBoxSrid;
            break;
          }
        }
        DoubleBox boxEntity = boxSrid.LatLonBox;

        // Only an exact SRID match is returned untransformed; any other SRID goes through a
        // grid projector from the box's own SRID.
        if (srid == boxSrid.SRID) extension = boxEntity;
        else
        {
          extension = geoTrfFactory.CreateProjector(boxSrid.SRID, srid, Mallas.ED50).Trf(boxEntity);
        }
      }

      return extension;
    }

    /// <summary>
    /// Extents by criteria or date are not computed; the result is always null.
    /// </summary>
    public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
    {
      return null;
    }

    /// <summary>
    /// Fetches the tiles synchronously, in one SendAndReceive batch. The date is not used.
    /// </summary>
    public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
    {
      SendAndReceive send = new SendAndReceive(WebFactory); 

      layerName = GetInternalName(layerName);

      TileData[] urlTiles = GetUrlTiles(layerName, extension, srid);
      IDictionary<long, IGeometryEntity> geometriesReturned = send.SendAllUrls(urlTiles);

      List<IGeometryEntity> returnedGeometries = new List<IGeometryEntity>();
      if (geometriesReturned.Count > 0)
        returnedGeometries.AddRange(geometriesReturned.Values);

      if (returnedGeometries.Count > 0)
      {
        // Only the first geometry's SRID is checked; when it differs, every geometry is
        // reprojected with a projector built from that SRID.
        IGeometryShape shape = returnedGeometries[0].Shape;

        if (shape.SRID != srid)
        {
          IGeoTrf projector = geoTrfFactory.CreateProjector(shape.SRID, srid, Mallas.ED50);
          foreach (IGeometryEntity geoEntity in returnedGeometries)
          {
            geoEntity.Shape.ChangeSRID(projector);
          }
        }
      }

      return returnedGeometries;
    }

    /// <summary>
    /// Walks every vector catalog entry. When no catalog LayerName matches, the name is returned
    /// unchanged, so internal names pass straight through.
    /// </summary>
    private string GetInternalName(string layerName)
    {
      foreach (LayerCatalog layerCatalog in geoTilesServiceCatalog.GetAllVectorLayerCatalog())
      {
        if(Helpers.Compare(layerCatalog.LayerName, layerName, true)==0)
        {
          return layerCatalog.InternalName;
        }
      }
      return layerName;
    }

    public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
    {
      return GetGeometries(layerName, srid, extension, date);
    }

    /// <summary>
    /// Attribute search. The reply must contain Data/AttributeColumns and Data/Geometries. Each
    /// Geometry child becomes an entity whose attributes are arranged in the layer metadata's
    /// order.
    /// </summary>
    public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
    {
      SendAndReceive send = new SendAndReceive(WebFactory);

      layerName = GetInternalName(layerName);
      string url = GetUrlDataByAttribute(layerName, criteria);
      XmlDocument response = send.GetXmlRequest(url);

      // A null reply from the attribute page is reported as a search this layer does not support.
      if (response == null)
        throw new ApplicationException(MSG_SearchNotSupported);

      IDictionary<long, IGeometryEntity> geometriesReturned = new Dictionary<long, IGeometryEntity>();
      List<IGeometryEntity> returnedGeometries = new List<IGeometryEntity>();
      
      XmlNode xmlColumns = response["Data"]["AttributeColumns"];
      XmlElement xmlGeometries =	response["Data"]["Geometries"];

      List<string> attColumns = xmlColumns.ChildNodes.Cast<XmlNode>().Select(xn => xn.InnerText).ToList();
      LayerMetadata layerMetadata = GetMetadata(layerName);

      // Counts only elements named Geometry, so the dictionary keys run 0..n-1 in document order.
      int contGeo = 0;
      GeometryEdit geometryEdit = IoC.Resolve<GeometryEdit>();
      foreach (XmlNode xmlG in xmlGeometries.ChildNodes)
      {
        if (xmlG.Name == "Geometry")
        {
          IGeometryEntity geometryEntity = GetGeometry(xmlG, geometryEdit, layerMetadata, attColumns);
          geometriesReturned.Add(contGeo, geometryEntity);
          contGeo++;
        }
      }

      if (geometriesReturned.Count > 0)
        returnedGeometries.AddRange(geometriesReturned.Values);

      // An srid of 0 keeps the geometries in their server SRID; GetAttributes relies on this by
      // passing 0.
      if (returnedGeometries.Count > 0 && srid != 0)
      {
        IGeometryShape shape = returnedGeometries[0].Shape;

        if (shape != null && shape.SRID != srid)
        {
          IGeoTrf projector = geoTrfFactory.CreateProjector(shape.SRID, srid, Mallas.ED50);
          foreach (IGeometryEntity geoEntity in returnedGeometries)
          {
            geoEntity.Shape.ChangeSRID(projector);
          }
        }
      }
      return returnedGeometries;
    }

    /// <summary>
    /// WKT is optional, and without it the entity has a null shape; an SRID element overrides the
    /// parsed SRID. The Attributes text "[a],[b],[c]" loses its first and last characters, giving
    /// "a],[b],[c", and is split on "],[" into a, b and c. Text of two characters or fewer, such as
    /// "[]", is not trimmed and yields a single value.
    /// </summary>
    private static IGeometryEntity GetGeometry(XmlNode xnG, GeometryEdit geometryEdit, LayerMetadata layerMetadata, IList<string> attColumns)
    {
      IGeometryShape geoShape = null;
      XmlElement xwkt = xnG["WKT"];
      if (xwkt != null)
      {
        geoShape = geometryEdit.ParseWkt(xwkt.InnerText);
        XmlElement xsrid = xnG["SRID"];
        if (xsrid != null)
        {
          geoShape.SRID = Convert.ToInt32(xsrid.InnerText);
        }
      }
      // A new ID is generated on every parse, so the same feature gets a different ID on each
      // search.
      GeometryEntity geometryEntity = new GeometryEntity(geoShape) { ID = Int32Generator.Generate("KmlVectorServerProvider") };
      string vectorAtt = string.Empty;
      XmlElement xAttributes = xnG["Attributes"];
      if (xAttributes != null)
      {
        vectorAtt = xAttributes.InnerText;
      }
      if (vectorAtt.Length > 2)
      {
        vectorAtt = vectorAtt.Substring(1, vectorAtt.Length - 2);
      }
      string[] attValues = vectorAtt.Split(new[] { "]," + "[" }, StringSplitOptions.None);

      List<object> atts = new List<object>();
      foreach (AttributeInfo attributeInfo in layerMetadata.AttributeInfos)
      {
        try
        {
          int iAtt = attColumns.IndexOf(attributeInfo.Name);
          // A value is picked by its column's position in the reply. Example: with columns [ID,
          // NAME] and a metadata attribute NAME, value 1 is used. A missing column gives null, and
          // so does a conversion error, an index past the split values, or an unresolvable type
          // name (all caught below).
          atts.Add(iAtt >= 0 ? Convert.ChangeType(attValues[iAtt], Type.GetType(attributeInfo.TypeFullName), CultureInfo.InvariantCulture) : null);
        }
        catch (Exception)
        {
          atts.Add(null);
        }
      }
      geometryEntity.Attributes = atts.ToArray();
      return geometryEntity;
    }

    /// <summary>
    /// Builds "{base}/DataByAttributes.aspx?table={layer}&amp;filter=k1:v1,k2:v2". Keys and values
    /// are concatenated as given. Empty criteria still produce "&amp;filter=".
    /// </summary>
    private string GetUrlDataByAttribute(string layerName, IDictionary<string, string> criteria)
    {
      string sUrlNet = sourceUrl[0] + "/";
      string sHtmlPage = "DataByAttributes.aspx?";
      string sCatalog = "table=" + layerName;
      string sParams = string.Empty;
      foreach (KeyValuePair<string, string> criterion in criteria)
      {
        if (sParams != string.Empty)
          sParams += ",";
        sParams += criterion.Key + ":" + criterion.Value;
      }
      sParams = "&filter=" + sParams;
      return sUrlNet + sHtmlPage + sCatalog + sParams;
    }

    /// <summary>
    /// Bulk retrieval is not served; an empty list is returned.
    /// </summary>
    public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
    {
      return new List<IGeometryEntity>();
    }

    public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
    {
      return new List<IGeometryEntity>();
    }

    /// <summary>
    /// Lookup by id is not served; the result is always null.
    /// </summary>
    public IGeometryEntity GetGeometry(string layerName, long id, int srid, DateTime? date)
    {
      return null;
    }

    /// <summary>
    /// Passes srid 0 so that results stay in the server's SRID.
    /// </summary>
    public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
    {
      return GetTransformedGeometries(layerName, 0, criteria, date);
    }


    /// <summary>
    /// The date is ignored; the request goes through the tiled asynchronous path.
    /// </summary>
    public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
    {
      DoRequestData(layerName, userData, extension, srid, callback);
    }

    /// <summary>
    /// Lookup order: probed tables, then the vector catalog at any SRID, then the query catalog.
    /// Returns null when none of them knows the name.
    /// </summary>
    public LayerMetadata GetMetadata(string layerName)
    {
      layerName = GetInternalName(layerName);

      foreach (LayerMetadata metadata in tableMetadatas)
      {
        if (String.Equals(metadata.LayerName, layerName, StringComparison.InvariantCultureIgnoreCase))
        {
          return metadata;
        }
      }
      LayerCatalog layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(layerName, -1);
      if (layerCatalog != null)
      {
        return GetMetadata(layerCatalog);
      }
      layerCatalog = geoTilesServiceCatalog.GetQueryCatalog(layerName);
      if (layerCatalog != null)
      {
        return GetMetadata(layerCatalog);
      }

      return null;
    }

    /// <summary>
    /// Unlike GetMetadata, this checks for a missing catalog and returns null.
    /// </summary>
    public LayerMetadata GetQueryMetadata(string queryName)
    {
      if (geoTilesServiceCatalog == null)
        return null;
      LayerCatalog layerCatalog = geoTilesServiceCatalog.GetQueryCatalog(queryName);
      if (layerCatalog != null)
      {
        return GetMetadata(layerCatalog);
      }
      return null;
    }

    public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// First tries the catalog entry at the requested SRID. Failing that, it takes the entry at any
    /// SRID and reprojects the extension into that entry's first SRID, which is then also used in
    /// the URLs. Corners map to an inclusive index range: iMin=3, iMax=4, jMin=7, jMax=8 gives four
    /// URLs.
    /// </summary>
    public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
    {
      List<TileData> resultList = new List<TileData>();

      if (geoTilesServiceCatalog == null)
        return resultList.ToArray();

      LayerCatalog layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(layerName, srid);

      if (layerCatalog == null)
      {
        layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(layerName, -1); 

        if (layerCatalog != null)
        {
          extension = geoTrfFactory.CreateProjector(srid, layerCatalog.SRID[0], Mallas.ED50).Trf(extension);
          srid = layerCatalog.SRID[0];
        }
      }

      if (layerCatalog == null)
        return resultList.ToArray();

      int levelOfDetail = layerCatalog.LevelOfDetail;
      GeoTileSystem geoTileSystem = new GeoTileSystem(srid);

      int iMin;
      int iMax;
      int jMin;
      int jMax;

      geoTileSystem.XYToTileIJ(extension.XMin, extension.YMin, levelOfDetail, out iMin, out jMin);
      geoTileSystem.XYToTileIJ(extension.XMax, extension.YMax, levelOfDetail, out iMax, out jMax);

      string[] urls = sourceUrl;

      for (int i = iMin; i <= iMax; i++)
      {
        // IEEERemainder rounds the quotient to even and can go negative. With two mirrors, i=3
        // gives 3/2=1.5, rounded to 2, so the remainder is 3-4=-1; adding 2 gives mirror 1.
        double indexCache = Math.IEEERemainder(i, (double)urls.Length);
        if (indexCache < 0) indexCache += urls.Length;

        string urlCache = urls[(int)indexCache];

        for (int j = jMin; j <= jMax; j++)
        {
          // ':' in layer names is replaced by '-' so the name forms a single url path segment; the
          // result is "{mirror}/vector/{layer}@{srid}/{lod}.{i}.{j}.gzip".
          string urlNet = string.Format(TILE_URL_TEMPLATE, urlCache, "vector",
                                        layerName.Replace(':', '-') + "@" + srid, levelOfDetail, i, j, tileExtension);

          TileData tileData = new TileData { Url = urlNet };
          resultList.Add(tileData);
        }
      }
      return resultList.ToArray();
    }

    /// <summary>
    /// Synchronous: the callback runs on the caller's thread before this method returns, and the
    /// same list is also returned.
    /// </summary>
    public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
    {
      SendAndReceive send = new SendAndReceive(WebFactory); 

      IDictionary<long, IGeometryEntity> geometriesReturned = send.SendAllUrls(new[] { tileData });

      List<IGeometryEntity> returnedGeometries = new List<IGeometryEntity>();
      if (geometriesReturned.Count > 0)
        returnedGeometries.AddRange(geometriesReturned.Values);

      VectorData data = new VectorData(userData, returnedGeometries);
      callback(data);

      return returnedGeometries;
    }
    /// <summary>
    /// Set to true in the constructor; nothing else sets it.
    /// </summary>
    public bool ReadOnly { get; private set; }
    public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
    {
      throw new NotSupportedException();
    }
    public void UnloadProvider()
    {
    }
    public void UnloadLayer(string layerName)
    {
    }
    public string[] GetFiles(string layerName)
    {
      throw new NotSupportedException();
    }
    public void UnloadFile(string layerName, string file)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Stops DoRequestData from queuing further tiles and cancels outstanding clients. Each
    /// cancelled client still completes through OnWebReadCompleted, which adds progress and
    /// delivers an empty list.
    /// </summary>
    public void CancelRequest()
    {
      cancelled = true;
      foreach (WebClient webClient in request)
      {
        webClient.CancelAsync();
      }
      request.Clear();
    }

    /// <summary>
    /// Asynchronous tile loading. userData must be a VisualVectorLayer, since it is cast without a
    /// check. All tiles of one call share one dictionary, so a feature found in several tiles is
    /// delivered only once.
    /// </summary>
    private void DoRequestData(string layerName, object userData, DoubleBox extension, int srid, Action<VectorData> callback)
    {
      if (callback==null || geoTilesServiceCatalog == null)
        return;

      cancelled = false;

      LayerCatalog layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(layerName, srid);

      // The cast throws InvalidCastException for any other userData type.
      var visualLayer = (VisualVectorLayer)userData;

      if (layerCatalog == null)
      {
        layerCatalog = geoTilesServiceCatalog.GetVectorLayerCatalog(layerName, -1);

        if (layerCatalog != null)
        {
          extension = geoTrfFactory.CreateProjector(srid, layerCatalog.SRID[0], Mallas.ED50).Trf(extension);
          srid = layerCatalog.SRID[0];
        }
        if (layerCatalog == null)
        {
          // An unknown layer is reported once, with null geometries, and the layer is marked
          // NotLoaded.
          visualLayer.State = LoadState.NotLoaded;
          callback(new VectorData(userData, null));
          return;
        }
      }

      int levelOfDetail = layerCatalog.LevelOfDetail;
      GeoTileSystem geoTileSystem = new GeoTileSystem(srid);

      int iMin;
      int iMax;
      int jMin;
      int jMax;

      geoTileSystem.XYToTileIJ(extension.XMin, extension.YMin, levelOfDetail, out iMin, out jMin );
      geoTileSystem.XYToTileIJ(extension.XMax, extension.YMax, levelOfDetail, out iMax, out jMax );

      // Example: 2 columns by 3 rows gives 6 tiles, so each completed tile adds 100/6, about 16.67
      // percent.
      int totalTiles = (iMax - iMin + 1) * (jMax - jMin + 1);

      visualLayer.ProgressPercent = 0.0;
      IDictionary<long, object> returnedGeometries = new Dictionary<long, object>();

      for (int i = iMin; i <= iMax; i++)
      {
        double indexCache = Math.IEEERemainder(i, (double)sourceUrl.Length);
        if (indexCache < 0) indexCache += sourceUrl.Length;

        string urlCache = sourceUrl[(int)indexCache];

        for (int j = jMin; j <= jMax; j++)
        {
          // The count covers only tiles already completed while this loop runs; reaching
          // MaxGeometries stops queuing further tiles but lets queued ones finish.
          if (cancelled || returnedGeometries.Count >= visualLayer.Layer.MaxGeometries )
            return;

          string urlNet = string.Format(TILE_URL_TEMPLATE, urlCache, "vector", layerName.Replace(':', '-') + "@" + srid, levelOfDetail, i, j, tileExtension);

          // Each tile gets its own client, added to request so that CancelRequest can reach it.
          var webClient = new WebClient();
          webClient.OpenReadCompleted +=OnWebReadCompleted;
          var param = new WebClientParam {UserData = userData, TotalTiles = totalTiles, ReturnedGeometries = returnedGeometries, Callback = callback};
          webClient.OpenReadAsync(new Uri(urlNet, UriKind.Absolute), param);
          request.Add(webClient);
        }
      }
    }

    /// <summary>
    /// Runs once per tile completion. Progress is added and the callback invoked even when the tile
    /// was cancelled or failed; only the geometry list is then empty. Decoding errors are logged,
    /// not rethrown.
    /// </summary>
    private static void OnWebReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
      var param = (WebClientParam)e.UserState;
      var geometries = new List<IGeometryEntity>();
      try
      {
        if (!e.Cancelled && e.Error == null)
        {
          // A tile reply is base64 text of the binary geometry stream, as SendAndReceive reads it;
          // a feature already returned by another tile is passed on once.
          using (var reader = new StreamReader(e.Result))
          {
            foreach (IGeometryEntity geometry in BinaryGeometrySerializer.Read(Convert.FromBase64String(reader.ReadToEnd())))
            {
              // Completions of one request share this dictionary and may overlap, so the duplicate
              // check and the insert run together under the lock.
              lock (param.ReturnedGeometries)
              {
                if (param.ReturnedGeometries.ContainsKey(geometry.ID))
                  continue;
                param.ReturnedGeometries.Add(geometry.ID, geometry);
              }
              geometries.Add(geometry);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.LogException(ex);
      }
      ((VisualVectorLayer)param.UserData).ProgressPercent += 100.0 / param.TotalTiles;
      param.Callback(new VectorData(param.UserData, geometries));
    }

    private static void OnWebTileReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
    }

    /// <summary>
    /// The response is handled by OnGeoDataSridInfoReadComplete; the user data and callback travel
    /// as the WebClient's user state.
    /// </summary>
    private void LoadGeoDataSridInfo(string url, object userData, OpenAsyncCallback callback)
    {
      var webClient = new WebClient();
      webClient.DownloadStringCompleted += OnGeoDataSridInfoReadComplete;
      var webClientInfo = new WebClientInfo { UserData = userData, Callback = callback };
      webClient.DownloadStringAsync(new Uri(url + CATALOG_URL, UriKind.Absolute), webClientInfo);
    }

    private class WebClientInfo
    {
      public OpenAsyncCallback Callback { get; set;}
      public object UserData { get; set; }
    }

    /// <summary>
    /// A cancelled or failed download invokes the callback with Result false, the error in
    /// Exception when there is one. A non-empty body replaces the catalog and Layers.
    /// geoDataSridInfo is not rebuilt here.
    /// </summary>
    private void OnGeoDataSridInfoReadComplete(object sender, DownloadStringCompletedEventArgs e)
    {
      WebClientInfo webClientInfo = (WebClientInfo) e.UserState;

      var openAsyncState = new OpenAsyncState { Exception = null, Provider = this, Result = false, UserData = webClientInfo.UserData };
      if (e.Cancelled)
      {
        webClientInfo.Callback(openAsyncState);
        return;
      }

      if (e.Error != null)
      {
        openAsyncState.Exception = e.Error;
        webClientInfo.Callback(openAsyncState);
        return;
      }

      if (!string.IsNullOrEmpty(e.Result))
      {
        XmlSerialization serializer=new XmlSerialization();
        geoTilesServiceCatalog = serializer.Deserialize<GeoTilesServiceCatalog>(e.Result);
        Layers = geoTilesServiceCatalog.GetAllVectorLayerCatalog().Select(layer => layer.LayerName).Distinct().ToArray();

        openAsyncState.Result = true;
      }
      webClientInfo.Callback(openAsyncState);
    }

    /// <summary>
    /// A cached metadatas entry of the same name is reused, and its attributes, entity type and
    /// SRID list are refreshed from the catalog. Otherwise new read-only metadata is built whose
    /// DefaultMaxRange comes from GetLayerMaxArea.
    /// </summary>
    private LayerMetadata GetMetadata(LayerCatalog layerCatalog)
    {
      LayerMetadata layerMetadata = GetLayerMetadata(layerCatalog.LayerName);
      List<AttributeInfo> atts = new List<AttributeInfo>();
      if (layerCatalog.Attribute != null)
      {
        var attributeInfos = layerCatalog.Attribute.Select(attCatalog => new AttributeInfo { Name = attCatalog.Name, TypeFullName = attCatalog.TypeFullName });
        atts.AddRange(attributeInfos);
      }
      if (layerMetadata != null)
      {
        layerMetadata.AttributeInfos = atts.ToArray();
        layerMetadata.EntityType = layerCatalog.GeometryType;
        layerMetadata.SRIDList = layerCatalog.SRID;
        return layerMetadata;
      }
      return new LayerMetadata
      {
        LayerName = layerCatalog.LayerName,
        EntityType = layerCatalog.GeometryType,
        ReadOnly = true,
        CanOverlap = false,
        DefaultMinRange = 0.0,
        DefaultMaxRange = GetLayerMaxArea(layerCatalog.LayerName),
        InternalName = layerCatalog.InternalName,
        CanConfigureLayer = true,
        CanSave = true,
        CanSaveAs = true,
        CanExportToShape = false,
        CanExportToCroquis = false,
        AttributeInfos = atts.ToArray(),
        SRIDList = layerCatalog.SRID
      };
    }

    #endregion

    #region Auxiliar methods
    /// <summary>
    /// Each hit also resets DefaultMaxRange from the name, so the value in the cache is overwritten
    /// on every lookup.
    /// </summary>
    private LayerMetadata GetLayerMetadata(string layerName)
    {
      foreach (LayerMetadata metadata in metadatas)
      {
        if (String.Equals(layerName, metadata.LayerName, StringComparison.InvariantCultureIgnoreCase))
        {
          metadata.DefaultMaxRange = GetLayerMaxArea(layerName);
          return metadata;
        }
      }
      return null;
    }

    /// <summary>
    /// Merges catalog entries by trimmed, case-insensitive name. Entries "Roads" at SRID A and
    /// "roads " at SRID B give one item with two boxes, and an identical box is not added twice.
    /// </summary>
    private void LoadKmlServerConfig()
    {
      // An already loaded catalog, including one from the asynchronous path, also leaves
      // geoDataSridInfo as it was.
      if (geoTilesServiceCatalog != null)
        return;

      // Reset before the fetch, so a failed catalog leaves an empty list and Open then reports no
      // layers.
      geoDataSridInfo = new List<GeoDataSridInfo>();
      geoTilesServiceCatalog = GetGeoTilesServiceCfg();

      if (geoTilesServiceCatalog == null)
        return;

      var layerCatalogs = geoTilesServiceCatalog.GetAllVectorLayerCatalog();
      foreach (LayerCatalog layerCatalog in layerCatalogs)
      {
        string name = layerCatalog.LayerName.Trim();
        DoubleBoxSRID boxSrid = GetBoxSrid(layerCatalog);

        GeoDataSridInfo customer = geoDataSridInfo.FirstOrDefault(
          dataSridInfo => dataSridInfo.ImageName.Equals(name, StringComparison.InvariantCultureIgnoreCase));

        if (customer != null)
        {
          if (!customer.BoxSRID.Any(doubleBoxSrid => doubleBoxSrid.Equals(boxSrid)))
          {
            customer.BoxSRID.Add(boxSrid);
          }
        }
        else
        {
          // ImageName keeps the untrimmed catalog name, while matching uses the trimmed one.
          customer = new GeoDataSridInfo { BoxSRID = new List<DoubleBoxSRID> { boxSrid }, ImageName = layerCatalog.LayerName };
          geoDataSridInfo.Add(customer);
        }
      }
    }

    /// <summary>
    /// The download runs outside the try, so network errors reach the caller. Only a
    /// deserialization failure is caught: it is logged together with the raw text and null is
    /// returned.
    /// </summary>
    private GeoTilesServiceCatalog GetGeoTilesServiceCfg()
    {
      string config = GetConfig(Url.OriginalString + CATALOG_URL);
      try
      {
        return new XmlSerialization().Deserialize<GeoTilesServiceCatalog>(config);
      }
      catch (Exception x)
      {
        ILogger log = IoC.Resolve<ILogger>();
        if (log != null)
        {
          log.Log(x);
          log.Log("ERROR al deserializar el Catalogo: ");
          log.Log(config);
        }
      }
      return null;
    }

    private string GetConfig(string url)
    {
      return WebFactory.Create(url).GetString();
    }

    /// <summary>
    /// Without a catalog extension, the predefined BoxEntity.SIGPAC_EXTENSION is used.
    /// </summary>
    private static DoubleBoxSRID GetBoxSrid(LayerCatalog layerCatalog)
    {
      BoxEntity boxEntity = BoxEntity.SIGPAC_EXTENSION;
      if (layerCatalog != null && layerCatalog.Extension != null)
      {
        boxEntity = new BoxEntity(layerCatalog.Extension.SRID, layerCatalog.Extension.XMin,
                                  layerCatalog.Extension.YMin,
                                  layerCatalog.Extension.XMax, layerCatalog.Extension.YMax);
      }

      return new DoubleBoxSRID(boxEntity);
    }

    /// <summary>
    /// Structure counts as unchanged only with the same entity type, SRID, attribute count, and
    /// attribute name and type at each position, so reordering attributes counts as a change.
    /// </summary>
    private static bool TolerableChangesInMetadata(LayerMetadata metadata1, LayerMetadata metadata2)
    {
      if (!(metadata1.EntityType == metadata2.EntityType && metadata1.SRID == metadata2.SRID
          && metadata1.AttributeInfos.Length == metadata2.AttributeInfos.Length)) return false;

      for (int i = 0; i < metadata1.AttributeInfos.Length; i++)
      {
        AttributeInfo attrib1 = metadata1.AttributeInfos[i];
        AttributeInfo attrib2 = metadata2.AttributeInfos[i];
        if (!(attrib1.Name == attrib2.Name && attrib1.TypeFullName == attrib2.TypeFullName)) return false;
      }

      return true;
    }

    /// <summary>
    /// Prefixes are matched on the upper-cased name, and the first match wins. Example: "parcela_7"
    /// becomes "PARCELA_7" and returns 3000; any name without a listed prefix returns 30000. The
    /// result is used as DefaultMaxRange.
    /// </summary>
    private static double GetLayerMaxArea(string layerName)
    {
      layerName = layerName.ToUpper();
      if (layerName.StartsWith("OLIVO") || layerName.StartsWith("ARBOL")) return 1000;
      if (layerName.StartsWith("RECINTO") || layerName.StartsWith("T$RECINTO")) return 1000;
      if (layerName.StartsWith("PARCELA")) return 3000;
      if (layerName.StartsWith("T$SVF")) return 3000;
      if (layerName.StartsWith("POLIGONO")) return 20000;
      if (layerName.StartsWith("SUPERFICIE_ELEGIBLE")) return 20000;
      return 30000;
    }


    #endregion


    private class WebTileClientParam
    {
      public object UserData { get; set; }
      public TileData TileData { get; set; }
      public Action<VectorData> Callback { get; set; }
    }

    /// <summary>
    /// The per-tile WebClient user state. Every tile of one DoRequestData call carries the same
    /// ReturnedGeometries dictionary, TotalTiles and Callback.
    /// </summary>
    private class WebClientParam
    {
      public object UserData { get; set; }
      public int TotalTiles { get; set; }
      public IDictionary<long, object> ReturnedGeometries { get; set; }
      public Action<VectorData> Callback { get; set; }
    }
  }
}
