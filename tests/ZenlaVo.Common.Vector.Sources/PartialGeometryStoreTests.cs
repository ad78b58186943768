/*
 * Checks that when one edit step in a PartialGeometryStore both updates and deletes an entity, the
 * deletion is what remains: merging the stored copy returns nothing, and the pending operations
 * list the entity once, as deleted.
 */
using System.Collections.Generic;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Store;

namespace Tests.VectorSources
{
    public class PartialGeometryStoreTests
    {
        [Fact]
        public void AnEntityEditedAndDeletedInOneStepStaysDeleted()
        {
            var metadata = new LayerMetadata { InternalName = "POZOS", LayerName = "POZOS", EntityType = GeometryType.Point };
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = "System.String" });
            // The store is built with 0, the layer metadata, SRID 25830 and a projector factory.
            var store = new PartialGeometryStore(0, metadata, 25830, new GeoTrfFactory());
            // An entity as the database returns it.
            var entity = new GeometryEntity(new DoublePoint(25830, 1, 2)) { ID = 7, Attributes = new object[] { "P7" } };

            store.NewEditStep(1);
            // The attribute is changed in place on the same object that is later passed to
            // DeleteGeometry.
            entity.Attributes[0] = "P7 bis";
            Assert.True(store.UpdateGeometry(entity));
            Assert.True(store.DeleteGeometry(entity));
            store.CommitEditStep(new EditStepChanges());

            // Merge gets the database's copy of the entity. An empty result means the deletion hid
            // it even though it was updated first.
            Assert.Empty(store.Merge(new List<IGeometryEntity> { entity }, true));
            // Assert.Single fails if the deletion was recorded twice or not at all.
            Assert.Equal(7, Assert.Single(store.GetCurrentOperations().Deleted).ID);
        }
    }
}
