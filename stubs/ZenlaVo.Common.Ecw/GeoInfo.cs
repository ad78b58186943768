// Stand-in for GeoInfo of the ECW/JPEG 2000 wrapper (ECW SDK not available): the georeferencing of an
// image, kept in a text file beside it (<image>.geo: lines SRID=, XMin=, YMin=, XMax=, YMax=).
using System;
using System.Globalization;
using System.IO;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Ecw
{
    public class GeoInfo
    {
        public string ImageFile { get; set; }
        public string ImageFileName { get { return Path.GetFileName(ImageFile); } }
        public string SRID { get; set; }
        public Srid EnumSRID { get { return (Srid)int.Parse(SRID, CultureInfo.InvariantCulture); } }
        public DoubleBox Box { get; set; }

        public static string GeoFile(string imageFile)
        {
            return imageFile + ".geo";
        }

        /// <summary>Reads the .geo file of the image; without one the image header would be read, which needs the SDK.</summary>
        public static GeoInfo ReadInfo(string imageFile)
        {
            string geoFile = GeoFile(imageFile);
            if (!File.Exists(geoFile))
                using (new EcwNet(imageFile)) { }
            var info = new GeoInfo { ImageFile = imageFile, SRID = "0", Box = new DoubleBox() };
            foreach (string line in File.ReadAllLines(geoFile))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length < 2) continue;
                string value = pair[1].Trim();
                switch (pair[0].Trim().ToUpperInvariant())
                {
                    case "SRID": info.SRID = value; break;
                    case "XMIN": info.Box.XMin = Parse(value); break;
                    case "YMIN": info.Box.YMin = Parse(value); break;
                    case "XMAX": info.Box.XMax = Parse(value); break;
                    case "YMAX": info.Box.YMax = Parse(value); break;
                }
            }
            return info;
        }

        public static void WriteInfo(GeoInfo info)
        {
            File.WriteAllLines(GeoFile(info.ImageFile), new[]
            {
                "SRID=" + info.SRID,
                "XMin=" + info.Box.XMin.ToString("R", CultureInfo.InvariantCulture),
                "YMin=" + info.Box.YMin.ToString("R", CultureInfo.InvariantCulture),
                "XMax=" + info.Box.XMax.ToString("R", CultureInfo.InvariantCulture),
                "YMax=" + info.Box.YMax.ToString("R", CultureInfo.InvariantCulture)
            });
        }

        private static double Parse(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
