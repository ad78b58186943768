/*
 * Checks that the DINANET text reader turns one old-format record into a single entity with its
 * SRID and a LINESTRING well-known-text geometry.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;

namespace Tests.Commands
{
    public class DinaNetParserTests
    {
        [Fact]
        public void AnOldFormatLineOfTwoPointsIsRead()
        {
            var parser = new DinaNetParser("DINANET" + Environment.NewLine + "2;30|2;4400000000;44700000000;4410000000;44707500000;");

            var entity = parser.GetEntities().Single();

            Assert.Equal(23030, entity.SRID);
            Assert.StartsWith("LINESTRING", entity.Wkt);
            // The asserts read each raw integer as ten thousand times its coordinate, so
            // 4400000000 and 44700000000 give the vertex 440000 4470000.
            Assert.Contains("440000 4470000", entity.Wkt);
            Assert.Contains("441000 4470750", entity.Wkt);
        }
    }
}
