/*
 * Reads and writes a shapefile, meaning its shapes, its optional .dbf attributes and .shx
 * companion, and a .prj file that holds the SRID. The file-name constructor settles the SRID,
 * opens a reader chosen by which companion files exist, and builds LayerMetadata from the headers.
 * ReadFile then uses up and disposes that reader to return the entities, and WriteFile writes
 * entities with attribute columns taken from Metadata. Both operations open a NotificationRegion
 * for their duration and share the notif and prevPct fields. Through the Notify events, they
 * report percentage progress and pass the notification's cancel flag to the reader or writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.ShapeIO;
using ZenlaVo.Common.ShapeIO.Dbase;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Vector.Sources.Shape
{
    public class ShapeFileIO
    {
        #region MessageCatalog
        private static string MSG_Reading = "Leyendo";
        private static string MSG_Writing = "Salvando";
        /// <summary>
        /// {0} receives the attribute name and {1} its type, as filled in by WriteFile.
        /// </summary>
        private static string MSG_UnsupportedType = "No se exportará el atributo '{0}' por no soportarse su tipo ({1}).";
        #endregion MessageCatalog

        #region Notification
        /// <summary>
        /// Set only while ReadFile or WriteFile is running, and null at other times. The Notify
        /// handlers check it before using it.
        /// </summary>
        private NotificationRegion notif;
        private readonly INotification notification;
        #endregion Notification

        #region Fields
        /// <summary>
        /// Set only when a .dbf file exists. In that case, shapeFileReader is taken from it.
        /// ReadFile disposes both readers and clears them, while the readonly headers stay
        /// available.
        /// </summary>
        private ShapefileDataReader shapefileDataReader;
        private ShapefileReader shapeFileReader;
        private readonly DbaseFileHeader dbaseHeader;
        private readonly ShapefileHeader shapeHeader;
        #endregion Fields

        /// <summary>
        /// Attributes of these types are left out of the written .dbf file, and a message is logged
        /// for each one.
        /// </summary>
        public static readonly Type[] UnsupportedTypes = { typeof(byte[]) };

        #region Properties
        public string FileName
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            private set;
        }
        public LayerMetadata Metadata
        {
            get;
            private set;
        }
        public int SRID
        {
            get;
            set;
        }
        /// <summary>
        /// Set to true only by the metadata constructor, so for file-based instances the
        /// two-argument WriteFile skips the .prj file unless this flag is set.
        /// </summary>
        public bool MustSaveSRID
        {
            get;
            set;
        }
        /// <summary>
        /// Passed to notification.Begin for each read or write. It is 0 unless set.
        /// </summary>
        public int NotifID
        {
            get;
            set;
        }
        #endregion Properties

        static ShapeFileIO()
        {
            Helpers.TranslateMessages<ShapeFileIO>();
        }

        /// <summary>
        /// Used for writing only: it opens no file and reads no header, and FileName and Name stay
        /// null.
        /// </summary>
        public ShapeFileIO(LayerMetadata metadata, int srid, INotification notification)
        {
            this.Metadata = metadata;
            this.SRID = srid;
            this.MustSaveSRID = true;
            this.notification = notification;
        }
        public ShapeFileIO(string fileName, INotification notification)
        {
            this.FileName = fileName;
            // Example: "roads.shp" gives "ROADS". This value becomes Metadata.InternalName and
            // appears in progress messages.
            this.Name = System.IO.Path.GetFileNameWithoutExtension(fileName).ToUpper();
            this.notification = notification;
            // A default SRID that ReadSRID replaces when the .prj file or the settings give a
            // nonzero value.
            this.SRID = SridInfo.GetSRIDProjectedToUtm(SridInfo.ED50, 30);
            this.ReadSRID();

            // ChangeExtension swaps only the extension, so "roads.shp" is checked as "roads.dbf"
            // and "roads.shx".
            bool exists_dbf = System.IO.File.Exists(System.IO.Path.ChangeExtension(fileName, ".dbf"));
            bool exists_shx = System.IO.File.Exists(System.IO.Path.ChangeExtension(fileName, ".shx"));

            if (exists_dbf)
            {
                // With a .dbf file, the data reader (the Ex variant when a .shx file exists)
                // supplies the shape reader and both headers. Without one, dbaseHeader stays null
                // and the layer gets no attributes.
                this.shapefileDataReader = exists_shx ? new ShapefileDataReaderEx(fileName) : new ShapefileDataReader(fileName);
                this.shapeFileReader = this.shapefileDataReader.ShpReader;
                this.shapeHeader = this.shapefileDataReader.ShapeHeader;
                this.dbaseHeader = this.shapefileDataReader.DbaseHeader;
            }
            else
            {
                this.shapeFileReader = exists_shx ? new ShapefileReaderEx(fileName) : new ShapefileReader(fileName);
                this.shapeHeader = this.shapeFileReader.Header;
            }

            // Must run after ReadSRID and after the headers are set, because it copies SRID and
            // reads both headers.
            this.LoadLayerMetadata();
        }

        private void ReadSRID()
        {
            bool isGeographic;
            string errorMsg;
            // A result of 0 means that the .prj file gave no SRID. The settings are then tried,
            // and a positive value from them is written into a .prj file, so the next read finds
            // it there.
            int srid = PrjFile.ReadSRID(this.FileName, out isGeographic, out errorMsg);
            if (srid == 0)
            {
                srid = SridFileSettings.ReadSRID(this.FileName, null);
                if (srid > 0)
                {
                    PrjFile.WriteSRID(this.FileName, srid);
                }
            }
            if (srid != 0) this.SRID = srid;
        }
        private void SaveSRID(string fileName)
        {
            StdGeoTrf geotrf = new StdGeoTrf();
            // Writes the WKT text for the current SRID into the .prj file that belongs to
            // fileName.
            PrjFile.WriteSRID(fileName, geotrf.GetWKT(this.SRID));
        }

        private void LoadLayerMetadata()
        {
            // Replaces Metadata with a new object. EntityType stays 0 unless the header type maps
            // below, and the M and Z variants map to the same plain type.
            this.Metadata = new LayerMetadata
            {
                InternalName = this.Name,
                EntityType = 0,
                ReadOnly = false,
                CanOverlap = true,
                SRID = this.SRID,
            };

            if (this.shapeHeader != null)
            {
                switch (this.shapeHeader.ShapeType)
                {
                    case ShapeGeometryType.Point:
                    case ShapeGeometryType.PointM:
                    case ShapeGeometryType.PointZ:
                        this.Metadata.EntityType = GeometryType.Point;
                        break;

                    case ShapeGeometryType.MultiPoint:
                    case ShapeGeometryType.MultiPointM:
                    case ShapeGeometryType.MultiPointZ:
                        this.Metadata.EntityType = GeometryType.MultiPoint;
                        break;

                    case ShapeGeometryType.PolyLine:
                    case ShapeGeometryType.PolyLineM:
                    case ShapeGeometryType.PolyLineZ:
                        this.Metadata.EntityType = GeometryType.Line;
                        break;

                    case ShapeGeometryType.Polygon:
                    case ShapeGeometryType.PolygonM:
                    case ShapeGeometryType.PolygonZ:
                        this.Metadata.EntityType = GeometryType.Polygon;
                        break;
                }
            }

            List<AttributeInfo> attrList = new List<AttributeInfo>();
            if (this.dbaseHeader != null)
            {
                // Attributes keep the order of the .dbf fields. ReadFile relies on this, because
                // it sizes each row from AttributeInfos and fills it in column order.
                IEnumerable<AttributeInfo> attributeList = this.dbaseHeader.Fields.Select(field => new AttributeInfo
                {
                    Name = field.Name,
                    ReadOnly = false,
                    TypeFullName = field.Type.FullName,
                    MaxLength = field.Length,
                });
                attrList.AddRange(attributeList);
            }

            this.Metadata.AttributeInfos = attrList.ToArray();
        }

        public List<IGeometryEntity> ReadFile()
        {
            // Reset so that the first percentage is always sent.
            prevPct = -1;
            this.notif = this.notification.Begin(NotifID, MSG_Reading + " " + this.Name);
            this.shapeFileReader.Notify += new EventHandler<NotifyEventArgs>(shpReader_Notify);
            try
            {
                List<IGeometryEntity> parsedShapes = new List<IGeometryEntity>();
                if (this.shapefileDataReader != null)
                {
                    while (shapefileDataReader.Read())
                    {
                        IGeometryShape shape = shapefileDataReader.Geometry;
                        // A record whose geometry is null is skipped whole, and its attribute row
                        // is never read.
                        if (shape != null)
                        {
                            shape.SRID = this.SRID;
                            object[] row = new object[this.Metadata.AttributeInfos.Length];
                            shapefileDataReader.GetValues(row);
                            GeometryEntity entity = new GeometryEntity(shape) { Attributes = row };
                            parsedShapes.Add(entity);
                            // May switch Metadata.EntityType to MultiPoint, which WriteFile later
                            // uses.
                            this.CheckGeometryType(shape);
                        }
                    }
                }
                else
                {
                    while (this.shapeFileReader.Read())
                    {
                        IGeometryShape shape = this.shapeFileReader.Geometry;
                        if (shape != null)
                        {
                            shape.SRID = this.SRID;
                            GeometryEntity entity = new GeometryEntity(shape);
                            parsedShapes.Add(entity);
                            this.CheckGeometryType(shape);
                        }
                    }
                }
                return parsedShapes;
            }
            finally
            {
                this.notif.Dispose();
                this.notif = null;
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added above.
                this.shapeFileReader.Notify -= new EventHandler<NotifyEventArgs>(shpReader_Notify);
                if (this.shapefileDataReader != null)
                {
                    this.shapefileDataReader.Dispose();
                    this.shapefileDataReader = null;
                }
                else
                {
                    this.shapeFileReader.Dispose();
                    this.shapeFileReader = null;
                }
            }
        }

        public void WriteFile(string fileName, IList<IGeometryEntity> entities)
        {
            this.WriteFile(fileName, entities, this.MustSaveSRID);
        }
        public void WriteFile(string fileName, IList<IGeometryEntity> entities, bool savePrj)
        {
            // Null entities write nothing: no progress region is opened and no .prj file is
            // written.
            if (entities == null)
            {
                return;
            }

            prevPct = -1;
            // Removes the extension, so "roads.shp" becomes "roads". The writers receive this base
            // name.
            var fileNameWithoutExtension = System.IO.Path.ChangeExtension(fileName, null);

            this.notif = this.notification.Begin(NotifID, MSG_Writing + " " + this.Name);
            // The written geometry type comes from Metadata, not from the entities.
            GeometryType geometryType = this.Metadata.EntityType;

            // Attributes with no Type are left out of the header, and their column numbers are
            // recorded in unsupportedIndex.
            AttributeInfo[] infos = this.Metadata.AttributeInfos.Where(a => a.Type != null).ToArray();
            if (infos.Length != 0)
            {
                List<string> columns = new List<string>();
                List<Type> types = new List<Type>();
                List<int> unsupportedIndex = new List<int>();
                int col = 0;
                // Loops over every attribute, not only the typed ones, so that col matches each
                // entity's attribute positions. Example: A (string), B (no Type) and C (byte[])
                // give columns [A] and unsupportedIndex [1, 2].
                foreach (var info in this.Metadata.AttributeInfos)
                {
                    // Names are cut to 11 characters, so two names that share their first 11
                    // characters get the same column name.
                    var name = GetAttributeName(info);
                    var type = info.Type;

                    if (type == null)
                    {
                        unsupportedIndex.Add(col);
                    }
                    else if (UnsupportedTypes.Contains(type))
                    {
                        unsupportedIndex.Add(col);
                        ZenlaVo.Common.Types.ExceptionHandler.LogException(new Exception(String.Format(MSG_UnsupportedType, name, type)));
                    }
                    else
                    {
                        columns.Add(name);
                        types.Add(type);
                    }

                    col++;
                }
                // The record count in the header is entities.Count.
                DbaseFileHeader header = new DbaseFileHeader(columns, types, entities.Count);
                using (ShapefileDataWriter writer = new ShapefileDataWriter(fileNameWithoutExtension))
                {
                    try
                    {
                        writer.Header = header;
                        writer.ShapeWriter.Notify += new EventHandler<NotifyEventArgs>(shpWriter_Notify);
                        writer.Write(entities, geometryType, unsupportedIndex);
                    }
                    finally
                    {
                        // The progress region is closed here, before the using block disposes the
                        // writer.
                        this.notif.Dispose();
                        this.notif = null;
                        writer.ShapeWriter.Notify -= new EventHandler<NotifyEventArgs>(shpWriter_Notify);
                    }
                }
            }
            else
            {
                // With no typed attributes, only the geometries are written, through a plain
                // ShapefileWriter.
                List<IGeometryShape> shapes = entities.Select(entity => entity.Shape).ToList();
                using (var writer = new ShapefileWriter(fileNameWithoutExtension))
                {
                    try
                    {
                        writer.Notify += new EventHandler<NotifyEventArgs>(shpWriter_Notify);
                        writer.Write(shapes, geometryType);
                    }
                    finally
                    {
                        this.notif.Dispose();
                        this.notif = null;
                        writer.Notify -= new EventHandler<NotifyEventArgs>(shpWriter_Notify);
                    }
                }
            }
            if (savePrj)
            {
                // Receives the full fileName, and the .prj file is written after the shapes.
                SaveSRID(fileName);
            }
        }

        /// <summary>
        /// Shared by both handlers. It holds the last percentage that was sent, so each value is
        /// reported only once.
        /// </summary>
        private long prevPct = -1;
        private void shpReader_Notify(object sender, NotifyEventArgs e)
        {
            if (e.Action == NotifyAction.CurrentItem && this.notif != null)
            {
                // Copies the region's cancel state onto every item event.
                e.Cancel = this.notif.Cancelled;
                // Integer percentage. Example: item 37 of 200 gives 3700 / 200 = 18.
                long currentPct = (e.CurrentItem * 100) / e.MaxItems;
                if (this.prevPct != currentPct)
                {
                    this.prevPct = currentPct;
                    string msg = MSG_Reading + " " + this.Name + " " + currentPct + " %";
                    this.notif.SendMessage(msg);
                }
            }
        }
        private void shpWriter_Notify(object sender, NotifyEventArgs e)
        {
            if (e.Action == NotifyAction.CurrentItem && this.notif != null)
            {
                e.Cancel = this.notif.Cancelled;
                // Same calculation as for reading. A message goes out only when the whole-number
                // percentage changes.
                long currentPct = (e.CurrentItem * 100) / e.MaxItems;
                if (this.prevPct != currentPct)
                {
                    this.prevPct = currentPct;
                    string msg = MSG_Writing + " " + this.Name + " " + currentPct + " %";
                    this.notif.SendMessage(msg);
                }
            }
        }

        private void CheckGeometryType(IGeometryShape shape)
        {
            // The type from the header is replaced only by multipoint shapes (there are no circle,
            // ellipse or arc shapes); other shapes that do not match leave it unchanged.
            if (shape.Type != this.Metadata.EntityType)
            {
                // Once switched to MultiPoint, later Point shapes do not switch the type back.
                if (shape.Type == GeometryType.MultiPoint)
                {
                    this.Metadata.EntityType = shape.Type;
                }
            }
        }

        private static string GetAttributeName(AttributeInfo info)
        {
            // Example: "ROAD_CATEGORY_ID" becomes "ROAD_CATEGO".
            if (info.Name.Length > 11) return info.Name.Substring(0, 11);
            else return info.Name;
        }
    }
}
