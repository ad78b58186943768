/*
 * Declares the XML-serializable model of a map document. DocumentSettings is the root and holds
 * the SRID, the vector and raster providers, the visualizations, the data sources and the project
 * options. Raster providers list their layers, and a table layer keeps a name and an optional
 * alias. DocumentAmbientSettings keeps the view state of each visualization. Its BoxEntitySettings
 * carries the visible extent, which SetExtension and GetExtension convert to and from BoxEntity.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    [XmlType("TableLayer")]
    public class TableLayerSettings
    {
        [XmlAttribute("Name")]
        public string InternalName { get; set; }

        private string tableName;
        [XmlAttribute("Alias"), DefaultValue("")]
        public string TableName
        {
            get { return tableName; }
            // When Helpers.Compare returns 0 for the value against InternalName, the alias is
            // stored as an empty string, which the DefaultValue keeps out of the XML. The check
            // uses InternalName as it is at the moment of assignment, so set InternalName first.
            set { tableName = Helpers.Compare(value, InternalName, true) == 0 ? "" : value; }
        }
    }

    [XmlType("RasterProvider")]
    public class RasterProviderSettings
    {
        /// <summary>
        /// Properties and the layer list start non-null, so a new provider can be filled without
        /// null checks.
        /// </summary>
        public RasterProviderSettings()
        {
            Properties = new ZenlaVo.Common.Types.Providers.RasterProviderProperties();
            RasterLayers = new List<RasterLayerSettings>();
        }

        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        public ZenlaVo.Common.Types.Providers.RasterProviderProperties Properties { get; set; }

        public List<RasterLayerSettings> RasterLayers { get; set; }
    }

    [XmlType("RasterLayer")]
    public class RasterLayerSettings
    {
        [XmlAttribute("Name")]
        public string LayerName { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("PriorityLevel")]
        public int PriorityLevel { get; set; }
    }

    public class BackupProviderSettings : VectorProviderSettings
    {
        /// <summary>
        /// One constant feeds both the constructor and the DefaultValue, so they stay equal and a
        /// false value is left out of the XML.
        /// </summary>
        private const bool DefaultExcludeNullGeometries = false;

        public BackupProviderSettings()
        {
            // ExcludeNullGeometries false by default when creating a new project
            ExcludeNullGeometries = DefaultExcludeNullGeometries;

            // Each new backup provider gets this fixed ID column name by default.
            IdColumn = "ID_DECLARACION";
        }

        [DefaultValue(DefaultExcludeNullGeometries)]
        public bool ExcludeNullGeometries { get; set; }

        public string IdColumn { get; set; }
    }

    [XmlType("Document")]
    public class DocumentSettings
    {
        public int SRID { get; set; }
        public List<VectorProviderSettings> VectorProviders { get; set; }
        public List<RasterProviderSettings> RasterProviders { get; set; }
        public List<VisualizationSettings> Visualizations { get; set; }
        public List<DataSourceSettings> DataSources { get; set; }

        public ProjectSettings ProjectSettings { get; set; }

        /// <summary>
        /// Every collection and ProjectSettings start empty but not null, and SRID starts at
        /// SridInfo.GOOGLE_MERCATOR.
        /// </summary>
        public DocumentSettings()
        {
            SRID = SridInfo.GOOGLE_MERCATOR;
            VectorProviders = new List<VectorProviderSettings>();
            RasterProviders = new List<RasterProviderSettings>();
            Visualizations = new List<VisualizationSettings>();
            DataSources = new List<DataSourceSettings>();
            ProjectSettings = new ProjectSettings();
        }
    }

    /// <summary>
    /// Defines ambient settings of a project: width and height and visible extension. 
    /// </summary>
    [XmlType("Document")]
    public class DocumentAmbientSettings
    {
        public List<VisualizationAmbientSettings> Visualizations { get; set; }
        public string PathProject { get; set; }

        public DocumentAmbientSettings()
        {
            Visualizations = new List<VisualizationAmbientSettings>();
        }
    }

    [XmlType("Visualization")]
    public class VisualizationAmbientSettings
    {
        public string Name { get; set; }
        public BoxEntitySettings Extension { get; set; }
        public VisualizationLayoutSettings ViewerLayout { get; set; }

        /// <summary>
        /// Extension starts as an all-zero box, so GetExtension returns a box rather than null
        /// until Extension is set to null. ViewerLayout stays null.
        /// </summary>
        public VisualizationAmbientSettings()
        {
            Name = "";
            Extension = new BoxEntitySettings();
        }

        /// <summary>
        /// A null extension stores an all-zero box, because BoxEntitySettings skips the copy when
        /// it is given null.
        /// </summary>
        public void SetExtension(BoxEntity extension)
        {
            Extension = new BoxEntitySettings(extension);
        }

        /// <summary>
        /// Builds a new BoxEntity on each call, with the arguments ordered SRID, XMin, YMin, XMax,
        /// YMax. For example, stored XMin 10, XMax 30, YMin 20 and YMax 40 give new BoxEntity(srid,
        /// 10, 20, 30, 40).
        /// </summary>
        public BoxEntity GetExtension()
        {
            if (Extension == null)
                return null;
            return new BoxEntity(Extension.SRID, Extension.XMin, Extension.YMin, Extension.XMax, Extension.YMax);
        }
    }

    [XmlType("Layout")]
    public class VisualizationLayoutSettings
    {
        [XmlAttribute]
        public string State { get; set; }
        [XmlAttribute]
        public int X { get; set; }
        [XmlAttribute]
        public int Y { get; set; }
        [XmlAttribute]
        public int Width { get; set; }
        [XmlAttribute]
        public int Height { get; set; }
    }

    [XmlType("DataSource")]
    public class DataSourceSettings
    {
        public DataSourceSettings()
        {
            // Enabled starts true and matches DefaultValue(true), so only disabled sources get an
            // Enabled attribute. FileName is written as the element's text.
            Enabled = true;
        }

        [XmlText]
        public string FileName { get; set; }

        [XmlAttribute, DefaultValue(true)]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Ambient settings of an extent: width and height from SRID entity
    /// </summary>
    public class IntBoxSettings
    {
        public IntBoxSettings()
        {
        }

        /// <summary>
        /// A null box leaves all four bounds at 0.
        /// </summary>
        public IntBoxSettings(IntBox box)
        {
            if (box != null)
            {
                XMin = box.XMin;
                XMax = box.XMax;
                YMin = box.YMin;
                YMax = box.YMax;
            }
        }

        [XmlAttribute]
        public int XMin { get; set; }
        [XmlAttribute]
        public int XMax { get; set; }
        [XmlAttribute]
        public int YMin { get; set; }
        [XmlAttribute]
        public int YMax { get; set; }
    }

    public class BoxEntitySettings
    {
        public BoxEntitySettings()
        {
        }

        /// <summary>
        /// A null box leaves the SRID and all four bounds at 0.
        /// </summary>
        public BoxEntitySettings(BoxEntity box)
        {
            if (box != null)
            {
                SRID = box.SRID;
                XMin = box.XMin;
                XMax = box.XMax;
                YMin = box.YMin;
                YMax = box.YMax;
            }
        }

        [XmlAttribute]
        public int SRID { get; set; }
        [XmlAttribute]
        public double XMin { get; set; }
        [XmlAttribute]
        public double XMax { get; set; }
        [XmlAttribute]
        public double YMin { get; set; }
        [XmlAttribute]
        public double YMax { get; set; }
    }
}
