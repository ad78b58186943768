/*
 * Implements a hover-and-click info tool for a vector layer. While the tool is active, it tracks
 * the geometry under the mouse, paints it highlighted and, on mouse up, shows that geometry's
 * information in a floating form. The target layer is the static CommandLayer when it is set,
 * otherwise the document's selected vector layer. The geometries inside the view box are fetched
 * on the first mouse move and cached in rGeometries, transformed to the document SRID. Activation,
 * a real SRID change and any visualization extent change drop both the cache and the current hit,
 * so the next move rebuilds them.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandShowInfo : CommandUI
    {
        /// <summary>
        /// When set, this replaces the selected vector layer as the target for every instance, and
        /// it keeps CanEnable true even with no layer selected.
        /// </summary>
        public static VectorLayer CommandLayer;
        private static string MSG_Description = "Crea una nueva línea en la capa guía con los atributos heredados de la capa padre y geometría vacía";
        private readonly IDataSourceManager dataSourceManager;
        private readonly IPreferencesManager preferencesManager;
        private readonly IGeometryLibrary library;
        protected VectorLayer rLayer;
        private VisualVectorLayer vlayer;
        /// <summary>
        /// Cache of the target layer's geometries in the current view box, in document SRID; null
        /// means it is rebuilt on the next mouse move.
        /// </summary>
        protected System.Collections.Generic.IList<IGeometryEntity> rGeometries;
        /// <summary>
        /// Geometry currently under the cursor, or null; the highlight is drawn from it and mouse
        /// up shows its information.
        /// </summary>
        protected IGeometryEntity rGeometry;
        private readonly FormShowInfo _form;

        static CommandShowInfo()
        {
            Helpers.TranslateMessages<CommandShowInfo>();
        }

        public CommandShowInfo(IFramework framework)
            : base(framework)
        {
            _form = new FormShowInfo(framework);
            dataSourceManager = framework.DataSourceManager;
            preferencesManager = framework.PreferencesManager;
            library = framework.GeometryLibrary;
            CommandType = CommandType.OneAction;
            EnabledWithVisualization = true;
        }

        public override void OnSRIDChanged(int fromSRID, int toSRID)
        {
            // Cache and hit are cleared only when the SRID really differs, because the cached
            // shapes were transformed under the previous one.
            if (fromSRID != toSRID)
            {
                rGeometries = null;
                rGeometry = null;
            }
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
        }

        public override void OnParentLayerChanged(VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);
            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            if (CommandLayer != null)
                return true;
            if (Document.SelectedVectorLayer != null)
                return true;
            return false;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (CommandLayer != null)
                rLayer = CommandLayer;
            else
                rLayer = Document.SelectedVectorLayer;
            // Configura la visualización de la capa.
            if (rLayer != null)
            {
                //  Busca la capa en la extensión de visualización.
                vlayer = Document.SelectedVisualization.SearchVectorLayer(rLayer);
            }
            // Cleared so the first mouse move rebuilds the cache for the layer just resolved, and
            // the repaint removes any highlight left over from an earlier activation.
            rGeometries = null;
            rGeometry = null;
            Paint();
        }

        protected void Paint()
        {
            CommandManager.RedrawCurrentBitmap();
        }

        public override void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e)
        {
            base.OnVisualizationExtensionChanged(e);
            rGeometries = null;
            rGeometry = null;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Converts the mouse pixel position into map coordinates for hit-testing; the view is
            // repainted on every move so the highlight follows the cursor.
            DoublePoint point = Trf.ViewerToVector(e.X, e.Y);
            Select(point);
            Paint();
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (rGeometry == null)
                return;

            IGeometryEntity geometry = rGeometry;
            // The layer is resolved again here instead of reusing rLayer, so a CommandLayer set or
            // cleared after activation decides which layer the form reports.
            VectorLayer layer = CommandLayer ?? Document.SelectedVectorLayer;
            
            if (!_form.Visible)
            {
                _form.Show();
            }
            // The grid's previous object is cleared and the grid refreshed before ShowInfo fills
            // it for the new geometry.
            _form.PropertyGrid.SelectedObject = null;
            _form.PropertyGrid.Update();
            _form.ShowInfo(layer, geometry);
        }

        private void Select(DoublePoint point)
        {
            // Selecciona las geometrías de la extensión actual.
            if (rGeometries == null && vlayer != null && vlayer.IsVisibleInExtension())
            {
                rGeometries = new System.Collections.Generic.List<IGeometryEntity>();
                foreach (IGeometryEntity geometry in rLayer.GetGeometriesContainedInBox(Trf.VectorBox, Trf.SRID))
                {
                    // NOTA: Se guardan en el SRID del documento para mejorar la velocidad de captura.
                    rGeometries.Add(Trf.FastTrfGroup.TransformToDocumentSRID(geometry));
                }
            }

            if (rGeometries == null)
                return;

            // Selecciona la geometría bajo el cursor.
            foreach (IGeometryEntity geometry in rGeometries)
            {
                // The first containing geometry in cache order is taken, so overlapping shapes
                // later in the list are not picked at that point.
                if (library.Contains(geometry.Shape, point) == true)
                {
                    // La geometría es la misma que la actual.
                    if (rGeometry != null && rGeometry.ID == geometry.ID)
                        return;
                    // Es una geometría distinta a la actual.
                    rGeometry = geometry;
                    return;
                }
            }
            // Ninguna geometría bajo el cursor.
            rGeometry = null;
        }

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            // Pinta la geometría seleccionada.
            base.OnVisualizationEndPaint(e);
            // Nothing is drawn on other visualizations or while the command's State is None.
            if (e.Visualization != Document.SelectedVisualization || State == CommandState.None)
                return;
            if (rGeometry == null)
                return;
            // Dibujo de la geometría completa. Ajustes fijos.
            GeometryDrawing drawing = new GeometryDrawing((Graphics)e.Graphics, Trf, library, dataSourceManager, preferencesManager);
            // A settings object is created and disposed on each paint; the highlight is a solid
            // crimson fill with a white outline of width 4, whatever the layer's own style.
            using (VisualVectorLayerSettingsUI drawingSettingsUI = new VisualVectorLayerSettingsUI())
            {
                drawingSettingsUI.FillVisible = true;
                drawingSettingsUI.FillStyle = BrushStyle.Sólido;
                drawingSettingsUI.SolidBrush.Color = Color.Crimson;
                drawingSettingsUI.LineVisible = true;
                drawingSettingsUI.LineColor = Color.White;
                drawingSettingsUI.LineWidth = 4;
                drawing.DrawGeometry(rLayer, rGeometry, drawingSettingsUI);
            }
        }
    }
}
