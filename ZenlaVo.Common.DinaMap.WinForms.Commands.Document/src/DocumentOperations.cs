/*
 * Shared static routines the document commands use to load and save .dmprj projects, to ask about
 * unsaved layer, external data-source and project changes, and to keep per-project view settings.
 * View settings live in two places: a per-user AmbientSettings.config keyed by project path, and
 * an optional .dmprjx beside each project, which wins on load. LoadDocument runs the save checks
 * in the order geometries, data sources, project, and a Cancel in any of them stops the load. The
 * XML serialization factory is a static field shared by all routines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Operaciones comunes a comandos para la gestión de documentos
    /// </summary>
    public static class DocumentOperations
    {
        static string MSG_OpeningProject = "Abriendo proyecto";
        static string MSG_LookingForChanges = "Comprobando cambios de datos";
        static string MSG_LookingStructureChanges = "Comprobando cambios en la configuración del proyecto";
        static string MSG_SavingProject = "Salvando archivo de configuración de proyecto";
        static string MSG_ConfirmSaveProject = "La configuración del proyecto ha cambiado.\n\n¿Desea salvar el proyecto?";
        static string MSG_ConfirmLayerChanges = "Se ha realizado cambios en los datos de las capas.\n\n¿Desea salvarlos?";
        static string MSG_ConfirmExternalLayerChanges = "Se ha realizado cambios en los datos de capas externas.\n\n¿Desea salvarlos?";
        static string MSG_SavingChanges = "Salvando cambios";        
        static string MSG_ReadingProject = "Leyendo archivo de configuración de proyecto";
        static string MSG_CantSaveVisorProjects = "La configuración leída es para un visor SilverLight y no puede salvarse.";
        static string MSG_CantSaveViewsConfig = "No se ha podido actualizar la configuración de vistas";

        /// <summary>
        /// Null until the first routine that needs it calls LoadXmlSerializationFactory. Every user
        /// checks for null first, and LoadDocument resolves it again on each load.
        /// </summary>
        static IXmlSerializationFactory xmlSerializationFactory;
        //Nombre de archivo de configuracion de visualizaciones
        private const string fileAmbientSettings = "AmbientSettings.config";

        static DocumentOperations()
        {
            Helpers.TranslateMessages(typeof(DocumentOperations));
        }

        /// <summary>
        /// Carga un documento.
        /// </summary>
        /// <param name="fileName">Fichero a cargar</param>
        /// <param name="document">Documento dónde se cargan datos</param>
        /// <param name="framework">Framework</param>
        /// <param name="async">Indica si la carga se reliza de forma asíncrona.</param>
        public static void LoadDocument(string fileName, DocumentModel.Document document, IFramework framework, bool async, bool readOnly = false)
        {
            // Handles pending window messages, such as repaints, before the notification region
            // opens and the save prompts appear.
            Application.DoEvents();
            // The using block ends the notification region on every path out, including the early
            // returns after a cancelled prompt or dialog.
            using (NotificationRegion notification = framework.Notification.Begin(MSG_OpeningProject))
            {
                notification.SendMessage(MSG_LookingForChanges);
                //Salvar las geometrias si han cambiado
                if (!SaveGeometriesIfModified(document, framework)) return;

                //Save Data Sources if modified
                if (!SaveDataSourcesIfModified(framework)) return;

                //Comprobamos que se han salvado los cambios en la configuracion
                notification.SendMessage(MSG_LookingStructureChanges);
                // SaveDocumentIfModified also stores the current document's view settings before
                // its prompt. The new file is loaded only after all three checks return true.
                if (!SaveDocumentIfModified(document, framework)) return;

                // A null or empty fileName opens a .dmprj open dialog. The dialog's out value then
                // replaces the caller's readOnly argument.
                if (String.IsNullOrEmpty(fileName))
                {
                    //Leer el archivo de proyecto a cargar
                    notification.SendMessage(MSG_ReadingProject);
                    fileName = Util.GetOpenFile(MSG_ReadingProject, "*.dmprj", out readOnly, true);
                    Application.DoEvents();
                }
                // Still empty after the dialog means the user cancelled, so nothing is loaded.
                if (string.IsNullOrEmpty(fileName))
                    return;

                // Comprobar la firma digital.
                document.IsSigned = framework.XmlSigning.VerifySignatureForUser(fileName);

                //Inicio de la carga del documento
                string infoMessage = MSG_OpeningProject + " " + fileName;
                notification.SendMessage(infoMessage);
                framework.Logger.Log(LoggerLevel.Info, infoMessage);

                // The companion view-settings file shares the project's name, so city.dmprj gives
                // city.dmprjx. A missing file becomes null, so GetAmbientSettings falls back to
                // the AppData store.
                string ambientFileName = Path.ChangeExtension(fileName, ".dmprjx");
                if (!File.Exists(ambientFileName))
                    ambientFileName = null;

                LoadXmlSerializationFactory();

                Dictionary<string, DocumentAmbientSettings> dicAmbientSettings = LoadAmbientSettings();
                DocumentAmbientSettings ambientSettings = GetAmbientSettings(fileName, ambientFileName, dicAmbientSettings);

                if (async)
                    document.BeginLoadDocument(fileName, ambientSettings, readOnly);
                else
                    document.LoadDocument(fileName, ambientSettings, readOnly);
            }
        }

        private static void LoadXmlSerializationFactory()
        {
            xmlSerializationFactory = IoC.Resolve<IXmlSerializationFactory>();
        }

        /// <summary>
        /// Picks the view settings in this order: the .dmprjx file when ambientFileName names an
        /// existing file, then the store entry whose key equals fileName, then null. A dictionary
        /// from LoadAmbientSettings uses the default case-sensitive string comparison, so a
        /// differently cased path finds no entry.
        /// </summary>
        public static DocumentAmbientSettings GetAmbientSettings(string fileName, string ambientFileName, Dictionary<string, DocumentAmbientSettings> dicAmbientSettings)
        {
            DocumentAmbientSettings ambientSettings = null;
            if (!string.IsNullOrEmpty(ambientFileName) && File.Exists(ambientFileName))
            {
                if (xmlSerializationFactory == null)
                    LoadXmlSerializationFactory();

                // Errors while deserializing here are not caught and reach the caller, unlike in
                // LoadAmbientSettings.
                ambientSettings = xmlSerializationFactory.CreateXmlSerialization().DeserializeFromFile<DocumentAmbientSettings>(ambientFileName);
            }
            else if (!string.IsNullOrEmpty(fileName) && dicAmbientSettings.ContainsKey(fileName))
                ambientSettings = dicAmbientSettings[fileName];
            return ambientSettings;
        }

        /// <summary>
        /// Reads the store at ApplicationData\ProductName\AmbientSettings.config into a dictionary
        /// keyed by PathProject. A missing file gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, DocumentAmbientSettings> LoadAmbientSettings()
        {
            Dictionary<string, DocumentAmbientSettings> dicAmbientSettings = new Dictionary<string, DocumentAmbientSettings>();
            string fileAmbientConfig = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName), fileAmbientSettings);
            
            if (File.Exists(fileAmbientConfig))
            {
                if (xmlSerializationFactory == null)
                    LoadXmlSerializationFactory();

                IXmlSerialization xmlSerialization = xmlSerializationFactory.CreateXmlSerialization();
                // Any exception is swallowed. A failed read returns an empty dictionary, and a
                // failure part way through, such as a duplicate or null PathProject in Add, keeps
                // only the entries added before it.
                try
                {
                    ListAmbientSettings list = xmlSerialization.DeserializeFromFile<ListAmbientSettings>(fileAmbientConfig);
                    foreach (DocumentAmbientSettings documentSettings in list.Documents)
                        dicAmbientSettings.Add(documentSettings.PathProject, documentSettings);
                }
                catch {}
            }

            return dicAmbientSettings;
        }

        /// <summary>
        /// Salva el documento
        /// </summary>
        /// <param name="document">Documento a salvar</param>
        /// <param name="framework"></param>
        public static void SaveDocument(DocumentModel.Document document, IFramework framework ,bool forceSave = false)
        {

            // Visor projects are refused with an exception. SaveDocumentIfModified returns before
            // reaching here for them, but CommandSaveDocumentConfig calls this directly.
            if (document.IsForVisor)
                throw new Exception(MSG_CantSaveVisorProjects);

            // Si situad un nombre en el proyecto lo salvamos en el mismo archivo sin mostrar cuadro de dialogo
            string fileName = document.ProjectFileName;
            // A project without a file name asks for one, and cancelling that dialog returns
            // without saving or signing.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Util.GetSaveFile(MSG_SavingProject, "*.dmprj");
                if (string.IsNullOrEmpty(fileName)) return;
            }

            document.SaveDocument(fileName, forceSave);
            // The file is signed only after it has been written, and only when LoadDocument found
            // the loaded project's signature valid.
            if (document.IsSigned)
                framework.XmlSigning.SignXmlDocument(fileName);
        }

        /// <summary>
        /// Works only for a named project, from which it derives the .dmprjx path; an unnamed
        /// project is skipped silently.
        /// </summary>
        public static void SaveDocumentAmbientSettings(DocumentModel.Document document, bool saveDmprjx = false)
        {
            string fileName = document.ProjectFileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = Path.ChangeExtension(fileName, ".dmprjx");
                SaveAmbientSettings(fileName, document, saveDmprjx);
            }
        } 

        /// <summary>
        /// Builds one settings object from each visualization's GetAmbientSettings, replaces or
        /// adds the project's entry in the store, and rewrites the whole store. With saveDmprjx it
        /// also writes the settings to pathDmprjx. The store key is document.ProjectFileName, not
        /// pathDmprjx, and nothing is written when that name is empty.
        /// </summary>
        public static void SaveAmbientSettings(string pathDmprjx, DocumentModel.Document document, bool saveDmprjx = false)
        {
            //Directorio configuracion de la aplicacion (APPDATA)
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string productName = System.Windows.Forms.Application.ProductName;
            //Archivo de visualizaciones
            string fileAmbientConfig = Path.Combine(Path.Combine(appData, productName), fileAmbientSettings);

            DocumentAmbientSettings documentSettings = new DocumentAmbientSettings { PathProject = document.ProjectFileName };
            documentSettings.Visualizations.AddRange(document.Visualizations.Select(view => view.GetAmbientSettings()));

            if (!string.IsNullOrEmpty(documentSettings.PathProject))
            {
                Dictionary<string, DocumentAmbientSettings> dicAmbientSettings = LoadAmbientSettings();
                if (dicAmbientSettings.ContainsKey(documentSettings.PathProject))
                    dicAmbientSettings[documentSettings.PathProject] = documentSettings;
                else
                    dicAmbientSettings.Add(documentSettings.PathProject, documentSettings);

                // CreateDirectory does nothing when the folder exists, and File.Delete does not
                // throw for a missing file, so the first save works with neither present. The
                // store is then written fresh from the merged dictionary.
                Directory.CreateDirectory(Path.GetDirectoryName(fileAmbientConfig));
                File.Delete(fileAmbientConfig);
                ListAmbientSettings list = new ListAmbientSettings();

                foreach(var kv in dicAmbientSettings)
                    list.Documents.Add(kv.Value);
                
                if (xmlSerializationFactory == null)
                    LoadXmlSerializationFactory();

                IXmlSerialization xmlSerialization = xmlSerializationFactory.CreateXmlSerialization();
                xmlSerialization.SerializeToFile(list, fileAmbientConfig);

                if (saveDmprjx)
                    try
                    {
                        // PathProject is cleared only after the store has been serialized, so the
                        // store keeps its key while the .dmprjx copy carries no project path. A
                        // failure here is logged and not rethrown.
                        documentSettings.PathProject = null;
                        xmlSerialization.SerializeToFile(documentSettings, pathDmprjx);
                    }
                    catch (Exception ex) { Util.Logger.Log(MSG_CantSaveViewsConfig, ex); }
            }
        }

        /// <summary>
        /// Comprueba si el proyecto ha sido modificado y en ese caso pregunta si se quiere salvar
        /// </summary>
        /// <param name="document">Documento a comprobar</param>
        /// <param name="framework">Framework</param>
        /// <returns>true cuando se ha salvado el documento o no era necesario hacerlo; false cuando el documento no se ha guardado</returns>
        public static bool SaveDocumentIfModified(DocumentModel.Document document, IFramework framework)
        {

            // Guardamos los datos de la parte ambiente.
            DocumentOperations.SaveDocumentAmbientSettings(document);

            // The view settings were already saved above, so read-only and visor projects keep
            // their views while skipping the modified-project prompt.
            if (document.ReadOnly)
                return true;

            // Proyectos para los visor del portal no deben salvarse.
            if (document.IsForVisor)
                return true;  // Siempre te deja cerrar el proyecto.

            //Comprobamos si el proyecto ha sido modificado y guardamos los cambios
            if (document.Modified)
            {
                // Cancel returns false to stop the caller, No returns true and drops the project
                // changes, and Yes saves through SaveDocument.
                DialogResult res = Util.YesNoCancelMsg(MSG_ConfirmSaveProject);
                // if it not answer
                if (res == DialogResult.Cancel)
                    return false;

                if (res == DialogResult.Yes)
                {
                    SaveDocument(document, framework);
                    // ProjectFileName is still empty when the save dialog for an unnamed project
                    // was cancelled, and that counts as not saved.
                    if (string.IsNullOrEmpty(document.ProjectFileName))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Guarda las capas que han sido modificadas en el proyecto
        /// </summary>
        /// <param name="document">Documento con las capas a comprobar</param>
        /// <param name="framework">Framework</param>
        /// <returns>true</returns>
        public static bool SaveGeometriesIfModified(DocumentModel.Document document, IFramework framework)
        {
            //Comprobamos que se han salvado los cambios en la lógica de negocio
            if (document.AnyLayerIsModified())
            {
                // Yes saves every layer and then calls Initialize on the undo/redo manager. No
                // returns true and leaves the layer edits unsaved. Cancel returns false, so
                // callers abort.
                DialogResult res = Util.YesNoCancelMsg(MSG_ConfirmLayerChanges);
                if (res == DialogResult.Cancel)
                    return false;

                if (res == DialogResult.Yes)
                {
                    using (framework.Notification.Begin(MSG_SavingChanges))
                    {
                        document.SaveAllLayers();
                        framework.UndoRedoManager.Initialize();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Guarda los datos externos que han sido modificados en el proyecto
        /// </summary>
        /// <param name="framework">Framework</param>
        /// <returns>true</returns>
        public static bool SaveDataSourcesIfModified(IFramework framework)
        {
            // Only non-internal sources whose provider is modified are collected. One prompt
            // covers them all, and an empty list returns true without asking.
            List<DataSource> idss = framework.DataSourceManager.GetDataSources().Where(ds => !ds.IsInternal && ds.Provider.Modified).ToList();
            
            if (idss.Count == 0)
                return true;

            DialogResult res = Util.YesNoCancelMsg(MSG_ConfirmExternalLayerChanges);
            if (res == DialogResult.Cancel) 
                return false;

            if (res == DialogResult.Yes)
            {
                using (framework.Notification.Begin(MSG_SavingChanges))
                {
                    // Providers are saved in list order. An exception from one ends the loop,
                    // leaves the remaining sources unsaved and reaches the caller.
                    foreach (var ds in idss)
                        ds.Provider.SaveChanges();
                }
            }

            return true;
        }
    }
}
