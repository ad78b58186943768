/*
 * Checks the GPS window against a virtual receiver and checks that the GPS icon is drawn on the
 * map. FileEmulator replays a file of NMEA sentences through a virtual device. GPSManager turns
 * them into PositionChanged events and status text, and the centre button moves the view onto the
 * last position. The private controls of FormDockedGPS are reached by reflection through Field,
 * and PumpUntil keeps the message loop running while background work completes. The second test
 * draws the icon at a known WGS84 point and samples the view's centre pixel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DotSpatial.Positioning;
using Tests.DinaMap;
using Tests.DinaMapWinForms;
using Xunit;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.GPS;
using ZenlaVo.Common.DinaMap.WinForms.GPS.Gps;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace Tests.Gps
{
    public class GpsTests
    {
        /// <summary>A receiver replaying a file of NMEA sentences, one every 200 ms.</summary>
        private class FileEmulator : NmeaEmulator
        {
            /// <summary>
            /// Sentences are dequeued in file order, and once the queue is empty the emulator
            /// writes nothing more.
            /// </summary>
            private readonly Queue<string> lines;

            public FileEmulator(string file) : base("Fichero NMEA")
            {
                lines = new Queue<string>(File.ReadAllLines(file));
            }

            protected override void OnEmulation()
            {
                // The wait comes first: the manager listens only once the connect has returned.
                Thread.Sleep(200);
                if (lines.Count > 0)
                    WriteSentenceToClient(new NmeaSentence(lines.Dequeue()));
            }
        }

        private class Status : IStatusMessage
        {
            /// <summary>
            /// Status messages are discarded.
            /// </summary>
            public void SendMessage(string msg) { }
        }

        private static T Field<T>(object form, string name)
        {
            // GetField returns null for a misspelled or public field name, so the cast call then
            // throws.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Pumps messages every 20 ms until the condition holds or 15 seconds pass, and returns
        /// without failing so that the assertions that follow report the problem.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Nmea_sentences_move_the_gps_position_and_fill_the_gps_window()
        {
            using (var map = new MapFixture())
            {
                string file = Path.Combine(map.Dir, "ruta.nmea");
                // Three GGA and RMC pairs, one second apart, each moving the latitude north by 0.1
                // minutes, from 40°25.0' to 40°25.2'.
                File.WriteAllLines(file, new[]
                {
                    "$GPGGA,120000.00,4025.0000,N,00342.0000,W,1,08,0.9,650.0,M,50.0,M,,*7C",
                    "$GPRMC,120000.00,A,4025.0000,N,00342.0000,W,3.5,0.0,131226,,*27",
                    "$GPGGA,120001.00,4025.1000,N,00342.0000,W,1,08,0.9,650.0,M,50.0,M,,*7C",
                    "$GPRMC,120001.00,A,4025.1000,N,00342.0000,W,3.5,0.0,131226,,*27",
                    "$GPGGA,120002.00,4025.2000,N,00342.0000,W,1,08,0.9,650.0,M,50.0,M,,*7C",
                    "$GPRMC,120002.00,A,4025.2000,N,00342.0000,W,3.5,0.0,131226,,*27"
                });
                var device = new VirtualDevice(new FileEmulator(file));
                // Registering the virtual device is what lets the device search find exactly one
                // receiver.
                Devices.Add(device);
                // A view far from the route: centring must move it there.
                var view = map.CreateView(new DoubleBox(400000, 4400000, 401000, 4400750));
                var preferences = map.Resolve<IPreferencesManager>();
                preferences.Preferences.GPS.EnableGPS = true;
                // With the simulator off, the manager reads from real devices, and the virtual one
                // is among them.
                preferences.Preferences.GPS.GPSSimulator = false;
                var form = new FormDockedGPS(map.Document, map.Resolve<IGeoTrfFactory>(), new Status(), map.Resolve<IFramework>());
                var gps = new GPSManager(preferences, form, map.Document, map.Resolve<IGeoTrfFactory>());
                var positions = new List<DoublePoint>();
                gps.PositionChanged += p => positions.Add(p);
                try
                {
                    gps.Activate();
                    Field<ToolStripButton>(form, "toolStripButtonUpdate").PerformClick();
                    // The update button is disabled while the search runs; being enabled again
                    // marks the end of the search.
                    PumpUntil(() => Field<ToolStripButton>(form, "toolStripButtonUpdate").Enabled);
                    Assert.Equal(1, form.GetNumDevices);

                    Field<ToolStripButton>(form, "buttonConnect").PerformClick();
                    // Three positions are expected, one per pair of sentences.
                    PumpUntil(() => positions.Count == 3);

                    Assert.Equal(3, positions.Count);
                    // The longitude 00342.0000 W is 3° 42', which is -(3 + 42/60) = -3.7 in
                    // decimal degrees.
                    Assert.Equal(-3.7, positions[2].X, 6);
                    Assert.Equal(40 + 25.2 / 60, positions[2].Y, 6);
                    Assert.Equal((int)Srid.WGS84, positions[2].SRID);
                    // 25.2 minutes is 25' 12", which gives the degree and minute text shown in the
                    // status label.
                    Assert.Contains("40°25'12", Field<Label>(form, "labelStatus").Text);
                    // The UTM X/Y of the zone, projected from WGS84 (4474610.02 for 440615.66 here).
                    Assert.Contains("UTM Zona 30   X 440615", Field<Label>(form, "labelStatus").Text);
                    Assert.Contains("Y 4474610", Field<Label>(form, "labelStatus").Text);

                    // Centring on the GPS brings its last position into the view, in the view's SRID.
                    Field<ToolStripButton>(form, "buttonCenter").PerformClick();
                    // The wait ends once the view has left its starting box, whose XMin was 401000
                    // or less.
                    PumpUntil(() => view.CurrentExtension.XMin > 401000);
                    DoubleBox extension = view.CurrentExtension;
                    Assert.True(extension.XMin < 440300 && extension.XMax > 440300, extension.ToString());
                    Assert.True(extension.YMin < 4474400 && extension.YMax > 4474400, extension.ToString());
                }
                finally
                {
                    // Disconnecting and disposing run even when an assertion fails.
                    gps.Disconnect();
                    form.Dispose();
                }
            }
        }

        [Fact]
        public void Mostrar_draws_the_gps_icon_at_the_gps_position_in_the_view_srid()
        {
            using (var viewer = new ViewerFixture())
            {
                // A 400 x 300 view (painted once it has a layer) centred on 440290, 4474260 (UTM 30),
                // where 40.4168 N 3.7038 W is.
                viewer.Map.CreateSquaresLayer("Parcelas", new DoublePoint(439300, 4473520));
                viewer.ShowView(new DoubleBox(439290, 4473510, 441290, 4475010));
                var form = new FormDockedGPS(viewer.Map.Document, viewer.Map.Resolve<IGeoTrfFactory>(), new Status(), viewer.Framework);
                try
                {
                    // The toolbar buttons act only once actions are enabled.
                    form.EnableActions(true);
                    Field<ToolStripButton>(form, "buttonShow").PerformClick();
                    // The position is given in WGS84 with heading 0 and must be projected into the
                    // view's UTM SRID to be drawn.
                    form.ShowGpsIcon(new DoublePoint((int)Srid.WGS84, -3.7038, 40.4168), 0);
                    viewer.Viewer.Refresh(true);

                    // The north arrow is red at its centre.
                    Assert.True(viewer.WaitForColor(new Point(200, 150), Color.Red));
                }
                finally
                {
                    form.Dispose();
                }
            }
        }
    }
}
