using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Shape;

namespace Tests.VectorSources
{
    public class ShapeFileIOTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "shpio-" + Guid.NewGuid().ToString("N"));

        public ShapeFileIOTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BinaryColumnIsLeftOutAndTheOtherValuesStayInTheirColumns()
        {
            var metadata = new LayerMetadata { InternalName = "POZOS", EntityType = GeometryType.Point };
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = "System.String" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "FOTO", TypeFullName = "System.Byte[]" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "PROF", TypeFullName = "System.Double" });
            var entities = new IGeometryEntity[]
            {
                new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "P1", new byte[] { 1 }, 12.5 } },
                new GeometryEntity(new DoublePoint(25830, 3, 4)) { Attributes = new object[] { "P2", null, DBNull.Value } },
            };
            string shp = Path.Combine(dir, "pozos.shp");
            new ShapeFileIO(metadata, 25830, new DefaultNotificationComponent()).WriteFile(shp, entities, false);

            var read = new ShapeFileIO(shp, new DefaultNotificationComponent());
            Assert.Equal(new[] { "NOMBRE", "PROF" }, read.Metadata.AttributeInfos.Select(a => a.Name));
            var rows = read.ReadFile();
            Assert.Equal(new object[] { "P1", 12.5 }, rows[0].Attributes);
            Assert.Equal(new object[] { "P2", DBNull.Value }, rows[1].Attributes);
            Assert.Equal(3, ((DoublePoint)rows[1].Shape).X);
        }
    }
}
