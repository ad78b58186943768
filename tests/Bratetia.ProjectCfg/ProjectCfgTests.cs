/*
 * Tests two checks of the project configuration. The first builds an image with one existing and
 * one missing raster, plus a remote server on an unreachable local port, and expects
 * `CheckImageOrigins` to give one error per failing origin. The second checks that a drawing case
 * whose value list contains NULL matches a row whose cell is empty.
 */
using System.Collections;
using System.Data;
using System.IO;
using Bratetia;
using Bratetia.Image;
using Xunit;

namespace Tests.BratetiaProjectCfg
{
    public class ProjectCfgTests
    {
        [Fact]
        public void CheckingImageOriginsReportsMissingRastersAndSilentServers()
        {
            // A real temporary file, so only the second path of the image is reported as missing.
            string present = Path.GetTempFileName();
            ProjectCfg cfg = ProjectCfg.NewInstance();
            Image orto = new Image();
            orto.Name = "orto";
            foreach (string file in new[] { present, "/no/such/h0512.ecw" })
            {
                Raster raster = new Raster();
                raster.PathName = file;
                orto.Rasters.Add(raster);
            }
            cfg.Image.LocalImages.Add(orto);
            ImageServer iis = new ImageServer();
            iis.Name = "IIS";
            iis.ServerUrl = "http://localhost:1/images";
            ((IList)cfg.Image.RemoteImages).Add(iis);

            ArrayList errors = cfg.CheckImageOrigins();

            Assert.Equal(2, errors.Count);
            // Each error is a string array: the origin name in upper case, then its message.
            Assert.Equal(new[] { "ORTO", "No existe /no/such/h0512.ecw" }, (string[])errors[0]);
            Assert.Equal("IIS", ((string[])errors[1])[0]);
            // Only the end is checked, since the text before the URL is left to the check.
            Assert.EndsWith(": http://localhost:1/images", ((string[])errors[1])[1]);
            File.Delete(present);
        }

        [Fact]
        public void NullInAListOfValuesMatchesAnEmptyCell()
        {
            DataTable table = new DataTable();
            table.Columns.Add("TIPO");
            InnerObject caso = new InnerObject();
            caso.GridColumns["TIPO"] = "A;NULL";
            Thematic thematic = new Thematic("tipos");
            thematic.DrawingCases.Add(caso);

            // Assert.Same requires the thematic to hand back the case's own tools object, chosen
            // because "NULL" in "A;NULL" matches the DBNull cell.
            Assert.Same(caso.DrawingCasesTools, thematic.DrawingToolsForValues(table.Rows.Add(System.DBNull.Value)));
        }
    }
}
