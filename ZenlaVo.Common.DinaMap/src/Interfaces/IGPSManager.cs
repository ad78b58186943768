/*
 * GPS manager contract with calls to activate, deactivate, connect, disconnect and change
 * precision, a read-only Enabled and Tolerance, and events for activation, fix method, bearing,
 * position and new vector points.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IGPSManager
    {
        void Activate();
        event Action<bool> ActivationChanged;
        event Action<double> BearingChanged;
        void Connect();
        void ChangePrecision(int precision);
        void Deactivate();
        void Disconnect();


        bool Enabled { get; }
        event Action<bool> FixMethodChanged;
        event Action<DoublePoint> NewVectorPoint;
        event Action<DoublePoint> PositionChanged;
        int Tolerance { get;  }
    }
}
