/*
 * Reads a KML document from either a plain .kml path or a .kmz zip archive, delegating all parsing
 * to one KMLReader.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using ZenlaVo.Common.KmlLibrary;
using ZenlaVo.Common.Types.Interfaces;


namespace ZenlaVo.Common.Vector.Sources.Kml
{
    public class KMZReader
    {
        public const string KmzFileExtension = ".kmz";

        private readonly KMLReader kmlreader; 

        public KMZReader(IXmlSerializationFactory xmlSerializationFactory)
        {
            this.kmlreader = new KMLReader(xmlSerializationFactory);
        }

        public ZenlaVo.Common.KmlLibrary.Kml ReadFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return null;

            // Dispatch is by extension only, case-insensitively; any other path is handed to
            // KMLReader as plain KML, and a blank path returns null.
            if(!file.EndsWith(KmzFileExtension, System.StringComparison.CurrentCultureIgnoreCase))
                return this.kmlreader.ReadKml(file);
            return ReadKmz(file);
        }

        public ZenlaVo.Common.KmlLibrary.Kml ReadKmz(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return null;

            using(var stream = new MemoryStream())
            {
                using(var zipFile = ZipFile.Read(file))
                {
                    // Only the first entry ending in .kml is read; an archive without one yields
                    // null. The entry is extracted to memory and rewound to position 0 before
                    // parsing.
                    var kmlEntry = zipFile.Entries.FirstOrDefault(e => e.FileName.EndsWith(".kml", System.StringComparison.CurrentCultureIgnoreCase));
                    if(kmlEntry == null)
                        return null;
                    kmlEntry.Extract(stream);
                }
                stream.Position = 0;
                return this.kmlreader.ReadKml(stream);
            }
        }
    }
}
