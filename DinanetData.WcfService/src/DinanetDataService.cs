/*
 * Runs a WCF service that loads a project configuration (PCF), caches metadata for each layer, and
 * answers queries for layers, extents, geometries and attributes by calling the singleton data
 * model and serializing the results through GWriter. One service object serves every call, so
 * layerInfos, ProjectCfg and PeninsulaSrid are shared by all clients, and OpenPcf replaces them
 * for everyone. When hosted, the constructor opens the first .pcf found in App_Data; otherwise a
 * client must call OpenPcf before any query, because ProjectCfg stays null until then. Coordinates
 * are divided by FacGeo on the way out and multiplied by it on the way in, and failures in most
 * operations come back as FaultException through GetFaultException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Web.Hosting;
using DinanetData.WcfService.DataContract;
using Bratetia;
using Bratetia.Data;
using Bratetia.DataModel;
using Bratetia.Geometry;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Loggers;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace DinanetData.WcfService
{
    /// <summary>
    /// Single instance mode keeps one object for the lifetime of the host, which is what lets the
    /// PCF state loaded once be reused by later calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DinanetDataService : IDinanetDataService
    {
        /// <summary>
        /// Runs once per application domain, before any instance constructor, so IsHosted is
        /// already set when the constructor decides whether to auto-load the PCF.
        /// </summary>
        static DinanetDataService()
        {
            IsHosted = HostingEnvironment.IsHosted;
        }

        /// <summary>
        /// The logger is created first so that GetFaultException can log a failure from LoadPcf. A
        /// fault raised inside OpenPcf is caught here again and wrapped a second time under the
        /// constructor's name.
        /// </summary>
        public DinanetDataService()
        {
            try
            {
                Logger = GetLogger();
                
                if (IsHosted)
                {
                    Log("DinanetDataService está hospedado.");
                    LoadPcf();
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.ctor", ex);
            }
        }

        /// <summary>
        /// Fetches the model singleton on each access instead of keeping a reference in a field.
        /// </summary>
        private DinaNetDataModel DnModel { get { return DinaNetDataModel.GetInstance(); } }

        private readonly ILogger Logger;
        /// <summary>
        /// Starts empty and is replaced as a whole by ReadInfos on each OpenPcf, so Layers returns
        /// an empty array until a PCF is opened.
        /// </summary>
        private List<LayerInfo> layerInfos = new List<LayerInfo>();
        /// <summary>
        /// Stays 0 until OpenPcf succeeds; afterwards it is one of the values GetPeninsulaSrid
        /// returns.
        /// </summary>
        private int PeninsulaSrid;
        /// <summary>
        /// Null before OpenPcf, so any operation that calls GetLayerId first fails with a null
        /// reference that GetFaultException turns into a fault.
        /// </summary>
        private ProjectCfg ProjectCfg;
        private static readonly bool IsHosted;

        /// <summary>
        /// Skips logging when no logger is set, so callers need no null checks of their own.
        /// </summary>
        private void Log(string format, params object[] args)
        {
            if (Logger != null)
                Logger.Log(format, args);
        }

        /// <summary>
        /// Logs go to a "log" folder one level above the binary directory. A separator line and the
        /// assembly name and version mark each service start in the log.
        /// </summary>
        private ILogger GetLogger()
        {
            var binaryDir = Helpers.GetAppBinaryDirectory();
            var logger = new StdLoggerService {LogFolder = Path.Combine(binaryDir, @"..\log")};
            logger.Log("------------------------------------------------------------");
            var asm = Assembly.GetAssembly(GetType());
            var asmName = asm.GetName().Name;
            var asmVer = asm.GetName().Version;
            logger.Log("Inicio de {0} {1}", asmName, asmVer);
            return logger;
        }
        
        /// <summary>
        /// Only App_Data under the application's physical path is searched. The extension test
        /// lowercases first, so ".PCF" also matches. GetFiles gives no guaranteed order, so if
        /// several .pcf files exist, which one opens is not defined. Both missing-directory and
        /// missing-file cases throw, and the constructor turns them into faults.
        /// </summary>
        private void LoadPcf()
        {
            var pcfDir = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "App_Data");
            var dirInfo = new DirectoryInfo(pcfDir);
            if (!dirInfo.Exists)
                throw new DirectoryNotFoundException(
                    string.Format("No se ha encontrado el directorio de configuración de proyecto {0}", pcfDir));
            var pcfFileInfo = dirInfo.GetFiles().FirstOrDefault(fi => fi.Extension.ToLower() == ".pcf");
            if (pcfFileInfo == null) throw new FileNotFoundException("No se ha encontrado fichero de configuración de proyecto", pcfDir);
            OpenPcf(pcfFileInfo.FullName);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so that call sites read "throw
        /// GetFaultException(...)". The operation name becomes the fault code, which lets a client
        /// tell which call failed; the message, stack trace included, is logged at Error level.
        /// </summary>
        private Exception GetFaultException(string name, Exception ex)
        {
            string message = string.Format("{0}: {1}\n{2}", name, ex.Message, ex.StackTrace);
            if (Logger != null) Logger.Log(LoggerLevel.Error, message);
            var serviceFaultException = new ServiceFaultException(ex);
            FaultReason reason = new FaultReason(serviceFaultException.Message);
            var faultCode = new FaultCode(name);
            return new FaultException<ServiceFaultException>(serviceFaultException, reason, faultCode);
        }

        /// <summary>
        /// Maps the configured value to the SRID used for peninsula data: 0 and 994230 give 4230,
        /// 994258 gives 4258, and any other value throws. For example, a configured 994258 yields
        /// 4258. The throw aborts OpenPcf before ReadInfos runs.
        /// </summary>
        private static int GetPeninsulaSrid()
        {
            var srid = SRID.SRIDpeninsula;
            switch (srid)
            {
                case 0:
                case 994230:
                    srid = 4230;
                    break;
                case 994258:
                    srid = 4258;
                    break;
                default:
                    throw new Exception(string.Format("El SRID {0} no está soportado.", srid));
            }
            return srid;
        }

        /// <summary>
        /// An empty result is only logged; layerInfos still becomes an empty list instead of
        /// keeping the previous layers.
        /// </summary>
        private void ReadInfos()
        {
            var dataInfos = ProjectCfg.GetAllLayersDataInfo();

            if (!dataInfos.Any()) Log("No se ha podido obtener información de capas del PCF.");

            layerInfos = dataInfos
                       .Select(CreateLayerInfo)
                       .ToList();
        }

        #region PCF static info

        /// <summary>
        /// The LayerName set here is the PCF alias, and that alias is what Layers returns and what
        /// LayerInfo matches against.
        /// </summary>
        private LayerInfo CreateLayerInfo(DataInfo dataInfo)
        {
            var entityType = EntityType(dataInfo.Type);
            var layerAlias = ProjectCfg.GetLayerAlias(dataInfo.Id);
            var layerAttributes = GetLayerAttributeInfos(dataInfo);
            return new LayerInfo(dataInfo.Name, entityType) {LayerName = layerAlias, AttributeInfos = layerAttributes};
        }

        private IList<AttributeInfo> GetLayerAttributeInfos(DataInfo dataInfo)
        {
            // Only the table's column structure is read; the DataTable is disposed as soon as the
            // attribute list has been built.
            using (var structDt = DnModel.GetTableStructure(dataInfo.Id))
            {
                var attributes = structDt
                    .Columns.Cast<DataColumn>()
                    .Where(dc => IsSelectableColumn(dc.ColumnName))
                    .Select(GetAttributeInfo)
                    .ToList();
                return attributes;
            }
        }

        /// <summary>
        /// Every attribute is marked read-only and copyable; only DN_SURFACE is flagged as a
        /// surface. TypeFullName is the CLR type name, for example "System.Int32" for an integer
        /// column.
        /// </summary>
        private static AttributeInfo GetAttributeInfo(DataColumn dc)
        {
            bool isSurface = IsSurfaceColumn(dc.ColumnName);
            return new AttributeInfo
                       {
                           Name = dc.ColumnName,
                           ReadOnly = true,
                           CanCopy = true,
                           IsSurface = isSurface,
                           TypeFullName = dc.DataType.ToString()
                       };
        }

        /// <summary>
        /// Keeps every column without the DN_ prefix and, among prefixed ones, only the listed
        /// names and DN_SURFACE. For example, "NAME" and "DN_OID" are kept and "DN_X" is dropped.
        /// AttributesIndex uses the same test, so the attributes listed in LayerInfo match the
        /// column positions sent with geometry and attribute data. The prefix test is
        /// case-sensitive, so a lower-case "dn_" column counts as an ordinary column.
        /// </summary>
        private static bool IsSelectableColumn(string columnName)
        {
            return 
                !columnName.StartsWith("DN_") ||
                columnName == "DN_INITIALDATE" ||
                columnName == "DN_ENDDATE" ||
                columnName == "DN_OID" ||
                columnName == "DN_PK" ||
                columnName == "DN_VERSION" ||
                IsSurfaceColumn(columnName);
        }

        private static bool IsSurfaceColumn(string columnName)
        {
            return columnName == "DN_SURFACE";
        }

        /// <summary>
        /// Turns the model's geometry type into a WKT-style type name; any unlisted value gives an
        /// empty string instead of an error.
        /// </summary>
        private static string EntityType(GType gType)
        {
            switch (gType)
            {
                case GType.None:
                    return "NONE";
                case GType.Point:
                    return "POINT";
                case GType.Line:
                    return "LINESTRING";
                case GType.Area:
                    return "POLYGON";
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region IDinanetDataService Members

        /// <summary>
        /// Order matters here. UsePreferencesMdb and SetPath must be set before GetInstance loads
        /// the configuration, and the null check must come before any use of ProjectCfg. If the
        /// SRID check throws, ProjectCfg already refers to the new configuration while layerInfos
        /// still hold the previous layers.
        /// </summary>
        public void OpenPcf(string pcf)
        {
            try
            {
                Log("Abriendo PCF {0}...", pcf);
                // The preferences MDB is used only outside hosting, and the same flag is passed to
                // GetInstance.
                DataDispatcher.UsePreferencesMdb = !IsHosted;
                Bratetia.ProjectCfg.SetPath(pcf);
                ProjectCfg = Bratetia.ProjectCfg.GetInstance(!IsHosted);

                if (ProjectCfg == null)
                    throw new Exception(string.Format("No se ha podido cargar el PCF {0}", pcf));
                PeninsulaSrid = GetPeninsulaSrid();
                ReadInfos();
                Log("... PCF abierto.");
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.OpenPcf", ex);
            }
        }

        /// <summary>
        /// Only the personal cache is flushed; ProjectCfg, layerInfos and PeninsulaSrid keep their
        /// values after closing.
        /// </summary>
        public void ClosePcf()
        {
            try
            {
                Log("Cerrando PCF {0}...", Bratetia.ProjectCfg.GetPath());
                DataDispatcher.FlushPersonalCache();
                Log("... PCF cerrado.");
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.ClosePcf", ex);
            }
        }

        /// <summary>
        /// Returns the PCF aliases in the order the configuration listed the layers.
        /// </summary>
        public string[] Layers()
        {
            try
            {
                return layerInfos.Select(li => li.LayerName).ToArray();
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.Layers", ex);
            }
        }

        /// <summary>
        /// Matching ignores case under the invariant culture, and the first match wins if two
        /// aliases differ only in case. An unknown layer returns null instead of a fault; a null
        /// argument throws inside the lambda and becomes a fault.
        /// </summary>
        public LayerInfo LayerInfo(string layer)
        {
            try
            {
                Log("LayerInfo {0}...", layer);
                var li =
                    layerInfos.FirstOrDefault(linfo => layer.Equals(linfo.LayerName, StringComparison.InvariantCultureIgnoreCase));
                if (li == null)
                    Log("... LayerInfo nulo.");
                else
                    Log("... LayerInfo {0}: {1}, {2} atributos.", li.LayerName, li.EntityType, li.AttributeInfos.Count);
                return li;
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.LayerInfo", ex);
            }
        }

        /// <summary>
        /// Not wrapped in try/catch, unlike the other operations. Zones below 29 get 4326; zone 29
        /// and above get PeninsulaSrid. For example, zone 28 gives 4326 and zone 30 gives
        /// PeninsulaSrid, 0 if no PCF is open. GWriter and WKTWriter use the same threshold of 29.
        /// </summary>
        public int DataSRID(int utmZone)
        {
            int dataSrid = utmZone < 29 ? 4326 : PeninsulaSrid;
            Log("DataSRID {0}: {1}.", utmZone, dataSrid);
            return dataSrid;
        }

        /// <summary>
        /// The filter is turned into a key-sorted list for the model query. The model's box is
        /// scaled back by dividing by FacGeo, the inverse of the scaling in GetGeometriesByBox. The
        /// SRID comes from the UTM zone of the box centre, so a box spanning several zones gets the
        /// centre's SRID.
        /// </summary>
        public Extension GetExtension(string layer, IDictionary<string, string> filter, DateTime dateTime)
        {
            try
            {
                Log("GetExtension {0}...", layer);
                var layerId = ProjectCfg.GetLayerId(layer);
                SortedList attributes = GetAttributesSortedList(filter);
                XBox xbox = DnModel.GBoxByAttributes(layerId, attributes, dateTime);
                var utmZone = UtmProjector.GetInstance().GetUtmZone(xbox.Center);
                var extension = new Extension(xbox.X1 / Bratetia.Params.FacGeo,
                                              xbox.Y1 / Bratetia.Params.FacGeo,
                                              xbox.X2 / Bratetia.Params.FacGeo,
                                              xbox.Y2 / Bratetia.Params.FacGeo,
                                              DataSRID(utmZone));
                Log("... GetExtension {0}: {1}, {2}, {3}, {4}, {5}.", layer, extension.SRID, extension.X1, extension.Y1,
                    extension.X2, extension.Y2);
                return extension;
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetExtension", ex);
            }
        }

        public byte[] GetGeometriesByBox(string layer, double x1, double y1, double x2, double y2, DateTime dateTime)
        {
            try
            {
                Log("GetGeometriesByBox {0}...", layer);
                var layerId = ProjectCfg.GetLayerId(layer);
                // Client coordinates are multiplied by FacGeo to reach the model's units before
                // querying.
                var xbox = new XBox(x1*Bratetia.Params.FacGeo, y1*Bratetia.Params.FacGeo, x2*Bratetia.Params.FacGeo,
                                    y2*Bratetia.Params.FacGeo);

                // A null table gives a null byte array and a logged count of 0 instead of an
                // error.
                using (var dt = DnModel.DataByGBox(layerId, xbox, dateTime))
                {
                    var geometries = GetGeometriesBytes(dt);
                    var count = dt != null ? dt.Rows.Count : 0;
                    Log("... GetGeometriesByBox {0}: {1}.", layer, count);
                    return geometries;
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetGeometriesByBox", ex);
            }
        }

        public byte[] GetGeometriesByOids(string layer, long[] oids, DateTime dateTime)
        {
            try
            {
                Log("GetGeometriesByOids {0}...", layer);
                var layerId = ProjectCfg.GetLayerId(layer);

                // The rows are read as they are valid at dateTime, and the same oid lookup also
                // serves GetAttributesByOids.
                using (var dt = DnModel.DataByOid(layerId, oids, dateTime))
                {
                    var geometries = GetGeometriesBytes(dt);
                    var count = dt != null ? dt.Rows.Count : 0;
                    Log("... GetGeometriesByOids {0}: {1}.", layer, count);
                    return geometries;
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetGeometriesByOids", ex);
            }
        }

        /// <summary>
        /// A null data set returns null bytes; otherwise only the first table is serialized, and
        /// any further tables are ignored.
        /// </summary>
        public byte[] GetGeometriesByFilter(string layer, IDictionary<string, string> filter, DateTime dateTime)
        {
            try
            {
                Log("GetGeometriesByFilter {0}...", layer);
                var layerId = ProjectCfg.GetLayerId(layer);
                SortedList attributes = GetAttributesSortedList(filter);
                using (var dataSet = DnModel.DataByAttributes(layerId, attributes, dateTime))
                {
                    var count = 0;
                    byte[] geometries = null;

                    if (dataSet != null)
                    {
                        // The first table is disposed before the outer using disposes the data set
                        // that holds it.
                        using (var dt = dataSet.Tables[0])
                        {
                            geometries = GetGeometriesBytes(dt);
                            count = dt != null ? dt.Rows.Count : 0;
                        }
                    }
                    Log("... GetGeometriesByFilter {0}: {1}.", layer, count);
                    return geometries;
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetGeometriesByFilter", ex);
            }
        }

        /// <summary>
        /// The "table" argument is resolved as a layer name, just as in the geometry operations, so
        /// the same names apply to both.
        /// </summary>
        public byte[] GetAttributesByOids(string table, long[] oids, DateTime dateTime)
        {
            try
            {
                Log("GetAttributesByOids {0}...", table);
                var layerId = ProjectCfg.GetLayerId(table);

                using (var dt = DnModel.DataByOid(layerId, oids, dateTime))
                {
                    var attributes = GetAttributes(dt);
                    var count = dt != null ? dt.Rows.Count : 0;
                    Log("... GetAttributesByOids {0}: {1}.", table, count);
                    return attributes;
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetAttributesByOids", ex);
            }
        }

        /// <summary>
        /// Same flow as GetGeometriesByFilter, but the bytes hold attributes only; the local named
        /// geometries carries attribute data.
        /// </summary>
        public byte[] GetAttributesByFilter(string layer, IDictionary<string, string> filter, DateTime dateTime)
        {
            try
            {
                Log("GetAttributesByFilter {0}...", layer);
                var layerId = ProjectCfg.GetLayerId(layer);
                SortedList attributes = GetAttributesSortedList(filter);
                using (var dataSet = DnModel.DataByAttributes(layerId, attributes, dateTime))
                {
                    var count = 0;
                    byte[] geometries = null;

                    if (dataSet != null)
                    {
                        using (var dt = dataSet.Tables[0])
                        {
                            geometries = GetAttributes(dt);
                            count = dt != null ? dt.Rows.Count : 0;
                        }
                    }
                    Log("... GetAttributesByFilter {0}: {1}.", layer, count);
                    return geometries;
                }
            }
            catch (Exception ex)
            {
                throw GetFaultException("DinanetDataService.GetAttributesByFilter", ex);
            }
        }

        #endregion

        #region static Get bytes info

        /// <summary>
        /// A null filter makes Count throw, which comes back as a fault from the calling operation.
        /// Keys end up sorted, whatever order the dictionary yields them in.
        /// </summary>
        private static SortedList GetAttributesSortedList(IEnumerable<KeyValuePair<string, string>> filter)
        {
            var attributes = new SortedList(filter.Count());
            foreach (var kvp in filter)
            {
                attributes.Add(kvp.Key, kvp.Value);
            }
            return attributes;
        }

        /// <summary>
        /// Returns the original column positions of the selectable columns, skipping the others.
        /// For example, columns [DN_X, NAME, DN_OID] yield [1, 2].
        /// </summary>
        private static List<int> AttributesIndex(DataTable dt)
        {
            return
                dt
                .Columns.Cast<DataColumn>()
                .Select((dc, i) => new { dc.ColumnName, i })
                .Where(dci => IsSelectableColumn(dci.ColumnName))
                .Select(dci => dci.i)
                .ToList();
        }

        /// <summary>
        /// The reflector chosen for the row builds the geometry from it.
        /// </summary>
        private static IGeometry GetGeometry(DataRow dr)
        {
            return GeometryRowReflector.GetReflector(dr).GetGeometry();
        }

        /// <summary>
        /// Static because attribute output needs no SRID, unlike GetGeometriesBytes; a null table
        /// yields null.
        /// </summary>
        private static byte[] GetAttributes(DataTable dt)
        {
            byte[] data = null;
            if (dt != null)
            {
                List<int> attributeIndex = AttributesIndex(dt);
                data = GWriter.WriteAttributes(dt, attributeIndex);
            }
            return data;
        }

        /// <summary>
        /// Each row becomes one geometry, with no row-state filter, unlike WriteAttributes. The
        /// method is an instance member only because PeninsulaSrid is needed for the SRID fallback.
        /// </summary>
        private byte[] GetGeometriesBytes(DataTable dt)
        {
            byte[] data = null;
            if (dt != null)
            {
                var gc = new GeometryCollection(dt.Rows.Cast<DataRow>().Select(GetGeometry).ToArray());
                List<int> attributeIndex = AttributesIndex(dt);
                data = GWriter.Write(gc, attributeIndex, PeninsulaSrid);
            }
            return data;
        }
        #endregion
    }
}
