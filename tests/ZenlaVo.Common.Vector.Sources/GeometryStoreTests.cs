/*
 * Drives GeometryStore directly through the edit-step calls the undo/redo manager would make.
 * NewEditStep opens a step, CreateGeometry, UpdateGeometry and DeleteGeometry change entities
 * within it, and CommitEditStep reports the step's changes into an EditStepChanges. The tests
 * check how those changes are folded, how default attribute values are applied, and what a delete
 * in a later step hides.
 */
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Store;

namespace Tests.VectorSources
{
    public class GeometryStoreTests
    {
        /// <summary>
        /// A point layer whose single attribute NOMBRE is at index 0, which the tests read as
        /// Attributes[0].
        /// </summary>
        private static LayerMetadata Metadata()
        {
            var metadata = new LayerMetadata { InternalName = "POZOS", LayerName = "POZOS", EntityType = GeometryType.Point };
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = "System.String" });
            return metadata;
        }

        [Fact]
        public void AnEntityCreatedAndEditedInOneStepIsCommittedAsNew()
        {
            var metadata = Metadata();
            var store = new GeometryStore(1, metadata, 25830, new GeoTrfFactory(), new DefaultNotificationComponent(), null);

            store.NewEditStep(1);
            var entity = store.CreateGeometry(new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "P1" } });
            // The entity returned by CreateGeometry is edited in place before UpdateGeometry is
            // called on it.
            entity.Attributes[0] = "P1 bis";
            Assert.True(store.UpdateGeometry(entity));
            var changes = new EditStepChanges();
            store.CommitEditStep(changes);

            GeometryEditOperations operations = changes.GetOperations(metadata);
            // A create and an update in the same step fold into one created entity that carries
            // the final value, with no separate update.
            Assert.Empty(operations.Updated);
            Assert.Equal("P1 bis", Assert.Single(operations.Created).Attributes[0]);
        }

        [Fact]
        public void ADefaultValueFillsOnlyAnAttributeLeftEmpty()
        {
            var metadata = Metadata();
            metadata.AttributeInfos[0].DefaultValue = "SIN NOMBRE";
            var store = new GeometryStore(1, metadata, 25830, new GeoTrfFactory(), new DefaultNotificationComponent(), null);
            store.NewEditStep(1);

            var named = store.CreateGeometry(new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "P1" } });
            var unnamed = store.CreateGeometry(new GeometryEntity(new DoublePoint(25830, 3, 4)) { Attributes = new object[] { null } });

            // The stored copy is read back by ID to show that the given value was not overwritten.
            Assert.Equal("P1", store.GetGeometry(named.ID, false).Attributes[0]);
            // Only the null attribute gets the DefaultValue, and it is already set on the entity
            // CreateGeometry returns.
            Assert.Equal("SIN NOMBRE", unnamed.Attributes[0]);
        }

        [Fact]
        public void AnEntityDeletedInALaterStepIsNotFoundById()
        {
            var store = new GeometryStore(1, Metadata(), 25830, new GeoTrfFactory(), new DefaultNotificationComponent(), null);
            store.NewEditStep(1);
            var entity = store.CreateGeometry(new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "P1" } });
            store.CommitEditStep(new EditStepChanges());

            store.NewEditStep(2);
            // The delete happens in a second step, after the create was committed in the first.
            Assert.True(store.DeleteGeometry(entity));
            store.CommitEditStep(new EditStepChanges());

            Assert.Null(store.GetGeometry(entity.ID, false));
        }
    }
}
