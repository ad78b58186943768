using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class ArrayVersionTests
    {
        [Fact]
        public void LayerWithTwoServersSurvivesSerialArray()
        {
            arrayVersion v = new arrayVersion();
            v.add(1, 10);
            v.add(2, 20);
            arrayVersion w = new arrayVersion();
            w.add(3, 30);

            arrayVersion[] back = arrayVersion.deserialArray(arrayVersion.serialarray(new[] { v, w }));

            Assert.Equal(20, back[0].versionServ(2));
            Assert.Equal(30, back[1].versionServ(3));
        }
    }
}
