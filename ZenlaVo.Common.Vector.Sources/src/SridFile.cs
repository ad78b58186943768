/*
 * Stores SRIDs for data files in an XML .dmsrid settings file, as a list of Name and SRID pairs
 * serialized through XmlSerialization. ReadSRID finds the .dmsrid file beside a given path and
 * looks up an entry for a file name. WriteSRID stores a single nameless entry. Both swallow and
 * log errors, so callers get 0 rather than an exception.
 */
namespace ZenlaVo.Common.Vector.Sources
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Types;
    using Types.Interfaces;
    using Xml;

    /// <summary>
    /// The XML element names come from these XmlType and XmlAttribute settings, so renaming them
    /// changes the file format that existing files are read with.
    /// </summary>
    [XmlType("File")]
    public class SridFile
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int SRID { get; set; }
    }

    [XmlType("Settings")]
    public class SridFileSettings
    {
        public List<SridFile> Files { get; set; }

        public SridFileSettings()
        {
            Files = new List<SridFile>();
        }

        public void AddFile(SridFile sridFile)
        {
            Files.Add(sridFile);
        }

        public void AddFile(string name, int srid)
        {
            Files.Add(new SridFile { Name = name, SRID = srid });
        }

        public void Serialize(string file)
        {
            IXmlSerialization serialization = new XmlSerialization();
            serialization.SerializeToFile(this, file);
        }

        /// <summary>
        /// Returns null when the file does not exist, instead of an empty settings object.
        /// </summary>
        public static SridFileSettings Deserialize(string file)
        {
            if (File.Exists(file))
            {
                IXmlSerialization serialization = new XmlSerialization();
                return serialization.DeserializeFromFile<SridFileSettings>(file);
            }
            return null;
        }

        /// <summary>
        /// Entries are checked in list order and the first match wins. An entry with an empty Name
        /// matches any fileName, even a null one, so placing it first hides every named entry after
        /// it. Returns 0 when nothing matches.
        /// </summary>
        public int SearchSRID(string fileName)
        {
            foreach (SridFile sridFile in Files)
            {
                if (string.IsNullOrEmpty(sridFile.Name))
                {
                    return sridFile.SRID;
                }

                if (!string.IsNullOrEmpty(fileName) && Helpers.Compare(sridFile.Name, fileName, true) == 0)
                {
                    return sridFile.SRID;
                }
            }
            return 0;
        }

        public static int ReadSRID(string sridPath, string fileName)
        {
            try
            {
                // The settings file shares sridPath's base name with the .dmsrid extension.
                string sridFile = Path.ChangeExtension(sridPath, ".dmsrid");
                if (File.Exists(sridFile))
                {
                    var result = Deserialize(sridFile);
                    return result.SearchSRID(fileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            return 0;
        }

        public static void WriteSRID(string fileName, int SRID)
        {
            try
            {
                var sridfile = new SridFileSettings();
                // The entry has no Name, so SearchSRID returns this SRID for any file name looked
                // up in this file.
                sridfile.Files.Add(new SridFile { SRID = SRID });
                fileName = Path.ChangeExtension(fileName, ".dmsrid");
                sridfile.Serialize(fileName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
        }
    }
}
