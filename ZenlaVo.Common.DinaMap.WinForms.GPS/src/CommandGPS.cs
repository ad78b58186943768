/*
 * Connects a GPS manager to the map UI as a command. Its enabled flags start from the GPS
 * manager's state and then follow the GPS preference each time preferences change. Activating the
 * command also activates the GPS manager. When trail painting is set, the command listens for
 * position changes and keeps a short list of recent distinct positions. After each paint of the
 * selected visualization, it draws that list as a line with marks.
 */
using System;
using System.Linq;

using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS
{
    public class CommandGPS : CommandUI
    {
        private readonly IPreferencesManager preferencesManager;
        private readonly VisualVectorLayerSettingsUI drawingSettingsUI;
        private readonly bool paintTrail;
        /// <summary>
        /// Holds recent positions, oldest first. SaveTrail fills it and PaintTrail draws it.
        /// </summary>
        private readonly DoubleLine mpoint = new DoubleLine();

        public CommandGPS(IFramework framework, IGPSManager gpsManager) : base(framework)
        {
            this.GpsManager = gpsManager;

            this.Enabled = GpsManager.Enabled;
            this.EnabledWithVisualization = GpsManager.Enabled;
            this.preferencesManager = framework.PreferencesManager;
            // This subscription keeps both enabled flags in step with later preference edits,
            // while their first values come from the GPS manager.
            preferencesManager.PreferencesChanged += PreferencesChanged;
            if (this.paintTrail)
            {
                this.drawingSettingsUI = new VisualVectorLayerSettingsUI()
                {
                    LineVisible = true,
                    LineColor = System.Drawing.Color.Red,
                    LineWidth = 3,
                    SymbolVisible = true,
                    MarksVisible = true,
                    MarksLineColor = System.Drawing.Color.Blue,
                    MarksFillColor = System.Drawing.Color.Chocolate,
                    MarksNumberingVisible = false
                };

                this.GpsManager.PositionChanged += SaveTrail;
            }
        }

        public IGPSManager GpsManager { get; private set; }

        public override void OnActivated()
        {
            base.OnActivated();
            this.GpsManager.Activate();
        }

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            base.OnVisualizationEndPaint(e);

            // Only the selected visualization gets the trail, so other visualizations painted in
            // the same pass are left as they are.
            if (e.Visualization != base.Document.SelectedVisualization)
                return;

            PaintTrail(e);
        }

        private void SaveTrail(ZenlaVo.Common.Types.Geometry.DoublePoint point)
        {
            // A position equal to the last one is dropped. The list holds at most 31 points: at
            // 31, the oldest is removed and the new one added, so the count stays at 31.
            if (mpoint.Count > 0)
            {
                if (point.Equals(mpoint.Last()))
                    return;
                if (mpoint.Count > 30)
                    mpoint.RemoveAt(0);
            }
            mpoint.Add(point);
        }

        private void PaintTrail(LayerPainterEventArgs e)
        {
            // With no saved positions there is nothing to draw, so painting is skipped until the
            // first position arrives.
            if (mpoint.Count < 1)
                return;
            new GeometryDrawing((System.Drawing.Graphics)e.Graphics, e.Visualization.Trf, base.Framework.GeometryLibrary, base.Framework.DataSourceManager, base.Framework.PreferencesManager).DrawGeometry((IGeometryShape)mpoint, drawingSettingsUI);
        }

        private void PreferencesChanged(object sender, EventArgs e)
        {
            bool enableGps = preferencesManager.Preferences.GPS.EnableGPS;
            base.Enabled = enableGps;
            base.EnabledWithVisualization = enableGps;
        }
    }
}
