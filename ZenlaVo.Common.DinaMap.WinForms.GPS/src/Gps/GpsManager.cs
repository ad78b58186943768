/*
 * Connects a GPS device to a map viewer and turns its fixes into map points. GPSManager subscribes
 * to the viewer's requests (connect, disconnect, precision, send, center, properties) and to the
 * device's NMEA events. Each fix that moves at least one meter updates the viewer's message and
 * icon, raises PositionChanged, and may emit a waypoint through NewVectorPoint. Waypoints are
 * throttled by a timer that reopens the canReceive gate, and filtered by a tolerance box around
 * the last sent point. GpsData builds static tables of compass-keyed icons and fifty precision
 * levels, which GpsPrecision formats for display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using DotSpatial.Positioning;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS.Gps {
    /// <summary>
    /// The device wrapper is created lazily on the first connect or update and reused after that.
    /// Its handlers are subscribed on connect and removed on disconnect, so the two calls must pair
    /// up.
    /// </summary>
    public class GPSManager : IGPSManager {
        private static string MSG_ConnectingWithGPS = "Conectando con dispositivo GPS...";
        private static string MSG_DisconnectingGPS = "Desconectando el dispositivo GPS...";
        /// <summary>
        /// Placeholders are the raw position, latitude, longitude, UTM zone, UTM X and Y rounded to
        /// two decimals, and the NMEA horizontal dilution of precision.
        /// </summary>
        private static string MSG_POSITION = "{0}   {1}   {2}   UTM Zona {3}   X {4}   Y {5}   Precisión {6}";

        private const Srid SUPPORTED_SRID = Types.Geometry.Srid.WGS84;
        private const FixMethod INVALID_FIX_METHOD = FixMethod.Invalid;

        /// <summary>
        /// Last fix that passed the one-meter filter in OnPositionChanged; it is reset on each
        /// successful connect.
        /// </summary>
        private Position lastGpsPosition;

        /// <summary>
        /// Every event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing subscribes.
        /// </summary>
        public event Action<double> BearingChanged = delegate { };
        public event Action<bool> ActivationChanged = delegate { };
        public event Action<bool> FixMethodChanged = delegate { };
        public event Action<DoublePoint> PositionChanged = delegate { };

        /// <summary>
        /// Raised only for points that IsTolerated accepts, whether they come from the timed or
        /// manual PointRequested path or from SendPoint.
        /// </summary>
        public event Action<DoublePoint> NewVectorPoint = delegate { };

        private readonly Document document;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IPreferencesManager preferencesManager;

        private DoublePoint LastPosition { get; set; }
        /// <summary>
        /// Clone of the last point emitted through NewVectorPoint. IsTolerated measures new points
        /// against it, and null lets the next point through unconditionally.
        /// </summary>
        private DoublePoint previousPosition;

        /// <summary>
        /// Interval and enabled state are set in CheckAndSendPoint, not here; each Elapsed tick
        /// reopens canReceive.
        /// </summary>
        private readonly Timer wayPointTimer;
        /// <summary>
        /// Gate for sending points automatically. It starts false, so nothing is sent automatically
        /// until the first tick or until the interval preference disables the timer.
        /// </summary>
        private bool canReceive = false;

        static GPSManager() {
            Helpers.TranslateMessages<GPSManager>();
        }

        public GPSManager(IPreferencesManager preferencesManager, IGPSViewer gpsViewer, Document document, IGeoTrfFactory geoTrfFactory) {
            this.document = document;
            this.geoTrfFactory = geoTrfFactory;

            this.preferencesManager = preferencesManager;
            preferencesManager.PreferencesChanged += PreferencesChanged;

            SetupGpsViewer(gpsViewer);

            wayPointTimer = new Timer();
            // With no SynchronizingObject, System.Timers.Timer raises Elapsed on a thread-pool
            // thread, so canReceive is written from outside the UI thread.
            wayPointTimer.Elapsed += (s, a) => WayPointTimerTick();
        }

        private void WayPointTimerTick() {
            canReceive = true;
        }

        public void Activate() {
            GpsViewer.Show(Enabled);
        }

        /// <summary>
        /// Errors are passed to ExceptionHandler and the viewer message is cleared. If the device
        /// is still Idle afterwards, Disconnect is called on it.
        /// </summary>
        public void Connect() {
            try {
                ConnectDevice();
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
                GpsViewer.ShowMessage(String.Empty);

                if (GpsDevice.Status == GPSDeviceStatus.Idle)
                    GpsDevice.Disconnect();
            }
        }

        private GPSDevice GpsDevice { get; set; }

        /// <summary>
        /// Assumes the device already exists, since only SetGpsDevice creates it.
        /// </summary>
        public void ChangePrecision(int precision) {
            GpsDevice.ChangePrecision(precision);
        }

        public void Deactivate() {
            GpsViewer.Hide();
        }

        public void Disconnect() {
            try {
                DisconnectDevice();
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
                GpsViewer.ShowMessage(String.Empty);
            }
        }

        /// <summary>
        /// Creates the device if needed, refreshes it and passes its device count to the viewer.
        /// </summary>
        private void UpdateGPS() {
            SetGpsDevice();

            GpsDevice.RefreshGPS();
            GpsViewer.GetNumDevices = GpsDevice.GetNumDevices();
        }

        /// <summary>
        /// Only acts from Idle, so repeated connect requests do not subscribe the handlers twice. A
        /// null Nmea after Connect puts the status back to Idle. Any exception shows the viewer as
        /// disconnected and is rethrown for Connect to handle.
        /// </summary>
        private void ConnectDevice() {
            SetGpsDevice();

            if (GpsDevice.Status != GPSDeviceStatus.Idle)
                return;

            GpsViewer.ShowMessage(MSG_ConnectingWithGPS);

            try {
                GpsDevice.Connect();

                if (GpsDevice.Nmea == null)
                {
                    GpsDevice.Status = GPSDeviceStatus.Idle;
                    GpsViewer.ShowDisconnected();
                }
                else
                {
                    // Resets the filter so the first fix of this session is compared with
                    // Position.Empty, not with a fix from an earlier connection.
                    lastGpsPosition = Position.Empty;
                    GpsViewer.ShowConnectedDevice(GpsDevice.Nmea.Device.Name + " " + GpsDevice.Nmea.RecordingStream);
                    GpsDevice.Nmea.BearingChanged += OnBearingChanged;
                    GpsDevice.Nmea.FixMethodChanged += OnFixMethodChanged;
                    GpsDevice.Nmea.PositionChanged += OnPositionChanged;
                    // One-shot handler: the first received position enables the viewer's actions
                    // and then unsubscribes itself.
                    GpsDevice.Nmea.PositionReceived += EnableViewer;
                }
            } catch {
                GpsViewer.ShowDisconnected();
                throw;
            }
        }

        /// <summary>
        /// The simulator preference is read only when the device is created; later changes to it do
        /// not replace an existing device.
        /// </summary>
        private void SetGpsDevice() {
            if (GpsDevice == null) {
                GpsDevice = new GPSDevice(preferencesManager.Preferences.GPS.GPSSimulator);
            }
        }

        private void EnableViewer(object sender, PositionEventArgs e) {
            GpsDevice.Nmea.PositionChanged -= EnableViewer;
            GpsDevice.Nmea.PositionReceived -= EnableViewer;

            GpsViewer.EnableActions(true);
        }

        /// <summary>
        /// Handlers are removed before the device disconnects, so a later ConnectDevice adds them
        /// once. In C#, removing a handler that was never added has no effect.
        /// </summary>
        private void DisconnectDevice() {
            if (GpsDevice.Status == GPSDeviceStatus.Idle)
                return;

            GpsViewer.ShowMessage(MSG_DisconnectingGPS);

            if (GpsDevice.Nmea != null) {
                GpsDevice.Nmea.BearingChanged -= OnBearingChanged;
                GpsDevice.Nmea.FixMethodChanged -= OnFixMethodChanged;
                GpsDevice.Nmea.PositionChanged -= OnPositionChanged;
                GpsDevice.Nmea.PositionChanged -= EnableViewer;
                GpsDevice.Nmea.PositionReceived -= EnableViewer;
            }

            GpsDevice.Disconnect();

            GpsViewer.ShowDisconnected();
        }

        private void OnBearingChanged(object sender, AzimuthEventArgs e) {
            BearingChanged((double)e.Azimuth);
        }

        /// <summary>
        /// Actions are enabled for every fix method except Invalid.
        /// </summary>
        private void OnFixMethodChanged(object sender, FixMethodEventArgs args) {
            bool fixMethod = IsValidFixMethod(args.FixMethod);

            GpsViewer.EnableActions(fixMethod);
        }

        private static bool IsValidFixMethod(FixMethod fixMethod) {
            return fixMethod != INVALID_FIX_METHOD;
        }

        /// <summary>
        /// The fix is filtered, converted to a WGS84 point, projected into its UTM zone, reported,
        /// stored as LastPosition, offered as a waypoint, and finally raised. A fix 0.6 m from the
        /// last accepted one returns early without updating lastGpsPosition, so slow drift adds up
        /// until it reaches a meter.
        /// </summary>
        private void OnPositionChanged(object sender, PositionEventArgs e) {
            // Test if the distance is to minimal (We need meters to prevent this problem)
            Position position = e.Position;

            Distance distance = position.DistanceTo(lastGpsPosition, true);
            distance = distance.ToMeters();

            if (distance.Value < 1)
                return;

            lastGpsPosition = position;

            DoublePoint point = GetPoint(position);
            int utmSrid = SridInfo.GetUtmSRID(SridInfo.WGS84, point, geoTrfFactory);
            DoublePoint utmPoint = geoTrfFactory.CreateProjector(SridInfo.WGS84, utmSrid).Trf(point);

            //UTM wgs84 [zone] [X] [Y]
            string message = String.Format(MSG_POSITION, e.Position, position.Latitude, position.Longitude, SridInfo.GetUtmZoneFromSRID(utmSrid), Math.Round(utmPoint.X, 2), Math.Round(utmPoint.Y, 2), GpsDevice.Nmea.HorizontalDilutionOfPrecision);

            GpsViewer.ShowMessage(message);

            this.LastPosition = GetPoint(position);

            CheckAndSendPoint();

            if (GpsViewer.IsShowingGpsIcon)
                ShowGpsRequested();

            PositionChanged(LastPosition);
        }

        /// <summary>
        /// The waypoint interval preference is multiplied by 1000 to get timer milliseconds. The
        /// timer is touched only when that value differs from its current interval.
        /// </summary>
        private void CheckAndSendPoint() {

            // The selected visualization is redrawn on every accepted fix, before any sending
            // decision.
            document.SelectedVisualization.Redraw();

            var newIntervalTime = preferencesManager.Preferences.GPS.WayPointsRegTime * 1000;
            if (wayPointTimer.Interval != newIntervalTime)
            {
                // Example: a preference of 5 gives 5000, so the timer runs and reopens the gate
                // every five seconds. A value of 0 disables the timer and leaves the gate open, so
                // every accepted fix may send.
                if (newIntervalTime > 1)
                {
                    wayPointTimer.Interval = newIntervalTime;
                    wayPointTimer.Enabled = true;
                }
                else
                {
                    wayPointTimer.Enabled = false;
                    canReceive = true;
                }
            }

            // The gate closes after PointRequested even when IsTolerated rejects the point, so a
            // rejected point still uses up that tick.
            if (GpsViewer.SendEnabled && canReceive) {
                PointRequested();

                if (newIntervalTime >= 1) {

                    canReceive = false;
                }
            }
        }

        /// <summary>
        /// X holds longitude and Y holds latitude, both in decimal degrees, tagged with the WGS84
        /// SRID.
        /// </summary>
        private static DoublePoint GetPoint(Position gpsPosition) {
            return new DoublePoint((int)Srid.WGS84, gpsPosition.Longitude.DecimalDegrees, gpsPosition.Latitude.DecimalDegrees);
        }

        /// <summary>
        /// Also wired to the viewer's manual send request. It does nothing until a first fix has
        /// set LastPosition.
        /// </summary>
        private void PointRequested() {
            if (LastPosition == null || !IsTolerated(LastPosition)) 
                return;

            NewVectorPoint(LastPosition);
            previousPosition = (DoublePoint)LastPosition.Clone();
        }

        private void SetupGpsViewer(IGPSViewer gpsViewer) {
            this.GpsViewer = gpsViewer;

            GpsViewer.ConnectionRequested += Connect;
            GpsViewer.UpdateGPS += UpdateGPS;
            GpsViewer.DisconnectionRequested += Disconnect;
            GpsViewer.PrecisionChangeRequested += ChangePrecision;
            GpsViewer.SendPointRequested += PointRequested;
            GpsViewer.SendPointGPX += SendPoint;
            GpsViewer.ShowCenterRequested += ShowCenterRequested;
            GpsViewer.ShowGpsRequested += ShowGpsRequested;
            GpsViewer.ShowPropertiesRequested += ShowProperties;
            GpsViewer.PreviousPointDeleted += GpsViewerPreviousPointDeleted;
        }

        /// <summary>
        /// After the viewer deletes the previous point, the next point is accepted without a
        /// tolerance check.
        /// </summary>
        private void GpsViewerPreviousPointDeleted() {
            previousPosition = null;
        }

        /// <summary>
        /// Sets the SRID on the caller's own point object before testing it.
        /// </summary>
        private void SendPoint(DoublePoint point) {
            point.SRID = (int)Srid.WGS84;

            if (!IsTolerated(point)) return;

            NewVectorPoint(point);
            previousPosition = (DoublePoint)point.Clone();
        }

        private void ShowCenterRequested() {
            if (LastPosition != null) {
                GpsViewer.CenterView(LastPosition);
            }
        }

        /// <summary>
        /// Draws the icon at LastPosition with the current NMEA bearing. It runs on every accepted
        /// fix while the viewer shows the icon.
        /// </summary>
        private void ShowGpsRequested() {
            GpsViewer.ShowGpsIcon(LastPosition, (double)GpsDevice.Nmea.Bearing);
        }

        private void ShowProperties() {
            GpsViewer.ShowGpsProperties(GpsDevice.Nmea);
        }

        /// <summary>
        /// Returns 0 when there is no visualization or extension, so the tolerance box is not
        /// inflated. Tolerance is taken in the units of the UTM zone at the view center. If the
        /// point already uses that SRID, Tolerance is returned unchanged. Otherwise (Tolerance, 0)
        /// and (2·Tolerance, 0) are projected into the point's SRID, and the X difference between
        /// them gives the same length in the point's units.
        /// </summary>
        public double GetDefaultTolerance(DoublePoint point) {
            if (document.SelectedVisualization == null || document.SelectedVisualization.CurrentExtension == null) return 0;

            double defaultTolerance;
            int centerUtmSrid = SridInfo.GetUtmSRID(document.SelectedVisualization.CurrentExtension.SRID, document.SelectedVisualization.CurrentExtension.Center, geoTrfFactory);
            if (point.SRID == centerUtmSrid)
            {
                defaultTolerance = Tolerance;
            }
            else
            {
                IGeoTrf trf = geoTrfFactory.CreateProjector(centerUtmSrid, point.SRID, Mallas.Posgar2009);
                DoublePoint tolPoint = trf.Trf(new DoublePoint((double)Tolerance, 0d));
                DoublePoint tol2Point = trf.Trf(new DoublePoint((double)(2 * Tolerance), 0d));
                defaultTolerance = tol2Point.X - tolPoint.X;
            }

            return defaultTolerance;
        }

        /// <summary>
        /// The first point is always accepted and stored. Later points pass only if they lie
        /// outside the previous point's box after it has been inflated by the converted tolerance.
        /// </summary>
        private bool IsTolerated(DoublePoint point) {
            if (previousPosition == null) {
                previousPosition = (DoublePoint)point.Clone();
                return true;
            }

            var tolerancePolygon = new BoxEntity(previousPosition.SRID, previousPosition.Box);
            tolerancePolygon.Inflate(GetDefaultTolerance(point));

            return !tolerancePolygon.Contains(point);
        }

        /// <summary>
        /// Turning GPS off in preferences only updates the viewer; the device itself stays
        /// connected. A visible viewer is shown again with the new enabled flag.
        /// </summary>
        private void PreferencesChanged(object sender, EventArgs eventArgs) {
            if (!Enabled) {
                GpsViewer.ShowDisconnected();
            }

            if (GpsViewer.Visible) {
                GpsViewer.Show(Enabled);
            }
        }

        public IGPSViewer GpsViewer { get; private set; }

        /// <summary>
        /// Enabled and Tolerance are read from preferences on each access, so they always reflect
        /// the current settings.
        /// </summary>
        public bool Enabled {
            get {
                return preferencesManager.Preferences.GPS.EnableGPS;
            }
        }

        public int Tolerance {
            get {
                return preferencesManager.Preferences.GPS.Tolerance;
            }
        }
    }

    /// <summary>
    /// Both tables are built once in the static constructor, after Helpers.TranslateMessages has
    /// run, so the descriptions are read only after that call.
    /// </summary>
    public static class GpsData {
        /// <summary>
        /// Sixteen entries, one per compass point, keyed by their abbreviations.
        /// </summary>
        public static readonly Dictionary<String, Icon> GpsIcons;
        /// <summary>
        /// Values 1 through 50 in ascending order, so the list index is the value minus one.
        /// </summary>
        public static List<GpsPrecision> Precisions;

        private const int MAX_PRECISIONS = 50;
        /// <summary>
        /// Lies within 1 to 50 but has no description, so it displays as a bare number.
        /// </summary>
        public const int DEFAULT_PRECISION = 12;

        private static string MSG_Ideal_Precision = "Ideal";
        private static string MSG_Excelent_Precision = "Excelente";
        private static string MSG_Good_Precision = "Buena";
        private static string MSG_Moderate_Precision = "Moderada";
        private static string MSG_Fair_Precision = "Escasa";
        private static string MSG_Poor_Precision = "Pobre";

        static GpsData() {
            Helpers.TranslateMessages(typeof(GpsData));

            GpsIcons = GetGpsIcons();
            Precisions = GetPrecisions();
        }

        private static Dictionary<String, Icon> GetGpsIcons() {
            return new Dictionary<string, Icon> {
                                                { "N", Properties.Resources.GPS_N },
                                                { "NNE", Properties.Resources.GPS_NNE},
                                                { "NE", Properties.Resources.GPS_NE },
                                                { "ENE", Properties.Resources.GPS_ENE},
                                                { "E", Properties.Resources.GPS_E},
                                                { "ESE", Properties.Resources.GPS_ESE},
                                                { "SE", Properties.Resources.GPS_SE},
                                                { "SSE", Properties.Resources.GPS_SSE},
                                                { "S", Properties.Resources.GPS_S},
                                                { "SSW", Properties.Resources.GPS_SSW},
                                                { "SW", Properties.Resources.GPS_SW},
                                                { "WSW", Properties.Resources.GPS_WSW},
                                                { "W", Properties.Resources.GPS_W},
                                                { "WNW", Properties.Resources.GPS_WNW},
                                                { "NW", Properties.Resources.GPS_NW},
                                                { "NNW", Properties.Resources.GPS_NNW}
                                                };
        }

        private static List<GpsPrecision> GetPrecisions() {
            List<GpsPrecision> result = new List<GpsPrecision>(MAX_PRECISIONS);

            for (int i = 1; i <= MAX_PRECISIONS; ++i) {
                string description = GetDescription(i);
                result.Add(new GpsPrecision(i, description));
            }

            return result;
        }

        /// <summary>
        /// Only 1, 3, 4, 8, 20 and 50 get a label; every other value gets an empty string.
        /// </summary>
        private static string GetDescription(int value) {
            string result = String.Empty;
            switch (value) {
                case 1:
                    result = MSG_Ideal_Precision;
                    break;
                case 3:
                    result = MSG_Excelent_Precision;
                    break;
                case 4:
                    result = MSG_Good_Precision;
                    break;
                case 8:
                    result = MSG_Moderate_Precision;
                    break;
                case 20:
                    result = MSG_Fair_Precision;
                    break;
                case 50:
                    result = MSG_Poor_Precision;
                    break;
            }
            return result;
        }
    }

    public class GpsPrecision {
        public int Value { get; private set; }
        public string Description { get; private set; }

        public GpsPrecision(int value, string description) {
            this.Value = value;
            this.Description = description;
        }

        /// <summary>
        /// Example: 4 becomes "4" plus a space and its label, while 12 stays "12".
        /// </summary>
        public override string ToString() {
            string result = Value.ToString();

            if (!String.IsNullOrEmpty(Description))
                result += " " + Description;

            return result;
        }
    }

    /// <summary>
    /// OK and Warning share their values with Receiving and Connected, so comparing a status with
    /// either name of a pair gives the same result.
    /// </summary>
    public enum GPSDeviceStatus {
        Idle,
        Connected,
        Receiving,
        // The device's names: OK with a fix, Warning while connected without one.
        OK = Receiving,
        Warning = Connected
    }
}
