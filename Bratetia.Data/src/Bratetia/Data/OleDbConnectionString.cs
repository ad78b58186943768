using System;
using System.Windows.Forms;
using Bratetia.Data;
using Bratetia.Data.Internal;
using Bratetia.Globalization;
using System.Text;
using System.IO;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Diagnostics;

namespace Bratetia.Data
{
    /// <summary>
    /// Holds a raw OLE DB connection string together with the provider tag derived from it.
    /// </summary>
    public class OleDbConnectionString
    {
        private string m_connectionString = "";
        private string m_sProvider = "";
        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public OleDbConnectionString()
        {
        }
        /// <summary>
        /// Constructor completo
        /// </summary>
        /// <param name="connectionString"></param>
        public OleDbConnectionString(string connectionString)
        {
            string sTmpConn = connectionString;

            m_connectionString = sTmpConn;
            m_sProvider = DetectProvider(m_connectionString);
        }

        /// <summary>
		/// Muestra a que tipo de base de datos se está conectando
		/// </summary>		
        public string Provider
        {
            get { return m_sProvider; }
            set { m_sProvider = value; }

        }
        public string ConnectionString
        {
            get { return m_connectionString; }
            set { m_connectionString = value; }

        }
        /// <summary>
        /// Devuelve, como texto, la cadena de conexión
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (m_connectionString == null)
                return "";
            else
                return m_connectionString;
        }
        /// <summary>
        /// Obtiene el protocolo de conexión que se está empleando dentro de la cadena de conexión
        /// </summary>
        /// <param name="connectionString">Cadena de conexión</param>
        /// <returns></returns>
        internal string DetectProvider(string connectionString)
        {
            string sProvider = "";
            int nPos = connectionString.ToUpper().IndexOf(StringTable.di(73529), 0);
            if (nPos < 0)
            {
                throw new System.Exception(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(73548)), connectionString));
            }
            string sProto = connectionString.Substring(nPos + 9);
            string[] tsProto;
            tsProto = sProto.Split(new char[] { ';' });
            if (tsProto[0].ToUpper().IndexOf(StringTable.di(73671)) >= 0)
                sProvider = StringTable.di(73698);
            else if (tsProto[0].ToUpper().IndexOf(StringTable.di(73711)) >= 0)
                sProvider = StringTable.di(73728);
            else if (tsProto[0].ToUpper().IndexOf(StringTable.di(73747)) >= 0)
                sProvider = StringTable.di(73762);
            else
            {
                throw new System.Exception(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(73775)), tsProto[0]));
            }
            return sProvider;

        }
        /// <summary>
        /// Abre una ventana de edición de estas propiedades de datos
        /// </summary>
        public void EditarAtributos()
        {
            //Para editar la información de la conexión, llamaremos 
            //al programa que permite editar de esta forma la cadena de conexión
            string dirTemp = System.IO.Path.GetTempPath();
            string sFichero = dirTemp + StringTable.di(73846);
            guardarConexion(sFichero, m_connectionString);
            abrirFichero(sFichero);
            // Only the last line of the file is taken as the connection string.
            m_connectionString = getConexion(sFichero);
            //Establecemos que el proveedor será el que está indicado en la cadena
            m_sProvider = DetectProvider(m_connectionString);
            System.IO.File.Delete(sFichero);
        }
        /// <summary>
        /// Blocks by polling until the editor process exits; a start failure only shows a message
        /// and the old file content is read back.
        /// </summary>
        private void abrirFichero(string filepath)
        {
            try
            {
                // Create the ProcessStartInfo using the filename as the arument.
                ProcessStartInfo startInfo = new ProcessStartInfo(filepath);
                startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(filepath);
                Process myProcess = Process.Start(startInfo);
                //mientras no haya terminado no continúa el proceso
                while (myProcess.HasExited == false)
                { }
                //recogemos el valor soltado
                int result = myProcess.ExitCode;
                return;
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.DialogResult sanere = System.Windows.Forms.MessageBox.Show(StringTable.di(73871) + filepath);
                return;
            }
        }
        private string getConexion(string filepath)
        {
            string sTmpConn = "";
            System.IO.TextReader srConn = System.IO.File.OpenText(filepath); //creation of the streamreader object
            while (srConn.Peek() != -1)
            {
                sTmpConn = srConn.ReadLine();
            }
            srConn.Close();
            return sTmpConn;
        }
        /// <summary>
        /// Written as Unicode with two header lines before the string, the layout expected by the
        /// link-file editor.
        /// </summary>
        private void guardarConexion(string pathfile, string m_sConexion)
        {
            System.IO.StreamWriter sr = new System.IO.StreamWriter(pathfile, false, System.Text.Encoding.Unicode);
            sr.WriteLine(StringTable.di(73918));
            sr.WriteLine(StringTable.di(73933));
            sr.WriteLine(m_sConexion);
            sr.Flush();
            sr.Close();
        }

    }
}
