using System.Reflection;
using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class UtilidadesBDTests
    {
        [Fact]
        public void ColumnNameOfASearchByAttributeIsAccepted()
        {
            // BuildColumnClause checks each column name this way before it goes into the SQL.
            MethodInfo validate = typeof(UtilidadesBD).GetMethod("ValidateFormat", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("NOMBRE", validate.Invoke(new UtilidadesBD(), new object[] { "NOMBRE" }));
        }
    }
}
