/*
 * A dockable GPS console that works as a passive view: toolbar clicks only raise the IGPSViewer
 * events, and whoever handles them answers by calling back ShowConnectedDevice, ShowDisconnected,
 * ShowGpsIcon, ShowGpsProperties or CenterView. The connect button swaps its Click handler between
 * BeginConnect and BeginDisconnect, so the attached handler must stay in step with its caption.
 * While "Mostrar" is checked, PaintBearingIcon hangs on the document's VisualizationEndPaint and
 * draws the bearing icon at LastPosition. GPX track points are pushed out one by one through
 * SendPointGPX, and the device search runs UpdateGPS on a BackgroundWorker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.GPS.Gps;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.GPS.Properties;
using ZenlaVo.Common.DinaMap.Preferences;
using DotSpatial.Positioning;
using System.Collections.Generic;
using ZenlaVo.Common.Vector.StdLocalGPXSource;
using System.ComponentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS
{
    public partial class FormDockedGPS : DockedForm, IGPSViewer
    {
        #region Static and Constant fields

        private static string MSG_Connect = "Conectar";
        private static string MSG_ConnectedTo = "Conectado a '{0}'. Esperando datos...";
        private static string MSG_Connecting = "Conectando";
        private static string MSG_Disconnect = "Desconectar";
        /// <summary>
        /// Besides being a caption, this text works as a state marker: ShowDisconnected compares
        /// the button text with it to decide whether to swap the Click handler back to
        /// BeginConnect.
        /// </summary>
        private static string MSG_Disconnecting = "Desconectando";
        private static string MSG_Digitize = "Digitalizar";
        private static string MSG_EndDigitaze = "Terminar digitalización";
        private static string MSG_GPS_Properties = "Propiedades del GPS";

        private static string MSG_NumGPSDevice = "elementos encontrados";
        private static string MSG_SearchGPS = "Buscando dispositivos GPS dentro del rango ...";
        private static string MSG_SearchGPSEnd = "Búsqueda de dispositivos GPS finalizada";
        #endregion

        #region Fields

        private readonly Document document;
        /// <summary>
        /// Builds the projectors that move GPS points into the spatial reference of the selected
        /// visualization.
        /// </summary>
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IStatusMessage statusMessage;
        private readonly IFramework framework;
        private readonly IPreferencesManager preferencesManager;

        /// <summary>
        /// The value of the last chosen GpsPrecision, or 0 when the selected item is not a
        /// GpsPrecision.
        /// </summary>
        private int precision;

        /// <summary>
        /// Holds the properties window most recently opened by ShowGpsProperties, so that
        /// BeginDisconnect can close it.
        /// </summary>
        private FormPropertyEditor PropertyForm;
        #endregion

        #region Properties

        /// <summary>
        /// Null until ShowGpsIcon first runs, and PaintBearingIcon draws nothing while it is null;
        /// BearingIcon likewise draws nothing when null.
        /// </summary>
        private DoublePoint LastPosition { get; set; }
        private System.Drawing.Icon BearingIcon { get; set; }

        #region IGPSViewer Members

        /// <summary>
        /// These events start with an empty delegate so they can be raised without a null check.
        /// </summary>
        public event Action SendPointRequested = delegate { };
        public event Action ConnectionRequested = delegate { };
        public event Action DisconnectionRequested = delegate { };
        public event Action ShowGpsRequested = delegate { };
        public event Action ShowCenterRequested = delegate { };
        public event Action ShowPropertiesRequested = delegate { };
        public event Action<int> PrecisionChangeRequested = delegate { };
        public event Action PreviousPointDeleted = delegate { };


        /// <summary>
        /// Mirrors buttonShow.Checked and is set only in UpdateShowPosition.
        /// </summary>
        public bool IsShowingGpsIcon { get; private set; }

        /// <summary>
        /// Unlike the events above, these two have no default handler, so a subscriber must be
        /// attached before a GPX file is sent or a device search is started.
        /// </summary>
        public event Action<DoublePoint> SendPointGPX;
        public event Action UpdateGPS;

        public void Show(bool enabled)
        {
            Enabled = enabled;
            Show();
        }

        /// <summary>
        /// Once this runs, the next click on the connect button goes to BeginDisconnect instead of
        /// BeginConnect.
        /// </summary>
        public void ShowConnectedDevice(string deviceName)
        {
            var message = string.Format(MSG_ConnectedTo, deviceName);
            ShowMessage(message);

            Util.SetEnabled(buttonConnect, true);
            Util.SetText(buttonConnect, MSG_Disconnect);
            Util.SetToolStripItemProperty(buttonConnect, "Image", Resources.player_stop);

            buttonConnect.Click -= this.BeginConnect;
            buttonConnect.Click += this.BeginDisconnect;

            Util.SetEnabled(buttonInformation, true);
            Util.SetEnabled(comboBoxPrecision, true);
        }

        /// <summary>
        /// Detaching PaintBearingIcon and redrawing removes the icon from the map. The handler is
        /// swapped back only when the caption shows that BeginDisconnect started the disconnection;
        /// after a failed connect the caption is still "Conectando" and BeginConnect is still
        /// attached.
        /// </summary>
        public void ShowDisconnected()
        {
            document.VisualizationEndPaint -= PaintBearingIcon;
            if (document.SelectedVisualization != null)
            {
                document.SelectedVisualization.Redraw();
            }

            ShowMessage(string.Empty);
            Util.SetEnabled(buttonConnect, true);

            if (buttonConnect.Text == MSG_Disconnecting)
            {
                buttonConnect.Click -= this.BeginDisconnect;
                buttonConnect.Click += this.BeginConnect;
            }
            Util.SetText(buttonConnect, MSG_Connect);
            Util.SetToolStripItemProperty(buttonConnect, "Image", Resources.player_play);

            Util.SetEnabled(buttonInformation, false);
            Util.SetEnabled(comboBoxPrecision, false);
            EnableActions(false);
        }

        /// <summary>
        /// Only stores the position and picks the icon; it does not redraw, so the icon moves on
        /// the next paint of the visualization.
        /// </summary>
        public void ShowGpsIcon(DoublePoint position, double bearing)
        {
            LastPosition = position;
            Azimuth azimuth = new Azimuth(bearing);
            this.BearingIcon = GetGpsIcon(azimuth);
        }

        /// <summary>
        /// Opens a new editor on each call; the information button stays disabled while the editor
        /// is shown and is enabled again when it closes.
        /// </summary>
        public void ShowGpsProperties(object gpsInterpreter)
        {
            PropertyForm = new FormPropertyEditor(gpsInterpreter);
            PropertyForm.Text = MSG_GPS_Properties;
            PropertyForm.TopMost = true;
            PropertyForm.Closed += delegate { EnableInformationButton(true); };
            PropertyForm.Shown += delegate { EnableInformationButton(false); };
            PropertyForm.Show();
        }

        public void ShowMessage(String message)
        {
            statusMessage.SendMessage(message);
            Util.SetText(labelStatus, message);
        }

        void IGPSViewer.Hide()
        {
            Hide();
        }

        public Boolean SendEnabled { get; set; }

        /// <summary>
        /// Set from outside during the device search and read by bw_RunWorkerCompleted to report
        /// how many devices were found.
        /// </summary>
        public int GetNumDevices
        {
            get;
            set;
        }

        bool IGPSViewer.Visible
        {
            get { return Visible; }
        }

        #endregion
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Runs once before any instance exists, so the MSG_ texts are handled before any of them
        /// is shown.
        /// </summary>
        static FormDockedGPS()
        {
            Helpers.TranslateMessages<FormDockedGPS>();
        }

        public FormDockedGPS(Document document, IGeoTrfFactory geoTrfFactory, IStatusMessage statusMessage, IFramework framework)
        {
            InitializeComponent();
            Helpers.Translate(this);

            this.document = document;
            this.geoTrfFactory = geoTrfFactory;
            this.statusMessage = statusMessage;
            this.framework = framework;
            this.preferencesManager = framework.PreferencesManager;

            // The whole form stays disabled unless the GPS preference enables it.
            Enabled = this.preferencesManager.Preferences.GPS.EnableGPS;

            this.buttonConnect.Click += this.BeginConnect;
            this.buttonInformation.Click += delegate { ShowDeviceProperties(); };
            this.buttonShow.Click += delegate { UpdateShowPosition(); };
            this.timerCenter.Tick += delegate { CenterLocation(); };
            this.buttonSendPoint.Click += delegate { SendPoint(); };
            SetupPrecisions();
        }

        private void SetupPrecisions()
        {
            // The precision list is selected before PrecisionChanged is attached, so the initial
            // selection raises no PrecisionChangeRequested.
            if (comboBoxPrecision.ComboBox != null)
            {
                comboBoxPrecision.ComboBox.DataSource = GpsData.Precisions;
                comboBoxPrecision.SelectedIndex = 11;
                this.comboBoxPrecision.ComboBox.SelectedIndexChanged += PrecisionChanged;
            }
        }
        #endregion

        #region Overriden methods
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A user close only hides the form, so the instance and its event subscriptions
            // survive and it can be shown again.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
        #endregion

        #region Event handlers

        private void BeginConnect(Object sender, EventArgs e)
        {
            // The button stays disabled until ShowConnectedDevice or ShowDisconnected enables it
            // again.
            Util.SetEnabled(buttonConnect, false);
            Util.SetText(buttonConnect, MSG_Connecting);

            ConnectionRequested();
        }

        private void BeginDisconnect(Object sender, EventArgs e)
        {
            Util.SetEnabled(buttonConnect, false);
            Util.SetText(buttonConnect, MSG_Disconnecting);
            // The properties window is closed before the disconnection is requested.
            if (this.PropertyForm != null)
            {
                this.PropertyForm.Close();
            }
            DisconnectionRequested();
        }

        private void PrecisionChanged(Object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and in that case no change is
            // reported.
            if (comboBoxPrecision.SelectedIndex != -1)
            {
                var gpsPrecision = comboBoxPrecision.SelectedItem as GpsPrecision;
                precision = gpsPrecision != null ? gpsPrecision.Value : 0;

                PrecisionChangeRequested(precision);
            }
        }

        private void CenterLocation()
        {
            ShowCenterRequested();
        }

        private void SendPoint()
        {
            SendPointRequested();
        }

        private void ShowDeviceProperties()
        {
            ShowPropertiesRequested();
        }

        #endregion

        #region private methods
        private void EnableInformationButton(Boolean enable)
        {
            Util.SetEnabled(buttonInformation, enable);
        }

        private void UpdateShowPosition()
        {
            // With no selected visualization the click changes nothing, not even IsShowingGpsIcon.
            if (document.SelectedVisualization == null)
            {
                return;
            }

            IsShowingGpsIcon = buttonShow.Checked;

            if (IsShowingGpsIcon)
            {
                this.document.VisualizationEndPaint += PaintBearingIcon;
                ShowGpsRequested();
            }
            else
            {
                // Clearing the icon and redrawing after detaching the handler makes the last drawn
                // icon disappear.
                BearingIcon = null;
                this.document.VisualizationEndPaint -= this.PaintBearingIcon;
                this.document.SelectedVisualization.Redraw();
            }
        }

        private void PaintBearingIcon(Object sender, LayerPainterEventArgs e)
        {
            Visualization vis = e.Visualization;

            // Only the selected visualization gets the icon, even when other visualizations paint.
            if (vis != document.SelectedVisualization)
            {
                return;
            }

            if (LastPosition == null)
            {
                return;
            }

            // The point is reprojected into the view's SRID, as CenterView does, and a point
            // outside the visible pixel box is not drawn.
            DoublePoint position = LastPosition.SRID != vis.Trf.SRID ? geoTrfFactory.CreateProjector(LastPosition.SRID, vis.Trf.SRID, Mallas.REGCAN95).Trf(LastPosition) : LastPosition;
            IntPoint point = vis.Trf.VectorToViewer(position, vis.Trf.SRID);
            if (!vis.Trf.ViewerBox.Contains(point))
            {
                return;
            }

            Graphics graphics = (Graphics)e.Graphics;

            DrawIcon(point, graphics, BearingIcon);
        }

        /// <summary>
        /// Centers the icon on the point by subtracting half its size: a 32×32 icon at (100, 50) is
        /// drawn from (84, 34).
        /// </summary>
        private static void DrawIcon(IntPoint point, Graphics graphics, System.Drawing.Icon gpsIcon)
        {
            if (gpsIcon != null)
            {
                int x = point.X - (gpsIcon.Width >> 1);
                int y = point.Y - (gpsIcon.Height >> 1);
                graphics.DrawIcon(gpsIcon, x, y);
            }
        }

        private static System.Drawing.Icon GetGpsIcon(Azimuth azimuth)
        {
            System.Drawing.Icon icon;
            // The icon is looked up by the azimuth's "c" formatted text; a key missing from
            // GpsData.GpsIcons leaves the icon null, and DrawIcon then draws nothing.
            var iconKey = azimuth.ToString("c");
            GpsData.GpsIcons.TryGetValue(iconKey, out icon);
            return icon;
        }

        /// <summary>
        /// Recenters the selected visualization on the point, unless the point already lies in the
        /// central part of the current extent.
        /// </summary>
        public void CenterView(DoublePoint point)
        {
            if (document.SelectedVisualization == null || document.SelectedVisualization.CurrentExtension == null)
            {
                return;
            }

            Visualization vis = document.SelectedVisualization;
            if (vis.CurrentExtension.SRID != point.SRID)
            {
                var projector = geoTrfFactory.CreateProjector(point.SRID, vis.CurrentExtension.SRID, Mallas.REGCAN95);
                // The point is cloned before reprojection so the caller's point keeps its
                // coordinates and SRID.
                point = (DoublePoint)point.Clone();
                point = projector.Trf(point);
                point.SRID = vis.Trf.SRID;
            }

            // With CenterPercentage 60 the box is shrunk by 40/200 = 0.2 of its width and height,
            // and points inside that box leave the view alone. With CenterPercentage above 100 the
            // percentage is negative, DocumentContains returns false and the view always
            // recenters.
            if (DocumentContains(point, 100 - preferencesManager.Preferences.GPS.CenterPercentage))
            {
                return;
            }

            // The changed extension is assigned back through the CurrentExtension property rather
            // than only changed in place.
            var newExtension = vis.CurrentExtension;
            newExtension.CenterAt(point);
            vis.CurrentExtension = newExtension;
        }

        private Boolean DocumentContains(DoublePoint point, double percentage)
        {
            if (percentage < 0)
            {
                return false;
            }

            var box = new BoxEntity(document.SelectedVisualization.CurrentExtension);
            box.Inflate(-box.Width * (percentage / 200), -box.Height * (percentage / 200));
            return box.Contains(point);
        }

        /// <summary>
        /// Disabling also unchecks "Mostrar"; painting is detached separately, by ShowDisconnected
        /// or UpdateShowPosition.
        /// </summary>
        public void EnableActions(Boolean enabled)
        {
            Util.SetEnabled(buttonShow, enabled);
            if (!enabled)
            {
                Util.SetToolStripItemProperty(buttonShow, "Checked", false);
            }

            Util.SetEnabled(buttonCenter, enabled);
            Util.SetEnabled(buttonSendPoints, enabled);
            Util.SetEnabled(buttonSendPoint, enabled);
            statusMessage.SendMessage(string.Empty);
        }
        #endregion

        private void buttonCenter_Click(object sender, EventArgs e)
        {
            // The timer runs only while "Centrar" is checked, and each tick raises
            // ShowCenterRequested.
            timerCenter.Enabled = buttonCenter.Checked;
        }

        private void buttonSendPoints_Click(object sender, EventArgs e)
        {
            SendEnabled = buttonSendPoints.Checked;
        }

        private void buttonGPX_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The whole file is read as text and parsed, and its track points are sent.
                GpxVectorLayer layer = new GpxVectorLayer(System.IO.File.ReadAllText(this.openFileDialog.FileName));
                SendPoints(layer.Trkpts);
            }
        }

        private void SendPoints(IList<DoublePoint> points)
        {
            // Points are sent only while the active command is a digitizer; otherwise the file is
            // ignored.
            if (!(framework.CommandManager.ActiveCommand is IDigitizer))
            {
                return;
            }

            foreach (var point in points)
            {
                SendPointGPX(point);
            }

            // The view follows the last point only when more than one point was sent.
            if (points.Count > 1)
            {
                if (document.SelectedVisualization.CurrentExtension != null)
                {
                    CenterView(points[points.Count - 1]);
                }
            }

            // Raised after every send, even for an empty point list.
            PreviousPointDeleted();
        }

        private void buttonSendPoints_CheckStateChanged(object sender, EventArgs e)
        {
            buttonSendPoints.Text = buttonSendPoints.CheckState == CheckState.Checked ? MSG_EndDigitaze : MSG_Digitize;

        }


        private void toolStripButtonUpdate_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled until bw_RunWorkerCompleted enables them again, so a
            // search cannot start while another is running.
            buttonConnect.Enabled = false;
            toolStripButtonUpdate.Enabled = false;                       
            ShowMessage(MSG_SearchGPS);
            backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // UpdateGPS runs on the worker's thread, not the UI thread.
            UpdateGPS();
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowMessage(MSG_SearchGPSEnd + " " + GetNumDevices + " " + MSG_NumGPSDevice);
            buttonConnect.Enabled = true;
            toolStripButtonUpdate.Enabled = true;
        }
    }
}
