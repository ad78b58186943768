using System;
using System.Collections.Generic;
using System.Linq;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using System.Collections;

namespace ZenlaVo.Common.Vector.Sources.Store
{
    /// <summary>
    /// Almacén de Geometrías con capacidad de deshacer y rehacer
    /// </summary>
    public class GeometryStore : IEditStepCapable
    {
        public static string MSG_LayerCantAcceptGeometriesOfThisType = "La capa {0} es de tipo {1} y no permite añadir entidades de tipo {2}";
        public static string MSG_RestrictionValue = "El valor almacenado en el atributo {0} en la capa {1} no cumple las restricciones propuestas";
        public static string MSG_NoCommandActive = "No hay ningún comando en curso";
        public static string MSG_GeometryModifiedInPosteriorEditStep = "Se ha detectado una geometría modificada en un EditStep posterior";
        private static string MSG_Indexing = "Indexando";

        static GeometryStore()
        {
            // Replaces the static message strings with translated text once, before any instance
            // uses them.
            Helpers.TranslateMessages<GeometryStore>();
        }

        private readonly int storeID;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly INotification notification;
        private readonly IGeometryLibrary geometryLibrary;

        // Los items actualmente en curso, indexados por ID
        private readonly Dictionary<Int64, GeometryStoreItem> currentItems;
        // Indice espacial de los items actualmente en curso
        private Quadtree currentIndex;
        // El EditStep inicial al cargar el fichero, contendrà todos los objetos iniciales y no podrà 
        // eliminarse
        private readonly EditStep editStep0;
        // Los EditSteps actualmente almacenados
        private readonly List<EditStep> history;
        // El EditStep activo
        private EditStep currentEditStep;
        // El ìndice del EditStep activo en la Lista de History
        private int indexHistory;
        // El ID usado para crear el siguiente objeto
        private int nextGeometryID;
        // indica si se està en medio de un NewEditStep
        private bool inCommand;
        private Dictionary<string, int> attributeNamesIndex;
        private bool modified;
        /// <summary>
        /// Metadatos de la capa
        /// </summary>
        public LayerMetadata Metadata { get; private set; }

        /// <summary>
        /// Constructor para un store de Geometrías
        /// </summary>
        /// <param name="storeID">El ID asignado al store, debe ser único en la aplicación</param>
        /// <param name="metadata">El metadato de la capa asociada</param>
        /// <param name="srid">La SRID de la capa asociada</param>
        /// /// <param name="geoTrfFactory">El portador de la factoria de geoTransformaciones</param>
        /// <param name="notification">Servicio de notificación de tareas en curso</param>
        /// <param name="geometryLibrary">Biblioteca de geometrías</param>
        public GeometryStore(int storeID, LayerMetadata metadata, int srid, IGeoTrfFactory geoTrfFactory, INotification notification, IGeometryLibrary geometryLibrary)
        {
            this.storeID = storeID;
            this.Metadata = metadata;
            this.SRID = srid;
            this.geoTrfFactory = geoTrfFactory;
            this.notification = notification;
            this.geometryLibrary = geometryLibrary;
            currentItems = new Dictionary<Int64, GeometryStoreItem>();
            currentIndex = new Quadtree();
            // Step 0 is built once and reused by ClearAllEditSteps and InitializeEditSteps, so the
            // originals survive those resets.
            editStep0 = new EditStep(0);
            history = new List<EditStep>() { editStep0 };
            indexHistory = 0;
            currentEditStep = history[indexHistory];
        }

        /// <summary>
        /// Descarga de memoria del store
        /// </summary>
        public void Unload()
        {
            currentItems.Clear();
            currentIndex = null;
            history.Clear();
            editStep0.Clear();
            modified = false;
        }

        public string Name { get { return Metadata.LayerName; } }
        
        /// <summary>
        /// El SRID actual de las geometrías
        /// </summary>
        public int SRID { get; private set; }
        /// <summary>
        /// El ID del EditStep actual
        /// </summary>
        public int CurrentEditStepID
        {
            get { return currentEditStep.EditStepID; }
        }
        /// <summary>
        /// Cierto si alguna edición ha modificado el valor original
        /// </summary>
        public bool Modified
        {
            // The flag alone is not enough: after undoing back to step 0, or with only empty steps
            // before the current index, nothing differs from the loaded state and this returns
            // false.
            get
            {
                if (!modified)
                    return false;
                // Stops before index 0 because step 0 only holds originals, which never count as
                // edits.
                for (int i = indexHistory; i > 0; i--)
                {
                    if (history[i].Count > 0)
                        return true;
                }
                return false;
            }
            // Setting true is ignored; only edits, Undo and Redo raise the flag.
            set
            {
                // solo se puede poner a falso
                if ( !value )
                    modified = false;
            }
        }

        /// <summary>
        /// Elimina todas las diferencias entre el estado actual de las geometrías y el estado inicial
        /// </summary>
        public void ClearAllEditSteps()
        {
            // limpiamos los EditSteps salvo el inicial
            // limpiamos los items indexados
            // e insertamos de nuevo todas las geometrias
            currentItems.Clear();
            // The index is rebuilt rather than cleared, and step 0 items are re-added one by one
            // below.
            currentIndex = new Quadtree();
            history.Clear();
            modified = false;
            history.Add(editStep0);
            indexHistory = 0;
            currentEditStep = history[indexHistory];
            if (editStep0.Count > 0)
            {
                foreach (GeometryStoreItem item in editStep0.Items)
                {
                    // Cuts each original off from its later versions so the discarded steps become
                    // unreachable and later searches stop at the original.
                    if (item.Next != null)
                    {
                        item.Next.Prev = null;
                        item.Next = null;
                    }
                    AddItemToCurrent(item);
                }
            }
        }

        /// <summary>
        /// Vuelve al estado original de la capa pero manteniendo la suciedad
        /// </summary>
        public void InitializeEditSteps()
        {
            ICollection<GeometryStoreItem> items;
            // With only step 0 in the history, currentItems can still be empty after Unload, so
            // the originals are read straight from step 0. Otherwise the current state is taken,
            // which makes the present edits the new originals.
            if (history.Count != 1)
                items = currentItems.Values;
            else
                items = editStep0.Items;

            // Guardamos las entidades existentes
            var detachedItems = items.Select(geoItem => geoItem.Entity).ToList();
            // limpiamos los EditSteps salvo el inicial
            // limpiamos los items indexados
            // e insertamos de nuevo todas las geometrias
            currentItems.Clear();
            currentIndex = new Quadtree();
            history.Clear();
            modified = false;
            history.Add(editStep0);
            indexHistory = 0;
            currentEditStep = history[indexHistory];
            editStep0.Clear();
            AddOriginalItems(detachedItems);
        }

        public void NewEditStep(int editStepID)
        {
            // The flag stays true until CommitEditStep or CancelEditStep; Create, Update and
            // Delete throw while it is false.
            this.inCommand = true;
            // por si hemos hecho undo, barramos lo que quede a la derecha
            if (indexHistory < history.Count - 1)
            {
                for (int i = indexHistory + 1; i < history.Count; ++i)
                {
                    EditStep removingStep = history[i];
                    if (removingStep.Count > 0)
                    {
                        foreach (GeometryStoreItem item in removingStep.Items)
                        {
                            if (null != item.Prev)
                            {
                                item.Prev.Next = null;
                                item.Prev = null;
                            }
                        }
                        removingStep.Clear();
                    }
                }
                // Example: 5 steps with indexHistory 2 removes indexes 3 and 4, a count of 5 - 2 -
                // 1 = 2.
                history.RemoveRange(indexHistory + 1, history.Count - indexHistory - 1);
            }
            // creamos nuevo step y lo añadimos
            var newStep = new EditStep(editStepID);
            history.Add(newStep);
            indexHistory++;
            currentEditStep = history[indexHistory];
        }

        /// <summary>
        /// Reports every item of the current step as add, update or delete. Step 0 originals map to
        /// no operation.
        /// </summary>
        public void CommitEditStep(EditStepChanges changes)
        {
            inCommand = false;
            // obtenemos los cambios que hay en current step
            // solo se van insertando a la lista de cambios
            var geo = new GeometryEditOperations();
            foreach (GeometryStoreItem item in currentEditStep.Items)
            {
                AddGeometryEditOperation(geo, item);
            }
            if ( geo.Changes > 0 )
                changes.AddOperations(Metadata, geo);
        }

        /// <summary>
        /// Each item of the current step is dropped from the current state and its previous
        /// version, if any, is put back. Added items have no previous version, so they simply
        /// vanish.
        /// </summary>
        public void CancelEditStep()
        {   
            // volvemos atras los cambios
            if (currentEditStep.Count > 0)
            {
                foreach (var item in currentEditStep.Items)
                {
                    DeleteItemFromCurrent(item);
                    GeometryStoreItem old = item.Prev;
                    if (old != null)
                    {
                        item.Prev = null;
                        old.Next = null;
                        AddItemToCurrent(old);
                    }
                }
            }
            // Assumes NewEditStep made the current step the last one in the history, so removing
            // it and stepping back restores the prior step.
            history.RemoveAt(indexHistory);
            indexHistory--;
            currentEditStep = history[indexHistory];
            inCommand = false;
        }
        /// <summary>
        /// Deshace lo hecho en el EditSte currentEditStep
        /// </summary>
        public void Undo(int editStepID, EditStepChanges changes)
        {
            // Step 0 can never be undone.
            if (indexHistory == 0)
                return;
            if (currentEditStep.Count > 0)
            {
                var geo = new GeometryEditOperations();
                foreach (var item in currentEditStep.Items)
                {
                    AddGeometryEditOperation(geo, item);
                    // el actual item lo dejamos de indexar
                    DeleteItemFromCurrent(item);
                    // el item anterior pasa a indexarse
                    AddItemToCurrent(item.Prev);
                }
                if (geo.Changes > 0)
                    changes.AddOperations(Metadata, geo);
            }
            // The undone step stays in the history so Redo can reapply it until the next
            // NewEditStep discards it.
            indexHistory--;
            currentEditStep = history[indexHistory];
            modified = true;
        }
        /// <summary>
        /// Rehace lo hecho en el EditSte currentEditStep
        /// </summary>
        public void Redo(int editStepID, EditStepChanges changes)
        {
            if (indexHistory == history.Count - 1)
                return;
            // A Redo is applied only when the caller's ID matches the next step, which keeps this
            // store in step with other stores sharing the same command IDs.
            if (history[indexHistory + 1].EditStepID != editStepID)
                return;
            indexHistory++;
            currentEditStep = history[indexHistory];
            if (currentEditStep.Count > 0)
            {
                var geo = new GeometryEditOperations();
                foreach (var item in currentEditStep.Items)
                {
                    AddGeometryEditOperation(geo, item);
                    // el item anterior lo dejamos de indexar
                    DeleteItemFromCurrent(item.Prev);
                    // el actual item pasa a indexarse
                    AddItemToCurrent(item);
                }
                if (geo.Changes > 0)
                    changes.AddOperations(Metadata, geo);
            }
            modified = true;
        }

        private static void AddGeometryEditOperation(GeometryEditOperations geo, GeometryStoreItem geoItem)
        {
            switch (geoItem.ItemType)
            {
                case GeometryStoreItemType.Added:
                    geo.AddNew(geoItem.Entity);
                    break;
                case GeometryStoreItemType.Modified:
                    geo.Update(geoItem.Entity);
                    break;
                case GeometryStoreItemType.Deleted:
                    geo.Delete(geoItem.Entity);
                    break;
            }
        }

        /// <summary>
        /// Añade Items al primer EditStep. Solo tiene sentido usarse al inicio, cargando la layer
        /// </summary>
        /// <param name="entities">geometrias a añadir</param>
        public void AddOriginalItems(ICollection<IGeometryEntity> entities)
        {
            string totalMessage = MSG_Indexing + " " + Metadata.LayerName;
            // Calculo de indexes
            int current = 0;
            int lastPercent = -1;
            using (var notif = notification.Begin(totalMessage))
            {
                IGeoTrf geoTrf = null;
                foreach (var entity in entities)
                {
                    current++;
                    // Integer percent. For example, with 3 entities the messages read 33, 66 and
                    // 100, and a message goes out only when the value changes.
                    int percent = current * 100 / entities.Count;
                    if (lastPercent != percent)
                    {
                        string message = totalMessage + " " + percent + " %";
                        notif.SendMessage(message);
                        lastPercent = percent;
                    }
                    // ID 0 means unassigned.
                    if ( entity.ID == 0 )
                        entity.ID = GetNewID();

                    if ( entity.HasNonEmptyShape() && entity.Shape.SRID != SRID)
                    {
                        // The projector is reused while consecutive entities share a source SRID,
                        // so sorted input avoids building one per entity.
                        if (geoTrf == null || geoTrf.FromSRID != entity.Shape.SRID)
                            geoTrf = geoTrfFactory.CreateProjector(entity.Shape.SRID, SRID, Mallas.ED50);
                        entity.Shape.ChangeSRID(geoTrf);
                    }
                    // los add que se hagan a partir de aqui corresponderàn 
                    // a cambios que se hagan al editar
                    NewItem(editStep0, entity, GeometryStoreItemType.Original, null);
                }
            }
        }
        #region Busquedas
        /// <summary>
        /// Cantidad de geometrias en el store
        /// </summary>
        public int Count
        {
            get
            {
                // While nothing has been edited, step 0 is the source of truth. This also covers
                // the state after Unload, when the history is empty.
                if (history.Count != 1)
                    return currentItems.Values.Count;
                else
                    return editStep0.Items.Count;
            }
        }
        /// <summary>
        /// Obtiene la extension global de toda la colección de geometrias en el store, o las que 
        /// cumplan el criterio expereso
        /// </summary>
        /// <param name="criteria">null si no se desea filtrar</param>
        /// <returns>valor nulo si no hay geometrias</returns>
        public BoxEntity GetExtension(IDictionary<string, string> criteria)
        {
            DoubleBox extension;
            if (criteria != null)
                extension = DoubleBox.Union(GetGeometries(criteria, false));
            else
                extension = DoubleBox.Union(GetAllGeometries(false));
            if (extension != null)
                return new BoxEntity(SRID, extension);
            return null;
        }
        /// <summary>
        /// Acceso a todas las geometrias
        /// </summary>
        /// <param name="cloneResult"> para poder usarlas como parámetro add</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetAllGeometries(bool cloneResult)
        {
            ICollection<GeometryStoreItem> items;
            if (history.Count != 1)
                items = currentItems.Values;
            else
                items = editStep0.Items;

            return items.Select(geoItem => cloneResult ? geoItem.Entity.Clone() : geoItem.Entity).ToList();
        }
        /// <summary>
        /// Acceso rápido usando un índice espacial
        /// </summary>
        /// <param name="extension">la zona a buscar</param>
        /// <param name="cloneResult"> para poder usarlas como parámetro add</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetGeometries(DoubleBox extension, bool cloneResult)
        {
            var visitor = new GeometryStoreItemVisitor(extension);
            // The quadtree returns candidates by envelope. The visitor then keeps only those whose
            // box overlaps the query box.
            currentIndex.Query(extension, visitor);
            return visitor.Items.Select(geoItem => cloneResult ? geoItem.Entity.Clone() : geoItem.Entity).ToList();
        }
        /// <summary>
        /// Acceso más lento, recorriendo todas las geometrias
        /// </summary>
        /// <param name="filter">attributo contra valor</param>
        /// <param name="cloneResult"> para poder usarlas como parámetro add</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetGeometries(IDictionary<string, string> filter, bool cloneResult)
        {
            // This reads only currentItems, so it does not fall back to step 0 the way
            // GetAllGeometries and Count do.
            return currentItems.Values
                .Where(geoItem => MatchFilter(geoItem.Entity, filter))
                .Select(geoItem => cloneResult ? geoItem.Entity.Clone() : geoItem.Entity).ToList();
        }
        /// <summary>
        /// Acceso por ID
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="cloneResult"> para poder usarlas como parámetro add</param>
        /// <returns></returns>
        public IGeometryEntity GetGeometry(Int64 ID, bool cloneResult)
        {
            var geoItem = SearchEntityInCurrentStep(ID);
            if (geoItem == null || geoItem.ItemType == GeometryStoreItemType.Deleted)
                return null;
            else
            {
                IGeometryEntity geometry = geoItem.Entity;
                if (cloneResult)
                    geometry = geometry.Clone();
                return geometry;
            }
        }
        #endregion
        #region Creación, actualización y borrado
        /// <summary>
        /// Añade una nueva geometría al Store
        /// </summary>
        /// <param name="entity">Geometría a añadir. Si su ID es 0 se le asigna uno generado por GeometryStore</param>
        /// <returns>Geometria añadida, se devolverán los cambios que se hayan podido producir en los campos cálculados</returns>
        public IGeometryEntity CreateGeometry(IGeometryEntity entity)
        {
            // Throws unless NewEditStep has opened a step.
            CheckInCommand();
            // convertimos la forma en el tipo adecuado
            if (entity.HasNonEmptyShape() && entity.Type != Metadata.EntityType)
            {
                entity.Shape = ConvertShapeToType(entity.Shape);
            }
            // The ID is set on the caller's object before cloning, so the caller sees the ID that
            // was assigned.
            if (entity.ID == 0)
                entity.ID = GetNewID();
            // The store keeps its own clone. Later changes to the caller's object do not reach the
            // stored version, and the reprojection below affects only the stored copy.
            var newEntity = entity.Clone();
            if (newEntity.HasNonEmptyShape() && newEntity.Shape.SRID != this.SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(newEntity.Shape.SRID, SRID, Mallas.ED50);
                newEntity.Shape.ChangeSRID(geoTrf);
            }

            // si se han hecho cambios en la clonación de vuelta los cambios 
            if (ProcessCalculatedFields(newEntity, true))
                entity.Attributes = Helpers.CloneAttributes(newEntity.Attributes);

            modified = true;
            NewItem(currentEditStep, newEntity, GeometryStoreItemType.Added, null);
            return entity;
        }

        /// <summary>
        /// Convierte la forma en el tipo de entidad adecuado si es posible
        /// </summary>
        /// <param name="shape">forma</param>
        /// <returns>La forma convertida; lanza una excepción si no es posible</returns>
        private IGeometryShape ConvertShapeToType(IGeometryShape shape)
        {
            var layerGeoType = Metadata.EntityType;
            // Only single/multi wrapping of the same kind is allowed. Unwrapping needs exactly one
            // part, and every other pair throws.
            if (shape.Type == GeometryType.Point && layerGeoType == GeometryType.MultiPoint)
            {
                var multiPoint = new DoubleMultiPoint(shape.SRID);
                multiPoint.Add((DoublePoint)shape);
                return multiPoint;
            }
            if (shape.Type == GeometryType.MultiPoint && layerGeoType == GeometryType.Point && shape.ShapeCount == 1)
            {
                return new DoublePoint(shape.SRID, (DoublePoint)shape.GetShapes()[0]);
            }
            if (shape.Type == GeometryType.Line && layerGeoType == GeometryType.MultiLine)
            {
                var multiline = new DoubleMultiLine(shape.SRID);
                multiline.Add((DoubleLine)shape);
                return multiline;
            }
            if (shape.Type == GeometryType.MultiLine && layerGeoType == GeometryType.Line  && shape.ShapeCount == 1)
            {
                return new DoubleLine(shape.SRID, (DoubleLine)shape.GetShapes()[0]);
            }
            if (shape.Type == GeometryType.Polygon && layerGeoType == GeometryType.MultiPolygon)
            {
                var multiPolygon = new DoubleMultiPolygon(shape.SRID);
                multiPolygon.Add((DoublePolygon)shape);
                return multiPolygon;
            }
            if (shape.Type == GeometryType.MultiPolygon && layerGeoType == GeometryType.Polygon && shape.ShapeCount == 1)
            {
                return new DoublePolygon(shape.SRID, (DoublePolygon)shape.GetShapes()[0]);
            }
            throw new Exception(string.Format(MSG_LayerCantAcceptGeometriesOfThisType, Metadata.LayerName, Metadata.EntityType, shape.Type));
        }

        /// <summary>
        /// Actualiza una geometría del Store
        /// </summary>
        /// <param name="entity">Geometría a actualizar</param>
        /// <returns>Cierta si clónico una geometría existente y se han actualizado los cálculos de los cambios, Falsa si no la encuentra</returns>
        public bool UpdateGeometry(IGeometryEntity entity)
        {
            CheckInCommand();
            // Gets the latest version in the chain, and throws if that version belongs to a step
            // after the current one.
            var currentGeoItem = SearchEntityForUpdate(entity.ID);
            if (currentGeoItem == null)
                return false;
            modified = true;
            var newEntity = entity.Clone();
            // convertimos la forma en el tipo adecuado
            if (newEntity.HasNonEmptyShape() && newEntity.Type != Metadata.EntityType)
            {
                newEntity.Shape = ConvertShapeToType(newEntity.Shape);
            }
            if (newEntity.HasNonEmptyShape() && newEntity.Shape.SRID != this.SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(newEntity.Shape.SRID, SRID, Mallas.ED50);
                newEntity.Shape.ChangeSRID(geoTrf);
            }
            // si se han hecho cambios en la clonación de vuelta los cambios
            if (ProcessCalculatedFields(newEntity, false))
                entity.Attributes = Helpers.CloneAttributes(newEntity.Attributes);

            // A second edit of the same entity in one step overwrites that step's item instead of
            // lengthening the chain. The item is re-indexed because its envelope may have changed.
            if (currentGeoItem.EditStep == currentEditStep)
            {
                // Cadena de propiedad igual, no hace falta hacer new
                if (currentGeoItem.Envelope != null)
                    currentIndex.Remove(currentGeoItem.Envelope, currentGeoItem);
                currentGeoItem.Entity = newEntity;
                // An entity added in this step stays Added here, so commit reports an add.
                if (currentGeoItem.ItemType != GeometryStoreItemType.Added)
                    currentGeoItem.ItemType = GeometryStoreItemType.Modified;
                if (currentGeoItem.Envelope != null)
                    currentIndex.Insert(currentGeoItem.Envelope, currentGeoItem);
            }
            else
                NewItem(currentEditStep, newEntity, GeometryStoreItemType.Modified, currentGeoItem);
            return true;
        }

        /// <summary>
        /// Elimina una geometría del Store
        /// </summary>
        /// <param name="entity">La geometria cuyo ID indica que geometria del store eliminar</param>
        /// <returns>Cierto si existía y se ha eliminado, Falso si no se ha encontrado</returns>
        public bool DeleteGeometry(IGeometryEntity entity)
        {
            CheckInCommand();
            var currentGeoItem = SearchEntityForUpdate(entity.ID);
            if (currentGeoItem == null)
                return false;
            modified = true;
            if (currentGeoItem.EditStep == currentEditStep)
            {
                // Cadena de propiedad igual, no hace falta hacer New
                currentGeoItem.ItemType = GeometryStoreItemType.Deleted;
                DeleteItemFromCurrent(currentGeoItem);
            }
            else
                NewItem(currentEditStep, currentGeoItem.Entity, GeometryStoreItemType.Deleted, currentGeoItem);
            return true;
        }

        /// <summary>
        /// Returns true when any attribute may have changed. Area and perimeter fields are always
        /// rewritten, so any layer that has one always returns true.
        /// </summary>
        private bool ProcessCalculatedFields(IGeometryEntity entity, bool creating)
        {
            IGeometryShape shape = entity.Shape;
            bool cloneModifiedEntity = false;
            double? area = null, perimeter = null;
            int index = 0;
            foreach (AttributeInfo info in Metadata.AttributeInfos)
            {
                // Incremented before use, so index - 1 is the position of info in AttributeInfos.
                index++;
                if (info.IsSurface)
                {
                    // Area and perimeter are computed at most once per call, however many fields
                    // ask for them. A null shape gives 0.
                    if (area == null)
                        area = shape == null ? 0 : geometryLibrary.Area(shape);
                    Metadata.SetValue(entity, info.Name, area);
                    cloneModifiedEntity = true;
                }
                else if (info.IsPerimeter)
                {
                    if (perimeter == null)
                        perimeter = shape == null ? 0 : geometryLibrary.Perimeter(shape);
                    Metadata.SetValue(entity, info.Name, perimeter);
                    cloneModifiedEntity = true;
                }
                else
                {
                    // comprobar el enum
                    if (info.Enumeration != null && info.Enumeration.Count > 0)
                    {
                        object value = Metadata.GetValue(entity, info.Name);
                        if (value != null && value != DBNull.Value && !string.IsNullOrEmpty(value.ToString()))
                        {
                            string strValue = value.ToString();
                            if (info.Enumeration.Contains(strValue))
                            {
                                Metadata.SetValue(entity, info.Name, strValue);
                                cloneModifiedEntity = true;
                            }
                            else
                            {
                                // revertimos el cambio
                                entity.Attributes.SetValue("", index - 1);
                                throw new ApplicationException(String.Format(MSG_RestrictionValue, info.Name, this.Metadata.LayerName));
                            }
                        }
                    }

                    // Defaults and auto-increment apply only on create. The default takes
                    // precedence, fills only an attribute the caller left without a value, and
                    // the seed moves on only when it is used.
                    if (creating)
                    {
                        if (info.DefaultValue != null && info.DefaultValue != DBNull.Value)
                        {
                            object value = Metadata.GetValue(entity, info.Name);
                            if (value == null || value == DBNull.Value)
                            {
                                Metadata.SetValue(entity, info.Name, info.DefaultValue);
                                cloneModifiedEntity = true;
                            }
                        }
                        else if (info.AutoIncrement)
                        {
                            Metadata.SetValue(entity, info.Name, info.AutoIncrementSeed);
                            info.AutoIncrementSeed += info.AutoIncrementStep;
                            cloneModifiedEntity = true;
                        }
                    }
                    else if (info.MaxLength > 0 && info.Type != typeof(DateTime))
                    {
                        object value = Metadata.GetValue(entity, info.Name);
                        if (value != null && value != DBNull.Value)
                        {
                            string strValue = value.ToString();
                            if (strValue.Length > info.MaxLength)
                            {
                                // Example: with MaxLength 5, "abcdefgh" is stored as "abcde".
                                strValue = strValue.Substring(0, info.MaxLength);
                                Metadata.SetValue(entity, info.Name, strValue);
                                cloneModifiedEntity = true;
                            }
                        }
                    }
                }
            }
            return cloneModifiedEntity;
        }

        private void CheckInCommand()
        {
            if (!inCommand)
                throw new Exception(MSG_NoCommandActive);
        }

        /// <summary>
        /// Links the new version after prevItem and makes it the current one in place of prevItem.
        /// </summary>
        private void NewItem(EditStep step, IGeometryEntity entity, GeometryStoreItemType type, GeometryStoreItem prevItem)
        {
            var item = new GeometryStoreItem(step, entity, type);
            if (prevItem != null)
            {
                prevItem.Next = item;
                item.Prev = prevItem;
            }
            step.Add(item);
            DeleteItemFromCurrent(prevItem);
            AddItemToCurrent(item);
        }

        private void AddItemToCurrent(GeometryStoreItem item)
        {
            if (item != null && item.ItemType != GeometryStoreItemType.Deleted)
            {
                // Add throws on a duplicate ID, so the old version must be removed first. NewItem
                // and Redo keep that order.
                currentItems.Add(item.Entity.ID, item);
                if (item.Envelope != null)
                    currentIndex.Insert(item.Envelope, item);
            }
        }

        private void DeleteItemFromCurrent(GeometryStoreItem item)
        {
            if (item != null)
            {
                currentItems.Remove(item.Entity.ID);
                if (item.Envelope != null)
                    currentIndex.Remove(item.Envelope, item);
            }
        }

        /// <summary>
        /// Walks the chain to the newest version whose step ID does not exceed the current one. It
        /// returns null if the entity first appears in a later step.
        /// </summary>
        private GeometryStoreItem SearchEntityInCurrentStep(Int64 ID)
        {
            var item = GetFirstStoreItem(ID);
            if (item == null || item.EditStepID > currentEditStep.EditStepID)
                return null;
            while (item.Next != null)
            {
                // Relies on step IDs rising along each chain.
                if (item.EditStepID == currentEditStep.EditStepID)
                    return item;
                item = item.Next;
                if (item.EditStepID == currentEditStep.EditStepID)
                    return item;
                if (item.EditStepID > currentEditStep.EditStepID)
                    return item.Prev;
            }           
            return item;
        }

        private GeometryStoreItem SearchEntityForUpdate(Int64 ID)
        {
            var item = GetFirstStoreItem(ID);
            if (item == null)
                return null;
            while (item.Next != null)
            {
                item = item.Next;
            }
            if (item.EditStep.EditStepID > currentEditStep.EditStepID)
                throw new Exception(MSG_GeometryModifiedInPosteriorEditStep);
            return item;
        }

        private GeometryStoreItem GetFirstStoreItem(Int64 ID)
        {
            // Step 0 is searched first, so items loaded at start are found before edited ones, and
            // the head of each chain is returned.
            return history.Select(step => step.Search(ID)).FirstOrDefault(geoItem => geoItem != null);
        }

        #endregion

        private Int64 GetNewID()
        {
            // The store ID goes in the high 32 bits and a counter in the low bits. For example,
            // store 2 with counter 5 gives 8589934597. IDs from different stores do not collide
            // while the counter fits in 32 bits.
            return (((Int64)storeID) << 32) + nextGeometryID++;
        }

        private bool MatchFilter(IGeometryEntity entity, IDictionary<string, string> filter)
        {
            if (filter != null)
            {
                foreach (KeyValuePair<string, string> pair in filter)
                {
                    object entityValue = GetValue(entity, pair.Key);
                    // A missing attribute and a null value both compare as an empty string.
                    string entityStrValue = entityValue == null ? "" : entityValue.ToString();
                    string pairStrValue = pair.Value;
                    if (entityStrValue == null)
                        entityStrValue = "";
                    if (pairStrValue == null)
                        pairStrValue = "";
                    if (Helpers.Compare(entityStrValue, pairStrValue, true) != 0)
                        return false;
                }
            }
            return true;
        }

        private object GetValue(IGeometryEntity entity, string attributeName)
        {
            // Creacion de la tabla de correspondencias
            if (attributeNamesIndex == null)
            {
                // Built once on first use and matched case-insensitively under the current
                // culture. It is not rebuilt if the metadata's attributes change.
                attributeNamesIndex = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
                for (int i = 0; i < Metadata.AttributeInfos.Length; i++)
                {
                    attributeNamesIndex[Metadata.AttributeInfos[i].Name] = i;
                }
            }
            int index;
            if (attributeNamesIndex.TryGetValue(attributeName, out index))
                return entity.Attributes[index];
            else
                return null;
        }
    }

    class GeometryStoreItemVisitor : ISpatialIndexItemVisitor
    {
        private readonly DoubleBox box;
        private readonly List<GeometryStoreItem> list;

        public GeometryStoreItemVisitor(DoubleBox box)
        {
            this.box = box;
            this.list = new List<GeometryStoreItem>();
        }

        public IList<GeometryStoreItem> Items { get { return list; } }

        public void VisitItem(object item)
        {
            GeometryStoreItem geoItem = (GeometryStoreItem)item;
            if ( box.Overlaps(geoItem.Entity.Shape.Box))
                list.Add(geoItem);
        }
    }

    class GeometryStoreItem
    {
        private IGeometryEntity entity;

        /// <summary>
        /// Fixed at creation. The item belongs to that step for the life of the chain.
        /// </summary>
        public EditStep EditStep { get; private set; }

        public GeometryStoreItemType ItemType { get; set; }

        public bool IsNewEntity { get; set; }

        /// <summary>
        /// The envelope is copied when the entity is set, so the quadtree keys stay stable even if
        /// the shape's box later changes. It must be the same box for Insert and Remove.
        /// </summary>
        public DoubleBox Envelope { get; private set; }

        public IGeometryEntity Entity
        {
            get { return entity; }
            set
            {
                // The envelope is recomputed only when a different entity object is assigned.
                if ( entity != value )
                {
                    entity = value;
                    if (entity.HasNonEmptyShape() && entity.Shape.ShapeCount > 0)
                    {
                        DoubleBox entityBox = entity.Shape.Box;
                        Envelope = entityBox == null ? null : new DoubleBox(entityBox);
                    }
                    else
                        Envelope = null;
                }
            }
        }


        public int EditStepID { get { return EditStep.EditStepID; } }

        public GeometryStoreItem Next { get; set; }
        public GeometryStoreItem Prev { get; set; }

        public GeometryStoreItem(EditStep editStep, IGeometryEntity entity, GeometryStoreItemType type)
        {
            EditStep = editStep;
            Entity = entity;
            ItemType = type;
        }
        public override string ToString()
        {
            return "EditStep=" + EditStep.EditStepID + ", " + ItemType;
        }
    }
}
