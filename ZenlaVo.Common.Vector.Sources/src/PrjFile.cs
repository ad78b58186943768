/*
 * Reads and writes the .prj companion file that sits beside a data file and holds the coordinate
 * system's WKT text, converting between that text and an SRID through StdGeoTrf.
 */
namespace ZenlaVo.Common.Vector.Sources
{
    using System;
    using System.IO;
    using Geography;
    using Types;

    public static class PrjFile
    {
        public const string FileExtension = ".prj";

        /// <summary>
        /// Returns the SRID that geoTrf.ExistWKT finds for the .prj text, with wkt set to the raw
        /// file contents; it returns 0 when the file is missing or any error is logged.
        /// </summary>
        public static int ReadSRID(string fileName, out bool project, out String wkt)
        {
            project = false;
            wkt = String.Empty;
            try
            {
                var geoTrf = new StdGeoTrf();
                string prjFile = Path.ChangeExtension(fileName, FileExtension);
                if (File.Exists(prjFile))
                {
                    // read the content and look for the WKT
                    using (var sr = new StreamReader(prjFile))
                    {
                        string contents = sr.ReadToEnd();
                        wkt = contents;
                        return geoTrf.ExistWKT(contents, out project);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }

            return 0;
        }

        public static void WriteSRID(string fileName, string wkt)
        {
            string prjFile = Path.ChangeExtension(fileName, FileExtension);
            // File.Create makes or truncates the file and is closed at once, so the StreamWriter
            // can reopen the same path and write the WKT.
            using (FileStream fs = File.Create(prjFile))
            {
                fs.Close();
                using (var sw = new StreamWriter(prjFile))
                {
                    sw.Write(wkt);
                }
            }
        }

        public static void WriteSRID(string fileName, int srid)
        {
            try
            {
                string wkt = new StdGeoTrf().GetWKT(srid);
                // The path already ends in .prj, and the inner overload's ChangeExtension leaves
                // it unchanged; errors here are logged, not thrown.
                WriteSRID(Path.ChangeExtension(fileName, FileExtension), wkt);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
        }
    }
}
