/*
 * Reads a shapefile through the base class when constructed, loads the parsed entities into a
 * GeometryStore as its original items, and then forwards queries, edits, edit steps and the
 * modified flag to that store. The store is built after the base constructor has set Metadata and
 * SRID, so it receives those values. The second constructor also reprojects every read shape from
 * a given WKT definition into WGS84 and sets both SRID values to WGS84. Save writes back to the
 * same file only when the store reports changes, while SaveAs always writes, to any name, together
 * with a .prj file.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Store;

namespace ZenlaVo.Common.Vector.Sources.Shape
{
    public class ShapeFile : ShapeFileIO, IEditStepCapable
    {
        private readonly GeometryStore store;

        public ShapeFile(string fileName, IGeoTrfFactory geoTrfFactory, INotification notification, IGeometryLibrary geometryLibrary)
            : base(fileName, notification)
        {
            // Each instance takes its store ID from Int32Generator under the "ShapeFiles" key.
            int storeID = Int32Generator.Generate("ShapeFiles");
            this.store = new GeometryStore(storeID, this.Metadata, this.SRID, geoTrfFactory, notification, geometryLibrary);

            // These flags are set on the same Metadata object that the store received, and they
            // override the defaults from LoadLayerMetadata.
            this.Metadata.CanOverlap = true;
            this.Metadata.CanConfigureLayer = true;
            this.Metadata.CanExportToShape = false;
            this.Metadata.CanExportToKML = true;
            this.Metadata.CanExportToCroquis = true;

            // ReadFile disposes the base class's reader and sets it to null, so the file is read
            // only once for each instance.
            List<IGeometryEntity> shapes = this.ReadFile();
            this.store.AddOriginalItems(shapes);
        }

        public ShapeFile(string fileName, IGeoTrfFactory geoTrfFactory, INotification notification, IGeometryLibrary geometryLibrary, string wkt)
            : base(fileName, notification)
        {
            int storeID = Int32Generator.Generate("ShapeFiles");
            // The store is built for WGS84 rather than for the SRID found for the file, because
            // every shape is reprojected below before it is stored.
            int project = SridInfo.WGS84;
            this.store = new GeometryStore(storeID, this.Metadata, project, geoTrfFactory, notification, geometryLibrary);

            this.Metadata.CanOverlap = true;
            this.Metadata.CanConfigureLayer = true;
            this.Metadata.CanExportToShape = false;
            this.Metadata.CanExportToKML = true;
            this.Metadata.CanExportToCroquis = true;

            List<IGeometryEntity> shapes = this.ReadFile();

            foreach (IGeometryEntity item in shapes)
            {
                // A projector from the given WKT to WGS84 is created inside the loop, once for
                // each item, and each shape's SRID is changed through it.
                IGeoTrf geotrfSource = geoTrfFactory.CreateProjector(wkt, SridInfo.WGS84, Mallas.GRS80);
                item.Shape.ChangeSRID(geotrfSource);
            }
            // Both the object's SRID and Metadata.SRID are set to WGS84, so that extents and any
            // saved .prj file match the reprojected coordinates.
            this.SRID = this.Metadata.SRID = project;

            this.store.AddOriginalItems(shapes);
        }

        public void Unload()
        {
            this.store.Unload();
        }

        public BoxEntity GetExtension(IDictionary<string, string> filter)
        {
            // A null filter takes every geometry. Aggregate starts from a null box and unites it
            // with each entity's box, so an empty result leaves it null, and the method then
            // returns null. It passes false for the clone argument, because only the boxes are
            // read.
            DoubleBox box = (filter == null ? this.store.GetAllGeometries(false) : this.store.GetGeometries(filter, false))
                .Aggregate((DoubleBox)null,
                    (DoubleBox current, IGeometryEntity entity) => DoubleBox.Union(current, entity.Shape.Box));
            return box == null ? null : new BoxEntity(this.SRID, box);
        }

        public IList<IGeometryEntity> GetAllGeometries()
        {
            // Passes true for the store's clone argument, unlike GetExtension, Save and SaveAs,
            // which pass false.
            return this.store.GetAllGeometries(true);
        }

        public IList<IGeometryEntity> GetGeometries(DoubleBox extension, bool cloneResult)
        {
            return this.store.GetGeometries(extension, cloneResult);
        }

        public IList<IGeometryEntity> GetGeometries(IDictionary<string, string> filter, bool cloneResult)
        {
            return this.store.GetGeometries(filter, cloneResult);
        }

        public IGeometryEntity GetGeometry(long ID)
        {
            return this.store.GetGeometry(ID, true);
        }

        public IGeometryEntity CreateGeometry(IGeometryEntity entity)
        {
            return this.store.CreateGeometry(entity);
        }

        public bool UpdateGeometry(IGeometryEntity entity)
        {
            return this.store.UpdateGeometry(entity);
        }

        public bool DeleteGeometry(IGeometryEntity entity)
        {
            return this.store.DeleteGeometry(entity);
        }

        public bool Modified
        {
            get { return this.store.Modified; }
        }

        public int Count
        {
            get { return this.store.Count; }
        }

        public void NewEditStep(int editStepID)
        {
            this.store.NewEditStep(editStepID);
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            this.store.CommitEditStep(changes);
        }

        public void CancelEditStep()
        {
            this.store.CancelEditStep();
        }

        public void Undo(int editStepID, EditStepChanges changes)
        {
            this.store.Undo(editStepID, changes);
        }

        public void Redo(int editStepID, EditStepChanges changes)
        {
            this.store.Redo(editStepID, changes);
        }

        public void ClearAllEditSteps()
        {
            this.store.ClearAllEditSteps();
        }

        public void InitializeEditSteps()
        {
            this.store.InitializeEditSteps();
        }

        /// <summary>
        /// Salva los datos en el archivo Shape original
        /// </summary>
        /// <returns>True si se ha guardado el archivo, Falso si no se ha modificado el contenido desde la última vez que se guardó.</returns>
        public bool Save()
        {
            if (!this.Modified) return false;
            // The two-argument WriteFile writes the .prj file only when MustSaveSRID is set, and
            // the file-name constructor leaves that flag false.
            this.WriteFile(this.FileName, this.store.GetAllGeometries(false));
            // The flag is cleared only after WriteFile returns, so if writing throws, the store
            // stays marked as modified.
            this.store.Modified = false;
            return true;
        }
        public void SaveAs(string fileName, IList<IGeometryEntity> entities)
        {
            // A null list means that every geometry in the store is written.
            if (entities == null) entities = store.GetAllGeometries(false);
            // Always writes the .prj file. The store's Modified flag is left as it was.
            this.WriteFile(fileName, entities, true);
        }
    }
}
