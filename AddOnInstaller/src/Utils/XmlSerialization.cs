/*
 * Wraps XmlSerializer to turn objects into XML strings or files and back. The readers set
 * XmlResolver to null. The default-file helpers build the path from the type's short name under a
 * "config" folder beside the application and create that folder when it is missing, so the Default
 * methods always go through GetDefaultCfgFilePath.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AddOnInstaller.Utils
{
    public class XmlSerialization
    {
        // Serialize an Object to Xml
        public string Serialize(object obj)
        {

            // Checked up front because obj.GetType() below would otherwise fail with a less
            // descriptive exception.
            if (obj == null)
                throw new ArgumentNullException("obj");

            StringWriter sw = new StringWriter();
            try
            {

                XmlSerializer sz = new XmlSerializer(obj.GetType());
                sz.Serialize(sw, obj);
                return sw.ToString();

            }
            finally
            {
                sw.Close();
                sw.Dispose();
            }

        }

        // Deserialize an Xml string to object
        public T Deserialize<T>(string xml)
        {

            T Result;

            XmlTextReader reader = null;
            try
            {

                reader = new XmlTextReader(new StringReader(xml));
                // With no resolver the reader does not fetch external DTDs or entities the XML
                // refers to.
                reader.XmlResolver = null;
                XmlSerializer sz = new XmlSerializer(typeof(T));
                // A root element that does not fit T makes Deserialize throw
                // InvalidOperationException, which passes up after the finally block closes the
                // reader.
                Result = (T)sz.Deserialize(reader);

            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return Result;
        }

        // Serialize to file
        public void SerializeToFile(object obj, string cfgFilePath)
        {

            // Serialize object to a text file.
            XmlSerializer sz = new XmlSerializer(obj.GetType());

            // Opening by path creates the file or overwrites an existing one; a missing folder
            // makes this throw.
            using (XmlTextWriter tw = new XmlTextWriter(cfgFilePath, Encoding.UTF8))
            {
                // Indented output with three spaces per level keeps the file readable and editable
                // by hand.
                tw.Formatting = Formatting.Indented;
                tw.Indentation = 3;
                sz.Serialize(tw, obj);
            }
        }

        // Deserialize from file
        public T DeserializeFromFile<T>(string cfgFilePath)
        {
            T result;

            XmlSerializer sz = new XmlSerializer(typeof(T));
            using (XmlTextReader tx = new XmlTextReader(cfgFilePath))
            {
                tx.XmlResolver = null;
                result = (T)sz.Deserialize(tx);
            }
            return result;
        }

        // Implicit default config oriented method
        public static string GetDefaultCfgDir()
        {

            string cfgDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config"); ;
            // Runs on every path lookup, so the config folder exists before any read or write
            // attempt.
            if (!Directory.Exists(cfgDirectory))
                Directory.CreateDirectory(cfgDirectory);

            return cfgDirectory;
        }

        public string ReadDefaultCfgFile<T>()
        {

            string cfgFilePath = XmlSerialization.GetDefaultCfgFilePath(typeof(T));
            // Returns the raw file text without deserializing it, and throws if the file does not
            // exist yet.
            return System.IO.File.ReadAllText(cfgFilePath);
        }

        public T DeserializeFromDefaultFile<T>()
        {

            string cfgFilePath = XmlSerialization.GetDefaultCfgFilePath(typeof(T));
            return DeserializeFromFile<T>(cfgFilePath);
        }

        public void SerializeToDefaultFile(object obj)
        {

            // Uses the runtime type of obj, the same type SerializeToFile builds its serializer
            // from.
            string cfgFilePath = XmlSerialization.GetDefaultCfgFilePath(obj.GetType());
            SerializeToFile(obj, cfgFilePath);
        }

        public static string GetDefaultCfgFilePath(Type type)
        {

            string cfgDirectory = XmlSerialization.GetDefaultCfgDir();
            // For AppConfig this gives "<BaseDirectory>\config\AppConfig.config". Only the short
            // type name is used, so same-named types in different namespaces share one file.
            string cfgFileName = string.Format("{0}.config", type.Name);
            return Path.Combine(cfgDirectory, cfgFileName);
        }
    }
}
