/*
 * Converts between KML placemarks and geometry entities, reporting progress and honoring
 * cancellation through a Notify event. ReadFile opens a notification region, raises Begin,
 * converts placemarks one at a time raising Progress for each, and in its finally block raises End
 * and disposes the region. WriteFile goes the other way, building a Document with a Schema from
 * the supplied metadata and one Placemark per entity, then saving it through KMLReader. The notif
 * and arg fields are shared between the running operation and the KmlReaderNotify or
 * KmlWriterNotify handler, which a caller must subscribe to Notify for percentages and
 * cancellation to take effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZenlaVo.Common.KmlLibrary;
using ZenlaVo.Common.KmlLibrary.ExtendedData;
using ZenlaVo.Common.KmlLibrary.Feature;
using ZenlaVo.Common.KmlLibrary.Geometry;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Vector.Sources.Kml
{
    public class KMLFileIO
    {
        private readonly INotification notification;

        /// <summary>
        /// Event args reused across a whole operation: the same instance is raised for Begin, every
        /// Progress and End, and handlers write Cancel back into it.
        /// </summary>
        private NotifyEventArgsKML arg;

        /// <summary>
        /// Notification region of the running read or write; null outside one, which makes the
        /// notify handlers do nothing.
        /// </summary>
        private NotificationRegion notif;

        /// <summary>
        /// Last percentage sent, so a message goes out only when the integer percentage changes;
        /// the initial -1 guarantees the first Progress sends one.
        /// </summary>
        private long prevPct = -1;

        /// <summary>
        /// Initialized with an empty delegate so raising it never needs a null check, even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<NotifyEventArgsKML> Notify = delegate { };


        public KMLFileIO(INotification notification, int srid)
        {
            this.notification = notification;
            this.SRID = srid;
            this.Metadata = new LayerMetadata();
        }

        public int NotifID { get; set; }

        public string FileName { get; protected set; }

        public string Name { get; protected set; }

        public LayerMetadata Metadata { get; private set; }

        public int SRID { get; private set; }

        private static string MSG_Cancelled = "Operación cancelada";

        private static string MSG_Reading = "Leyendo";

        private static string MSG_Writing = "Salvando";

        public List<IGeometryEntity> ReadFile(List<Placemark> placemark)
        {
            try
            {
                // Begin is raised with MaxItems set to the placemark count before any conversion,
                // so percentage handlers know the total up front.
                this.notif = this.notification.Begin(NotifID, MSG_Reading + " " + Name);
                this.arg = new NotifyEventArgsKML { FileName = Name, Action = NotifyAction.Begin, MaxItems = placemark.Count, CurrentItem = 0 };
                this.Notify(this, this.arg);
                this.Metadata.LayerName = this.Metadata.InternalName = Name;
                // A cancellation inside GetGeometries surfaces as an exception; the finally block
                // still raises End and disposes the region before it propagates.
                return GetGeometries(placemark);
            }
            finally
            {
                this.arg.Action = NotifyAction.End;
                this.Notify(this, this.arg);
                
                this.notif.Dispose();
                this.notif = null;
            }
        }

        public List<IGeometryEntity> ReadFile(Placemark kmlPlaceMark)
        {
            try
            {
                // Single-placemark variant: MaxItems is 1, so the only Progress event reports 100
                // %.
                this.notif = this.notification.Begin(NotifID, MSG_Reading + " " + Name);
                this.arg = new NotifyEventArgsKML { FileName = Name, Action = NotifyAction.Begin, MaxItems = 1, CurrentItem = 0 };
                this.Notify(this, this.arg);
                this.Metadata.LayerName = this.Metadata.InternalName = Name;
                return GetGeometries(kmlPlaceMark);
            }
            finally
            {
                this.arg.Action = NotifyAction.End;
                this.Notify(this, this.arg);

                this.notif.Dispose();
                this.notif = null;
            }
        }

        private List<IGeometryEntity> GetGeometries(Placemark placemark)
        {
            // A new NumberFormatInfo carries culture-independent defaults, with "." as decimal
            // separator, and is handed to GetShape.
            NumberFormatInfo noSeparator = new NumberFormatInfo();
            List<IGeometryEntity> geometries = new List<IGeometryEntity>();

            if (placemark != null)
            {
                this.arg.Action = NotifyAction.Progress;
                this.arg.CurrentItem++;

                // Progress is raised before conversion; if Cancel is set after the handlers run,
                // the read stops with an exception carrying MSG_Cancelled.
                if (!OnNotification())
                    throw new Exception(MSG_Cancelled);

                // Only placemarks with exactly one geometry are converted; others still count
                // toward progress but produce no entity. Metadata.EntityType is overwritten each
                // time, so after a read it holds the type of the last converted placemark.
                if (placemark.Geometries.Count == 1)
                {
                    Metadata.EntityType = placemark.Geometries[0].GetGeometryType();

                    // Only the first shape returned by GetShape is kept, and a null shape produces
                    // no entity.
                    IGeometryShape shape = placemark.Geometries[0].GetShape(SRID, noSeparator)[0];

                    if (shape != null)
                    {
                        IGeometryEntity entity = new GeometryEntity(shape, Metadata);
                        SetAttributes(ref entity, placemark);

                        geometries.Add(entity);
                    }
                }
            }

            return geometries;

        }

        /// <summary>
        /// Copies each SimpleData value of the placemark's SchemaData into the entity by attribute
        /// name through Metadata.SetValue; a placemark lacking ExtendedData, SchemaData or
        /// SimpleData gets no values set.
        /// </summary>
        private void SetAttributes(ref IGeometryEntity geometryEntity, Placemark placemark)
        {
            if (placemark.ExtendedData != null && placemark.ExtendedData.SchemaData != null && placemark.ExtendedData.SchemaData.SimpleData != null)
            {
                foreach (var simpleData in placemark.ExtendedData.SchemaData.SimpleData)
                {
                    Metadata.SetValue(geometryEntity, simpleData.name, simpleData.SimpleData);
                }
            }
        }
        
        /// <summary>
        /// List variant with the same per-placemark rules; a null list yields an empty result, and
        /// CurrentItem counts up from 0 so that after item k of n the handlers see CurrentItem k
        /// against MaxItems n.
        /// </summary>
        private List<IGeometryEntity> GetGeometries(List<Placemark> placemarks)
        {
            NumberFormatInfo noSeparator = new NumberFormatInfo();
            List<IGeometryEntity> geometries = new List<IGeometryEntity>();

            if (placemarks != null)
            {
                foreach (Placemark placemark in placemarks)
                {
                    this.arg.Action = NotifyAction.Progress;
                    this.arg.CurrentItem++;

                    if (!OnNotification())
                        throw new Exception(MSG_Cancelled);

                    if (placemark.Geometries.Count == 1)
                    {
                        Metadata.EntityType = placemark.Geometries[0].GetGeometryType();

                        IGeometryShape shape = placemark.Geometries[0].GetShape(SRID, noSeparator)[0];

                        if (shape != null)
                        {
                            IGeometryEntity entity = new GeometryEntity(shape, Metadata);
                            SetAttributes(ref entity, placemark);

                            geometries.Add(entity);
                        }
                    }
                }
            }
            return geometries;
        }

        /// <summary>
        /// Builds and saves a KML document named name. The schema and attribute names come from the
        /// metadata argument, not from this.Metadata, and attribute i of every entity is written
        /// under metadata.AttributeInfos[i].Name, so each entity's Attributes must line up by index
        /// with that array and be no longer than it.
        /// </summary>
        public void WriteFile(string name, IList<IGeometryEntity> entities, IXmlSerializationFactory xmlSerializationFactory, LayerMetadata metadata)
        {
            try
            {
                // Renaming happens before the region opens, so the region's message already
                // carries the new name.
                Metadata.InternalName = Name = name;
                Metadata.LayerName = name;
                this.notif = this.notification.Begin(NotifID, MSG_Writing + " " + Name);
                ZenlaVo.Common.KmlLibrary.Kml kml = new ZenlaVo.Common.KmlLibrary.Kml { Features = new List<ZenlaVo.Common.KmlLibrary.Abstract.AFeature>() };
                Document doc = new Document();
                // A Schema is emitted only when there are attribute infos; its id is
                // metadata.InternalName, which each placemark's schemaUrl references with a
                // leading "#".
                if (metadata.AttributeInfos.Length != 0)
                {
                    doc.Schema = new Schema
                    {
                        id = metadata.InternalName,
                        name = metadata.InternalName,
                        SimpleField = new SimpleField[metadata.AttributeInfos.Length]
                    };
                    for (int iAttributeInfo = 0; iAttributeInfo < metadata.AttributeInfos.Length; iAttributeInfo++)
                    {
                        doc.Schema.SimpleField[iAttributeInfo] = new SimpleField
                                                                     {
                                                                         name = metadata.AttributeInfos[iAttributeInfo].Name,
                                                                         displayName = metadata.AttributeInfos[iAttributeInfo].Name,
                                                                         type = GetKmlType(metadata.AttributeInfos[iAttributeInfo].Type)
                                                                     };
                    }
                }

                // Reset so the first Progress event of this write always sends a percentage
                // message.
                this.prevPct = -1;
                KMLReader kmlReader = new KMLReader(xmlSerializationFactory);

                this.arg = new NotifyEventArgsKML { FileName = name, Action = NotifyAction.Begin, MaxItems = entities.Count, CurrentItem = 0 };
                this.Notify(this, this.arg);

                doc.Features = new List<ZenlaVo.Common.KmlLibrary.Abstract.AFeature>();

                for (int iEntity = 0; iEntity < entities.Count; iEntity++)
                {
                    Placemark placemark = new Placemark();
                    IGeometryEntity entity = entities[iEntity];

                    this.arg.Action = NotifyAction.Progress;
                    this.arg.CurrentItem++;
                    
                    if (!OnNotification())
                        throw new Exception(MSG_Cancelled);

                    // Entities without attributes get no ExtendedData at all.
                    if (entity.Attributes.Length > 0)
                    {
                        placemark.ExtendedData = new global::KmlLibrary.ExtendedData.ExtendedData {
                            SchemaData = new global::KmlLibrary.ExtendedData.SchemaData {
                                schemaUrl = "#" + metadata.InternalName,
                                SimpleData = new KMLSimpleData[entity.Attributes.Length]
                            }
                        };

                        for (int i = 0; i < entity.Attributes.Length; i++)
                        {
                            placemark.ExtendedData.SchemaData.SimpleData[i] = new KMLSimpleData {
                                name = metadata.AttributeInfos[i].Name
                            };
                            // Convert.ToString turns each value into text; the value types are
                            // declared only in the schema.
                            string value = Convert.ToString(entity.Attributes[i]);
                            placemark.ExtendedData.SchemaData.SimpleData[i].SimpleData = value;
                        }
                    }

                    placemark.Geometries = new List<ZenlaVo.Common.KmlLibrary.Abstract.AGeometry>();

                    // Each shape type maps to its KML counterpart: points and lines to coordinate
                    // strings, polygons through CreatePolygon, and multi-shapes to a MultiGeometry
                    // with one child per part. An entity of any other type still produces a
                    // placemark, with an empty geometry list.
                    switch (entity.Type)
                    {
                        case GeometryType.Point:
                            placemark.Geometries.Add(new KmlPoint { coordinates = ShapeCoordinatesToString(entity.Shape.GetPoints()) });
                            break;

                        case GeometryType.Line:
                            placemark.Geometries.Add(new ZenlaVo.Common.KmlLibrary.Geometry.LineString { coordinates = ShapeCoordinatesToString(entity.Shape.GetPoints()) });
                            break;

                        case GeometryType.Polygon:
                            // The casts require the shape class to match entity.Type; otherwise an
                            // InvalidCastException is thrown.
                            DoublePolygon polygon = (DoublePolygon)entity.Shape;
                            ZenlaVo.Common.KmlLibrary.Geometry.Polygon kmlPolygon = new ZenlaVo.Common.KmlLibrary.Geometry.Polygon();

                            CreatePolygon(ref kmlPolygon, polygon);

                            placemark.Geometries.Add(kmlPolygon);
                            break;

                        case GeometryType.MultiPoint:
                            ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry multiPoints = new ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry();
                            DoubleMultiPoint multiPoint = (DoubleMultiPoint)entity.Shape;
                            multiPoints.Geometries = new List<ZenlaVo.Common.KmlLibrary.Abstract.AGeometry>();
                            for (int i = 0; i < multiPoint.Count; i++)
                            {
                                multiPoints.Geometries.Add(new KmlPoint { coordinates = ShapeCoordinatesToString(multiPoint[i].GetPoints()) });
                            }
                            placemark.Geometries.Add(multiPoints);
                            break;

                        case GeometryType.MultiLine:
                            ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry multiLines = new ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry();
                            DoubleMultiLine multiLine = (DoubleMultiLine)entity.Shape;
                            multiLines.Geometries = new List<ZenlaVo.Common.KmlLibrary.Abstract.AGeometry>();
                            for (int i = 0; i < multiLine.Count; i++)
                            {
                                multiLines.Geometries.Add(new ZenlaVo.Common.KmlLibrary.Geometry.LineString { coordinates = ShapeCoordinatesToString(multiLine[i].GetPoints()) });
                            }
                            placemark.Geometries.Add(multiLines);
                            break;

                        case GeometryType.MultiPolygon:
                            ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry multiPolygons = new ZenlaVo.Common.KmlLibrary.Geometry.MultiGeometry();
                            DoubleMultiPolygon multiPolygon = (DoubleMultiPolygon)entity.Shape;
                            multiPolygons.Geometries = new List<ZenlaVo.Common.KmlLibrary.Abstract.AGeometry>();
                            for (int i = 0; i < multiPolygon.Count; i++)
                            {
                                ZenlaVo.Common.KmlLibrary.Geometry.Polygon multiPolygona = new ZenlaVo.Common.KmlLibrary.Geometry.Polygon();
                                DoublePolygon polygona = multiPolygon[i];

                                CreatePolygon(ref multiPolygona, polygona);
                                multiPolygons.Geometries.Add(multiPolygona);
                            }
                            placemark.Geometries.Add(multiPolygons);
                            break;
                    }

                    doc.Features.Add(placemark);
                }
                // End is raised only after the save returns; the finally block disposes the region
                // whether or not the write completed.
                kml.Features.Add(doc);
                kmlReader.WriteKml(name, kml);
                this.arg.Action = NotifyAction.End;
                this.Notify(this, this.arg);
            }
            finally
            {
                this.notif.Dispose();
                this.notif = null;
            }
        }

        /// <summary>
        /// Maps a CLR type to the KML schema type name written by WriteFile; any type not listed,
        /// including double itself, becomes "double".
        /// </summary>
        private static string GetKmlType(Type type)
        {
            if (typeof(string) == type)
                return "string";

            if (typeof(int) == type)
                return "int";

            if (typeof(long) == type)
                return "long";

            if (typeof(uint) == type)
                return "uint";

            if (typeof(short) == type)
                return "short";

            if (typeof(ushort) == type)
                return "ushort";

            if (typeof(float) == type)
                return "float";

            if (typeof(bool) == type)
                return "bool";

            if (typeof(DateTime) == type)
                return "datetime";

            if (typeof(byte) == type)
                return "byte";

            return "double";
        }

        /// <summary>
        /// Inverse of GetKmlType used when reading a schema: each name GetKmlType produces maps
        /// back to its type, and an unknown name yields string. For example decimal is written as
        /// "double" and read back as double.
        /// </summary>
        protected Type GetType(string type)
        {
            switch (type)
            {
                case "string":
                    return typeof(string);
               
                case "int":
                    return typeof(int);

                case "uint":
                    return typeof(uint);

                case "short":
                    return typeof(short);

                case "ushort":
                    return typeof(ushort);

                case "float":
                    return typeof(float);

                case "double":
                    return typeof(double);

                case "bool":
                    return typeof(bool);

                case "datetime":
                    return typeof(DateTime);

                case "long":
                    return typeof(long);
                
                case "byte":
                    return typeof(byte);
                
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Clears Cancel before raising, so a handler must set it again on every event; returns
        /// false when Cancel is true after the handlers have run.
        /// </summary>
        private bool OnNotification()
        {
            this.arg.Cancel = false;
            this.Notify(this, this.arg);
            return !this.arg.Cancel;
        }

        /// <summary>
        /// Fills a KML polygon from a DoublePolygon whose ring 0 is the exterior and rings 1 to
        /// Count-1 are holes; a polygon with three rings gets one outer boundary and a two-element
        /// innerBoundaryIs. The outer boundary and its LinearRing are written into without being
        /// created here, and the nested initializer for each hole assigns into the LinearRing that
        /// BoundaryIs itself provides, so both types must construct those members.
        /// </summary>
        private static void CreatePolygon(ref ZenlaVo.Common.KmlLibrary.Geometry.Polygon kmlPolygon, DoublePolygon polygon)
        {
            //Igual en KmlLibrary.Geometry.Polygon tenemos que incializar innerBoundaryIs y outerBoundaryIs ya que, son los necesarios
            //para que google earth interprete está figura como poligono.
            //innerBoundaryIs son los contornos de los agujeros del poligono.
            //outerBoundaryIs es el contorno exterior que siempre tiene por lo menos uno en un Polygon, que son los bordes exteriores
            if (polygon.Count > 1)
            {
                kmlPolygon.innerBoundaryIs = new BoundaryIs[polygon.Count - 1];
            }

            //Al añadir las lineas al poligono, siempre tendremos que procesar primero la linea exterior
            for (int i = 0; i < polygon.Count; i++)
            {
                if (i == 0) //Borde exterior
                {
                    kmlPolygon.outerBoundaryIs.LinearRing.coordinates = ShapeCoordinatesToString(polygon[i].GetPoints());
                }
                else //Agujero del poligono
                {
                    kmlPolygon.innerBoundaryIs[i - 1] = new BoundaryIs
                                                            {
                                                                LinearRing =
                                                                    {
                                                                        coordinates = ShapeCoordinatesToString(polygon[i].GetPoints())
                                                                    }
                                                            };
                }
            }
        }

        /// <summary>
        /// Writes one "X,Y" pair per point, each ending in CRLF, with no altitude. ToString uses
        /// the current culture, so any decimal comma is turned into a dot: under a comma culture,
        /// 2.5 and 41 give "2,5" and "41", written as "2.5,41".
        /// </summary>
        private static string ShapeCoordinatesToString(List<DoublePoint> points)
        {
            string coordinates = "";
            foreach (var point in points)
            {
                coordinates += point.X.ToString().Replace(',', '.') + "," + point.Y.ToString().Replace(',', '.') + "\r\n";
            }
            return coordinates;
        }

        /// <summary>
        /// Handles Progress only while a region is open: it copies the region's cancelled state
        /// into Cancel and sends MSG_Reading with the name and percentage when the value changes.
        /// The percentage uses integer division, so item 3 of 7 gives 300 / 7 = 42. Progress is
        /// raised only after CurrentItem has been incremented for an item, so MaxItems is at least
        /// 1 here.
        /// </summary>
        public void KmlReaderNotify(object sender, NotifyEventArgsKML e)
        {
            if (e.Action == NotifyAction.Progress)
            {
                if (this.notif != null)
                {
                    e.Cancel = this.notif.Cancelled;
                    long pct = (e.CurrentItem * 100) / e.MaxItems;
                    if (this.prevPct != pct)
                    {
                        this.prevPct = pct;
                        var message = MSG_Reading + " " + Name + " " + pct + " %";
                        this.notif.SendMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// Same percentage and cancellation logic for writing; the message carries MSG_Writing and
        /// the percentage but not the name.
        /// </summary>
        public void KmlWriterNotify(object sender, NotifyEventArgsKML e)
        {
            if (e.Action == NotifyAction.Progress)
            {
                if (this.notif != null)
                {
                    e.Cancel = this.notif.Cancelled;
                    long pct = (e.CurrentItem * 100) / e.MaxItems;
                    if (this.prevPct != pct)
                    {
                        this.prevPct = pct;
                        var message = MSG_Writing + " " + pct + " %";
                        this.notif.SendMessage(message);
                    }
                }
            }
        }

    }
}
