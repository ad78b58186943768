/*
 * Checks that objects written with `Utils.WriteObject` and read back with `Utils.ReadObject` keep
 * their shape. It covers an empty string array keeping its element type, an object array keeping a
 * boxed int and a string, and a Hashtable keeping an int key with a null value.
 */
using System.Collections;
using System.IO;
using Bratetia;
using Xunit;

namespace Tests.BratetiaTests
{
    public class UtilsTests
    {
        private static object RoundTrip(object o)
        {
            using (var ms = new MemoryStream())
            {
                Utils.WriteObject(o, ms);
                // The stream is rewound so reading starts at the first written byte rather than at
                // the end.
                ms.Position = 0;
                return Utils.ReadObject(ms);
            }
        }

        [Fact]
        public void EmptyArraysMixedArraysAndIntegerKeysComeBackAsWritten()
        {
            Assert.Empty((string[])RoundTrip(new string[0]));
            Assert.Equal(new object[] { 1, "a" }, (object[])RoundTrip(new object[] { 1, "a" }));

            var table = (Hashtable)RoundTrip(new Hashtable { { 7, null } });
            Assert.True(table.ContainsKey(7));
            Assert.Null(table[7]);
        }
    }
}
