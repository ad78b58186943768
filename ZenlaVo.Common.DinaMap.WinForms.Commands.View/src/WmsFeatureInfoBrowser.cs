using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{

    /// <summary>
    /// Documento para ver el GetFeatureInfo del Wms
    /// </summary>
    public class WmsFeatureInfoBrowser : IWmsFeatureInfoShower
    {
        #region Mensajes
        private static string MSG_INIT_ERROR = "Ocurrió un error al mostrar la información WMS.";
        private static string MSG_CLOSE_ERROR = "Ocurrió un error al terminar de mostrar la información WMS.";
        #endregion

        /// <summary>
        /// Constructor estático que traduce los mensajes
        /// </summary>
        static WmsFeatureInfoBrowser()
        {
            Helpers.TranslateMessages<WmsFeatureInfoBrowser>();
        }

        /// <summary>
        /// Constructor que crea la Lista de archivos a borrar
        /// </summary>
        public WmsFeatureInfoBrowser()
        {
            // Files2Delete is static, so every new instance replaces the shared list; names added
            // by an earlier instance and not yet deleted are no longer tracked.
            Files2Delete = new List<string>();
        }

        /// <summary>
        /// Lista de archivos a borrar.
        /// </summary>
        private static List<string> Files2Delete { get; set; }

        /// <summary>
        /// Muestra la info en el explorador del sistema operativo.
        /// </summary>
        /// <param name="layerNames">Lista de nombres de capas</param>
        /// <param name="featureInfo">Información de la capa seleccionada</param>
        public void ShowFeatureInfo(List<string> layerNames, IWmsFeatureInfo featureInfo)
        {
            try
            {
                // Writing, waiting and opening happen in this order so the external program is
                // never started on a file that does not exist yet.
                var fileName = WriteContent(featureInfo);
                WaitForFile(fileName);
                OpenFile(fileName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw new ApplicationException(MSG_INIT_ERROR, ex);
            }
        }

        /// <summary>
        /// Graba el el archivo temporal.
        /// </summary>
        /// <param name="featureInfo">Información GetFeatureInfo</param>
        /// <returns>Archcivo generado</returns>
        private static string WriteContent(IWmsFeatureInfo featureInfo)
        {
            var fileName = GetFileName(featureInfo);
            File.WriteAllText(fileName, featureInfo.Content);
            Files2Delete.Add(fileName);
            return fileName;
        }

        /// <summary>
        /// Obtiene el nombre y ruta del archivo.
        /// </summary>
        /// <param name="featureInfo">FeatureInfo</param>
        /// <returns>nombre y ruta</returns>
        private static string GetFileName(IWmsFeatureInfo featureInfo)
        {
            var ext = GetExtension(featureInfo.Format);
            // GetRandomFileName gives a name such as "abc12def.xyz" plus the extension, e.g.
            // "abc12def.xyz.txt" in the temp folder.
            return string.Format("{0}\\{1}.{2}", Path.GetTempPath(),
                                         Path.GetRandomFileName(), ext);
        }

        /// <summary>
        /// Obtiene la extensión.
        /// </summary>
        /// <param name="format">Formato del archivo</param>
        /// <returns>extensión que corresponde al formato</returns>
        private static string GetExtension(string format)
        {
            if (format.Equals("text/plain", StringComparison.InvariantCultureIgnoreCase))
            {
                return "txt";
            }
            // The format is expected as "type/subtype"; a value with no '/' makes exts[1] throw
            // IndexOutOfRangeException. Trailing dots and spaces are trimmed because Windows drops
            // them from file names, e.g. "html. " gives "html".
            var exts = format.Split(new[] { '/' });
            var ext = exts[1].TrimEnd('.', ' ');
            // Any subtype that holds a path-invalid character, or whose extension the shell flags
            // as able to run code, falls back to "txt" so the default program only ever receives a
            // viewer type.
            if (ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                AssocIsDangerous(Path.GetExtension("f." + ext)))
            {
                return "txt";
            }
            return ext;
        }

        /// <summary>
        /// Indica si el sistema considera ejecutable el tipo de archivo.
        /// </summary>
        /// <param name="pszAssoc">extensión con punto</param>
        /// <returns>true si el tipo de archivo puede ejecutar código</returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AssocIsDangerous(string pszAssoc);

        /// <summary>
        /// Espera que el archivo exista.
        /// </summary>
        /// <param name="fileName">nombre del archivo</param>
        private static void WaitForFile(string fileName)
        {
            // Busy-waits with no timeout; the loop only ends once File.Exists sees the file.
            while (!File.Exists(fileName))
            {
            }
        }

        /// <summary>
        /// Abre el archivo
        /// </summary>
        /// <param name="fileName">nombre del archivo</param>
        private static void OpenFile(string fileName)
        {
            var process = Process.Start(fileName);
            if (process != null)
            {
                // Exited is raised only when EnableRaisingEvents is true. Process.Start returns
                // null when the shell hands the file to an already running program, and then no
                // cleanup is hooked for it.
                process.EnableRaisingEvents = true;
                process.Refresh();
                process.Exited += Exit;
            }
        }

        /// <summary>
        /// Borra los archivos temporales.
        /// </summary>
        private static void DeleteFiles()
        {
            // Runs when any opened program exits and removes every pending file, including ones
            // another program may still have open; DeleteFile only logs failures, so one locked
            // file does not stop the rest.
            Files2Delete.ForEach(DeleteFile);
            Files2Delete.Clear();
        }

        /// <summary>
        /// Borra un archivo temporal.
        /// </summary>
        /// <param name="fileName">nombre del archivo</param>
        private static void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
        }

        /// <summary>
        /// Se ejecuta al salir del Browser.
        /// </summary>
        /// <param name="sender">Proceso que se esta ejecutando</param>
        /// <param name="e">EventArg</param>
        private static void Exit(object sender, EventArgs e)
        {
            // Files are deleted before the process is disposed, so a failure in Dispose does not
            // keep the files.
            DeleteFiles();
            try
            {
                var process = sender as Process;
                if (process != null)
                {
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw new ApplicationException(MSG_CLOSE_ERROR, ex);
            }
        }
    }
}
