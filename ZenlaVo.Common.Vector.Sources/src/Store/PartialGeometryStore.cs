/*
 * Keeps one layer's pending, uncommitted edits as versions of changed entities, grouped into
 * numbered edit steps that can be committed, cancelled, undone and redone. Each edit either
 * rewrites an item of the current step or chains a new GeometryStoreItem to the entity's previous
 * version through Prev/Next. currentItems holds the newest live version per ID, which Merge
 * overlays onto entities passed in and GetCurrentOperations turns into add, update and delete
 * operations. CreateGeometry, UpdateGeometry and DeleteGeometry throw unless NewEditStep has
 * opened a command; CommitEditStep or CancelEditStep closes it. Entities created without an ID get
 * a negative one built from the store ID and a counter.
 */
using System;
using System.Collections.Generic;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Vector.Sources.Store
{
	public class PartialGeometryStore : IGeometryStore, IEditStepCapable
	{
        /// <summary>
        /// Format arguments, as filled at the end of ConvertShapeToType: {0} layer name, {1} layer
        /// entity type, {2} type of the rejected shape.
        /// </summary>
        public static string MSG_LayerCantAcceptGeometriesOfThisType = "La capa {0} es de tipo {1} y no permite añadir entidades de tipo {2}";
        public static string MSG_NoCommandActive = "No hay ningún comando en curso";
        /// <summary>
        /// Thrown by SearchEntityForUpdate when an entity's newest version belongs to a step with a
        /// higher EditStepID than the current one.
        /// </summary>
        public static string MSG_GeometryModifiedInPosteriorEditStep = "Se ha detectado una geometría modificada en un EditStep posterior";

        private readonly int storeID;
        private readonly IGeoTrfFactory geoTrfFactory;
        /// <summary>
        /// Newest version of each entity with pending edits, keyed by entity ID; undo, redo and
        /// cancel swap entries between a version and its Prev.
        /// </summary>
        private readonly Dictionary<Int64, GeometryStoreItem> currentItems;
        /// <summary>
        /// Edit steps in creation order; indexHistory points at the current step and is -1 when
        /// there is none, so steps after it can only be redone.
        /// </summary>
        private readonly List<EditStep> history;
        private EditStep currentEditStep;
        private int indexHistory;
        /// <summary>
        /// Low 32 bits of IDs from GetNewID; starts at 1 and is not reset by Clear, so IDs handed
        /// out after a clear do not repeat earlier ones.
        /// </summary>
        private int nextGeometryID;
        /// <summary>
        /// Set by NewEditStep and cleared by commit or cancel; CheckInCommand makes every create,
        /// update and delete depend on it.
        /// </summary>
        private bool inCommand;

        static PartialGeometryStore()
        {
            // Runs once before the type is first used, so it comes before any instance code reads
            // the message fields.
            Helpers.TranslateMessages<PartialGeometryStore>();
        }

        public string IDColumn { get; set; }

        #region ISourceStore Members

        public LayerMetadata Metadata { get; private set; }

        #endregion

        #region IGeometryStore Members
        public PartialGeometryStore(int storeID, LayerMetadata metadata, int srid, IGeoTrfFactory geoTrfFactory)
        {
			this.storeID = storeID;
			this.Metadata = metadata;
            this.SRID = srid;
			this.geoTrfFactory = geoTrfFactory;
			this.nextGeometryID = 1;
			this.currentItems = new Dictionary<Int64, GeometryStoreItem>();
			this.history = new List<EditStep>();
			this.indexHistory = -1;
			this.currentEditStep = null;
        }

        public string Name => Metadata.LayerName;

        public int SRID { get; private set; }

        /// <summary>
        /// True while any version is live, so undoing every step makes the store read as unmodified
        /// again.
        /// </summary>
        public bool Modified => currentItems.Count > 0;

        public void ClearAllEditSteps()
        {
            Clear();
        }

        public void InitializeEditSteps()
        {
            Clear();
        }

        public void Unload()
        {
            Clear();
        }

        /// <summary>
        /// Shared by ClearAllEditSteps, InitializeEditSteps and Unload; drops all versions and
        /// history but leaves inCommand and the ID counter as they are.
        /// </summary>
        private void Clear()
        {
            this.currentItems.Clear();
            this.history.Clear();
            this.indexHistory = -1;
            this.currentEditStep = null;
        }

        #endregion

        #region IEditStepCapable Members

        public void NewEditStep(int editStepID)
        {
            inCommand = true;
            if (history.Count > 0)
            {
                // Starting a step after one or more undos discards the redo tail: each discarded
                // item is unlinked from its Prev so that later chain walks stop at the live
                // version.
                if (indexHistory < history.Count - 1)
                {
                    for (int index = indexHistory + 1; index < history.Count; index++)
                    {
                        EditStep edits = history[index];
                        if (edits.Count > 0)
                        {
                            foreach (var item in edits.Items)
                            {
                                if (item.Prev != null)
                                {
                                    item.Prev.Next = null;
                                    item.Prev = null;
                                }
                            }
                            edits.Clear();
                        }
                    }
                    history.RemoveRange(indexHistory + 1, history.Count - indexHistory - 1);
                }
            }
			var newEditStep = new EditStep(editStepID);
            history.Add(newEditStep);

            // After truncation the new step is the last one, so incrementing the index makes it
            // point exactly at it.
            indexHistory++;

            this.currentEditStep = history[indexHistory];
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            inCommand = false;
            // Only the current step's items are reported, and nothing is added to changes when the
            // step produced no operations.
            var entityChanges = new GeometryEditOperations();
            foreach (var item in currentEditStep.Items)
            {
                AddGeometryEditOperation(entityChanges, item);
            }
            if (entityChanges.Changes > 0)
                changes.AddOperations(this.Metadata, entityChanges);
        }

        public void CancelEditStep()
        {
            // Each item of the step leaves currentItems and its Prev, if any, becomes live again
            // with its Next link cut, as if the step never happened.
            if (currentEditStep.Count > 0)
            {
                foreach (var item in currentEditStep.Items)
                {
                    DeleteItemFromCurrent(item);
                    GeometryStoreItem itemPrev = item.Prev;
                    if (itemPrev != null)
                    {
                        item.Prev = null;
                        itemPrev.Next = null;
                        AddItemToCurrent(itemPrev);
                    }
                }
            }
            history.RemoveAt(indexHistory);
            indexHistory--;
            currentEditStep = indexHistory < 0 ? null : history[indexHistory];
            inCommand = false;
        }

        public void Undo(int editStepID, EditStepChanges changes)
        {
            // Nothing to undo when the index is before the first step; editStepID is not checked
            // here.
            if (history.Count == 0 || indexHistory < 0)
                return;

            if (currentEditStep.Count > 0)
            {
                var entityChanges = new GeometryEditOperations();
                foreach (GeometryStoreItem item in currentEditStep.Items)
                {
                    AddGeometryEditOperation(entityChanges, item);
                    // The step's version is removed before its Prev is re-added, because
                    // AddItemToCurrent uses Dictionary.Add and would throw on the same ID.
                    DeleteItemFromCurrent(item);
                    AddItemToCurrent(item.Prev);
                }
                if (entityChanges.Changes > 0)
                    changes.AddOperations(this.Metadata, entityChanges);
            }
            indexHistory--;
            currentEditStep = indexHistory < 0 ? null : history[indexHistory];
        }

        public void Redo(int editStepID, EditStepChanges changes)
        {
            if (history.Count == 0 || indexHistory == history.Count - 1)
                return;

            // Redo only proceeds when the caller names the step right after the current one; any
            // other ID leaves the state unchanged.
            if (history[indexHistory + 1].EditStepID != editStepID)
                return;

            indexHistory++;
            currentEditStep = history[indexHistory];
            if (currentEditStep.Count > 0)
            {
                var entityChanges = new GeometryEditOperations();
                foreach (GeometryStoreItem item in currentEditStep.Items)
                {
                    AddGeometryEditOperation(entityChanges, item);
                    // Mirror of Undo: the older version leaves currentItems before the step's
                    // version goes back in under the same ID.
                    DeleteItemFromCurrent(item.Prev);
                    AddItemToCurrent(item);
                }
                if (entityChanges.Changes > 0)
                    changes.AddOperations(this.Metadata, entityChanges);
            }
        }

        /// <summary>
        /// Net pending changes over all steps, since only the newest version of each entity is
        /// live.
        /// </summary>
        public GeometryEditOperations GetCurrentOperations()
        {
            var operations = new GeometryEditOperations();
            foreach (var item in currentItems.Values)
            {
                AddGeometryEditOperation(operations, item);
            }
            return operations;
        }

        private static void AddGeometryEditOperation(GeometryEditOperations geo, GeometryStoreItem geoItem)
        {
            // An entity whose ID was assigned by this store always yields AddNew with its latest
            // shape, even after modifications, and nothing at all once deleted, because the
            // underlying source never had it.
            if (geoItem.IsNewEntity)
            {
                if (geoItem.ItemType != GeometryStoreItemType.Deleted)
                    geo.AddNew(geoItem.Entity);
            }
            else
            {
                if (geoItem.ItemType == GeometryStoreItemType.Added)
                    geo.AddNew(geoItem.Entity);
                else if (geoItem.ItemType == GeometryStoreItemType.Modified)
                    geo.Update(geoItem.Entity);
                else if (geoItem.ItemType == GeometryStoreItemType.Deleted)
                    geo.Delete(geoItem.Entity);
            }
        }

        #endregion

        #region IStoreOperations Members

        public IGeometryEntity CreateGeometry(IGeometryEntity newEntity)
        {
            CheckInCommand();
            return AddItem(newEntity, GeometryStoreItemType.Added);
        }

        public bool UpdateGeometry(IGeometryEntity entity)
        {
            CheckInCommand();
            // An entity with no earlier version in history gets a fresh Modified item; otherwise
            // its newest version is edited or chained. The result is always true.
            GeometryStoreItem geoItem = SearchEntityForUpdate(entity.ID);
            if (geoItem == null)
                AddItem(entity, GeometryStoreItemType.Modified);
            else
                UpdateItem(geoItem, entity);
            return true;
        }

        public bool DeleteGeometry(IGeometryEntity entity)
        {
            CheckInCommand();
            GeometryStoreItem geoItem = SearchEntityForUpdate(entity.ID);
            if (geoItem == null)
                AddItem(entity, GeometryStoreItemType.Deleted);
            else
                DeleteItem(geoItem);
            return true;
        }

        public IList<IGeometryEntity> Merge(IList<IGeometryEntity> entities, bool mergeAdded)
        {
            // With no pending edits the caller's own list is returned untouched.
            if (currentItems.Count == 0)
                return entities;

            bool hasModifiedOrDeletedItems = false;
            foreach (GeometryStoreItem cItem in currentItems.Values)
            {
                if (!cItem.IsNewEntity && (cItem.ItemType == GeometryStoreItemType.Modified ||
                    cItem.ItemType == GeometryStoreItemType.Deleted))
                {
                    hasModifiedOrDeletedItems = true;
                    break;
                }
            }

            if (hasModifiedOrDeletedItems)
            {
                // Keying by ID means duplicate IDs in the input collapse to the last one, and the
                // rebuilt list follows dictionary order rather than input order.
                var resultEntities = new Dictionary<long, IGeometryEntity>();
                foreach (var e in entities)
                {
                    resultEntities[e.ID] = e;
                }

                foreach (GeometryStoreItem cItem in currentItems.Values)
                {
                    if (!cItem.IsNewEntity)
                    {
                        if (cItem.ItemType == GeometryStoreItemType.Modified)
                        {
                            // A modified version replaces an entity only if that entity is in the
                            // input; it is never added when absent.
                            if (resultEntities.ContainsKey(cItem.Entity.ID))
                                resultEntities[cItem.Entity.ID] = cItem.Entity.Clone();
                        }
                        else if (cItem.ItemType == GeometryStoreItemType.Deleted)
                            resultEntities.Remove(cItem.Entity.ID);
                    }
                }

                entities = new List<IGeometryEntity>(resultEntities.Values);
            }

            if (mergeAdded)
            {
                // Added entities are appended to the caller's list when no modified or deleted
                // items were found, otherwise to the rebuilt list.
                foreach (GeometryStoreItem cItem in currentItems.Values)
                {
                    if (cItem.IsNewEntity && cItem.ItemType != GeometryStoreItemType.Deleted)
                        entities.Add(cItem.Entity.Clone());
                }
            }
            return entities;
        }

        public IGeometryEntity Merge(IGeometryEntity entity)
        {
            if (currentItems.Count == 0)
                return entity;

            GeometryStoreItem item;

            if (!currentItems.TryGetValue(entity.ID, out item))
                return entity;

            // A modified version comes back as a clone and a deleted one as null; any other type
            // returns the input entity unchanged.
            if (item.ItemType == GeometryStoreItemType.Modified)
                return item.Entity.Clone();
            
            if (item.ItemType == GeometryStoreItemType.Deleted)
                return null;
            
            return entity;
        }

        #endregion

        #region Private Methods

        private IGeometryEntity AddItem(IGeometryEntity newEntity, GeometryStoreItemType itemType)
        {
            // Shape conversion happens on the caller's object before cloning, so the caller sees
            // the converted shape too.
            if (newEntity.Shape != null && newEntity.Type != Metadata.EntityType)
            {
                newEntity.Shape = ConvertShapeToType(newEntity.Shape);
            }

			bool newEntityWithoutID = false;
			if (newEntity.ID == 0)
			{
				newEntityWithoutID = true;
                // Example: storeID 3 and nextGeometryID 1 give (3 << 32) + 1 = 12884901889, so the
                // entity gets ID -12884901889 and the counter moves to 2.
                newEntity.ID = -GetNewID();
                if (!String.IsNullOrEmpty(IDColumn))
                    Metadata.SetValue(newEntity, IDColumn, newEntity.ID);
			}

            // The stored copy is a clone, so reprojection below affects only the stored copy while
            // the caller keeps its original SRID and gets back the object with its assigned ID.
            IGeometryEntity clonedEntity = newEntity.Clone();

            if (clonedEntity.Shape != null && clonedEntity.Shape.SRID != SRID)
            {
                var trasnformation = geoTrfFactory.CreateProjector(clonedEntity.Shape.SRID, SRID, Mallas.GRS80);
                clonedEntity.Shape.ChangeSRID(trasnformation);
            }

            GeometryStoreItem geoItem = NewItem(currentEditStep, clonedEntity, itemType, null);
            // IsNewEntity marks only entities whose ID was assigned here; AddGeometryEditOperation
            // and Merge treat those as additions.
            if (newEntityWithoutID)
                geoItem.IsNewEntity = true;
            return newEntity;
        }

        private void UpdateItem(GeometryStoreItem geoItem, IGeometryEntity entity)
        {
            // Cloning first keeps the caller's entity free of the type conversion and reprojection
            // below.
            entity = entity.Clone();
            if (entity.Shape != null && entity.Type != Metadata.EntityType)
            {
                entity.Shape = ConvertShapeToType(entity.Shape);
            }

            if (entity.Shape != null && entity.Shape.SRID != SRID)
            {
                var trasnformation = geoTrfFactory.CreateProjector(entity.Shape.SRID, SRID, Mallas.GRS80);
                entity.Shape.ChangeSRID(trasnformation);
            }

            // A second edit in the same step rewrites that step's item in place, and an Added item
            // stays Added so it is still reported as new.
            if (geoItem.EditStep == currentEditStep)
            {
                geoItem.Entity = entity;
                if (geoItem.ItemType != GeometryStoreItemType.Added)
                    geoItem.ItemType = GeometryStoreItemType.Modified;
            }
            else
            {
                NewItem(currentEditStep, entity, GeometryStoreItemType.Modified, geoItem);
            }
        }

        private void DeleteItem(GeometryStoreItem geoItem)
        {
            // Within the same step, the item is marked Deleted, and a new entity is also dropped
            // from currentItems. Otherwise a Deleted version is chained, which keeps the prior
            // version available for undo.
            if (geoItem.EditStep == currentEditStep)
            {
                geoItem.ItemType = GeometryStoreItemType.Deleted;
                if (geoItem.IsNewEntity)
                    DeleteItemFromCurrent(geoItem);
            }
            else
            {
                NewItem(currentEditStep, geoItem.Entity, GeometryStoreItemType.Deleted, geoItem);
            }
        }

        private void CheckInCommand()
        {
            if (!inCommand)
                throw new Exception(MSG_NoCommandActive);
        }

        /// <summary>
        /// Links the new version after prevItem, inherits its IsNewEntity flag and makes the new
        /// version the live one for its ID.
        /// </summary>
        private GeometryStoreItem NewItem(EditStep step, IGeometryEntity entity, GeometryStoreItemType type, GeometryStoreItem prevItem)
        {
            var geoItem = new GeometryStoreItem(step, entity, type);
            if (prevItem != null)
            {
                prevItem.Next = geoItem;
                geoItem.Prev = prevItem;
				if (prevItem.IsNewEntity)
					geoItem.IsNewEntity = true;
            }
            step.Add(geoItem);
            // Removal must come before AddItemToCurrent because both versions share the entity ID
            // and Dictionary.Add rejects duplicates.
            DeleteItemFromCurrent(prevItem);
            AddItemToCurrent(geoItem);
            return geoItem;
        }

        private void AddItemToCurrent(GeometryStoreItem item)
        {
            if (item != null)
                currentItems.Add(item.Entity.ID, item);
        }

        private void DeleteItemFromCurrent(GeometryStoreItem item)
        {
            if (item != null)
                currentItems.Remove(item.Entity.ID);
        }

        private GeometryStoreItem SearchEntityForUpdate(Int64 ID)
        {
            GeometryStoreItem geoItem = GetFirstStoreItem(ID);
            if (geoItem == null)
                return null;
            while (geoItem.Next != null)
                geoItem = geoItem.Next;
            // The chain is walked from the first version found in history to its newest one; that
            // version may not belong to a step later than the current one.
            if (geoItem.EditStep.EditStepID > currentEditStep.EditStepID)
                throw new Exception(MSG_GeometryModifiedInPosteriorEditStep);
            return geoItem;
        }

        private GeometryStoreItem GetFirstStoreItem(Int64 ID)
        {
            // Steps are searched oldest first, so the result is the start of the entity's version
            // chain.
            foreach (EditStep edits in history)
            {
                GeometryStoreItem geoItem = edits.Search(ID);
                if (geoItem != null)
                    return geoItem;
            }
            return null;
        }

        private long GetNewID()
        {
            return ((Int64)storeID << 32) + (nextGeometryID++);
        }

        private IGeometryShape ConvertShapeToType(IGeometryShape shape)
        {
            GeometryType layerType = Metadata.EntityType;

            // Only single-to-multi wrapping and one-element multi-to-single unwrapping for points,
            // lines and polygons are accepted; a multi with two or more parts, or any other pair,
            // reaches the exception at the end.
            if (shape.Type == GeometryType.Point && layerType == GeometryType.MultiPoint)
            {
                var points = new DoubleMultiPoint(shape.SRID);
                points.Add((DoublePoint) shape);
                return points;
            }

            if (shape.Type == GeometryType.MultiPoint && layerType == GeometryType.Point && shape.ShapeCount == 1)
            {
                return new DoublePoint(shape.SRID, (DoublePoint) shape.GetShapes()[0]);
            }

            if (shape.Type == GeometryType.Line && layerType == GeometryType.MultiLine)
            {
                var lines = new DoubleMultiLine(shape.SRID);
                lines.Add((DoubleLine) shape);
                return lines;
            }

            if (shape.Type == GeometryType.MultiLine && layerType == GeometryType.Line && shape.ShapeCount == 1)
            {
                return new DoubleLine(shape.SRID, (DoubleLine) shape.GetShapes()[0]);
            }

            if (shape.Type == GeometryType.Polygon && layerType == GeometryType.MultiPolygon)
            {
                var polygons = new DoubleMultiPolygon(shape.SRID);
                polygons.Add((DoublePolygon) shape);
                return polygons;
            }

            if (shape.Type == GeometryType.MultiPolygon && layerType == GeometryType.Polygon && shape.ShapeCount == 1)
            {
                return new DoublePolygon(shape.SRID, (DoublePolygon) shape.GetShapes()[0]);
            }

            throw new Exception(String.Format(MSG_LayerCantAcceptGeometriesOfThisType, Metadata.LayerName, Metadata.EntityType, shape.Type));
        }

        #endregion
    }
}
