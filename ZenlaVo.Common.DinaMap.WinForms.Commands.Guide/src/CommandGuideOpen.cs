/*
 * Replaces the document's guide layer with one loaded from a file the user picks. Activation first
 * ends any pending edit in the guide data viewer. If the current guide layer then reports changes,
 * the user is asked to save: Cancel stops the command, Yes saves, and No goes on without saving.
 * After the file dialog returns OK, the old guide layer is taken out of every visualization and
 * the guide selection is cleared. CommandOpenVectorFile then adds the new file as the guide layer,
 * and its Enabled state decides whether this command is enabled.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideOpen : CommandGuideBase
    {
        private static string MSG_Description;
        private static string MSG_GuideLayerChangedAskSave;
        private static string MSG_ShapeFiles;
        private static string MSG_CroquisFiles;

        private readonly CommandOpenVectorFile commandOpenVectorFile;

        static CommandGuideOpen()
        {
            MSG_Description = "Abrir archivo";
            MSG_GuideLayerChangedAskSave = "El contenido de la capa guía ha cambiado. ¿Quiere salvar los cambios?";
            MSG_ShapeFiles = "Archivos SHAPE (*.shp)";
            MSG_CroquisFiles = "Archivos CROQUIS WKT (*.xml)";

            Helpers.TranslateMessages<CommandGuideOpen>();
        }

        public CommandGuideOpen(IFramework framework, IGuideLayerManager guideLayerManager, CommandOpenVectorFile commandOpenVectorFile)
            : base(framework, guideLayerManager)
        {
            this.commandOpenVectorFile = commandOpenVectorFile;

            Description = MSG_Description;
            Enabled = true;
        }

        protected override bool CanEnable()
        {
            return commandOpenVectorFile.Enabled;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Pending edits are ended before IsModified is checked, so the save prompt also counts
            // those edits.
            GuideLayerManager.DataViewer.EndEdit();

            var currentGuideLayer = Document.GuideLayer;
            if (currentGuideLayer != null && currentGuideLayer.IsModified())
            {
                var dlgResult = Util.YesNoCancelMsg(MSG_GuideLayerChangedAskSave);
                if (dlgResult == DialogResult.Cancel)
                {
                    return;
                }

                if (dlgResult == DialogResult.Yes)
                {
                    currentGuideLayer.Save();
                }
            }

            // The filter string alternates description and pattern. XML sketch files are always
            // offered, and the shapefile pair is appended only outside croquis mode.
            string filter = MSG_CroquisFiles + "|*.xml";

            if (!IsCroquisMode)
            {
                filter += "|" + MSG_ShapeFiles + "|*.shp";
            }

            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = filter;
                openFileDialog.SupportMultiDottedExtensions = true;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Removal happens only after OK, so cancelling the file dialog leaves the
                    // existing guide layer and its selection untouched.
                    RemoveGuideLayer();

                    commandOpenVectorFile.AddGuideLayer(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Does nothing when no guide layer is loaded; otherwise it detaches the layer from each
        /// visualization and then clears the guide selection.
        /// </summary>
        private void RemoveGuideLayer()
        {
            var guideVectorLayer = Document.GuideLayer;
            if (guideVectorLayer != null)
            {
                Document.Visualizations.ForEach(v => v.RemoveVectorLayer(guideVectorLayer));

                GuideLayerManager.ClearSelection();
            }
        }
    }
}
