/*
 * Wraps the static device detection of DotSpatial.Positioning for a WinForms app. The static
 * constructor subscribes to the library's detection events, and each detected device is logged and
 * added, without duplicates, to one static list shared by all instances. PrepareGPS stores the
 * logger and either starts a scan (optionally adding an emulator) or clears everything. An
 * instance then picks a device from that list, starts an NmeaInterpreter on it, and maps
 * fix-method changes to Status. RefreshGPS re-reads the library's list, and CancelDetection stops
 * scanning and detaches the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DotSpatial.Positioning;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.GPS;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;
using Timer = System.Windows.Forms.Timer;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS.Gps
{
    public class GPSDevice
    {
        /// <summary>
        /// Not readonly: these are read at each log call, after the static constructor has passed
        /// the type to Helpers.TranslateMessages.
        /// </summary>
        private static string MSG_DeviceDetectionStarted = "Inicio de la búsqueda de dispositivos GPS";
        private static string MSG_DeviceDetectionCancelled = "Cancelada la búsqueda de dispositivos GPS";
        private static string MSG_DeviceDetectionCompleted = "Fin de la búsqueda de dispositivos GPS: {0} encontrados.";
        private static string MSG_DeviceDetectionAttempted = "Buscando dispositivo GPS en";
        private static string MSG_DeviceDetectionExceptionOccurred = "Error detectando dispositivo GPS";
        private static string MSG_DeviceDetected = "Dispositivo GPS encontrado en";
        private static string MSG_SelectGPSDevice = "Seleccione el dispositivo GPS";
        private static string MSG_NoGPSDeviceDetected = "No se ha detectado ningún dispositivo GPS.";

        /// <summary>
        /// Filled by DeviceDetected and replaced by GetDevices; it is what SelectDevice chooses
        /// from.
        /// </summary>
        private static readonly List<Device> devices;
        private static ILogger logger;

        static GPSDevice()
        {
            // Register logs, but logger is still null here, so that message is dropped by Log's
            // null check.
            Helpers.TranslateMessages<GPSDevice>();
            devices = new List<Device>();
            Register();
        }

        private static void Register()
        {
            // Detaching first keeps the handlers from being attached twice if Register runs again;
            // removing an unattached handler does nothing.
            UnRegister();
            Devices.DeviceDetectionStarted += DeviceDetectionStarted;
            Devices.DeviceDetectionAttempted += DeviceDetectionAttempted;
            Devices.DeviceDetectionAttemptFailed += DeviceDetectionExceptionOccurred;
            Devices.DeviceDetectionCanceled += DeviceDetectionCanceled;
            Devices.DeviceDetectionCompleted += DeviceDetectionCompleted;
            Devices.DeviceDetected += DeviceDetected;
            Log(LoggerLevel.Debug, "GPSDevice registrado.");
        }

        private static void UnRegister()
        {
            Devices.DeviceDetectionStarted -= DeviceDetectionStarted;
            Devices.DeviceDetectionAttempted -= DeviceDetectionAttempted;
            Devices.DeviceDetectionAttemptFailed -= DeviceDetectionExceptionOccurred;
            Devices.DeviceDetectionCanceled -= DeviceDetectionCanceled;
            Devices.DeviceDetectionCompleted -= DeviceDetectionCompleted;
            Devices.DeviceDetected -= DeviceDetected;
            Log(LoggerLevel.Debug, "GPSDevice desregistrado.");
        }

        private static void Log(LoggerLevel loggerLevel, string msg)
        {
            if (logger != null)
                logger.Log(loggerLevel, msg);
        }

        private static void DeviceDetectionStarted(object sender, EventArgs e)
        {
            Log(LoggerLevel.Info, MSG_DeviceDetectionStarted);
        }

        private static void DeviceDetectionCanceled(object sender, EventArgs e)
        {
            Log(LoggerLevel.Info, MSG_DeviceDetectionCancelled);
        }

        private static void DeviceDetectionCompleted(object sender, EventArgs e)
        {
            // Counts the library's GpsDevices, not the local list.
            var msg = string.Format(MSG_DeviceDetectionCompleted, Devices.GpsDevices.Count());
            Log(LoggerLevel.Info, msg);
        }

        private static void DeviceDetectionAttempted(object sender, DeviceEventArgs e)
        {
        }

        private static void DeviceDetectionExceptionOccurred(object sender, DeviceDetectionExceptionEventArgs e)
        {
            Log(LoggerLevel.Info, MSG_DeviceDetectionExceptionOccurred + ": " + e.Exception.Message);
        }

        private static void DeviceDetected(object sender, DeviceEventArgs e)
        {
            Log(LoggerLevel.Info, MSG_DeviceDetected + " " + e.Device);
            AddDevice(e.Device);
        }

        /// <summary>
        /// Duplicates are judged by Device equality through Contains.
        /// </summary>
        private static void AddDevice(Device device)
        {
            if (!devices.Contains(device))
                devices.Add(device);
        }


        private void FixMethodChanged(object sender, FixMethodEventArgs e)
        {
            // Any known fix method counts as OK; only Unknown gives Warning.
            Status = e.FixMethod != FixMethod.Unknown ? GPSDeviceStatus.OK : GPSDeviceStatus.Warning;
        }

        private static Device SelectDevice()
        {
            // An empty list throws instead of returning null, so Connect returns false only when
            // the user cancels the dialog.
            if (devices == null || devices.Count == 0)
                throw new Exception(MSG_NoGPSDeviceDetected);

            // A single device is used without asking; with two or more, the user picks one in the
            // dialog.
            if (devices.Count == 1)
                return devices[0];

            using (var f = new FormSelectString())
            {
                f.Label = MSG_SelectGPSDevice;
                f.DataSource = devices;
                return f.ShowDialog() == DialogResult.OK ? (Device)f.SelectedItem : null;
            }
        }

        /// <summary>
        /// The local list is rebuilt from the library, so entries the library no longer reports are
        /// dropped.
        /// </summary>
        private static void GetDevices()
        {
            IList<Device> devs = Devices.GpsDevices;
            devices.Clear();
            foreach (Device device in devs)
                AddDevice(device);
        }

        private static void Detect(int maximumSerialPortToScan)
        {
            // The port limit is always set, but a scan already in progress is left running, not
            // restarted.
            Devices.MaximumSerialPortNumber = maximumSerialPortToScan;
            if (!Devices.IsDetectionInProgress)
                Devices.BeginDetection();
        }

        private static void Reset()
        {
            devices.Clear();
            if (Devices.IsDetectionInProgress)
                Devices.CancelDetection();
            
            // An ArgumentException from Undetect is logged and swallowed, so Reset still
            // completes.
            try
            {
                if (Devices.IsDeviceDetected) 
                        Devices.Undetect();
            }
            catch (ArgumentException e)
            {
                Log(LoggerLevel.Error, e.Message);
            }
        }

        /// <summary>
        /// The emulator is created once and reused; Devices.Add is called each time add is true,
        /// from the constructor and from PrepareGPS.
        /// </summary>
        private static void AddEmulator(bool add)
        {
            if (!add) return;
            if (emulator == null)
                emulator = new VirtualDevice(new CustomEmulator());
            
            Devices.Add(emulator);
        }

        public GPSDevice(bool gpsSimulator)
        {
            Status = GPSDeviceStatus.Idle;
            AddEmulator(gpsSimulator);
        }

        public NmeaInterpreter Nmea { get; private set; }

        public GPSDeviceStatus Status { get; set; }

        public bool Connect()
        {
            Device device = SelectDevice();
            if (device == null)
            {
                return false;
            }
            else
            {
                // The maximum HDOP starts at GpsData.DEFAULT_PRECISION whatever ChangePrecision
                // set on an earlier connection.
                Nmea = new NmeaInterpreter
                           {
                               IsFixRequired = true,
                               MaximumHorizontalDilutionOfPrecision = new DilutionOfPrecision(GpsData.DEFAULT_PRECISION)
                           };
                // Subscribed before Start so no fix change after starting is missed.
                Nmea.FixMethodChanged += FixMethodChanged;
                Nmea.Start(device);

                Status = Nmea.IsFixed ? GPSDeviceStatus.OK : GPSDeviceStatus.Warning;
                return true;
            }
        }
        public void Disconnect()
        {
            // Does nothing when not connected; the handler is detached before Stop and Dispose.
            if (Nmea != null)
            {
                Status = GPSDeviceStatus.Idle;
                Nmea.FixMethodChanged -= FixMethodChanged;
                Nmea.Stop();
                Nmea.Dispose();
                Nmea = null;
            }
        }

        public void ChangePrecision(int precision)
        {
            // Ignored for zero or negative values and when not connected.
            if (precision > 0 && Nmea != null)
                Nmea.MaximumHorizontalDilutionOfPrecision = new DilutionOfPrecision(precision);
        }

        public int GetNumDevices()
        {
            // Reflects the local list, which can lag the library until RefreshGPS runs.
            return devices.Count;
        }

        public static void CancelDetection()
        {
            if (DotSpatial.Positioning.Devices.IsDetectionInProgress)
            {
                DotSpatial.Positioning.Devices.CancelDetection();
                // Blocks the calling thread for one second after cancelling.
                Thread.Sleep(1000);
            }
            var device = DotSpatial.Positioning.Devices.Any;
            if (device != null)
                device.Dispose();
                
            // After this, detection events are no longer logged or collected; in this class only
            // the static constructor calls Register.
            UnRegister();
        }

        #region EMULADOR

        private static VirtualDevice emulator;

        #endregion

        public static void PrepareGPS(GPSPreferences preferences, ILogger iLogger)
        {
            // The logger is set first so the messages from Detect or Reset can be logged.
            logger = iLogger;
            if (preferences.EnableGPS)
            {
                Detect(preferences.MaximumSerialPortToScan);
                AddEmulator(preferences.GPSSimulator);
            }
            else
                Reset();
        }

        public void RefreshGPS()
        {
            GetDevices();
        }
    }
}
