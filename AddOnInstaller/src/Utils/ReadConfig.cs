/*
 * Keeps the current AppConfig and loads or saves it as XML through XmlSerialization. ReadXML
 * replaces Data only when deserialization succeeds. Otherwise it shows the error, returns false
 * and leaves the previous Data in place. WriteXML lets its exceptions through.
 */
using System;

namespace AddOnInstaller.Utils
{
    public class ReadConfig
    {
        public ReadConfig()
        {
            Data = new AppConfig();
        }

        public AppConfig Data { get; set; }

        public void WriteXML(string file)
        {
            XmlSerialization s = new XmlSerialization();

            s.SerializeToFile(Data, file);
        }

        public bool ReadXML(string file)
        {
            try
            {
                XmlSerialization s = new XmlSerialization();
                Data = s.DeserializeFromFile<AppConfig>(file);
                return true;
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Imposible leer el archivo de configuracion.\r\n" + ex.Message);
                return false;
            }
        }
    }
}
