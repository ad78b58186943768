/*
 * Wraps a KML source as a queryable layer: placemarks are converted to geometry entities through
 * the inherited reading logic and held in a GeometryStore, to which every query method delegates.
 * Each read is bracketed by subscribing and then unsubscribing KmlReaderNotify, so progress
 * percentages and cancellation reach the notification region only while that read runs. One
 * constructor reads a folder's placemarks at once; the other creates an empty store that
 * SetPlacemark fills later. The Metadata object is the one the reader updates and the one handed
 * to the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Store;
using ZenlaVo.Common.KmlLibrary.Feature;

namespace ZenlaVo.Common.Vector.Sources.Kml
{
    public class KMLFile : KMLFileIO
    {
        public const string KmlFileExtension = ".kml";

        private readonly GeometryStore store;

        public KMLFile(string fileName, string path, Folder folder, IGeoTrfFactory factory, INotification notification, IGeometryLibrary library, int srid)
            : base(notification, srid)
        {
            Name = fileName;
            FileName = path;

            // Metadata is created by the base constructor; only when its AttributeInfos array
            // exists and is empty are the six hidden default attributes added.
            if (Metadata != null && Metadata.AttributeInfos != null && Metadata.AttributeInfos.Length == 0)
            {
                AddDefaultAttributes();
            }

            // The store id comes from Int32Generator for the "KMLFiles" key, and the store is
            // created only after reading, once ReadFile has set the layer name and entity type on
            // Metadata.
            var id = Int32Generator.Generate("KMLFiles");
            this.Notify += new EventHandler<NotifyEventArgsKML>(KmlReaderNotify);
            var items = this.ReadFile(folder.GetPlacemarks());
            this.Notify -= new EventHandler<NotifyEventArgsKML>(KmlReaderNotify);
            this.store = new GeometryStore(id, this.Metadata, this.SRID, factory, notification, library);
            this.store.AddOriginalItems(items);
        }

        public KMLFile(string name, string path, IGeoTrfFactory factory, INotification notification, IGeometryLibrary library, int srid)
            : base(notification, srid)
        {
            this.Name = name;
            this.FileName = path;
            var id = Int32Generator.Generate("KMLFiles");
            this.store = new GeometryStore(id, this.Metadata, this.SRID, factory, notification, library);
        }

        private void AddDefaultAttributes()
        {
            // Each default attribute is added with Browsable false, so it is registered in
            // Metadata but marked as not browsable.
            foreach (var attribute in new[] { "name", "description", "lineColor", "lineWidth", "fillColor", "icon" }.Select(attribute => new AttributeInfo
                                                {
                                                    Name = attribute,
                                                    Browsable = false
                                                }))
            {
                Metadata.AddAtributeInfo(attribute);
            }
        }

        public int Count
        {
            get { return this.store.Count; }
        }

        public void SetPlacemark(List<ZenlaVo.Common.KmlLibrary.Feature.Placemark> placeMark)
        {
            // Subscribing only around the read keeps progress handling from reacting to later
            // Notify raises; the converted items are appended to the store as original items.
            this.Notify += new EventHandler<NotifyEventArgsKML>(KmlReaderNotify);
            var items = this.ReadFile(placeMark);
            this.Notify -= new EventHandler<NotifyEventArgsKML>(KmlReaderNotify);
            this.store.AddOriginalItems(items);
        }

        public void Unload()
        {
        }


        public BoxEntity GetExtension(IDictionary<string, string> filter)
        {
            // Folds the bounding boxes of either the filtered or all geometries with
            // DoubleBox.Union, starting from null; with no geometries the fold stays null and so
            // does the returned box.
            var extension = (filter != null ? this.store.GetGeometries(filter, false) : this.store.GetAllGeometries(false)).Aggregate((DoubleBox)null, (current, entity) => DoubleBox.Union(current, entity.Shape.Box));
            return extension != null ? new BoxEntity(this.SRID, extension) : null;
        }

        public IList<IGeometryEntity> GetGeometries(DoubleBox extension, bool cloneResult)
        {
            return this.store.GetGeometries(extension, cloneResult);
        }

        public IList<IGeometryEntity> GetGeometries(IDictionary<string, string> filter, bool cloneResult)
        {
            return this.store.GetGeometries(filter, cloneResult);
        }

        public IList<IGeometryEntity> GetAllGeometries()
        {
            return this.store.GetAllGeometries(true);
        }

        public IGeometryEntity GetGeometry(long id)
        {
            return this.store.GetGeometry(id, true);
        }

        public void CreateTable(ZenlaVo.Common.KmlLibrary.ExtendedData.Schema schema)
        {
            // Each schema field becomes an editable attribute whose type is mapped by GetType, so
            // an unrecognized KML type name falls back to string.
            foreach (ZenlaVo.Common.KmlLibrary.ExtendedData.SimpleField field in schema.SimpleField)
            {
                Metadata.AddAtributeInfo(new AttributeInfo
                                             {
                                                 Name = field.name,
                                                 ReadOnly = false,
                                                 TypeFullName = this.GetType(field.type).FullName
                                             });
            }          
        }

        public IList<IGeometryEntity> GetTransformedGeometries(DoubleBox extension, bool cloneResult, IGeoTrf geoTrf)
        {
            IList<IGeometryEntity> gl = this.store.GetGeometries(extension, cloneResult);
            // The transform is applied in place to the shapes of the entities in the returned
            // list.
            foreach (var entity in gl)
            {
                entity.Shape.ChangeSRID(geoTrf);
            }
            return gl;
        }
    }
}
