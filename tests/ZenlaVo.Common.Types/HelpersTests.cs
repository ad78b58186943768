/*
 * Checks that data paths stored with a project become relative to the folder of the project file
 * and resolve back to the same absolute paths.
 */
using System.IO;
using ZenlaVo.Common.Types;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class HelpersTests
    {
        [Fact]
        public void ProjectPathsGoRelativeAndBack()
        {
            var project = Path.Combine(Path.GetTempPath(), "proyecto", "mapa.dnm");
            var data = Path.Combine(Path.GetTempPath(), "datos", "capa 1.ddm");
            var relative = Helpers.GetRelativePaths(project, new[] { data })[0];
            // Both folders sit under the temp directory, so from proyecto the data file is one
            // level up and then into datos; the space in the file name is kept.
            Assert.Equal(Path.Combine("..", "datos", "capa 1.ddm"), relative);
            Assert.Equal(data, Helpers.GetAbsolutePaths(project, new[] { relative })[0]);
            // With an empty base, the path comes back unchanged.
            Assert.Equal("capa.ddm", Helpers.RelativePath(string.Empty, "capa.ddm"));
        }
    }
}
