using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class ArrayString2Tests
    {
        [Fact]
        public void EqualsWithNullOrAnotherTypeIsFalse()
        {
            ArrayString2 pair = new ArrayString2("a", "b");
            Assert.False(pair.Equals(null));
            Assert.False(pair.Equals("ab"));
            Assert.True(pair.Equals(new ArrayString2("a", "b")));
        }
    }
}
