using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.KmlLibrary
{
    public class KMLReader
    {
        /// <summary>
        /// Replaces the file's own root element so that prefixes used in the body still resolve and
        /// the serializer finds the expected namespace.
        /// </summary>
        private const string Header = "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\" xmlns:kml=\"http://www.opengis.net/kml/2.2\" xmlns:atom=\"http://www.w3.org/2005/Atom\">";
        private readonly IXmlSerialization serializer;
        
        public KMLReader(IXmlSerializationFactory xmlSerializationFactory)
        {
            serializer = xmlSerializationFactory.CreateXmlSerialization();
        }

        /// <summary>
        /// Metodo que lee (Deserializa) un fichero xml segun el estandar KML
        /// </summary>
        /// <param name="file">directorio del fichero a leer</param>
        /// <returns>Lista de geometrica comprimida que se ha le&iacute;do</returns>
        public Kml ReadKml(string file)
        {
            // The stream is closed by ReadKml(Stream) in its finally block, so no using block is
            // needed here.
            return ReadKml(File.Open(file, FileMode.Open));
        }

        /// <summary>
        /// Metodo que escribe (Serializa) un fichero xml segun el estandar KML
        /// </summary>
        /// <param name="file">directorio del fichero a leer</param>
        /// <param name="kml">Lista de geometrica comprimida a escribir</param>
        public void WriteKml(string file, Kml kml)
        {
            serializer.SerializeToFile(kml, file);
        }

        /// <summary>
        /// Metodo que lee (Deserializa) un fichero xml segun el estandar KML
        /// </summary>
        /// <param name="stream">Flujo La lista de geometrica comprimida que se ha leido</param>
        /// <param name="xDoc">indica si se trabaja con Xdocument</param>
        public Kml ReadKml(Stream stream, bool xDoc)
        {
            // A null stream gives a null result rather than an exception, and the stream is then
            // never closed here.
            if (stream==null)
                return null;

            XDocument xDocument;
            try
            {
               // DTDs are ignored and no resolver is set, so external entities and references are
               // not fetched while loading.
               var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
               xDocument = XDocument.Load(XmlReader.Create(stream, settings));
            }
            catch (Exception)
            {
                // Any load failure, not only an encoding error, is reported with this encoding
                // message and the inner exception is dropped.
                throw new Exception("no contiene una codificacion válida. Compruebe que la codificación es UTF-8");
            }

            try
            {
                string xml="";
                if (xDocument.Root != null)
                {
                     // Removing the root attributes drops its namespace declarations, so prefixed
                     // names elsewhere keep only their own declarations.
                     xDocument.Root.RemoveAttributes();
                     xml = xDocument.ToString();
                    if (xDocument.Root != null && (xDocument.Root.Name != null && !string.IsNullOrEmpty(xDocument.Root.Name.NamespaceName)))
                    {
                        // Every occurrence of the root namespace text in the document is replaced,
                        // not only the xmlns value, so a namespace such as an earlier KML version
                        // is mapped onto 2.2.
                        xml = xml.Replace(xDocument.Root.Name.NamespaceName, "http://www.opengis.net/kml/2.2");
                    }
                    else
                    {
                        // A root without a namespace is rejected, because the serializer would not
                        // match it to the Kml type.
                        throw new Exception("no contiene una cabecera válida.");   
                    }
                }

            try
            {
                // If the root is null, xml stays empty and deserialization fails with the message
                // below.
                return serializer.Deserialize<Kml>(xml);
            }
            catch (Exception)
            {
                throw new Exception("no es valido. Compruebe que la codificación del archivo es UTF-8.");
            }
            }
            finally
            {
                stream.Close();                
            }
        }

        /// <summary>
        /// Metodo que lee (Deserializa) un fichero xml segun el estandar KML
        /// </summary>
        /// <param name="stream">Flujo La lista de geometrica comprimida que se ha leido</param>
        public Kml ReadKml(Stream stream)
        {
            if(stream ==null) return null;
            try
            {
                var xml = new StreamReader(stream);
                // This needs a seekable stream with a known length; Length counts bytes, so
                // multibyte UTF-8 text leaves unused trailing null chars in the buffer.
                var length = xml.BaseStream.Length;
                var kmlbuffer = new char[length];

                xml.Read(kmlbuffer, 0, (int) length);

                var text = new StringBuilder();

                // Without an XML declaration the count starts at 1, so only the root start tag is
                // skipped.
                var count = new string(kmlbuffer).TrimStart().StartsWith("<?xml", StringComparison.Ordinal) ? 0 : 1;
                var index = 0;
                // Copies up to the end of the second '>' is reached, normally the XML declaration
                // and the root start tag; only the declaration is kept, and the root tag is then
                // replaced by Header.
                while (count < 2)
                {
                    if (count==0)
                        text.Append(kmlbuffer[index]);

                    if (kmlbuffer[index] == '>')
                        count++;

                    // Stops at the last char so a file with fewer than two '>' cannot index past
                    // the buffer.
                    if(index == length-1)
                        break;
                    index++;
                }
                text.Append(Header);
                // Resumes at the index just after the second '>', so the body follows the new
                // header.
                text.Append(kmlbuffer, index, kmlbuffer.Length - index);

                // Strips the trailing null chars left over when fewer chars than bytes were read.
                char[] charsToTrim = { ' ', '\n', '\0' };
                var kml = text.ToString().TrimEnd(charsToTrim);

                return serializer.Deserialize<Kml>(kml);
            }
            finally
            {
                //Cierro el flujo
                stream.Close();
            }
        }


        /// <summary>
        /// Devuelve la linea generica a partir del string
        /// </summary>
        /// <param name="coordinates">linea en formato string</param>
        /// <param name="srid">proyeccion</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns>linea generica</returns>
        public static DoubleLine GetLine(string coordinates, int srid, NumberFormatInfo numberFormatInfo)
        {
            char[] charsToTrim = { ' ', '\t', '\r', '\n' };

            // Coordinate tuples are separated by any whitespace; tabs and newlines in the text
            // become extra empty entries that are skipped.
            var coors = coordinates.Trim().Split(charsToTrim);

            var lineString = new DoubleLine(srid);

            foreach (var s in coors)
            {
                // Trim returns a new string that is discarded here, so the entry is checked
                // untrimmed.
                s.Trim();
                if (string.IsNullOrEmpty(s)) continue;

                //Separa el punto en x e y.
                var point = s.Split(',');
                //Punto generico
                var point1 = new DoublePoint(srid, double.Parse(point[0], numberFormatInfo),
                    double.Parse(point[1], numberFormatInfo));
                // Only x and y are read; an altitude third value such as "1.5,2.5,0" is ignored.
                lineString.Add(point1);

            }
            return lineString;
        }
    }
}
