/*
 * GPS viewer contract. It raises parameterless request events for connect, disconnect, send point,
 * update, show center, show GPS, show properties and previous point deleted, plus
 * PrecisionChangeRequested with an int and SendPointGPX with a point. It takes calls that show
 * connection state, the GPS icon, messages and properties.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IGPSViewer
    {
        void CenterView(DoublePoint point);
        event Action ConnectionRequested;
        event Action DisconnectionRequested;
        void EnableActions(bool enabled);
        void Hide();
        bool IsShowingGpsIcon { get; }
        event Action<int> PrecisionChangeRequested;
        event Action SendPointRequested;
        event Action<DoublePoint> SendPointGPX;//it has to be a vector point
        event Action UpdateGPS;
        void Show(bool enabled);
        void ShowConnectedDevice(string deviceName);
        void ShowDisconnected();
        void ShowGpsIcon(DoublePoint position, double bearing);
        void ShowGpsProperties(object gpsInterpreter);
        void ShowMessage(string message);
        event Action ShowCenterRequested;
        event Action ShowGpsRequested;
        event Action ShowPropertiesRequested;
        event Action PreviousPointDeleted;

        bool SendEnabled { get; set; }
        /// <summary>
        /// A settable int property, despite its method-like name.
        /// </summary>
        int GetNumDevices { get; set; }
        bool Visible { get; }
    }
}
