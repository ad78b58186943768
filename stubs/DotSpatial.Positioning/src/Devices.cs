// Stand-in for DotSpatial.Positioning's devices and their detection (the library is not served).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace DotSpatial.Positioning
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; private set; }
    }

    public class DeviceDetectionExceptionEventArgs : EventArgs
    {
        public DeviceDetectionExceptionEventArgs(Device device, Exception exception)
        {
            Device = device;
            Exception = exception;
        }

        public Device Device { get; private set; }

        public Exception Exception { get; private set; }
    }

    /// <summary>A source of NMEA data: Open gives the stream its sentences arrive on.</summary>
    public abstract class Device : IDisposable
    {
        private Stream stream;

        protected Device(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public Stream Open()
        {
            if (stream == null) stream = OpenStream();
            return stream;
        }

        public void Close()
        {
            Stream s = stream;
            stream = null;
            if (s != null) s.Dispose();
            OnClosed();
        }

        protected abstract Stream OpenStream();

        protected virtual void OnClosed()
        {
        }

        public void Dispose()
        {
            Close();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A receiver on a serial port (4800 baud, as NMEA-0183 sets).</summary>
    public class SerialDevice : Device
    {
        public SerialDevice(string portName, int baudRate = 4800) : base(portName)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; private set; }

        public int BaudRate { get; private set; }

        protected override Stream OpenStream()
        {
            var port = new SerialPort(PortName, BaudRate) { ReadTimeout = 2000 };
            port.Open();
            return port.BaseStream;
        }
    }

    /// <summary>A device whose sentences come from an emulator running while the device is open.</summary>
    public class VirtualDevice : Device
    {
        public VirtualDevice(Emulator emulator) : base(emulator.Name)
        {
            Emulator = emulator;
        }

        public Emulator Emulator { get; private set; }

        protected override Stream OpenStream()
        {
            return Emulator.Start();
        }

        protected override void OnClosed()
        {
            Emulator.Stop();
        }
    }

    /// <summary>
    /// The devices known: those found by detection (serial ports sending NMEA sentences) and those
    /// added. Detection runs on its own thread and reports through the events.
    /// </summary>
    public static class Devices
    {
        private static readonly List<Device> devices = new List<Device>();
        private static Thread detection;
        private static volatile bool cancel;

        public static event EventHandler DeviceDetectionStarted;
        public static event EventHandler<DeviceEventArgs> DeviceDetectionAttempted;
        public static event EventHandler<DeviceDetectionExceptionEventArgs> DeviceDetectionAttemptFailed;
        public static event EventHandler DeviceDetectionCanceled;
        public static event EventHandler DeviceDetectionCompleted;
        public static event EventHandler<DeviceEventArgs> DeviceDetected;

        /// <summary>How many serial ports detection tries.</summary>
        public static int MaximumSerialPortNumber { get; set; } = 20;

        public static IList<Device> GpsDevices
        {
            get
            {
                lock (devices) return devices.ToArray();
            }
        }

        public static Device Any
        {
            get
            {
                lock (devices) return devices.Count > 0 ? devices[0] : null;
            }
        }

        public static bool IsDeviceDetected
        {
            get
            {
                lock (devices) return devices.Count > 0;
            }
        }

        public static bool IsDetectionInProgress
        {
            get { return detection != null && detection.IsAlive; }
        }

        public static void Add(Device device)
        {
            lock (devices)
            {
                if (!devices.Contains(device)) devices.Add(device);
            }
        }

        /// <summary>Forgets every known device.</summary>
        public static void Undetect()
        {
            lock (devices) devices.Clear();
        }

        public static void BeginDetection()
        {
            if (IsDetectionInProgress) return;
            cancel = false;
            detection = new Thread(Detect) { IsBackground = true, Name = "GPS detection" };
            detection.Start();
        }

        public static void CancelDetection()
        {
            cancel = true;
        }

        private static void Detect()
        {
            DeviceDetectionStarted?.Invoke(null, EventArgs.Empty);
            string[] ports;
            try
            {
                ports = SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                ports = new string[0];
            }
            // Only serial ports are probed here, at one baud rate; the library also searches
            // Bluetooth devices.
            for (int i = 0; i < ports.Length && i < MaximumSerialPortNumber; i++)
            {
                if (cancel)
                {
                    DeviceDetectionCanceled?.Invoke(null, EventArgs.Empty);
                    return;
                }
                var device = new SerialDevice(ports[i]);
                DeviceDetectionAttempted?.Invoke(null, new DeviceEventArgs(device));
                try
                {
                    if (SendsNmea(device))
                    {
                        Add(device);
                        DeviceDetected?.Invoke(null, new DeviceEventArgs(device));
                    }
                }
                catch (Exception e)
                {
                    DeviceDetectionAttemptFailed?.Invoke(null, new DeviceDetectionExceptionEventArgs(device, e));
                }
            }
            DeviceDetectionCompleted?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>A port is a GPS receiver when a valid NMEA sentence arrives within three seconds.</summary>
        private static bool SendsNmea(Device device)
        {
            try
            {
                var reader = new StreamReader(device.Open());
                DateTime end = DateTime.UtcNow.AddSeconds(3);
                while (DateTime.UtcNow < end && !cancel)
                {
                    string line = reader.ReadLine();
                    if (line == null) return false;
                    if (line.StartsWith("$") && new NmeaSentence(line).IsValid) return true;
                }
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
            finally
            {
                device.Close();
            }
        }
    }
}
